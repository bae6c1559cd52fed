/*
 * Confirms leaving the game; the toggle saves whether this prompt appears again.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIExitConfirmWindow : UIBaseWindow
{
	public void OnDontShowAgainToggle_ChangedValue(bool value)
	{
		UserData.Instance.ShowExitConfirm = !value;
	}

	public void OnExitButton_Clicked()
	{
		Hide();
		OnlineGameManager.Instance.ExitGame();
	}
}
