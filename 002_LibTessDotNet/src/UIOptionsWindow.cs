/*
 * Options window that shows the settings held in UserData and writes changes back to it. Each
 * handler changes one setting and then calls UpdateData, which redraws the flag, version text,
 * on/off button pairs and sliders from UserData. Background choice goes through UIManager, and
 * purchase restore goes through the in-app purchase manager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIOptionsWindow : UIBaseWindow
{
    [SerializeField]
    private Image languageImage;
	[SerializeField]
	private Sprite engLanguageFlag;
	[SerializeField]
	private Sprite ruLanguageFlag;

	[SerializeField]
	private GameObject soundOnButton;
	[SerializeField]
	private GameObject soundOffButton;
	[SerializeField]
	private GameObject musicOnButton;
	[SerializeField]
	private GameObject musicOffButton;
	[SerializeField]
	private GameObject notificationsOnButton;
	[SerializeField]
	private GameObject notificationsOffButton;

    [SerializeField]
	private Slider soundSlider;
	[SerializeField]
	private Slider musicSlider;

	[SerializeField]
    private List<Image> backgroundImgs;

    [SerializeField]
    private Text versionLabel;

    [SerializeField]
    private Toggle fullScreenToggle;
    [SerializeField]
    private Text fullScreenLabel;

    /// <summary>
    /// The full-screen controls are hidden on start, and nothing in this class shows them again.
    /// </summary>
    private void Awake()
    {
        fullScreenLabel.gameObject.SetActive(false);
        fullScreenToggle.gameObject.SetActive(false);
    }

	#region BUTTON CLICKS
    public void ChangeLocale()
    {
        LocalizationManager.Instance.ChangeLocale();
        UpdateData();
    }
	#endregion

	#region VISIBILITY METHODS
	public override void Show()
	{
        base.Show();
        // Fills the thumbnails by index from UIManager.possibleBackgrounds, which must hold at
        // least as many sprites as backgroundImgs has images.
        for (int i = 0; i < backgroundImgs.Count; i++)
        {
            backgroundImgs[i].sprite = UIManager.Instance.possibleBackgrounds[i];
        }
        HighlightSelectedBackground();
	}
	#endregion

	#region REALISATION OF CONTRACT METHODS
    public override void UpdateData()
    {
        base.UpdateData();
        // Any locale other than "en" shows the Russian flag.
        languageImage.sprite = LocalizationManager.Instance.currentLocale.Equals("en") ? engLanguageFlag : ruLanguageFlag;
		versionLabel.text = LocalizationManager.Instance.GetLocalizedString("lbl_version") + " 1.0";
		// Each setting has an on and an off button, and exactly one of each pair is active.
		soundOnButton.SetActive(!UserData.Instance.IsMuteSound);
		soundOffButton.SetActive(UserData.Instance.IsMuteSound);
		musicOnButton.SetActive(!UserData.Instance.IsMuteMusic);
		musicOffButton.SetActive(UserData.Instance.IsMuteMusic);
		notificationsOnButton.SetActive(UserData.Instance.UseNotifications);
		notificationsOffButton.SetActive(!UserData.Instance.UseNotifications);
		soundSlider.value = UserData.Instance.SoundVolume;
		musicSlider.value = UserData.Instance.MusicVolume;
    }
	#endregion

	#region SLIDER METHODS
    /// <summary>
    /// The slider's float is truncated to an int, so 73.9 is stored as 73, and UpdateData then sets
    /// the slider back to the stored whole number.
    /// </summary>
    public void ChangeSoundValue(float val)
    {
        UserData.Instance.SoundVolume = (int)val;
        UpdateData();
    }

    public void ChangeMusicValue(float val)
    {
        UserData.Instance.MusicVolume = (int)val;
		UpdateData();
    }

    public void ChangeNotificationsState(bool val)
    {
        UserData.Instance.UseNotifications = val;
        UpdateData();
    }
	#endregion

	#region BACKGROUND METHODS
    public void ChangeBackground(Image image)
    {
        UIManager.Instance.SelectedBackground = image.sprite;
        HighlightSelectedBackground();
    }

    /// <summary>
    /// Each child under a thumbnail is active only when that thumbnail's sprite equals
    /// UIManager.SelectedBackground.
    /// </summary>
    private void HighlightSelectedBackground()
    {
        foreach (var bkgImg in backgroundImgs)
        {
            foreach (Transform obj in bkgImg.transform)
            {
                obj.gameObject.SetActive(bkgImg.sprite.Equals(UIManager.Instance.SelectedBackground));
            }
        }
    }    
	#endregion

    #region RESTORE
    public void OnRestorePurchasesButton_Clicked()
    {
        UIManager.Instance.ShowWindow(WindowType.LoadingWindow);
        // The product query starts only in the achievement-sync callback, and the handler is
        // subscribed just before the request so it catches that answer.
        AchievementsManager.Instance.SyncAchievementsWithGooglePlus(true, delegate
        {
            AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnRetriveProductsFinised;
            AndroidInAppPurchaseManager.instance.retrieveProducDetails();  
        });
    }
    private void OnRetriveProductsFinised(BillingResult result)
    {
        // Unsubscribes at once, so each restore click handles only one result.
        AndroidInAppPurchaseManager.ActionRetrieveProducsFinished -= OnRetriveProductsFinised;
        UIManager.Instance.HideWindow(WindowType.LoadingWindow);
        // The bought-pack list is cleared before the result is checked, so a failed restore leaves
        // it empty.
        UserData.Instance.BoughtPacksManager.Clear();
        if (result.isSuccess)
        {
            foreach (GooglePurchaseTemplate tpl in AndroidInAppPurchaseManager.instance.inventory.purchases)
            {
                if (tpl.state == GooglePurchaseState.PURCHASED)
                {
                    // Only PURCHASED items are kept, stored as the SKU with its fixed prefix
                    // removed.
                    UserData.Instance.BoughtPacksManager.Add(tpl.SKU.Replace("com.solderex.jigsawpuzzlesonline.f2p.googleplay.", string.Empty));
                }
            }
            UIManager.Instance.ShowWindow(WindowType.ErrorWindow, new Dictionary<string, object> { { "body", LocalizationManager.Instance.GetLocalizedString("lbl_alert_purchases_restored_body") }, { "header", LocalizationManager.Instance.GetLocalizedString("lbl_alert_purchases_restored_header") } });
        }
        else
        {
            UIManager.Instance.ShowWindow(WindowType.ErrorWindow, new Dictionary<string, object> { { "body", LocalizationManager.Instance.GetLocalizedString("lbl_no_internet_body") }, { "header", LocalizationManager.Instance.GetLocalizedString("lbl_no_internet_header") } });
        }
    }
    #endregion
}
