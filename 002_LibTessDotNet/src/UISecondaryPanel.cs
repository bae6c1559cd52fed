/*
 * Shows the free-chips icon once more than 600 seconds have passed since chips were last claimed;
 * otherwise it schedules a recheck for just after that point.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UISecondaryPanel : UIButtonsGroup
{
	public GameObject getFreeChipsIcon;

	public Button defaultButton;

	public override void UpdateData()
	{
		base.UpdateData();
		int totalSeconds = (int)(System.DateTime.Now - IWSingletonMonoBehaviourAuto<UserData>.Instance.GotFreeChipsLastTime).TotalSeconds;
		bool flag = 600 - totalSeconds < 0;
		getFreeChipsIcon.SetActive(flag);
		if (!flag)
		{
			// Example: after 590 seconds the recheck comes 11 seconds later, at 601 seconds.
			Invoke("UpdateData", 600 - totalSeconds + 1);
		}
	}

	public override void Show(Dictionary<string, object> parameters)
	{
		base.Show(parameters);
		if (SelectedButton == null)
		{
			MarkButtonAsSelected(defaultButton);
		}
		ShowAfterAnimation();
	}
}
