/*
 * Store list entry for a pack that can be bought. InitDownloading hides and disables the button
 * and shows a downloading indicator. Init keeps the pack info and requests its preview. When a
 * texture arrives it reveals the button, picks one ribbon and label, and shows the localized name
 * and image; a null texture or a non-pack argument shows the no-internet indicator instead. A
 * click forwards the stored pack to the owning UIStoreWindow, which opens the pack's detail
 * window.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIScrollStoreItem : UIScrollItem
{
    [SerializeField] private GameObject popularTape;
    [SerializeField] private GameObject newTape;
    [SerializeField] private GameObject discoutTape;
    [SerializeField] private Text tapeLabel;
    [SerializeField] private RawImage packImage;
    [SerializeField] private Button packButton;
    [SerializeField] private Text packNameLabel;
    [SerializeField] private GameObject downloadingObject;
    [SerializeField] private GameObject noInternetObject;
    [SerializeField] private CanvasGroup buttonGroup;
    [SerializeField] private UIStoreWindow storeWindow;

    /// <summary>
    /// Kept for OnPackClicked; null if Init received something other than a pack info.
    /// </summary>
    private ShortImagesPackInfo targetShortImagesPackInfo;

    public override void InitDownloading()
    {
        base.InitDownloading();
        // Alpha 0 hides the whole button group, and the button is also made non-interactable until
        // a preview loads.
        buttonGroup.alpha = 0f;
        packButton.interactable = false;
        downloadingObject.SetActive(true);
        noInternetObject.SetActive(false);
    }
    
    public override void Init(object initingObject)
    {
        ShortImagesPackInfo shortImagePackInfo = initingObject as ShortImagesPackInfo;
        targetShortImagesPackInfo = shortImagePackInfo;
        if (shortImagePackInfo != null)
        {
            shortImagePackInfo.GetPreviewImage((Texture2D texture) =>
            {
                if (texture != null)
                {
                    buttonGroup.alpha = 1f;
                    packButton.interactable = true;
                    downloadingObject.SetActive(false);
                    noInternetObject.SetActive(false);
                    // Ribbons are exclusive and checked in the order new, popular, discount, so a
                    // pack that is both new and discounted shows only the new ribbon.
                    if (shortImagePackInfo.isNew)
                    {
                        popularTape.SetActive(false);
                        newTape.SetActive(true);
                        discoutTape.SetActive(false);
                        tapeLabel.text =
                            LocalizationManager.Instance.GetLocalizedString("lbl_store_new");
                    }
                    else if (shortImagePackInfo.isPopular)
                    {
                        popularTape.SetActive(true);
                        newTape.SetActive(false);
                        discoutTape.SetActive(false);
                        tapeLabel.text = LocalizationManager.Instance.GetLocalizedString(
                            "lbl_store_popular");
                    }
                    else if (!shortImagePackInfo.discountPercent.Equals(0f))
                    {
                        popularTape.SetActive(false);
                        newTape.SetActive(false);
                        discoutTape.SetActive(true);
                        // discountPercent is a fraction: 0.25 becomes 25 after multiplying by 100,
                        // so the label reads the sale text, a space, then 25.
                        tapeLabel.text =
                            LocalizationManager.Instance.GetLocalizedString(
                                "lbl_store_sale") + " " + shortImagePackInfo.discountPercent * 100f;
                    }
                    else
                    {
                        popularTape.SetActive(false);
                        newTape.SetActive(false);
                        discoutTape.SetActive(false);
                        tapeLabel.text = string.Empty;
                    }

                    // The Russian locale uses name_ru; every other locale uses name_eng.
                    packNameLabel.text = LocalizationManager.Instance.currentLocale.Equals("ru") ? shortImagePackInfo.name_ru : shortImagePackInfo.name_eng;
                    packImage.texture = texture;
                }
                else
                {
                    // The button group and button are left untouched, so after InitDownloading the
                    // pack stays hidden and unclickable.
                    downloadingObject.SetActive(false);
                    noInternetObject.SetActive(true);
                }
            });
        }
        else
        {
            downloadingObject.SetActive(false);
            noInternetObject.SetActive(true);
        }
    }

    public void OnPackClicked()
    {
        // Passes whatever Init stored, which can be null.
        storeWindow.ScrollStoreItemClicked(targetShortImagesPackInfo);
    }
}
