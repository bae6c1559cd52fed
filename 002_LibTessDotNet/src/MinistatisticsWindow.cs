/*
 * Shows a small scoreboard, one row per online player, filled in list order from
 * OnlineGameManager's players into the serialized label pairs, with unused rows hidden. It
 * repaints when the object is enabled and whenever GameEventsManager raises
 * PlayersPropertyChanged, which Start subscribes to once. Each row is shown or hidden through the
 * parent object of its nickname label.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class MinistatisticsWindow : MonoBehaviour
{
    [System.Serializable]
    private class UIPlayer
    {
        public Text nicknameLabel;
        public Text scoreLabel;
    }

    [SerializeField]
    private List<UIPlayer> players;

    private void Start()
    {
        IWSingletonMonoBehaviourAuto<GameEventsManager>.Instance.AddActionToEvent(GameEventType.PlayersPropertyChanged, UpdateData);
    }

    private void OnEnable()
    {
        UpdateData();
    }

    /// <summary>
    /// The event parameters are not read. While the object is inactive the call does nothing,
    /// because OnEnable repaints anyway when it is shown again.
    /// </summary>
    private void UpdateData(Dictionary<string, object> parameters = null)
    {
        if (!gameObject.activeSelf)
            return;
        for (int i = 0; i < IWSingletonMonoBehaviour<OnlineGameManager>.Instance.Players.Count; ++i)
        {
            UIPlayer uiPlayer = players[i];
            OnlinePlayerInformation player = IWSingletonMonoBehaviour<OnlineGameManager>.Instance.Players[i];
            uiPlayer.nicknameLabel.transform.parent.gameObject.SetActive(true);
            uiPlayer.nicknameLabel.text = player.Nickname;
            // Quitting is checked before Connected, so a player who quit shows red with a score of
            // "0" whatever their connection state. A disconnected player shows grey but keeps
            // their score, and everyone else shows white.
            if (player.Quited)
            {
                uiPlayer.scoreLabel.color = uiPlayer.nicknameLabel.color = Color.red;
                uiPlayer.scoreLabel.text = "0";
            }
            else if (!player.Connected)
            {
                uiPlayer.scoreLabel.color = uiPlayer.nicknameLabel.color = Color.grey;
                uiPlayer.scoreLabel.text = player.Score.ToString();
            }
            else
            {
                uiPlayer.scoreLabel.color = uiPlayer.nicknameLabel.color = Color.white;
                uiPlayer.scoreLabel.text = player.Score.ToString();
            }
        }
        // Rows past the player count are hidden. For example, 4 rows and 2 players hide rows 2 and
        // 3.
        for (int i = IWSingletonMonoBehaviour<OnlineGameManager>.Instance.Players.Count; i < players.Count; ++i)
        {
            players[i].nicknameLabel.transform.parent.gameObject.SetActive(false);
        }
    }

}
