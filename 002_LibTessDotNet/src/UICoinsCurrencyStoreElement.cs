/*
 * Loads one coins pack offer and sells it through Google Play billing. The reward comes from the
 * Parse row at Index of "CoinsCosts", and the price text comes from the store inventory entry for
 * the pack's SKU. A missing product counts as a failed download. On a successful purchase the
 * reward is added to the user's coins and an analytics event is sent.
 */
using UnityEngine;
using System.Collections;
using Parse;
using System.Collections.Generic;
using System.Linq;

public class UICoinsCurrencyStoreElement : UICurrencyStoreElement
{
    private string SKU
    {
        get 
        { 
            // Index is zero-based while the suffix starts at 1, so Index 0 gives an SKU ending in
            // "coins01".
            return "com.solderex.jigsawpuzzlesonline.f2p.googleplay.coins0" + (Index + 1); 
        }
    }

    protected override IEnumerator DownloadNeccessaryInfosCoroutine()
    {
        var query = ParseObject.GetQuery("CoinsCosts");
        var task = query.FindAsync();
        while (!task.IsCompleted)
            yield return null;

        if (task.IsCanceled || task.IsFaulted)
        {
            DownloadFinished(false);
            yield break;
        }
        rewardAmount = int.Parse(task.Result.ToArray()[Index]["coinsValue"].ToString());
        // Cleared first, so a price from an earlier load cannot survive a missing product.
        price = null;
        // The inventory must already hold product details, which the store window retrieves before
        // it starts these downloads.
        GoogleProductTemplate product = AndroidInAppPurchaseManager.instance.inventory.GetProductDetails(this.SKU);
        if (product == null)
        {
            Debug.Log("product is null!");
        }
        else
        {
            Debug.Log("product price is " + product.price);
            price = product.price;
        }
        if (price == null)
            DownloadFinished(false);
        else
            DownloadFinished(true);
    }

    protected override void DownloadFinished(bool success)
    {
        base.DownloadFinished(success);
        if (success == true)
        {
            priceLabel.text = LocalizationManager.Instance.GetLocalizedString("lbl_currency_store_buy") + " " + price;
            nameLabel.text = LocalizationManager.Instance.GetLocalizedString("lbl_currency_store_coins_pack" + Index);
        }
    }

    public override void ElementWasClicked()
    {
        base.ElementWasClicked();
        PurchasesManager.Instance.BuyCoins(this.SKU, result =>
        {
            if (result == true)
            {
                UserData.Instance.CoinsCount += rewardAmount;
                AndroidGoogleAnalytics.instance.SendEvent("Purchases", "Currency", "Coins", rewardAmount);
            }
        });
    }
}
