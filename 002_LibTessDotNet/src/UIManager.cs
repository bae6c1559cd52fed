/*
 * Owns the windows found on its direct children and is the one place other code shows, hides,
 * toggles or refreshes them by WindowType. Awake registers those windows, restores the saved
 * background and hooks the puzzle-completion events. Start then checks the app version and routes
 * to the saved puzzle, the main window or the first-launch flow. The first launch ends either in
 * PressTapClicked, which starts a 3-tile puzzle from the first usable pack, or on the first
 * TilesConnected event. Back runs whatever action a window last stored through InitBackAction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIManager : IWSingletonMonoBehaviour<UIManager>
{
    #region Fields
    /// <summary>
    /// Filled once in Awake and indexed directly by every lookup method, so callers may only pass
    /// WindowTypes that exist as child windows.
    /// </summary>
    private Dictionary<WindowType, UIBaseWindow> windows;
    /// <summary>
    /// Holds only the most recent action; each InitBackAction call replaces the previous one.
    /// </summary>
    private Action backAction;

    [SerializeField]
    private GameObject puzzleBackground;
    [SerializeField]
    private Image gameplayBackgroundImage;
    [SerializeField]
    private Animator puzzleCompletedImg;
    /// <summary>
    /// Awake falls back to the first entry, so this list needs at least one sprite.
    /// </summary>
    public List<Sprite> possibleBackgrounds;

    private Sprite selectedBackground;

    public Sprite SelectedBackground
    {
        get { return selectedBackground; }
        // Setting the sprite also shows it on the gameplay background and saves its name to
        // UserData, so Awake can match it by name on the next run.
        set
        {
            selectedBackground = value;
            gameplayBackgroundImage.sprite = value;
            IWSingletonMonoBehaviourAuto<UserData>.Instance.SelectedBackgroundName = value.name;
        }
    }
    #endregion

    #region Methods
    private void Awake()
    {
        base.Awake();

        IWSingletonMonoBehaviourAuto<GameEventsManager>.Instance.AddActionToEvent(GameEventType.PrePuzzleCompleted,
            PrePuzzleCompleted_Handler);

        // Restores the background by matching the saved name; an unknown or missing name picks the
        // first sprite.
        Sprite lastUserSelectedBackground = possibleBackgrounds.FirstOrDefault(x =>
            x.name.Equals(IWSingletonMonoBehaviourAuto<UserData>.Instance.SelectedBackgroundName));
        if (lastUserSelectedBackground == null)
        {
            lastUserSelectedBackground = possibleBackgrounds[0];
        }
        SelectedBackground = lastUserSelectedBackground;
        #region Init Windows
        windows = new Dictionary<WindowType, UIBaseWindow>();
        // Only direct children are scanned; each window is keyed by its own WindowType and
        // deactivated, so all windows start hidden.
        foreach (Transform obj in transform)
        {
            UIBaseWindow tmp = obj.GetComponent<UIBaseWindow>();
            if (tmp)
            {
                if (windows.ContainsKey(tmp.WindowType))
                {
                    Debug.Log(tmp.WindowType + " already registered");
                }
                windows.Add(tmp.WindowType, tmp);
                tmp.gameObject.SetActive(false);
            }
        }
        #endregion

        Action<Dictionary<string, object>> puzzleCompleteAction = delegate (Dictionary<string, object> parameters)
        {
            // Online games are skipped. Offline, the gameplay right panel gives way to the
            // completed panel and to a main menu with no selected button.
            if (!PuzzleCreator.Instance.OnlineGame)
            {
                HideWindow(WindowType.SingleplayGameplayRightPanel);
                ShowWindow(WindowType.PuzzleCompletedPanel);

                DeselectMainMenuPanelSelectedElement();
                ShowWindow(WindowType.MainMenuPanel);
            }
        };
        IWSingletonMonoBehaviourAuto<GameEventsManager>.Instance
            .AddActionToEvent(GameEventType.PuzzleCompleted, puzzleCompleteAction);
    }

    private void Start()
    {
        ShowWindow(WindowType.LoadingWindow);
        // The loading window covers the asynchronous version check, and both branches hide it.
        IWSingletonMonoBehaviourAuto<AppVersionManager>.Instance.AppHasActualVersion(delegate (bool result)
        {
            if (!result)
            {
                // Opening the store page is passed as the error window's hide_action, and
                // BlockUIWindow is shown after the error window.
                Action urlOpenAction = delegate ()
                {
                    Application.OpenURL("market://details?id=com.solderex.jigsawpuzzlesonline");
                };
                ShowWindow(WindowType.ErrorWindow, new Dictionary<string, object>
                {
                    {"body", IWSingletonMonoBehaviourAuto<LocalizationManager>.Instance.GetLocalizedString("lbl_error_old_version_body")},
                    {"header", IWSingletonMonoBehaviourAuto<LocalizationManager>.Instance.GetLocalizedString("lbl_error_old_version_header")},
                    {"hide_action",urlOpenAction }
                });
                ShowWindow(WindowType.BlockUIWindow);
                HideWindow(WindowType.LoadingWindow);
            }
            else
            {
                HideWindow(WindowType.LoadingWindow);
            }

            #region FirstLaunch handlers
            if (!IWSingletonMonoBehaviourAuto<UserData>.Instance.FirstLaunch)
            {
                // A returning player with saved puzzles resumes the saved game behind a loading
                // window; without saves the main window opens. In both cases the gameplay window
                // is then shown with tutorialShow set.
                if (IWSingletonScriptable<PuzzleSaveLoadManager>.Instance.PuzzleSaveLoadInformations.CachedElements.Count != 0)
                {
                    ShowWindow(WindowType.LoadingWindow);
                    PuzzleCreator.Instance.LoadSavedPuzzle(false);
                }
                else
                {
                    windows[WindowType.MainWindow].Show();
                }

                ShowWindow(WindowType.SingleplayGameplayWindow, new Dictionary<string, object> { { "tutorialShow", true } });
            }
            else
            {
                // On first launch any saved games are cleared, and FirstLaunch stays true until
                // tiles connect or the tap handler resets it.
                IWSingletonScriptable<PuzzleSaveLoadManager>.Instance.ClearSavedGames();
                windows[WindowType.MainWindow].Show();
                // Registered as the method itself, which its removal refers to.
                IWSingletonMonoBehaviourAuto<GameEventsManager>.Instance.AddActionToEvent(GameEventType.TilesConnected, MakeFirstLaunchFalseAfterTilesConnected);
            }
            #endregion
        });
    }

    public void ShowWindow(WindowType windowType)
    {
        windows[windowType].Show();
    }

    public void UpdateDataOnWindow(WindowType windowType)
    {
        windows[windowType].UpdateData();
    }

    public void ChangeWindowState(WindowType windowType)
    {
        UIBaseWindow tmp = windows[windowType];
        // Toggles visibility based on the window's own IsShown flag.
        if (tmp.IsShown)
        {
            tmp.Hide();
        }
        else
        {
            tmp.Show();
        }
    }

    public void HideWindow(WindowType windowType)
    {
        windows[windowType].Hide();
    }

    public void ShowWindow(WindowType windowType, Dictionary<string, object> parameters)
    {
        windows[windowType].Show(parameters);
    }

    /// <summary>
    /// Use back logic from window which add backaction
    /// </summary>
    public void Back()
    {
        // Logs an error instead of throwing when no window has stored an action yet.
        if (backAction != null)
        {
            backAction();
        }
        else
        {
            Debug.LogError("Call back while back action not inited");
        }
    }

    public void InitBackAction(Action backAction)
    {
        this.backAction = backAction;
    }

    public void PuzzleBackgroundSetActive(bool val)
    {
        puzzleBackground.SetActive(val);
    }

    public void PressTapClicked()
    {
        // On a first launch the first tap clears FirstLaunch at once. It then chains the catalog,
        // pack and image callbacks to start a 3-tile puzzle from the first image of the first
        // usable pack, and shows TipPanel when that puzzle starts. Later taps only toggle the main
        // menu panel.
        if (IWSingletonMonoBehaviourAuto<UserData>.Instance.FirstLaunch)
        {
            IWSingletonMonoBehaviourAuto<UserData>.Instance.FirstLaunch = false;
            ShowWindow(WindowType.LoadingWindow);
            IWSingletonMonoBehaviourAuto<Catalog>.Instance.GetPackInfosCanBeUsed(delegate (List<ShortImagesPackInfo> packInfosCanBeUsed)
            {
                // Index 0 is taken from each list, so the first usable pack and its first cached
                // image decide the starting puzzle.
                string packId = packInfosCanBeUsed[0].id;
                IWSingletonMonoBehaviourAuto<Catalog>.Instance.GetImagesPacksCatalog(delegate (ImagesPacksCatalog imagesPackCatalog)
                {
                    imagesPackCatalog.GetPackById(packId, delegate (ImagesPackInfo pack)
                    {
                        UIChoosePackWindow.CurrentPackId = packId;
                        UIChoosePuzzleWindow.CurrentPuzzleId = pack.images.CachedElements.Values.ToList()[0].id;
                        pack.images.CachedElements.Values.ToList()[0].GetPreviewImage(delegate (Texture2D previewImg)
                        {
                            pack.images.CachedElements.Values.ToList()[0].GetFullImage(delegate (Texture2D image)
                            {
                                PuzzleCreator.Instance.texture = image;
                                PuzzleCreator.Instance.SetDistortion(0f);
                                PuzzleCreator.Instance.ApplyTilesCount(3, delegate ()
                                {
                                    PuzzleCreator.Instance.StartSolvePuzzle(null, delegate ()
                                    {
                                        ShowWindow(WindowType.TipPanel);
                                    }, true, true, false, false);
                                }, false);
                            });
                        });
                    });
                });
            });
            // Runs as soon as the request is queued, without waiting for the callbacks; the
            // loading window shown above covers the wait.
            HideWindow(WindowType.MainWindow);
        }
        else
        {
            ChangeWindowState(WindowType.MainMenuPanel);
        }
    }

    public void DeselectMainMenuPanelSelectedElement()
    {
        (windows[WindowType.MainMenuPanel] as UIMainMenuPanel).DeselectSelectedButton();
    }


    private void MakeFirstLaunchFalseAfterTilesConnected(Dictionary<string, object> parameters)
    {
        // Removes itself after the first TilesConnected, so it runs once per registration.
        IWSingletonMonoBehaviourAuto<UserData>.Instance.FirstLaunch = false;
        IWSingletonMonoBehaviourAuto<GameEventsManager>.Instance.RemoveActionFromEvent(GameEventType.TilesConnected, MakeFirstLaunchFalseAfterTilesConnected);
    }

    public void InstantShowMainMenuPanel()
    {
        // Setting the animator speed to 1000 finishes the show animation almost at once; speed 1
        // is restored on the next frame.
        ShowWindow(WindowType.MainMenuPanel);
        (windows[WindowType.MainMenuPanel] as UIMainMenuPanel).Animator.speed = 1000;
        StartCoroutine(changeSpeedToNormal());
    }

    private IEnumerator changeSpeedToNormal()
    {
        // Waits exactly one frame before restoring the normal speed.
        yield return null;
        (windows[WindowType.MainMenuPanel] as UIMainMenuPanel).Animator.speed = 1;
    }

    private void PrePuzzleCompleted_Handler(Dictionary<string, object> parameters)
    {
        puzzleCompletedImg.gameObject.SetActive(true);
        puzzleCompletedImg.Play("PuzzleCompletedImgShow");
        // Invoke finds the method by its name string, so the name must match
        // DisablePuzzleCompletedImg; the image is hidden after 2 seconds.
        this.Invoke("DisablePuzzleCompletedImg", 2);
    }

    private void DisablePuzzleCompletedImg()
    {
        puzzleCompletedImg.gameObject.SetActive(false);
    }
    #endregion
}
