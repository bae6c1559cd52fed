/*
 * Runs offline matches against generated bots. It keeps one AIRoom for the requested bet, tile
 * count, time, bonuses and rotation. When the online-game-started event fires for that room, it
 * starts one coroutine per bot, and each coroutine raises that bot's score on a random schedule.
 * Setting Activated to false stops those loops, and MultiplayerController reads Activated to
 * decide whether rooms and players come from here or from Photon.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AIManager : IWSingletonMonoBehaviourAuto<AIManager> {
    
	private bool activated;
	/// <summary>
	/// Coroutines stop only when the value changes from true to false. StopAllCoroutines ends every
	/// coroutine on this component, which here are the bot scoring loops.
	/// </summary>
	public bool Activated {
		get {
			return activated;
		}
		set {
			if (activated && !value) {
				StopAllCoroutines();
			}
			activated = value;
		}
	}

    private const float GETTING_SCORE_RANDOM_FACTOR = 0.8f;
    private const float GETTING_SCORE_UPDATE_INTERVAL = 0.1f;

    /// <summary>
    /// Base seconds per point, keyed by tile count. Only counts 5 to 11 have entries, and any other
    /// count makes the lookup throw.
    /// </summary>
    private static readonly Dictionary<int , float> gettingScoreSpeedDependOnChunksCount = new Dictionary<int, float> {
        {5, 4.9f},
        {6, 6.4f},
        {7, 7.2f},
        {8, 9.5f},
        {9, 10.8f},
        {10, 12f},
        {11, 13.7f}
    };

	private void Awake () {
        IWSingletonMonoBehaviourAuto<GameEventsManager>.Instance.AddActionToEvent(GameEventType.OnlineGameStarted, OnlineGameStarted_handler);
	}

	private void ResetCurrentRoom (int bet, int tilesCount, int time, bool bonuses, bool rotation) {
		currentRoom = new AIRoom(
			string.Empty, new RoomOptions {
				maxPlayers = MultiplayerController.MAX_PLAYERS_IN_ROOM,
				customRoomProperties = new ExitGames.Client.Photon.Hashtable {
					{MultiplayerController.BET_PROPERTY_NAME, bet},
					{MultiplayerController.CHUNKS_COUNT_PROPERTY_NAME, tilesCount},
					{MultiplayerController.TIME_PROPERTY_NAME, time},
					{MultiplayerController.BONUSES_PROPERTY_NAME, bonuses},
					{MultiplayerController.ROTATION_PROPERTY_NAME, rotation},
					{MultiplayerController.SECRET_KEY_PROPERTY_NAME, null},
					{MultiplayerController.GAME_STARTED_PROPERTY_NAME, false},
				},
				customRoomPropertiesForLobby = new[] {
					MultiplayerController.BET_PROPERTY_NAME,
					MultiplayerController.CHUNKS_COUNT_PROPERTY_NAME,
					MultiplayerController.TIME_PROPERTY_NAME,
					MultiplayerController.BONUSES_PROPERTY_NAME,
					MultiplayerController.ROTATION_PROPERTY_NAME,
					MultiplayerController.SECRET_KEY_PROPERTY_NAME,
					MultiplayerController.GAME_STARTED_PROPERTY_NAME,
					MultiplayerController.USER_NAMES_PROPERTY_NAME
				}
			}
		);
	}

	private AIRoom currentRoom;

	/// <summary>
	/// The cached room, and so the same bots, is kept only while all five settings match. The casts
	/// expect int and bool values, as ResetCurrentRoom stores them.
	/// </summary>
	public AIRoom GetCurrentRoom (int bet, int tilesCount, int time, bool bonuses, bool rotation) {
		if (
			currentRoom == null || 
			(int)currentRoom.customProperties[MultiplayerController.BET_PROPERTY_NAME] != bet || 
			(int)currentRoom.customProperties[MultiplayerController.CHUNKS_COUNT_PROPERTY_NAME] != tilesCount || 
			(int)currentRoom.customProperties[MultiplayerController.TIME_PROPERTY_NAME] != time || 
			(bool)currentRoom.customProperties[MultiplayerController.BONUSES_PROPERTY_NAME] != bonuses || 
			(bool)currentRoom.customProperties[MultiplayerController.ROTATION_PROPERTY_NAME] != rotation
		) {
			ResetCurrentRoom(bet, tilesCount, time, bonuses, rotation);
		}
		
		return currentRoom;
	}

	public AIRoom GetCurrentRoom () {
		return currentRoom;
	}

    private Dictionary<string, float> nextPointDateSecondsForPlayer = new Dictionary<string, float>();

    private void OnlineGameStarted_handler(Dictionary<string, object> parameters) {
        // CurrentRoom returns this manager's room only while Activated is already true. So this
        // stays true after JoinAIRoom, and it becomes false, stopping any bot loops, when a Photon
        // room started the game.
        Activated = IWSingletonMonoBehaviourAuto<MultiplayerController>.Instance.CurrentRoom == currentRoom;
        if (!activated) {
            return;
        }
        // Cleared first because GettingScoreByAI calls Add, which throws on a name that is already
        // present.
        nextPointDateSecondsForPlayer.Clear();
        foreach (var player in GetCurrentRoom().PlayersList) {
            if (player.isLocal) {
                continue;
            }
            StartCoroutine(GettingScoreByAI(player));
        }
    }

	private IEnumerator GettingScoreByAI (PhotonPlayer player) {
        nextPointDateSecondsForPlayer.Add(player.name, Time.realtimeSinceStartup + 1f + GetTimeForNextPointSeconds(player));
		while (true) {
            if (IWSingletonMonoBehaviour<OnlineGameManager>.Instance.GameStarted) {
                // The due time is absolute, so one pass awards every point already due, with one
                // event per point. This covers a long frame or the moment GameStarted turns true
                // again.
                while (nextPointDateSecondsForPlayer[player.name] < Time.realtimeSinceStartup) {
                   player.customProperties["score"] = (int)player.customProperties["score"] + 1;
                    IWSingletonMonoBehaviourAuto<GameEventsManager>.Instance.CallEvent(GameEventType.PlayersPropertyChanged, null);
                    nextPointDateSecondsForPlayer[player.name] += GetTimeForNextPointSeconds(player);
                }
            }
            yield return new WaitForSeconds(GETTING_SCORE_UPDATE_INTERVAL);
		}
	}

    /// <summary>
    /// Example with 7 tiles: the base is 7.2 s and the cycle is 7*6*2 = 84. At score 42 the divisor
    /// is 1 + 42/84 = 1.5, which gives 4.8 s, and a random factor of 0.2 to 1.8 then applies. At
    /// score 84 the remainder is 0 and the time goes back to 7.2 s.
    /// </summary>
    private float GetTimeForNextPointSeconds(PhotonPlayer player) {
        int chunksCount = (int)currentRoom.customProperties[MultiplayerController.CHUNKS_COUNT_PROPERTY_NAME];
        float resultSeconds = gettingScoreSpeedDependOnChunksCount[chunksCount];
        int scorePointsEqualsToMin = chunksCount * (chunksCount - 1) * 2;
        resultSeconds /= 1f + ((int)player.customProperties["score"] % (float)scorePointsEqualsToMin) / scorePointsEqualsToMin;
        resultSeconds *= Random.Range(1 - GETTING_SCORE_RANDOM_FACTOR, 1 + GETTING_SCORE_RANDOM_FACTOR);
        return resultSeconds;
    }

	public void ClearCurrentRoom () {
		currentRoom = null;
	}
}
