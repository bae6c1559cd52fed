/*
 * Routes in-app purchases through the Android billing plugin and reports each outcome to the
 * caller. Start hooks the billing events. UpdateSKUs runs at start and again on every catalog
 * version update; it registers an SKU for each image pack, then loads the store. BuyPack and
 * BuyCoins store one pending callback and start a purchase. A purchased coin SKU is consumed
 * first. The callback fires only after consumption and after the coin count is recorded in Parse;
 * other SKUs report success at once. BuyChips spends local coins behind a confirmation window
 * without the store. Only one callback is held, so a new purchase replaces any pending one.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class PurchasesManager : IWSingletonMonoBehaviour<PurchasesManager>
{
    public const string PACK_SKU_PREFIX = "com.solderex.jigsawpuzzlesonline.f2p.googleplay.";
    /// <summary>
    /// OnProductConsumed strips this prefix and parses the rest as an int, for example an SKU
    /// ending in coins0100 leaves 100; a non-numeric remainder makes int.Parse throw.
    /// </summary>
    public const string COINS_SKU_PREFIX = PACK_SKU_PREFIX + "coins0";

    /// <summary>
    /// Raised with the billing setup's success flag each time the store finishes loading.
    /// </summary>
    public event System.Action<bool> StoreUpdatedCallback;

    // Action which should be called after the purchase finish
    private System.Action<bool> afterPurchaseAction;

    // Use this for initialization
    void Start()
    {
        AndroidInAppPurchaseManager.ActionProductPurchased += OnProductPurchased;
        AndroidInAppPurchaseManager.ActionProductConsumed += OnProductConsumed;
        AndroidInAppPurchaseManager.ActionBillingSetupFinished += OnStoreUpdated;

        Catalog.Instance.VersionUpdated += UpdateSKUs;

        UpdateSKUs();
    }

    private void UpdateSKUs()
    {
        Catalog.Instance.GetImagesPacksCatalog((imagesPack) =>
                                               {
                                                   // Pack ids are lowercased to build SKUs, matching
                                                   // GetSKUForPack. loadStore runs once, when the loop
                                                   // reaches the last element; with no packs it is
                                                   // never called.
                                                   foreach(var pack in imagesPack.packs_short.CachedElements.Values)
                                                   {
                                                       AndroidInAppPurchaseManager.instance.addProduct(PACK_SKU_PREFIX + pack.id.ToLower());

                                                       if(pack == imagesPack.packs_short.CachedElements.Values.Last())
                                                       {
                                                           AndroidInAppPurchaseManager.instance.loadStore();
                                                       }
                                                   }
                                               });
    }

    private void OnProductPurchased(BillingResult result)
    {
        Debug.Log("Product purchased " + result);

        // On failure the pending callback receives false, and the field is left as it is.
        if(result.isSuccess)
        {
            OnProcessingPurchasedProduct (result.purchase);
        }
        else
        {
            if(afterPurchaseAction != null)
            {
                afterPurchaseAction(false);
            }
        }
    }

    private void OnProcessingPurchasedProduct (GooglePurchaseTemplate purchase)
    {
        Debug.Log ("Processing purchased product");

        // Coin packs are consumed so they can be bought again; their callback is deferred to
        // OnProductConsumed.
        if(purchase.SKU.StartsWith(COINS_SKU_PREFIX))
        {
            // Consuming coins packages
            AndroidInAppPurchaseManager.instance.consume (purchase.SKU);
        }
        else
        {
            if(afterPurchaseAction != null)
            {
                afterPurchaseAction(true);
                afterPurchaseAction = null;
            }
        }
    }

    private void OnProductConsumed(BillingResult result)
    {
        // The date and the count parsed from the SKU are saved before the callback gets the
        // consume result.
        ParseManager.Instance.UpdateParameters(new Dictionary<string, object>() {
            {ParseManager.LAST_COINS_PURCHASE_DATE_PARAMETER_NAME, System.DateTime.Now.ToString()},
            {ParseManager.LAST_COINS_PURCHASE_COUNT_PARAMETER_NAME, int.Parse(result.purchase.SKU.Replace(COINS_SKU_PREFIX, string.Empty))}
        });

        if(afterPurchaseAction != null)
        {
            afterPurchaseAction(result.isSuccess);
            afterPurchaseAction = null;
        }
    }

    public void BuyPack(string packId, System.Action<bool> afterPurchaseAction = null)
    {
        // Replaces any callback still waiting from an earlier purchase.
        this.afterPurchaseAction = afterPurchaseAction;

        AndroidInAppPurchaseManager.instance.purchase(GetSKUForPack(packId));
    }

    public void BuyCoins(string sku, System.Action<bool> afterPurchaseAction = null)
    {
        Debug.Log("Buy coins called");

        this.afterPurchaseAction = afterPurchaseAction;

        AndroidInAppPurchaseManager.instance.purchase(sku);
    }

    public void BuyChips(int price, int reward, System.Action<bool> afterPurchaseAction = null)
    {
        // With 80 coins and a price of 50 the confirm window opens. Coins move only when OK is
        // pressed, and in this code the callback runs only from that OK action.
        if(UserData.Instance.CoinsCount >= price)
        {
            UIManager.Instance.ShowWindow(WindowType.ConfirmWindow, new Dictionary<string, object>()
                {
                    {"body", string.Format(LocalizationManager.Instance.GetLocalizedString("lbl_confirm_buy_chips_body"), reward, price)},
                    {"header", LocalizationManager.Instance.GetLocalizedString("lbl_confirm_buy_chips_header")},
                    {"okAction", new System.Action(() =>
                        {
                            UserData.Instance.CoinsCount -= price;
                            UserData.Instance.ChipsCount += reward;

                            ParseManager.Instance.UpdateParameters(new Dictionary<string, object>() {
                                {ParseManager.LAST_CHIPS_PURCHASE_DATE_PARAMETER_NAME, System.DateTime.Now.ToString()},
                                {ParseManager.LAST_CHIPS_PURCHASE_COUNT_PARAMETER_NAME, reward}
                            });

                            if(afterPurchaseAction != null)
                            {
                                afterPurchaseAction(true);
                            }
                        })},
                    {"okButtonLabel", LocalizationManager.Instance.GetLocalizedString("lbl_confirm_buy_chips_buy")}
                });
        }
        else
        {
            // When coins are short, an error window is shown and the callback gets false
            // immediately.
            UIManager.Instance.ShowWindow(WindowType.ErrorWindow, new Dictionary<string, object>()
                {
                    {"header", LocalizationManager.Instance.GetLocalizedString("lbl_error_not_enough_coins_header")},
                    {"body", LocalizationManager.Instance.GetLocalizedString("lbl_error_not_enough_coins_body")}
                });

            if(afterPurchaseAction != null)
            {
                afterPurchaseAction(false);
            }
        }
    }

    // Getting SKU for pack
    private string GetSKUForPack(string packId)
    {
        // Uses the same lowercase mapping as UpdateSKUs, so the id matches a registered product.
        return PACK_SKU_PREFIX + packId.ToLower();
    }

    /// <summary>
    /// Reloads the store with the products already added, without re-reading the catalog.
    /// </summary>
    public void UpdateStore()
    {
        AndroidInAppPurchaseManager.instance.loadStore();
    }

    private void OnStoreUpdated(BillingResult rez)
    {
        if(StoreUpdatedCallback != null)
        {
            StoreUpdatedCallback(rez.isSuccess);
        }
    }
}
