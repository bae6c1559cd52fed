/*
 * Asks for a secret key for a private room and passes it to the action given in Show, but only
 * once no open room already uses that key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UICreatePrivateGamesWindow : UIBaseWindow
{
    public const string TARGET_ACTION_PARAMETER_NAME = "targetAction";
    public  Text inputSecretKey;

    private Action<string> targetAction;

    public override void Show(Dictionary<string, object> parameters)
    {
        base.Show(parameters);

        targetAction = parameters[TARGET_ACTION_PARAMETER_NAME] as Action<string>;
    }

    public void OnButtonPlay_Clicked()
    {
        // Empty input is ignored. The room list is fetched asynchronously. A room that has not
        // started and has the same secret_key blocks the key with an error; otherwise the window
        // hides and the action receives the key.
        if (!String.IsNullOrEmpty(inputSecretKey.text))
        {
            string key = inputSecretKey.text;     
            MultiplayerController.Instance.GetRoomList((RoomInfo[] rooms) =>
            {
                // Expects every listed room to carry the game_started property. A missing one
                // throws inside the callback.
                if (rooms.FirstOrDefault((RoomInfo x) => !((bool) x.customProperties["game_started"]) && key.Equals(x.customProperties["secret_key"])) != null)
                {
                    UIManager.Instance.ShowWindow(WindowType.ErrorWindow, new Dictionary<string, object>()
                    {
                        { UIErrorWindow.BODY_TEXT_PARAMETER_NAME, LocalizationManager.Instance.GetLocalizedString("lbl_error_existing_key_body") },
                        { UIErrorWindow.HEADER_TEXT_PARAMETER_NAME, LocalizationManager.Instance.GetLocalizedString("lbl_error_existing_key_header") }
                    });                    
                }
                else
                {
                    Hide();

                    targetAction(key);
                }
            });
        }
    }
}
