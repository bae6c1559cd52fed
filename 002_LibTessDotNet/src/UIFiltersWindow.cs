/*
 * Lets the player edit room filters: a bet range, a time range, a chunk-count range and two pairs
 * of on/off toggles. Show copies the values held in RoomFiltersController.Instance into the
 * sliders and buttons. The slider handlers keep each minimum strictly below its maximum and
 * refresh the labels. OnOkButton_Clicked writes everything back, hides the window and asks
 * UIManager to refresh the free games window. The callValueChangedHandlers flag stays false while
 * sliders are set in code, so the handlers can't clamp half-loaded values, and each toggle's state
 * is kept only in its button's sprite.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIFiltersWindow : UIBaseWindow
{
	public UnityEngine.UI.Text minBetLabel;
	public UnityEngine.UI.Text maxBetLabel;
	public UnityEngine.UI.Text minTimeLabel;
	public UnityEngine.UI.Text maxTimeLabel;
	public UnityEngine.UI.Text minChunksCountLabel;
	public UnityEngine.UI.Text maxChunksCountLabel;
	public UnityEngine.UI.Button noRotationButton;
	public UnityEngine.UI.Button withRotationButton;
	public UnityEngine.UI.Button noBonusesButton;
	public UnityEngine.UI.Button withBonusesButton;
	public UnityEngine.UI.Slider minBetSlider;
	public UnityEngine.UI.Slider maxBetSlider;
	public UnityEngine.UI.Slider minTimeSlider;
	public UnityEngine.UI.Slider maxTimeSlider;
	public UnityEngine.UI.Slider minChunksCountSlider;
	public UnityEngine.UI.Slider maxChunksCountSlider;
	public Sprite enabledButtonSprite;
	public Sprite enabledButtonPressedSprite;
	public Sprite disabledButtonSprite;
	public Sprite disabledButtonPressedSprite;

	/// <summary>
	/// While false, every slider handler returns at once; Awake and Show clear it while they assign
	/// ranges and values, then set it back.
	/// </summary>
	private bool callValueChangedHandlers;

	private void Awake()
	{
		callValueChangedHandlers = false;
		minBetSlider.minValue = maxBetSlider.minValue = 0;
		// Bet sliders hold an index into MultiplayerController.BET_VALUES rather than an amount,
		// so their range runs from 0 to the last index.
		minBetSlider.maxValue = maxBetSlider.maxValue = MultiplayerController.BET_VALUES.Length - 1;
		minTimeSlider.minValue = maxTimeSlider.minValue = 1;
		minTimeSlider.maxValue = maxTimeSlider.maxValue = 10;
		// Chunk sliders hold the square root of the chunk count, so 5 to 11 stands for 25 to 121
		// chunks.
		minChunksCountSlider.minValue = maxChunksCountSlider.minValue = 5;
		minChunksCountSlider.maxValue = maxChunksCountSlider.maxValue = 11;

		callValueChangedHandlers = true;
	}

	public override void Show(Dictionary<string, object> parameters)
	{
		base.Show(parameters);
		callValueChangedHandlers = false;

		// IndexOf returns -1 when the stored bet is not one of BET_VALUES.
		minBetSlider.value = MultiplayerController.BET_VALUES.ToList().IndexOf(RoomFiltersController.Instance.minBet);
		maxBetSlider.value = MultiplayerController.BET_VALUES.ToList().IndexOf(RoomFiltersController.Instance.maxBet);
		minTimeSlider.value = RoomFiltersController.Instance.minTime;
		maxTimeSlider.value = RoomFiltersController.Instance.maxTime;
		// Stored counts are turned back into their root: minChunksCount 36 gives 6, while a
		// non-square such as 30 rounds to 5 (its root is about 5.48) and is saved back as 25.
		minChunksCountSlider.value = Mathf.Round(Mathf.Sqrt(RoomFiltersController.Instance.minChunksCount));
		maxChunksCountSlider.value = Mathf.Round(Mathf.Sqrt(RoomFiltersController.Instance.maxChunksCount));

		// Handlers are switched back on before being called by hand, so they run once on the
		// loaded values, fixing any pair where min ≥ max and filling in the labels.
		callValueChangedHandlers = true;

		OnMinBetSlider_ChangedValue();
		OnMaxBetSlider_ChangedValue();
		OnMinTimeSlider_ChangedValue();
		OnMaxTimeSlider_ChangedValue();
		OnMinChunksCountSlider_ChangedValue();
		OnMaxChunksCountSlider_ChangedValue();

		ChangeButtonState(noRotationButton, RoomFiltersController.Instance.showNoRotation);
		ChangeButtonState(withRotationButton, RoomFiltersController.Instance.showWithRotation);
		ChangeButtonState(noBonusesButton, RoomFiltersController.Instance.showNoBonuses);
		ChangeButtonState(withBonusesButton, RoomFiltersController.Instance.showWithBonuses);
	}

	public void OnMinBetSlider_ChangedValue()
	{
		if (!callValueChangedHandlers)
		{
			return;
		}
		// On a clash the minimum is pushed one step below the maximum instead of the label being
		// updated; e.g. with the max index at 4, a min dragged to 4 becomes 3. The label is
		// written only on a pass where min < max.
		if (minBetSlider.value >= maxBetSlider.value)
		{
			minBetSlider.value = maxBetSlider.value - 1;
		}
		else
		{
			UpdateMinBetLabel();
		}
	}

	public void OnMaxBetSlider_ChangedValue()
	{
		if (!callValueChangedHandlers)
		{
			return;
		}
		// Mirror of the min handler: here the maximum is pushed one step above the minimum.
		if (minBetSlider.value >= maxBetSlider.value)
		{
			maxBetSlider.value = minBetSlider.value + 1;
		}
		else
		{
			UpdateMaxBetLabel();
		}
	}

	public void OnMinTimeSlider_ChangedValue()
	{
		if (!callValueChangedHandlers)
		{
			return;
		}
		if (minTimeSlider.value >= maxTimeSlider.value)
		{
			minTimeSlider.value = maxTimeSlider.value - 1;
		}
		else
		{
			UpdateLabel(minTimeLabel, minTimeSlider.value);
		}
	}

	public void OnMaxTimeSlider_ChangedValue()
	{
		if (!callValueChangedHandlers)
		{
			return;
		}
		if (minTimeSlider.value >= maxTimeSlider.value)
		{
			maxTimeSlider.value = minTimeSlider.value + 1;
		}
		else
		{
			UpdateLabel(maxTimeLabel, maxTimeSlider.value);
		}
	}

	public void OnMinChunksCountSlider_ChangedValue()
	{
		if (!callValueChangedHandlers)
		{
			return;
		}
		if (minChunksCountSlider.value >= maxChunksCountSlider.value)
		{
			minChunksCountSlider.value = maxChunksCountSlider.value - 1;
		}
		else
		{
			// The label shows the squared slider value, so slider 6 reads 36.
			UpdateLabel(minChunksCountLabel, minChunksCountSlider.value * minChunksCountSlider.value);
		}
	}

	public void OnMaxChunksCountSlider_ChangedValue()
	{
		if (!callValueChangedHandlers)
		{
			return;
		}
		if (minChunksCountSlider.value >= maxChunksCountSlider.value)
		{
			maxChunksCountSlider.value = minChunksCountSlider.value + 1;
		}
		else
		{
			UpdateLabel(maxChunksCountLabel, maxChunksCountSlider.value * maxChunksCountSlider.value);
		}
	}

	public void OnNoRotationButton_Clicked()
	{
		// A toggle flips only while its partner is active, so clicks alone can never switch both
		// buttons of a pair off.
		if (ButtonIsActive(withRotationButton))
		{
			ChangeButtonState(noRotationButton, !ButtonIsActive(noRotationButton));
		}
	}

	public void OnWithRotationButton_Clicked()
	{
		if (ButtonIsActive(noRotationButton))
		{
			ChangeButtonState(withRotationButton, !ButtonIsActive(withRotationButton));
		}
	}

	public void OnNoBonusesButton_Clicked()
	{
		if (ButtonIsActive(withBonusesButton))
		{
			ChangeButtonState(noBonusesButton, !ButtonIsActive(noBonusesButton));
		}
	}

	public void OnWithBonusesButton_Clicked()
	{
		if (ButtonIsActive(noBonusesButton))
		{
			ChangeButtonState(withBonusesButton, !ButtonIsActive(withBonusesButton));
		}
	}

	private void UpdateMinBetLabel()
	{
		var valueIndex = Mathf.RoundToInt(minBetSlider.value);
		// The slider value is rounded to the nearest whole index before BET_VALUES is indexed.
		minBetLabel.text = GetNumberWithK(MultiplayerController.BET_VALUES[valueIndex]);
	}

	private void UpdateMaxBetLabel()
	{
		var valueIndex = Mathf.RoundToInt(maxBetSlider.value);
		maxBetLabel.text = GetNumberWithK(MultiplayerController.BET_VALUES[valueIndex]);
	}

	private void UpdateLabel(UnityEngine.UI.Text label, float value)
	{
		label.text = ((int)value).ToString();
	}

	private void ChangeButtonState(UnityEngine.UI.Button button, bool state)
	{
		// A fresh SpriteState sets only the pressed sprite; the other transition sprites keep
		// their defaults.
		var spriteState = new UnityEngine.UI.SpriteState();
		if (state)
		{
			button.image.sprite = enabledButtonSprite;
			spriteState.pressedSprite = enabledButtonPressedSprite;
		}
		else
		{
			button.image.sprite = disabledButtonSprite;
			spriteState.pressedSprite = disabledButtonPressedSprite;
		}
		button.spriteState = spriteState;
	}

	private bool ButtonIsActive(UnityEngine.UI.Button button)
	{
		// Activity is read back from the sprite that ChangeButtonState set; no separate flag is
		// kept.
		return button.image.sprite.Equals(enabledButtonSprite);
	}

	private string GetNumberWithK(int number)
	{
		if (number >= 1000)
		{
			// Integer division drops the remainder: 2500 becomes "2K", while 999 stays "999".
			return (number / 1000) + "K";
		}
		return number.ToString();
	}

	public void OnOkButton_Clicked()
	{
		RoomFiltersController.Instance.minBet = MultiplayerController.BET_VALUES[(int)minBetSlider.value];
		RoomFiltersController.Instance.maxBet = MultiplayerController.BET_VALUES[(int)maxBetSlider.value];
		RoomFiltersController.Instance.minTime = (int)minTimeSlider.value;
		RoomFiltersController.Instance.maxTime = (int)maxTimeSlider.value;
		// Slider roots are squared back into counts, e.g. 7 gives 49.
		RoomFiltersController.Instance.minChunksCount = (int)minChunksCountSlider.value * (int)minChunksCountSlider.value;
		RoomFiltersController.Instance.maxChunksCount = (int)maxChunksCountSlider.value * (int)maxChunksCountSlider.value;
		RoomFiltersController.Instance.showNoRotation = ButtonIsActive(noRotationButton);
		RoomFiltersController.Instance.showWithRotation = ButtonIsActive(withRotationButton);
		RoomFiltersController.Instance.showNoBonuses = ButtonIsActive(noBonusesButton);
		RoomFiltersController.Instance.showWithBonuses = ButtonIsActive(withBonusesButton);

		Hide();
		// Runs only after every filter value has been written back.
		UIManager.Instance.UpdateDataOnWindow(WindowType.FreeGamesWindow);
	}
}
