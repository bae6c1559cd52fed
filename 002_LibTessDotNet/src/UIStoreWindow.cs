/*
 * Store window listing packs that can be bought. It refreshes through UpdateData, which is also
 * subscribed to the catalog's VersionUpdated event while the window is enabled. UpdateData shows
 * one placeholder, then asks the catalog for buyable packs. A non-empty list fills the scroll; an
 * empty one hides it and shows the all-bought label if any pack is owned, or the no-internet icon
 * if none is.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIStoreWindow : UIBaseWindow
{
    [SerializeField]
    private UIItemsScroll storeItemsScroll;
    [SerializeField]
    private GameObject packsBoughtLabel;
    [SerializeField]
    private GameObject leaveFeedbackButton;
    [SerializeField]
    private GameObject noInternetIcon;

    private void Awake()
    {
        leaveFeedbackButton.SetActive(true);
    }

    private void OnEnable()
    {
        Catalog.Instance.VersionUpdated += UpdateData;
    }

    private void OnDisable()
    {
        // Unsubscribing is skipped when no catalog instance exists, so Instance is not touched.
        if (!Catalog.InstanceIsNull)
        {
            Catalog.Instance.VersionUpdated -= UpdateData;
        }
    }

    public override void UpdateData()
    {
        base.UpdateData();

        packsBoughtLabel.SetActive(false);
        noInternetIcon.SetActive(false);
        storeItemsScroll.InitCount(1);
        Catalog.Instance.GetPackInfosCanBeBought((List<ShortImagesPackInfo> imagesPacksCatalog) =>
        {
            if (imagesPacksCatalog.Count == 0)
            {
                storeItemsScroll.HideElements();
                if (UserData.Instance.BoughtPacksManager.Count() != 0)
                {
                    packsBoughtLabel.SetActive(true);
                }
                else
                {
                    noInternetIcon.SetActive(true);
                }
            }
            else
            {
                storeItemsScroll.Init(imagesPacksCatalog);
            }
        });
    }

    public void ScrollStoreItemClicked(ShortImagesPackInfo info)
    {
        // Called by each UIScrollStoreItem; passes the pack info itself under the detail window's
        // key.
        UIManager.Instance.ShowWindow(WindowType.StoreChoosePackageWindow, new Dictionary<string, object>{{UIStoreChoosePackageWindow.TargetPackParameterName, info}});
    }

    public void OnLeaveFeedbackButton_Clicked()
    {
        Application.OpenURL("market://details?id=com.solderex.jigsawpuzzlesonline");
    }
}
