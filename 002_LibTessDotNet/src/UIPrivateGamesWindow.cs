/*
 * Window for joining a private game by typing its secret key. The room's info is fetched first,
 * and a room whose "bet" custom property exceeds the player's chips is refused with an error.
 * Otherwise a join is attempted, which opens the room window on success. The spinner and join
 * button swap while each request runs.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections.Generic;

public class UIPrivateGamesWindow : UIBaseWindow
{
	public Text secretKey;
	public GameObject spinner;
	public GameObject joinButton;
	
	public override void Show(Dictionary<string, object> parameters)
	{
		base.Show(parameters);
		spinner.SetActive(false);
		joinButton.SetActive(true);
	}

	public void OnJoinToGameButton_Clicked()
	{
		// An empty key does nothing.
		if(!string.IsNullOrEmpty(secretKey.text))
		{
			spinner.SetActive(true);
			joinButton.SetActive(false);
			MultiplayerController.Instance.GetRoomInfoBySecretKey(secretKey.text, delegate(RoomInfo roomInfo){
				spinner.SetActive(false);
				joinButton.SetActive(true);
				// A room that is not found skips the chip check and still goes to the join
				// attempt, whose failure callback reports a wrong key.
				if(roomInfo != null && (int)roomInfo.customProperties["bet"] > UserData.Instance.ChipsCount)
				{
					UIManager.Instance.ShowWindow(WindowType.ErrorWindow, new Dictionary<string, object>{ {"body", LocalizationManager.Instance.GetLocalizedString("lbl_error_not_enough_chips_body") }, { "header", LocalizationManager.Instance.GetLocalizedString("lbl_error_not_enough_chips_header") } });
				}
				else
				{
					MultiplayerController.Instance.JoinRoomBySecretKey(secretKey.text, () =>
                    {
						UIManager.Instance.ShowWindow(WindowType.RoomWindow);
					}, -1f, null, delegate{
						spinner.SetActive(false);
						joinButton.SetActive(true);
						UIManager.Instance.ShowWindow(WindowType.ErrorWindow, new Dictionary<string, object>{ {"body", LocalizationManager.Instance.GetLocalizedString("lbl_error_wrong_key_body")}, { "header", LocalizationManager.Instance.GetLocalizedString("lbl_error_wrong_key_header") } });
					});
				}
			});
		}
	}
}
