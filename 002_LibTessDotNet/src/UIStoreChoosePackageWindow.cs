/*
 * Detail window for one store pack, opened with the pack under TargetPackParameterName. Show lists
 * the pack's puzzles through the catalog, with one placeholder item until they arrive. It also
 * starts a two-step price lookup: a store update, then a product-details request whose result
 * reveals the price or a no-internet marker. The active state of the loading and no-internet
 * objects doubles as the lookup state that BuyButtonClicked and OnDisable read. Buying is allowed
 * only after the puzzles are listed and a price is found; on success the pack is recorded as
 * bought and the puzzle chooser opens for it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIStoreChoosePackageWindow : UIBaseWindow
{
    /// <summary>
    /// Callers pass the ShortImagesPackInfo under this key; the purchase flow reuses the key to
    /// pass the pack id string.
    /// </summary>
    public const string TargetPackParameterName = "targetPack";

    [SerializeField] private UIItemsScroll storePackageItems;
    [SerializeField] private Text packagePriceLabel;
    [SerializeField] private Text packNameLabel;
    [SerializeField] private Text purchaseImprovementsLabel;
    [SerializeField] private Button choosePackageButton;
    [SerializeField] private GameObject priceLoadingGo;
    [SerializeField] private GameObject priceNoInternetGo;

    private ShortImagesPackInfo targetPack;

    private float storePackageItemsDefaultHeight;
    private RectTransform storagePackageItemsRectTransform;
    private bool puzzlesShown;

    void Awake()
    {
        storagePackageItemsRectTransform = storePackageItems.GetComponent<RectTransform>();
        // Height captured once at creation so every Show can restore the list to it.
        storePackageItemsDefaultHeight = storagePackageItemsRectTransform.rect.height;
    }

    public override void Show(Dictionary<string, object> parameters)
    {
        // A repeated Show while already shown returns here, so no second store callback is added.
        if (IsShown)
        {
            return;
        }

        base.Show(parameters);
        // Reset so buying stays blocked until the catalog callback lists puzzles.
        puzzlesShown = false;
        UIManager.Instance.ShowWindow(WindowType.BackPanel);
        UIManager.Instance.InitBackAction(BackAction);

        // The key is required: a missing entry makes the dictionary indexer throw, and a wrong
        // type leaves targetPack null.
        targetPack = parameters[TargetPackParameterName] as ShortImagesPackInfo;

        // A single placeholder slot is shown until the catalog answers.
        storePackageItems.InitCount(1);
        packagePriceLabel.gameObject.SetActive(false);
        priceNoInternetGo.SetActive(false);
        priceLoadingGo.SetActive(true);


        // Subscribed before UpdateStore so an immediate callback is not missed; OnStoreUpdated
        // unsubscribes itself.
        PurchasesManager.Instance.StoreUpdatedCallback += OnStoreUpdated;
        PurchasesManager.Instance.UpdateStore();
        
        packNameLabel.text = LocalizationManager.Instance.currentLocale.Equals("ru") ? targetPack.name_ru : targetPack.name_eng;
        
        Catalog.Instance.GetImagesPacksCatalog((ImagesPacksCatalog imagesPacks) =>
        {
            imagesPacks.GetPackById(targetPack.id, (ImagesPackInfo packInfo) =>
            {
                if (packInfo == null)
                {
                    // A list holding one null makes the single item show its no-internet state,
                    // and puzzlesShown stays false, so buying stays blocked.
                    storePackageItems.Init(new List<object>{null});
                }
                else
                {
                    // The slot count is set to the number of cached images before the items are
                    // filled.
                    storePackageItems.InitCount(packInfo.images.CachedElements.Count);
                    storePackageItems.Init(new List<ImageInfo>(packInfo.images.CachedElements.Values));
                    puzzlesShown = true;
                }
            });
        });
        // Runs right away, not after the catalog answers, restoring the height captured in Awake.
        storagePackageItemsRectTransform.sizeDelta = new Vector2(storagePackageItemsRectTransform.sizeDelta.x, storePackageItemsDefaultHeight);

        if (!UserData.Instance.Vip)
        {
            purchaseImprovementsLabel.text =
                LocalizationManager.Instance.GetLocalizedString("lbl_store_vip") + "\n" +
                LocalizationManager.Instance.GetLocalizedString("lbl_store_no_ads");
        }
        else
        {
            purchaseImprovementsLabel.text = string.Empty;
        }
    }

    /// <summary>
    /// First step of the price lookup. It runs whatever the update result is and chains into the
    /// product-details request.
    /// </summary>
    private void OnStoreUpdated(bool storeUpdatedResult)
    {
        PurchasesManager.Instance.StoreUpdatedCallback -= OnStoreUpdated;
        AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnRetriveProductsFinised;
        AndroidInAppPurchaseManager.instance.retrieveProducDetails();
    }

    private void OnRetriveProductsFinised(BillingResult result)
    {
        AndroidInAppPurchaseManager.ActionRetrieveProducsFinished -= OnRetriveProductsFinised;
        // Hiding the loading marker ends the lookup, so BuyButtonClicked no longer returns early
        // on it.
        priceLoadingGo.SetActive(false);
        if (result.isSuccess)
        {
            GoogleProductTemplate product =
                AndroidInAppPurchaseManager.instance.inventory.GetProductDetails(
                    "com.solderex.jigsawpuzzlesonline.f2p.googleplay." + targetPack.id.ToLower());
            if (product != null)
            {
                packagePriceLabel.gameObject.SetActive(true);
                packagePriceLabel.text = product.price;
            }
            else
            {
                priceNoInternetGo.SetActive(true);
            }
        }
        else
        {
            priceNoInternetGo.SetActive(true);
        }
    }

    void OnDisable()
    {
        // An active loading marker means the details request may still be pending, so its handler
        // is removed.
        if (priceLoadingGo.activeSelf)
        {
            AndroidInAppPurchaseManager.ActionRetrieveProducsFinished -= OnRetriveProductsFinised;
        }
    }

    private void BackAction()
    {
        Hide();
        UIManager.Instance.ShowWindow(WindowType.StoreWindow);
    }

    public void BuyButtonClicked()
    {
        // The guards run in order: puzzles not listed, price still loading, then price
        // unavailable, which shows the no-internet error.
        if (!puzzlesShown)
        {
            return;
        }

        if (priceLoadingGo.activeSelf)
        {
            return;
        }

        if (priceNoInternetGo.activeSelf)
        {
            UIManager.Instance.ShowWindow(WindowType.ErrorWindow, new Dictionary<string, object>
            {
                {
                    "body",
                    LocalizationManager.Instance.GetLocalizedString("lbl_no_internet_body")
                },
                {
                    "header",
                    LocalizationManager.Instance.GetLocalizedString("lbl_no_internet_header")
                }
            });
            return;
        }
        
        // On success the id is sent to analytics and added to bought packs, the window hides, and
        // the puzzle window opens for this pack id; a false result does nothing.
        PurchasesManager.Instance.BuyPack(targetPack.id, (bool result) =>
        {
            if (result)
            {
                AndroidGoogleAnalytics.instance.SendEvent(
                    "Purchases",
                    "Packs",
                    targetPack.id);
				
				UserData.Instance.BoughtPacksManager.Add(targetPack.id);
                
                Hide();
                UIChoosePackWindow.CurrentPackId = targetPack.id;
                // A simulated pointer click on the pack chooser button, made after CurrentPackId
                // is set.
                choosePackageButton.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
				UIManager.Instance.ShowWindow(WindowType.ChoosePuzzleWindow, new Dictionary<string, object>{{TargetPackParameterName, targetPack.id}});
            }
        });
    }
}
