/*
 * Single-player gameplay window that can run a one-time bonus tutorial. When shown with
 * "tutorialShow" set to false, it shows a tip and panel, marks the tutorial completed, and pulses
 * the right button until that button is pressed. The right button opens the right panel, passing
 * "tutorial" true only on the press that ends the tutorial.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UISingleplayGameplayWindow : UIBaseWindow
{
	public const string TIP_HIDE_PARAMETER_NAME = "tutorialShow";

	public const string SHOW_RIGHT_BUTTON_PARAMETER_NAME = "showRightButton";

	private bool tutorialMode;

	[SerializeField]
	private Animator rightButton;

	[SerializeField]
	private GameObject tip;

	[SerializeField]
	private GameObject panel;

	/// <summary>
	/// Sets IsShown directly instead of calling base.Show.
	/// </summary>
	public override void Show(Dictionary<string, object> parameters)
	{
		IsShown = true;
		UpdateData();
		rightButton.gameObject.SetActive(parameters.ContainsKey("showRightButton") && (bool)parameters["showRightButton"]);
		if (parameters.ContainsKey("tutorialShow"))
		{
			// Inverted: "tutorialShow" false turns tutorial mode on, and true turns it off.
			tutorialMode = !(bool)parameters["tutorialShow"];
		}
		else
		{
			tutorialMode = false;
			rightButton.enabled = false;
		}
		if (tutorialMode)
		{
			tip.SetActive(true);
			StartCoroutine(scalingRightButton());
			IWSingletonMonoBehaviourAuto<UserData>.Instance.SingleplayBonusTutorialCompleted = true;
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
		// Waits one frame at a time until OnRightButton_Clicked clears tutorialMode, then stops
		// the animator and restores the button's scale.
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
			IWSingletonMonoBehaviour<UIManager>.Instance.ShowWindow(WindowType.SingleplayGameplayRightPanel, new Dictionary<string, object>
			{
				{ "tutorial", true }
			});
		}
		else
		{
			IWSingletonMonoBehaviour<UIManager>.Instance.ShowWindow(WindowType.SingleplayGameplayRightPanel, new Dictionary<string, object>
			{
				{ "tutorial", false }
			});
		}
	}

	public void OnPointerDown()
	{
		tip.SetActive(false);
		panel.SetActive(false);
	}
}
