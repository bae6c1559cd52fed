/*
 * Shows the achievement list and the total achievement points, and lets the player sync
 * achievements with the external games service. Show fills the scroll from AchievementsManager.
 * The sync button puts up the loading window and waits for the sync callback. On success it opens
 * the service's achievements UI and refreshes the list and points; on failure it shows a localized
 * no-internet error.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIAchievementsWindow : UIBaseWindow
{
    [SerializeField]
    UIItemsScroll achievementItemsScroll;
    [SerializeField]
    UnityEngine.UI.Text totalAchievementPointsLabel;
    [SerializeField]
    GameObject googlePlayButton;

    private void Awake()
    {
        // The sync button is switched on each time this component wakes.
        googlePlayButton.SetActive(true);
    }

    #region Base methods
    public override void Show()
    {
        base.Show();
        achievementItemsScroll.Init(IWSingletonMonoBehaviour<AchievementsManager>.Instance.Achievements);
    }
    #endregion

    #region UI events
    public void GooglePlayButtonClicked()
    {
        IWSingletonMonoBehaviour<UIManager>.Instance.ShowWindow(WindowType.LoadingWindow);
        // The loading window stays up until this callback runs, and it is hidden before either
        // branch.
        IWSingletonMonoBehaviour<AchievementsManager>.Instance.SyncAchievementsWithGooglePlus(true, delegate (bool result)
        {
            IWSingletonMonoBehaviour<UIManager>.Instance.HideWindow(WindowType.LoadingWindow);
            if (result)
            {
                SA_Singleton<GooglePlayManager>.instance.showAchievementsUI();
                achievementItemsScroll.Init(IWSingletonMonoBehaviour<AchievementsManager>.Instance.Achievements);
                UpdateData();
            }
            else
            {
                IWSingletonMonoBehaviour<UIManager>.Instance.ShowWindow(WindowType.ErrorWindow, new Dictionary<string, object> {
                    {"body",IWSingletonMonoBehaviourAuto<LocalizationManager>.Instance.GetLocalizedString("lbl_no_internet_body")},
                    {"header",IWSingletonMonoBehaviourAuto<LocalizationManager>.Instance.GetLocalizedString("lbl_no_internet_header")}
                });
            }
        });
    }
    #endregion

    /// <summary>
    /// Refreshes only the points label; the scroll is refilled separately in Show and after a
    /// successful sync.
    /// </summary>
    public override void UpdateData()
    {
        base.UpdateData();
        totalAchievementPointsLabel.text = IWSingletonMonoBehaviour<AchievementsManager>.Instance.GetAchievementPoints().ToString();
    }
}
