/*
 * Profile window that shows the player's stats from UserData and a free-chips reward with a
 * ten-minute cooldown. While enabled, it redraws itself whenever chips, coins or experience
 * change. While the reward is unavailable, a once-per-second coroutine updates a countdown label
 * and a progress bar. Once 600 seconds have passed since the last claim, it switches to the claim
 * button and refreshes the secondary panel.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Net.NetworkInformation;
using System;
using System.Collections.Generic;
using System.Linq;

public class UIProfileWindow : UIBaseWindow
{
    /// <summary>
    /// Full width of the cooldown bar; MIN_PROGRESS_WIDTH keeps the bar from shrinking below 45
    /// early in the cooldown.
    /// </summary>
    private const float DEFAULT_PROGRESS_WIDTH = 484.0f;
    private const float MIN_PROGRESS_WIDTH = 45f;

    public Text nicknameLabel;
    public Text experienceLabel;

    public Text coinsLabel;
    public Text chipsLabel;

    public Text winsAmountLabel;
    public Text gamesAmountLabel;
    public Text winsPercentageLabel;

    public GameObject getFreeChips;
    public Text freeChipsAmountLabel;

    public Text getFreeChipsCooldownLabel;

    public RectTransform getFreeChipsProgress;
    public GameObject getFreeChipsProgressGo;

    /// <summary>
    /// True while the countdown coroutine should keep running; it also stops UpdateFreeChips from
    /// starting a second copy.
    /// </summary>
    private bool updatingFreeChips;

    private void OnEnable()
    {
        UserData.Instance.chipsCountChangedEvent += UpdateData;
        UserData.Instance.coinCountChangedEvent += UpdateData;
        UserData.Instance.expChangedEvent += UpdateData;
    }

    private void OnDisable()
    {
        if(!UserData.InstanceIsNull)
        {
            UserData.Instance.chipsCountChangedEvent -= UpdateData;
            UserData.Instance.coinCountChangedEvent -= UpdateData;
            UserData.Instance.expChangedEvent -= UpdateData;
        }
    }

    public override void UpdateData()
    {
        base.UpdateData();
        nicknameLabel.text = UserData.Instance.NickName;
        experienceLabel.text = (AchievementsManager.Instance.GetAchievementPoints() + (UserData.Instance.ExperienceAmount)).ToString();
        coinsLabel.text = UserData.Instance.CoinsCount.ToString();
        chipsLabel.text = UserData.Instance.ChipsCount.ToString();
        winsAmountLabel.text = UserData.Instance.WinsAmount.ToString();
        gamesAmountLabel.text = UserData.Instance.GamesAmount.ToString();
        // Zero games shows 0%; otherwise the ratio is truncated, so 7 wins in 9 games shows (77%).
        winsPercentageLabel.text = "(" + (UserData.Instance.GamesAmount.Equals(0) ? 0 : (int)((float)UserData.Instance.WinsAmount / (float)UserData.Instance.GamesAmount * 100)) + "%)";
        UpdateFreeChips();
    }

    private void UpdateFreeChips()
    {
        var gotChips = (DateTime.Now - UserData.Instance.GotFreeChipsLastTime).TotalSeconds >= 600;
        if (gotChips)
        {
            getFreeChipsProgressGo.SetActive(false);
            getFreeChipsCooldownLabel.gameObject.SetActive(false);
            getFreeChips.SetActive(true);
            freeChipsAmountLabel.gameObject.SetActive(true);
            // VIP players get 500 chips and others 100, the same amounts
            // OnButtonGetFreeChips_Clicked grants.
            freeChipsAmountLabel.text = (UserData.Instance.Vip ? 500 : 100).ToString();
        }
        else
        {
            getFreeChipsProgressGo.SetActive(true);
            getFreeChipsCooldownLabel.gameObject.SetActive(true);
            getFreeChips.SetActive(false);
            freeChipsAmountLabel.gameObject.SetActive(false);
            if (!updatingFreeChips)
            {
                updatingFreeChips = true;
                StartCoroutine(UpdatingFreeChips());
            }
        }
    }

    private IEnumerator UpdatingFreeChips()
    {
        while (updatingFreeChips)
        {
            // Negative while the cooldown runs. For example, 125 seconds after a claim gives -475,
            // which is 475 seconds left, shown as "07:55". The bar is then 1 - 475/600 ≈ 0.21 of
            // 484, about 101 wide.
            var secondsDifference = (int)(DateTime.Now - UserData.Instance.GotFreeChipsLastTime).TotalSeconds - 600;
            if (secondsDifference <= 0)
            {
                secondsDifference = Mathf.Abs(secondsDifference);
                var minutesDifference = secondsDifference / 60;
                var targetText = string.Empty;
                if (minutesDifference < 10)
                {
                    targetText += "0";
                }
                targetText = targetText + minutesDifference + ":";
                if(secondsDifference % 60 < 10)
                {
                    targetText += "0";
                }
                targetText += (secondsDifference % 60);
                getFreeChipsCooldownLabel.text = targetText;
                var progressValue = 1f - (float)secondsDifference / 600f;
                getFreeChipsProgress.sizeDelta = new Vector2(Mathf.Max(progressValue * DEFAULT_PROGRESS_WIDTH, MIN_PROGRESS_WIDTH), getFreeChipsProgress.sizeDelta.y);
            }
            else
            {
                // Past 600 seconds, UpdateFreeChips shows the claim button; the flag is still true
                // here, so it starts no new coroutine.
                UpdateFreeChips();
                updatingFreeChips = false;
                UIManager.Instance.UpdateDataOnWindow(WindowType.SecondaryPanel);
                yield break;
            }
            yield return new WaitForSeconds(1f);
        }
    }

    public override void Hide()
    {
        base.Hide();
        // Stops the countdown at its next check, after the current one-second wait.
        updatingFreeChips = false;
    }

    public void OnButtonGetFreeChips_Clicked()
    {
        UserData.Instance.ChipsCount += UserData.Instance.Vip ? 500 : 100;
        // Resetting the claim time makes UpdateData start a new ten-minute countdown.
        UserData.Instance.GotFreeChipsLastTime = DateTime.Now;
        UpdateData();
        UIManager.Instance.UpdateDataOnWindow(WindowType.SecondaryPanel);
    }
}
