/*
 * Lists the puzzles of one image pack. Show puts a single placeholder in the scroll, asks the
 * catalog for the pack named by "targetPack", requests a preview for each image, and fills the
 * scroll once every preview has arrived. A catalog version change while the window is enabled
 * repeats Show with the cached parameters. Clicking a preview stores its id in CurrentPuzzleId and
 * opens the configure window for it.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;
using System;
using System.Linq;

public class UIChoosePuzzleWindow : UIBaseWindow
{
    public const string TargetPackIdParameterName = "targetPack";

    [SerializeField]
    private UIItemsScroll packImages;
    [SerializeField]
    private Text header;

    // Counts the shows, so the callbacks of an earlier show leave the list to the latest one.
    private int showsCount;

    /// <summary>
    /// Shared by every instance; it is set when a preview is clicked.
    /// </summary>
    private static string currentPuzzleId;
    public static string CurrentPuzzleId
    {
        get
        {
            return currentPuzzleId;
        }
        set
        {
            currentPuzzleId = value;
        }
    }

    void OnEnable()
    {
        Catalog.Instance.VersionUpdated += VersionUpdatedHandler;
    }

    void OnDisable()
    {
        // Unsubscribes only when a catalog instance exists.
        if (Catalog.InstanceIsNull == false)
            Catalog.Instance.VersionUpdated -= VersionUpdatedHandler;
    }

    private void VersionUpdatedHandler()
    {
        Show(cachedParameters);
    }

    public override void Show(Dictionary<string, object> parameters)
    {
        base.Show(parameters);

        //initing holder by 1 item for empty space
        packImages.InitCount(1);
        header.text = string.Empty;

        UIManager.Instance.ShowWindow(WindowType.BackPanel);
        UIManager.Instance.InitBackAction(BackAction);

        if(!parameters.ContainsKey(TargetPackIdParameterName))
        {
            Debug.Log("Target pack id is undefined");
            return;
        }

        string id = parameters[TargetPackIdParameterName] as string;
        int show = ++showsCount;

        Catalog.Instance.GetImagesPacksCatalog((ImagesPacksCatalog imagesPacks) => 
            {
                imagesPacks.GetPackById(id, (ImagesPackInfo packInfo) =>
                {
                    if (show != showsCount)
                        return;
                    if (packInfo == null || packInfo.images.CachedElements.Values.Count == 0)
                    {
                        Debug.Log("cant find pack with id:" + id);
                        // A single null row makes the item show its no-picture state.
                        packImages.Init(new List<object>() { null });
                        return;
                    }

                    int imagesCount = packInfo.images.CachedElements.Values.Count;
                    packImages.InitCount(imagesCount);

                    List<Dictionary<string, object>> infosForPuzzle = new List<Dictionary<string, object>>();

                    ShortImagesPackInfo info = imagesPacks.packs_short.CachedElements.Values.ToList().FirstOrDefault(x => x.id.Equals(id));
                    // The Russian name is used for the "ru" locale and the English one for any
                    // other.
                    header.text = LocalizationManager.Instance.currentLocale.Equals("ru") ? info.name_ru : info.name_eng;
                    int inited = 0;
                    foreach (ImageInfo image in packInfo.images.CachedElements.Values)
                    {
                        // Each closure keeps its own image and row index, so previews that arrive
                        // in any order fill their own slot and the list keeps catalog order.
                        ImageInfo currentImageInfo = image;
                        infosForPuzzle.Add(new Dictionary<string, object>() 
                            { 
                                { UIScrollChoosePuzzleItem.ID_PARAMETER_NAME, null },
                                { UIScrollChoosePuzzleItem.TEXTURE_PARAMETER_NAME, null } 
                            });
                        int curIndex = infosForPuzzle.Count - 1;
                        image.GetPreviewImage((Texture2D previewImage) =>
                            {
                                // inited counts the answers for this show; only the answer that
                                // brings it to imagesCount passes the list on.
                                inited += 1;
                                infosForPuzzle[curIndex][UIScrollChoosePuzzleItem.ID_PARAMETER_NAME] = currentImageInfo.id;
                                infosForPuzzle[curIndex][UIScrollChoosePuzzleItem.TEXTURE_PARAMETER_NAME] = previewImage;
                                if (inited == imagesCount && show == showsCount)
                                    packImages.Init(infosForPuzzle);
                            });
                    }
                });
            });
    }

    private void BackAction()
    {
        // Returns to the pack list and the main menu.
        Hide();
        UIManager.Instance.ShowWindow(WindowType.ChoosePackWindow);
        UIManager.Instance.ShowWindow(WindowType.MainMenuPanel);
    }

    public void PuzzlePreviewImageClicked(string targetId)
    {
        CurrentPuzzleId = targetId;
        Hide();
        UIManager.Instance.PuzzleBackgroundSetActive(false);

        // The pack id comes from the parameters of the last show.
        UIManager.Instance.ShowWindow(WindowType.ConfigurePuzzleWindow, new Dictionary<string, object>() { { "targetPuzzleId", targetId }, { "targetPackId", cachedParameters[TargetPackIdParameterName] as string } });
    }
}
