/*
 * Multiplayer gameplay window that can run a one-time tutorial. In tutorial mode it shows a tip
 * and panel and pulses the right button until that button is clicked, and the click then opens the
 * right panel with its tutorial flag set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIMultiplayerGameplayWindow : UIBaseWindow
{
	public const string TIP_HIDE_PARAMETER_NAME = "tutorialTip";

	private bool tutorialMode;

	[SerializeField]
	private Animator rightButton;
	[SerializeField]
	private GameObject tip;
	[SerializeField]
	private GameObject panel;

	public override void Show(Dictionary<string, object> parameters)
	{
		IsShown = true;
		UpdateData();

		if (parameters.ContainsKey(TIP_HIDE_PARAMETER_NAME))
		{
			// A true parameter means the tip is hidden, so tutorial mode is its negation; without
			// the parameter the saved completion flag decides.
			tutorialMode = !(bool)parameters[TIP_HIDE_PARAMETER_NAME];
		}
		else
		{
			tutorialMode = !UserData.Instance.MultiplayerBonusTutorialCompleted;
		}

		if (tutorialMode)
		{
			tip.SetActive(true);
			StartCoroutine(scalingRightButton());
			// Completion is saved as soon as the tutorial starts, not when it ends.
			UserData.Instance.MultiplayerBonusTutorialCompleted = true;
			panel.SetActive(true);
		}
		else
		{
			tip.SetActive(false);
			rightButton.enabled = false;
			panel.SetActive(false);
		}
	}

	private IEnumerator scalingRightButton()
	{
		rightButton.enabled = true;
		rightButton.Play("Scaling");
		// Polls every frame until OnRightButton_Clicked clears tutorialMode, then stops the
		// animator, resets the scale and hides the tip.
		while (tutorialMode)
		{
			yield return null;
		}
		rightButton.enabled = false;
		rightButton.transform.localScale = Vector3.one;
		tip.gameObject.SetActive(false);
	}

	public void OnRightButton_Clicked()
	{
		if (tutorialMode)
		{
			tutorialMode = false;
			UIManager.Instance.ShowWindow(WindowType.OnlineGameplayRightPanel, new Dictionary<string, object> { { UIOnlineGameplayRightPanel.TUTORIAL_PARAMETER_NAME, true } });
		}
		else
		{
			UIManager.Instance.ShowWindow(WindowType.OnlineGameplayRightPanel, new Dictionary<string, object> { { UIOnlineGameplayRightPanel.TUTORIAL_PARAMETER_NAME, false } });
		}
	}

	public void OnPointerDown()
	{
		tip.SetActive(false);
		panel.SetActive(false);
	}
}
