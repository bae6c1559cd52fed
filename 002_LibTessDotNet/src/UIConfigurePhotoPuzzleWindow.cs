/*
 * Lets the player build a puzzle from a photo taken with the camera or picked from the gallery.
 * Each button shows a loading window and subscribes OnImagePicked to the camera component's event
 * before starting the pick. The handler hides the loading window and unsubscribes, and on success
 * passes the texture to a size check. Images below MIN_IMAGE_SIZE on either side produce a
 * localized error; larger ones open an area-choosing window with ApplyImage as its callback.
 * ApplyImage sets the target image and stores the photo puzzle id in the creator and in the pack
 * and puzzle windows' static current ids.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIConfigurePhotoPuzzleWindow : UIConfigurePuzzleWindow
{
    /// <summary>
    /// Minimum width and height in pixels; the same value is formatted into the error body.
    /// </summary>
    private const int MIN_IMAGE_SIZE = 850;

    [SerializeField]
    private List<Selectable> buttons;
    
    [SerializeField]
    private List<Image> images;

    [SerializeField]
    private List<GameObject> objsToShowWhileNoVip;
    
    [SerializeField]
    private GameObject cameraIcon;

    [SerializeField] 
    private FileBrowser fileBrowser;
    
    private void Awake()
    {
        photoPuzzle = true;
    }

    public override void Show(Dictionary<string, object> parameters)
    {
        base.Show(parameters);

        // With the flag fixed at true, every button is interactable, images are white, the no-VIP
        // objects are hidden, and play is shown instead of get-premium.
        bool availableInVip = true;
        foreach (Selectable selectable in buttons)
        {
            selectable.interactable = availableInVip;
        }

        foreach (Image image in images)
        {
            image.color = availableInVip ? Color.white : Color.grey;
        }

        foreach (GameObject go in objsToShowWhileNoVip)
        {
            go.SetActive(!availableInVip);
        }

        playButton.SetActive(availableInVip);
        getPremiumButton.SetActive(!availableInVip);
        
        // Each show starts with the camera placeholder visible and no preview; ApplyImage hides
        // the icon once a photo is applied.
        cameraIcon.SetActive(true);
        imgPreview.gameObject.SetActive(false);
        
        photoPuzzle = true;
    }

    protected override void InitTargetImage()
    {
        // Hides both status icons and then only refreshes through UpdateData.
        noInternetIcon.SetActive(false);
        loadingIcon.SetActive(false);
        UpdateData();
    }

    protected override void BackAction()
    {
        Hide();
        // The creator is cleared and the saved puzzle reloaded before the pack window appears.
        PuzzleCreator.Instance.Clear(true);
        PuzzleCreator.Instance.LoadSavedPuzzle(true);
        UIManager.Instance.ShowWindow(WindowType.ChoosePackWindow);
    }

    public void OnGetImageFromGalleryButton_Clicked()
    {
        UIManager.Instance.ShowWindow(WindowType.LoadingWindow);
        // Subscribing before the request means a result delivered at once is still caught;
        // OnImagePicked removes the handler after one result.
        AndroidCamera.instance.OnImagePicked += OnImagePicked;
        AndroidCamera.instance.GetImageFromGallery();
    }

    public void OnGetImageFromCameraButton_Clicked()
    {
        UIManager.Instance.ShowWindow(WindowType.LoadingWindow);
        AndroidCamera.instance.OnImagePicked += OnImagePicked;
        AndroidCamera.instance.GetImageFromCamera();
    }
    
    private void OnImagePicked(AndroidImagePickResult result)
    {
        UIManager.Instance.HideWindow(WindowType.LoadingWindow);
        if (result.IsSucceeded)
        {
            ShowBorderWindowForImage(result.image);
        }
        else
        {
            Debug.LogError("Error getting image");
        }

        // Removed after either outcome, so the next button click subscribes afresh and the handler
        // runs once per pick.
        AndroidCamera.instance.OnImagePicked -= OnImagePicked;
    }

    private void ShowBorderWindowForImage(Texture2D targetImage)
    {
        // Either side being short rejects the image: 1920x800 fails because 800 is less than 850.
        if (targetImage.height < MIN_IMAGE_SIZE || targetImage.width < MIN_IMAGE_SIZE)
        {
            UIManager.Instance.ShowWindow(WindowType.ErrorWindow, new Dictionary<string, object>
            {
                {
                    "header",
                    LocalizationManager.Instance.GetLocalizedString("lbl_photopuzzle_wrong_size_header")
                },
                { 
                    "body",
                    string.Format(LocalizationManager.Instance.GetLocalizedString("lbl_photopuzzle_wrong_size_body"),MIN_IMAGE_SIZE)
                }
            });
        }
        else
        {
            // ApplyImage is passed under "targetAction" so the area window can hand the chosen
            // texture back.
            Action<Texture2D> action = new Action<Texture2D>(ApplyImage);
            UIManager.Instance.ShowWindow(WindowType.ChoosePhotoAreaWindow, new Dictionary<string, object>
            {
                {"targetImage", targetImage},
                {"targetAction", action}
            });
        }
    }

    private void ApplyImage(Texture2D targetTexture)
    {
        UIManager.Instance.ShowWindow(WindowType.LoadingWindow);
        ApplyTargetImage(targetTexture);
        cameraIcon.SetActive(false);

        // The fixed package name serves as both pack id and first puzzle id; the puzzle id is then
        // replaced by the one the save manager returns, and that final value also goes to
        // UIChoosePuzzleWindow.
        string puzzleId = "photoPuzzlePackage";

        PuzzleCreator.Instance.CurrentPuzzleId = puzzleId;
        UIChoosePackWindow.CurrentPackId = puzzleId;
        
        puzzleId = PuzzleSaveLoadManager.Instance.GetPhotoPuzzleId();
        PuzzleCreator.Instance.CurrentPuzzleId = puzzleId;

        UIChoosePuzzleWindow.CurrentPuzzleId = puzzleId;
    }

    protected override bool AvailableInVip()
    {
        return false;
    }
}
