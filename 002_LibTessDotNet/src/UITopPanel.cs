/*
 * Top bar showing chips, coins, the player's rank and score, and a countdown of the online game's
 * remaining time. Start hooks UpdateData to the property and currency events once, while each
 * OnEnable starts a timer loop. That loop polls the game state every 0.3 seconds, finishes the
 * game when time runs out, and exits it if the game stopped any other way.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UITopPanel : UIBaseWindow
{
	private const float UPDATE_TIME_DELAY = 0.3f;

	public Text elapsedTimeLabel;

	public Text statisticsLabel;

	public Text chipsLabel;

	public Text coinsLabel;

	private void Start()
	{
		IWSingletonMonoBehaviourAuto<GameEventsManager>.Instance.AddActionToEvent(GameEventType.PlayersPropertyChanged, UpdateData);
		IWSingletonMonoBehaviourAuto<UserData>.Instance.chipsCountChangedEvent += UpdateData;
		IWSingletonMonoBehaviourAuto<UserData>.Instance.coinCountChangedEvent += UpdateData;
	}

	private void OnEnable()
	{
		StartCoroutine("updatingTime");
	}

	/// <summary>
	/// Event callbacks are ignored while the panel's object is inactive.
	/// </summary>
	private void UpdateData(Dictionary<string, object> objs)
	{
		if (!base.gameObject.activeSelf)
		{
			return;
		}
		UpdateData();
	}

	public override void UpdateData()
	{
		base.UpdateData();
		if (!IWSingletonMonoBehaviour<OnlineGameManager>.Instance.GameStarted)
		{
			elapsedTimeLabel.text = string.Empty;
			statisticsLabel.text = "1(0)";
		}
		else
		{
			// Rank is one plus the number of other players with a strictly higher score, so tied
			// players share a rank. Example: a local score of 5 against scores of 7 and 5 shows
			// "2(5)".
			int num = 1;
			int num2 = (int)IWSingletonMonoBehaviourAuto<MultiplayerController>.Instance.GetPlayersInRoom().FirstOrDefault((PhotonPlayer x) => x.isLocal).customProperties["score"];
			foreach (PhotonPlayer item in IWSingletonMonoBehaviourAuto<MultiplayerController>.Instance.GetPlayersInRoom())
			{
				if (!item.isLocal && (int)item.customProperties["score"] > num2)
				{
					num++;
				}
			}
			statisticsLabel.text = num + "(" + num2 + ")";
		}
		chipsLabel.text = IWSingletonMonoBehaviourAuto<UserData>.Instance.ChipsCount.ToString();
		coinsLabel.text = IWSingletonMonoBehaviourAuto<UserData>.Instance.CoinsCount.ToString();
	}

	private IEnumerator updatingTime()
	{
		// These flags live inside the coroutine, so each OnEnable starts with them cleared.
		bool warnedWithSound = false;
		bool leftGame = false;
		bool gameWasStarted = false;
		while (true)
		{
			if (IWSingletonMonoBehaviour<OnlineGameManager>.Instance.GameStarted)
			{
				gameWasStarted = true;
				float curSeconds = IWSingletonMonoBehaviour<OnlineGameManager>.Instance.LeftTimeToFinish;
				int elapsedSeconds = (int)curSeconds % 60;
				// Example: 65.4 seconds truncates to 65 and shows as "1:05".
				elapsedTimeLabel.text = (int)curSeconds / 60 + ":" + ((elapsedSeconds >= 10) ? elapsedSeconds.ToString() : ("0" + elapsedSeconds));
				elapsedTimeLabel.color = ((!(curSeconds > 10f)) ? Color.red : Color.white);
				if (!warnedWithSound && curSeconds <= 10f)
				{
					warnedWithSound = true;
					IWSingletonMonoBehaviour<AudioManager>.Instance.PlaySound("timer_alarm", 0f);
				}
				// Setting leftGame here stops the not-started branch from also calling ExitGame
				// after the game ends.
				if (curSeconds < 1f)
				{
					leftGame = true;
					elapsedTimeLabel.color = Color.white;
					IWSingletonMonoBehaviour<OnlineGameManager>.Instance.FinishGame();
				}
			}
			else
			{
				// Exits only a game that was seen running and was not already finished by the
				// timer.
				if (gameWasStarted && !leftGame)
				{
					leftGame = true;
					IWSingletonMonoBehaviour<OnlineGameManager>.Instance.ExitGame();
				}
				elapsedTimeLabel.text = string.Empty;
			}
			yield return new WaitForSeconds(0.3f);
		}
	}
}
