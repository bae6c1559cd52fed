/*
 * Renders one achievement row and handles claiming its reward. Init fills the name, reward,
 * progress, status sprite and claim button from an Achievement and keeps that Achievement for the
 * claim handler. The claim handler claims it, updates UserData and refreshes the achievements
 * window and the main menu panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIScrollAchievementItem : UIScrollItem
{
    [SerializeField]
    private Text achievementNameLabel;
    [SerializeField]
    private Text rewardPointsLabel;
    [SerializeField]
    private Text progressLabel;
    [SerializeField]
    private Image statusImage;
    [SerializeField]
    private Sprite achievementCompletedSprite;
    [SerializeField]
    private Sprite achievementNotCompletedSprite;
    [SerializeField]
    private GameObject claimButton;
    private Achievement targetAchievement;

    #region Methods
    public override void Init(object initingObject)
    {
        // A direct cast, so the item must be given an Achievement.
        Achievement currentAchievement = (Achievement)initingObject;
        targetAchievement = currentAchievement;
        // The achievement type's name is used as the localization key.
        achievementNameLabel.text = IWSingletonMonoBehaviourAuto<LocalizationManager>.Instance.GetLocalizedString(currentAchievement.Type.ToString());
        rewardPointsLabel.text = currentAchievement.RewardPoints.ToString();
        // The label width grows by 24 units for each character of the reward text, and its height
        // is kept. For example, a reward of 150 has 3 characters and gives a width of 72.
        rewardPointsLabel.GetComponent<RectTransform>().sizeDelta = new Vector2(rewardPointsLabel.text.Length * 24, rewardPointsLabel.GetComponent<RectTransform>().sizeDelta.y);
        // Progress such as 3/10 is shown only for tracked achievements that are not yet completed.
        if (currentAchievement.ShowProgress && !currentAchievement.IsCompleted)
        {
            progressLabel.gameObject.SetActive(true);
            progressLabel.text = currentAchievement.CurrentPoints + "/" + currentAchievement.TargetPoints;
        }
        else
        {
            progressLabel.gameObject.SetActive(false);
        }

        // Claim is offered only for completed achievements that have not yet been claimed.
        claimButton.SetActive(currentAchievement.IsCompleted && !currentAchievement.Claimed);
        statusImage.sprite = currentAchievement.IsCompleted ? achievementCompletedSprite : achievementNotCompletedSprite;
        // Resizes the image so each status sprite shows at its own size.
        statusImage.SetNativeSize();
    }
    #endregion

    #region UI events
    public void OnClaimButton_Clicked()
    {
        IWSingletonMonoBehaviour<AudioManager>.Instance.PlaySound("trophie_earned", 0f);
        IWSingletonMonoBehaviour<AchievementsManager>.Instance.ClaimAchievement(targetAchievement);
        IWSingletonMonoBehaviourAuto<UserData>.Instance.UpdateAchievements();
        claimButton.SetActive(false);
        // The achievements window is refreshed so its points total follows the claim; the main
        // menu panel is refreshed as well.
        IWSingletonMonoBehaviour<UIManager>.Instance.UpdateDataOnWindow(WindowType.AchievementsWindow);
        IWSingletonMonoBehaviour<UIManager>.Instance.UpdateDataOnWindow(WindowType.MainMenuPanel);
    }
    #endregion
}
