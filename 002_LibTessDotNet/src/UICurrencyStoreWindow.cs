/*
 * Store window with a coins tab and a chips tab, only one of them shown at a time as tracked by
 * showingCoins. Coins prices come from the store: the tab asks PurchasesManager to update the
 * store, then asks for product details, and its elements start downloading only when those arrive.
 * Chips elements start downloading at once. Each store handler unsubscribes itself after one call.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class UICurrencyStoreWindow : UIBaseWindow
{
	public List<UICoinsCurrencyStoreElement> CoinsCurrencyStoreElements;
	public List<UIChipsCurrencyStoreElement> ChipsCurrencyStoreElements;
    public Image CoinsButtonBackground;
    public Image ChipsButtonBackground;
    public Sprite ButtonNormSprite;
    public Sprite ButtonPressedSprite;
    /// <summary>
    /// True while the coins tab is shown; it starts true so the first Show opens coins.
    /// </summary>
    private bool showingCoins = true;

    public override void Show(Dictionary<string, object> parameters)
    {
        base.Show(parameters);
        // Flips the flag so that the guard in ShowCoins or ShowChips lets the call through, and
        // the window reopens the tab shown last: true becomes false, then ShowCoins sets it back
        // to true.
        if (showingCoins == true)
        {
            showingCoins = false;
            ShowCoins();
        }
        else
        {
            showingCoins = true;
            ShowChips();
        }
    }

    public void ShowCoins()
    {
        if (showingCoins == true)
            return;
        showingCoins = true;
        CoinsButtonBackground.sprite = ButtonPressedSprite;
        HideChips();
        // coins show downloading and make them download
        foreach (var item in CoinsCurrencyStoreElements)
        {
            item.ShowDownloading();
        }
        // call for update store to get actual prices:
        PurchasesManager.Instance.StoreUpdatedCallback += RetriveProducts;
        PurchasesManager.Instance.UpdateStore();
    }

    void RetriveProducts(bool storeUpdatedResult)
    {
        PurchasesManager.Instance.StoreUpdatedCallback -= RetriveProducts;
        AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnRetriveProductsFinised;
        AndroidInAppPurchaseManager.instance.retrieveProducDetails();
    }

    public void ShowChips()
    {
        if (showingCoins == false)
            return;
        HideCoins();
        showingCoins = false;
        ChipsButtonBackground.sprite = ButtonPressedSprite;
        foreach (var item in ChipsCurrencyStoreElements)
        {
            item.ShowDownloading();
            item.DownloadNeccessaryInfos();
        }
	}

	void HideCoins()
	{
        // A pending price update is for the coins tab only; showing it again asks anew.
        PurchasesManager.Instance.StoreUpdatedCallback -= RetriveProducts;
        AndroidInAppPurchaseManager.ActionRetrieveProducsFinished -= OnRetriveProductsFinised;
        CoinsButtonBackground.sprite = ButtonNormSprite;
        foreach (var item in CoinsCurrencyStoreElements)
		{
			item.Hide();
		}
	}

	void HideChips()
	{
        ChipsButtonBackground.sprite = ButtonNormSprite;
        foreach (var item in ChipsCurrencyStoreElements)
		{
			item.Hide();
		}
	}

    void OnRetriveProductsFinised(BillingResult result)
    {
        // The billing result is not checked; each element's download treats a missing product as a
        // failure.
        AndroidInAppPurchaseManager.ActionRetrieveProducsFinished -= OnRetriveProductsFinised;
        MakeCoinsDownload();
    }

    void MakeCoinsDownload()
    {
        foreach (var item in CoinsCurrencyStoreElements)
        {
            item.DownloadNeccessaryInfos();
        }
    }
	
}
