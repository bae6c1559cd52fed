/*
 * Renders one pack tile in the pack chooser and forwards its clicks to
 * UIChoosePackWindow.PackWasClicked. A tile has three states: downloading, loaded with a clickable
 * preview, and no internet. The no-internet state covers both a null init object and a null
 * preview texture.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIScrollChoosePackItem : UIScrollItem
{
    [SerializeField]
    private RawImage packPreviewImage;
    [SerializeField]
    private Text packageNameLabel;
    [SerializeField]
    private GameObject downloadingObject;
    [SerializeField]
    private GameObject noInternetObject;
    [SerializeField]
    private Button packButton;
    [SerializeField]
    private UIChoosePackWindow choosePackWindow;
    private string targetPackId;

    /// <summary>
    /// In the downloading state the preview is hidden with a transparent color and the button stays
    /// disabled until a preview arrives.
    /// </summary>
    public override void InitDownloading()
    {
        base.InitDownloading();
        packPreviewImage.color = GlobalVariables.transparentColor;
        downloadingObject.SetActive(true);
        noInternetObject.SetActive(false);
        packButton.interactable = false;
    }

    public override void Init(object initingObject)
    {
        // A soft cast, so the null placeholder from UIChoosePackWindow lands in the no-internet
        // branch.
        ShortImagesPackInfo shortPackInfo = initingObject as ShortImagesPackInfo;
        if (shortPackInfo != null)
        {
            targetPackId = shortPackInfo.id;
            // Only the ru locale gets the Russian name; every other locale gets name_eng.
            packageNameLabel.text = IWSingletonMonoBehaviourAuto<LocalizationManager>.Instance.currentLocale.Equals("ru") ? shortPackInfo.name_ru : shortPackInfo.name_eng;

            // Only a non-null texture enables the button; when the texture is null, the button
            // keeps whatever interactable state it had.
            shortPackInfo.GetPreviewImage(delegate (Texture2D texture)
            {
                if (texture != null)
                {
                    packPreviewImage.texture = texture;
                    packPreviewImage.color = GlobalVariables.notTransparentColor;
                    downloadingObject.SetActive(false);
                    noInternetObject.SetActive(false);
                    packButton.interactable = true;
                }
                else
                {
                    packPreviewImage.color = GlobalVariables.transparentColor;
                    downloadingObject.SetActive(false);
                    noInternetObject.SetActive(true);
                }
            });
        }
        else
        {
            packPreviewImage.color = GlobalVariables.transparentColor;
            downloadingObject.SetActive(false);
            noInternetObject.SetActive(true);
        }
    }

    #region UI Events
    public void PackWasClicked()
    {
        // Sends the id stored by the last Init that received a pack; the window checks it against
        // the catalog.
        choosePackWindow.PackWasClicked(targetPackId);
    }
    #endregion
}
