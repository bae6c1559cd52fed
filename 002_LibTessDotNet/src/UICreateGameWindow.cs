/*
 * Collects bet, time, tile count, rotation, bonus and private-room settings for a multiplayer
 * room, and creates the room on Play. UpdateData redraws the option buttons and labels after each
 * change. The sliders hold an index or a per-side count, and the labels show the derived values.
 * Play first checks chips, then either creates the room directly or asks
 * UICreatePrivateGamesWindow for a key and creates the room from that callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UICreateGameWindow : UIBaseWindow
{
	public Text betValueLabel;
    public Text timeValueLabel;
    public Text chunksValueLabel;

    public Slider betSlider;
    public Slider timeSlider;
    public Slider chunksSlider;

    public Sprite optionEnabledSprite;
    public Sprite optionDisabledSprite;

	public Sprite optionEnabledPressedSprite;
	public Sprite optionDisabledPressedSprite;

    public Button noRotationButton;
    public Button withRotationButton;
    public Button noBonusesButton;
    public Button withBonusesButton;
    public Toggle privateToggle;

    public GameObject playButton;
    public GameObject getPremiumButton;

    public GameObject needVipBetLabel;
    public GameObject needVipChunksLabel;
    public GameObject needVipPrivateLabel;

    private bool rotationEnabled;
    private bool bonusesEnabled;
	
	private bool PrivateEnabled
	{
		get
		{
			return privateEnabled;
		}
		
		set
		{
			privateEnabled = value;
		}
	}
	private bool privateEnabled;

    /// <summary>
    /// While true, UpdateData returns at once, so slider handlers fired by value assignments in
    /// Awake or inside UpdateData do nothing.
    /// </summary>
    private bool dontCallEvents;
    
    private void Awake()
    {
		dontCallEvents = true;

		betSlider.minValue = 0;
        // The bet slider is an index into BET_VALUES, and entry 4 is the default.
        betSlider.maxValue = MultiplayerController.BET_VALUES.Length - 1;
		betSlider.value = 4;

		// Tiles per side; the label shows the square, so 9 gives 81.
		chunksSlider.minValue = 5;
		chunksSlider.maxValue = 11;
		chunksSlider.value = 9;

		timeSlider.minValue = 1;
        timeSlider.maxValue = 10;
		timeSlider.value = 3;

		rotationEnabled = false;
		bonusesEnabled = true;
		PrivateEnabled = false;
		privateToggle.isOn = privateEnabled;

		dontCallEvents = false;
    }
    
    public override void UpdateData()
    {
        if (dontCallEvents)
        {
            return;
        }
        dontCallEvents = true;

        base.UpdateData();

        // Values of 1000 or more are shown in thousands: 2500 gives "2.5K".
        float betValue = MultiplayerController.BET_VALUES[(int)betSlider.value];
        if (betValue >= 1000)
        {
            betValueLabel.text = (betValue / 1000) + "K";
        }
        else
        {
            betValueLabel.text = betValue.ToString();
        }
        timeValueLabel.text = timeSlider.value.ToString();
        chunksValueLabel.text = (chunksSlider.value * chunksSlider.value).ToString();

        // The chosen option of each pair gets the enabled sprite and its pressed sprite, and the
        // other option gets the disabled pair.
        SpriteState enabledState = new SpriteState();
        enabledState.pressedSprite = optionEnabledPressedSprite;
        SpriteState disabledState = new SpriteState();
        disabledState.pressedSprite = optionDisabledPressedSprite;

        noRotationButton.image.sprite = !rotationEnabled ? optionEnabledSprite : optionDisabledSprite;
        noRotationButton.spriteState = !rotationEnabled ? enabledState : disabledState;
        withRotationButton.image.sprite = rotationEnabled ? optionEnabledSprite : optionDisabledSprite;
        withRotationButton.spriteState = rotationEnabled ? enabledState : disabledState;
        noBonusesButton.image.sprite = !bonusesEnabled ? optionEnabledSprite : optionDisabledSprite;
        noBonusesButton.spriteState = !bonusesEnabled ? enabledState : disabledState;
        withBonusesButton.image.sprite = bonusesEnabled ? optionEnabledSprite : optionDisabledSprite;
        withBonusesButton.spriteState = bonusesEnabled ? enabledState : disabledState;

        // normalSettings is fixed at true. As a result each needVip label is set inactive and
        // needVip is cleared below, which leaves Play shown and the premium button hidden for
        // every combination.
        bool normalSettings = true;
        bool needVip = false;

        // Bets above index 4, per-side counts outside 7 to 9, and private rooms are the cases that
        // set needVip.
        if (betSlider.value > 4)
        {
            needVip = true;
			needVipBetLabel.SetActive(!normalSettings);
        }
        else
        {
			needVipBetLabel.SetActive(false);
        }

		if (chunksSlider.value > 9 || chunksSlider.value < 7)
        {
            needVip = true;
			needVipChunksLabel.SetActive(!normalSettings);
        }
        else
        {
			needVipChunksLabel.SetActive(false);
        }

        if (PrivateEnabled)
        {
            needVip = true;
			needVipPrivateLabel.SetActive(!normalSettings);
        }
        else
        {
			needVipPrivateLabel.SetActive(false);
        }

        if (normalSettings)
        {
            needVip = false;
        }

        playButton.SetActive(!needVip);
        getPremiumButton.SetActive(needVip);

        dontCallEvents = false;
    }

    public void OnButtonRotationEnabled_Clicked()
    {
        if (rotationEnabled)
        {
            return;
        }

        rotationEnabled = true;

        UpdateData();
    }

    public void OnButtonRotationDisabled_Clicked()
    {
        if (!rotationEnabled)
        {
            return;
        }

        rotationEnabled = false;

        UpdateData();        
    }

    public void OnButtonBonusesEnabled_Clicked()
    {
        if (bonusesEnabled)
        {
            return;
        }

        bonusesEnabled = true;

        UpdateData();        
    }

    public void OnButtonBonusesDisabled_Clicked()
    {
        if (!bonusesEnabled)
        {
            return;
        }

        bonusesEnabled = false;

        UpdateData();        
    }

    public void OnSliderBet_ChangedValue()
    {
        UpdateData();        
    }

    public void OnSliderChunks_ChangedValue()
    {
        UpdateData();
    }

    public void OnSliderTime_ChangedValue()
    {
        UpdateData();
    }

    /// <summary>
    /// The toggle passes its new state, which becomes the private flag.
    /// </summary>
    public void OnTogglePrivate_Clicked(Boolean val)
    {
        PrivateEnabled = val;

        UpdateData();        
    }

    public void OnButtonPlay_Clicked()
    {
        // The bet is the slider's entry of BET_VALUES (its label "2.5K" does not parse back to 2500).
        int targetBet = MultiplayerController.BET_VALUES[(int)betSlider.value];
		// A bet above the current chip count opens an error window and stops.
		if (targetBet > IWSingletonMonoBehaviourAuto<UserData>.Instance.ChipsCount)
        {
			UIManager.Instance.ShowWindow(WindowType.ErrorWindow, new Dictionary<string, object>()
            {
                { UIErrorWindow.BODY_TEXT_PARAMETER_NAME, LocalizationManager.Instance.GetLocalizedString("lbl_error_not_enough_chips_body") },
                { UIErrorWindow.HEADER_TEXT_PARAMETER_NAME, LocalizationManager.Instance.GetLocalizedString("lbl_error_not_enough_chips_header") }
            });
            return;
        }

        // Reads the per-side count back from the label: "81" gives 9.
        int targetTilesCount = (int)Mathf.Sqrt(int.Parse(chunksValueLabel.text));
        int targetTime = int.Parse(timeValueLabel.text);

        // For a private room, the closure keeps the bet, count and time read here, while rotation
        // and bonuses are read from the fields when the key arrives.
        if (!privateEnabled)
        {
            CreateGame(targetBet, targetTilesCount, targetTime, bonusesEnabled, rotationEnabled, null);    
        }
        else
        {
            Action<string> privateRequestAction = (string key) =>
            {
                CreateGame(targetBet, targetTilesCount, targetTime, bonusesEnabled, rotationEnabled, key);
            };

            UIManager.Instance.ShowWindow(WindowType.CreatePrivateGamesWindow, new Dictionary<string, object>()
            {
				{ UICreatePrivateGamesWindow.TARGET_ACTION_PARAMETER_NAME, privateRequestAction }
            });
        }
    }

    private void CreateGame(int targetBet, int targetTilesCount, int targetTime, bool bonusesEnabled, bool rotationEnabled, string key)
    {
        UIManager.Instance.ShowWindow(WindowType.LoadingWindow);

        // The loading window stays up until the room-created callback replaces it with the room
        // window.
        MultiplayerController.Instance.CreateRoom(targetBet, targetTilesCount, targetTime, bonusesEnabled, rotationEnabled, key, () =>
        {
            UIManager.Instance.HideWindow(WindowType.LoadingWindow);

            UIManager.Instance.ShowWindow(WindowType.RoomWindow);
        });
    }
}
