/*
 * Loads one chips pack offer and sells it. A coroutine reads every row of the Parse class
 * "ChipsCosts", takes the row at Index for the reward and the price, and reports success or
 * failure to DownloadFinished, which fills the labels. A click buys chips through
 * PurchasesManager; on success it refreshes the profile window and sends an analytics event.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;
using Parse;
using System.Collections;
using System;
using System.Linq;

public class UIChipsCurrencyStoreElement : UICurrencyStoreElement
{
    protected override IEnumerator DownloadNeccessaryInfosCoroutine()
    {
        var query = ParseObject.GetQuery("ChipsCosts");
        var task = query.FindAsync();
        // Polls the Parse task once per frame, since the coroutine cannot await it.
        while (!task.IsCompleted)
            yield return null;

        if (task.IsCanceled || task.IsFaulted)
        {
            DownloadFinished(false);
            yield break;
        }
        rewardAmount = int.Parse(task.Result.ToArray()[Index]["chipsValue"].ToString());
        price = task.Result.ToArray()[Index]["cost"].ToString();
        DownloadFinished(true);
    }

    protected override void DownloadFinished(bool success)
    {
        base.DownloadFinished(success);
        if (success == true)
        {
            priceLabel.text = LocalizationManager.Instance.GetLocalizedString("lbl_currency_store_buy") + " " + price;
            nameLabel.text = LocalizationManager.Instance.GetLocalizedString("lbl_currency_store_chips_pack" + Index);
        }
    }

    public override void ElementWasClicked()
    {
        base.ElementWasClicked();
        // The price text is parsed back to an int here, so the "cost" column must hold a whole
        // number.
        PurchasesManager.Instance.BuyChips(int.Parse(price), rewardAmount, res => 
            {
                if (res == true)
                {
                    UIManager.Instance.UpdateDataOnWindow(WindowType.ProfileWindow);
                    AndroidGoogleAnalytics.instance.SendEvent("Purchases", "Currency", "Chips", rewardAmount);
                }
            });
    }
}
