/*
 * Main menu panel that deselects its selected button when an offline puzzle is completed and shows
 * a hint once, guarded by UserData.Instance.ChoosePackHintShowed, after its show animation. It
 * also shows a badge with the number of completed but unclaimed achievements.
 */
using System.Linq;
using UnityEngine;

public class UIMainMenuPanel : UIButtonsGroup
{
	[SerializeField]
	private GameObject hint;
	[SerializeField]
	private GameObject hintBack;
	[SerializeField]
	private GameObject unclaimedAchievementsIcon;
	[SerializeField]
	private UnityEngine.UI.Text unclaimedAchievementsCountLabel;

	private void Start()
	{
		GameEventsManager.Instance.AddActionToEvent(GameEventType.PuzzleCompleted, (parameters) =>
		{
			// In online games the selection is kept.
			if (!PuzzleCreator.Instance.OnlineGame)
			{
				DeselectSelectedButton();
			}
		});
	}

	public void MarkButtonAsSelected(UnityEngine.UI.Button button)
	{
		base.MarkButtonAsSelected(button);
		OnHintBack_PointerDown();
	}

	public override void Hide()
	{
		Animator.Play("PanelMoveToLeftAndHide");
		HideNestedWindows();
		OnHintBack_PointerDown();
		DeselectSelectedButton();
	}

	public void ResetUserData()
	{
		// Wipes PlayerPrefs, reloads UserData and deletes every file and folder under
		// Application.persistentDataPath, then hides the hint and signs out of Parse and Google
		// Play.
		PlayerPrefs.DeleteAll();
		UserData.Instance.Refresh();

		var directory = new System.IO.DirectoryInfo(Application.persistentDataPath + "/");
		foreach (var subDirectory in directory.GetDirectories())
		{
			foreach (var file in subDirectory.GetFiles())
			{
				file.Delete();
			}
			subDirectory.Delete(true);
		}
		foreach (var file in directory.GetFiles())
		{
			file.Delete();
		}

		OnHintBack_PointerDown();
		Parse.ParseUser.LogOut();
		GooglePlayConnection.instance.disconnect();
	}

	protected new void ShowAfterAnimation()
	{
		base.ShowAfterAnimation();
		if (!UserData.Instance.ChoosePackHintShowed)
		{
			// The flag is set before the hint is shown, so the hint appears only on the first
			// show.
			UserData.Instance.ChoosePackHintShowed = true;
			hint.SetActive(true);
			hintBack.SetActive(true);
		}
	}

	public void OnHintBack_PointerDown()
	{
		hint.SetActive(false);
		hintBack.SetActive(false);
	}

	public override void UpdateData()
	{
		base.UpdateData();
		var unclaimedAchievementsCount = AchievementsManager.Instance.Achievements.Count(x => x.IsCompleted && !x.Claimed);
		// The icon stays hidden when the count is zero.
		unclaimedAchievementsIcon.SetActive(!unclaimedAchievementsCount.Equals(0));
		unclaimedAchievementsCountLabel.text = unclaimedAchievementsCount.ToString();
	}
}
