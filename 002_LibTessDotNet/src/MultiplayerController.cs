/*
 * Wraps PhotonNetwork connection, lobby listing, and joining or creating rooms, with results
 * delivered through callbacks. Connect first checks reachability over HTTP and then starts Photon,
 * and a coroutine polls until the lobby is joined or the time runs out. Room lists are narrowed in
 * stages: by host device, then by started or full, then by visibility. While AIManager is
 * activated, room and player queries are answered from its AIRoom instead of Photon.
 */
using UnityEngine;
using System.Collections;
using ExitGames.Client.Photon;
using System.Net;
using System.Collections.Generic;
using System.Linq;

public class MultiplayerController : IWSingletonMonoBehaviourAuto<MultiplayerController> {

	/// <summary>
	/// Used both as the room limit when creating rooms and to drop full rooms from join lists.
	/// </summary>
	public const int MAX_PLAYERS_IN_ROOM = 4;

	public static readonly int[] BET_VALUES = new[] {
		100,
		250,
		500,
		1000,
		2500,
		5000,
		10000,
		15000,
		20000,
		25000,
		50000,
		100000
	};

	/// <summary>
	/// These keys are shared by CreateRoom and AIManager, so Photon rooms and AI rooms can be read
	/// the same way.
	/// </summary>
	public const string BET_PROPERTY_NAME = "bet";
	public const string CHUNKS_COUNT_PROPERTY_NAME = "tiles";
	public const string TIME_PROPERTY_NAME = "time";
	public const string BONUSES_PROPERTY_NAME = "bonuses";
	public const string ROTATION_PROPERTY_NAME = "rotation";
	public const string SECRET_KEY_PROPERTY_NAME = "secret_key";
	public const string GAME_STARTED_PROPERTY_NAME = "game_started";
	public const string USER_NAMES_PROPERTY_NAME = "user_names";
    public const string HOST_DEVICE_PROPERTY_NAME = "host_device";

	public const int MIN_CHUNKS_COUNT_ONLINE_FREE = 7;
	public const int MAX_CHUNKS_COUNT_ONLINE_FREE = 9;

	public const int MIN_CHUNKS_COUNT_ONLINE_VIP = 5;
	public const int MAX_CHUNKS_COUNT_ONLINE_VIP = 11;

	/// <summary>
	/// Index 4 in BET_VALUES is 2500.
	/// </summary>
	public const int MAX_NO_VIP_BET_VALUE_INDEX = 4;

	public const int MIN_TIME_MINUTES = 1;
	public const int MAX_TIME_MINUTES = 10;
	public const int DEFAULT_TIME_MINUTES = 3;

	public const int GET_FREE_CHIPS_COOLDOWN_SECONDS = 600;
	public const int GET_FREE_CHIPS_FREE_VERSION_AMOUNT = 100;
	public const int GET_FREE_CHIPS_VIP_VERSION_AMOUNT = 500;

	public const bool DEFAULT_ROTATION_ENABLED = false;
	public const bool DEFAULT_BONUSES_ENABLED = true;

	public const bool DEFAULT_PRIVATE = false;

	public bool Connected {
		get {
			return PhotonNetwork.connected;
		}
	}

	public bool Connecting {
		get {
			return PhotonNetwork.connecting;
		}
	}

	public bool InRoom {
		get {
			return PhotonNetwork.inRoom;
		}
	}
	
	/// <summary>
	/// AIManager's started-game handler depends on this returning its room only while it is
	/// activated.
	/// </summary>
	public Room CurrentRoom {
		get {
			return IWSingletonMonoBehaviourAuto<AIManager>.Instance.Activated ? IWSingletonMonoBehaviourAuto<AIManager>.Instance.GetCurrentRoom () : PhotonNetwork.room;
		}
	}

	public string CachedRoomName {
		get;
		set;
	}

	/// <summary>
	/// A timeOut of -1 means wait without limit. When a connection is already in progress, the call
	/// returns without running either callback.
	/// </summary>
	public void Connect (System.Action afterConnectAction = null, float timeOut = -1, System.Action timeOutedAction = null, bool needToResetProperties = true) {
		if (Connected) {
			if (afterConnectAction != null) {
				afterConnectAction();
			}
			return;
		} else if (Connecting) {
			return;
		}


		StartCoroutine(ConnectingCoroutine(() => StartCoroutine(ConnectCoroutine(afterConnectAction, timeOut, timeOutedAction)), timeOutedAction, needToResetProperties));
	}

	/// <summary>
	/// The first yield defers the work by one frame. Any exception from the synchronous HTTP read
	/// counts as no connectivity and runs timeOutedAction.
	/// </summary>
	private IEnumerator ConnectingCoroutine (System.Action afterConnectingAction, System.Action timeOutedAction = null, bool needToResetProperties = true) {
		yield return null;

		try {
			new WebClient().OpenRead(System.Environment.GetEnvironmentVariable("GAME_CONNECTION_CHECK_URL") ?? "http://127.0.0.1:1337/parse/health");
		} catch {
			if (timeOutedAction != null) {
				timeOutedAction();
			}
			yield break;
		}

		bool success = PhotonNetwork.ConnectUsingSettings("0.9");
		// No connection is under way, so there is nothing to wait for.
		if (!success) {
			if (timeOutedAction != null) {
				timeOutedAction();
			}
			yield break;
		}

		// Player properties are reset only once Photon has accepted the connect request.
		if (success && needToResetProperties) {
			IWSingletonMonoBehaviourAuto<Player>.Instance.ResetProperties();
		}

		if (afterConnectingAction != null) {
			afterConnectingAction();
		}
	}

	/// <summary>
	/// Polls every frame until connected and JoinedLobby, or until the elapsed deltaTime sum
	/// reaches timeOut. Afterwards only Connected is checked, so a connection still short of the
	/// lobby at timeout counts as success.
	/// </summary>
	private IEnumerator ConnectCoroutine (System.Action afterConnectAction, float timeOut, System.Action timeOutedAction) {
		float timeLast = 0;
		while ((Connecting || !Connected || ((PhotonNetwork.networkingPeer).State != PeerState.JoinedLobby)) && (timeLast < timeOut || timeOut.Equals(-1))) {
			timeLast += Time.deltaTime;
			yield return null;
		}
		
		if (!Connected) {
			Debug.Log("Time out!");
			if (timeOutedAction != null) {
				timeOutedAction();
			}
		} else if (afterConnectAction != null) {
			afterConnectAction();
		}
	}

	/// <summary>
	/// When already connected, the callback runs synchronously within this call.
	/// </summary>
	public void GetRoomList (System.Action<RoomInfo[]> roomsInfosAction, System.Action timeOutedAction = null) {
		if (Connected) {
            roomsInfosAction(GetFilteredByDeviceRoomInfos());
		} else {
            var timeoutActionClosured = timeOutedAction;
			Connect(() => roomsInfosAction(GetFilteredByDeviceRoomInfos()), timeOutedAction: timeoutActionClosured);
		}
	}

    /// <summary>
    /// The editor sees every room. Other devices see only rooms whose host device string equals
    /// their own or the editor's. The comparison uses ToString because CreateRoom stores the device
    /// as a string.
    /// </summary>
    private RoomInfo[] GetFilteredByDeviceRoomInfos() {
        var device = IWSingletonScriptable<GlobalVariables>.Instance.CurrentDevice;
        return PhotonNetwork.GetRoomList().Where(x => device == Device.editor ||
            x.customProperties[HOST_DEVICE_PROPERTY_NAME].ToString().Equals(IWSingletonScriptable<GlobalVariables>.Instance.CurrentDevice.ToString()) ||
            x.customProperties[HOST_DEVICE_PROPERTY_NAME].ToString().Equals(Device.editor.ToString())).ToArray();
    }

	/// <summary>
	/// Drops rooms already started or holding MAX_PLAYERS_IN_ROOM players. The i-- after RemoveAt
	/// keeps the element that shifted into index i from being skipped.
	/// </summary>
	public void GetRoomsCanBeConnected (System.Action<RoomInfo[]> roomsInfosAction, System.Action timeOutedAction = null) {
		GetRoomList((roomInfosArray) => {
			var roomInfosList = roomInfosArray.ToList();

			for (int i = 0; i < roomInfosList.Count; i++) {
				if ((bool)roomInfosList[i].customProperties[GAME_STARTED_PROPERTY_NAME] || roomInfosList[i].playerCount == MAX_PLAYERS_IN_ROOM) {
					roomInfosList.RemoveAt(i);
					i--;
				}
			}

			roomsInfosAction(roomInfosList.ToArray());
		}, timeOutedAction);
	}

	/// <summary>
	/// Adds a visibility filter on top of the joinable list. No timeout callback is passed through.
	/// </summary>
	public void GetVisibleRooms (System.Action<RoomInfo[]> roomsInfosAction) {
		GetRoomsCanBeConnected((roomInfosArray) => {
			var roomInfosList = roomInfosArray.ToList();
			
			for (int i = 0; i < roomInfosList.Count; i++) {
				if (!roomInfosList[i].visible) {
					roomInfosList.RemoveAt(i);
					i--;
				}
			}
			
			roomsInfosAction(roomInfosList.ToArray());
		});
	}
	
	/// <summary>
	/// Deactivating AIManager first stops bot loops and makes CurrentRoom and GetPlayersInRoom read
	/// Photon.
	/// </summary>
	public void JoinRoom (string roomName, System.Action afterConnectAction = null, float timeOut = -1, System.Action timeOutedAction = null, bool needToResetProperties = true) {
		if (needToResetProperties) {
			IWSingletonMonoBehaviourAuto<Player>.Instance.ResetProperties();
		}
		
		IWSingletonMonoBehaviourAuto<AIManager>.Instance.Activated = false;
		var joinResult = PhotonNetwork.JoinRoom(roomName);
		if (!joinResult) {
			Debug.Log("Cant join " + roomName);
			// No join is under way, so there is nothing to wait for.
			if (timeOutedAction != null) {
				timeOutedAction();
			}
			return;
		}
		
		StartCoroutine(WaitToConnectRoom(afterConnectAction, timeOut, timeOutedAction));
	}
	
	/// <summary>
	/// Nothing is sent over the network. Activating AIManager is what routes CurrentRoom and the
	/// player list to the AI room.
	/// </summary>
	public void JoinAIRoom (AIRoom room, bool needToResetProperties = true) {
		if (needToResetProperties) {
			IWSingletonMonoBehaviourAuto<Player>.Instance.ResetProperties();
		}
		
		CachedRoomName = room.name;
		IWSingletonMonoBehaviourAuto<AIManager>.Instance.Activated = true;
	}
	
	/// <summary>
	/// A null key never matches, and the search covers started and full rooms too.
	/// </summary>
	public void GetRoomInfoBySecretKey (string key, System.Action<RoomInfo> roomInfoAction) {
		GetRoomList((rooms) => {
			roomInfoAction(rooms.FirstOrDefault(x => key != null && key.Equals(x.customProperties[SECRET_KEY_PROPERTY_NAME])));
		});
	}
	
	/// <summary>
	/// Only joinable rooms are searched, so the key of a started or full room triggers
	/// wrongKeyAction.
	/// </summary>
	public void JoinRoomBySecretKey (string key, System.Action afterConnectAction = null, float timeOut = -1, System.Action timeOutedAction = null, System.Action wrongKeyAction = null) {
		GetRoomsCanBeConnected((rooms) => {
			var lRoom = rooms.FirstOrDefault(x => key != null && key.Equals(x.customProperties[SECRET_KEY_PROPERTY_NAME]));
			if (lRoom != null) {
				JoinRoom(lRoom.name, afterConnectAction, timeOut, timeOutedAction);
			} else {
				if (wrongKeyAction != null) {
					wrongKeyAction();
				}
			}
		});
	}
	
	/// <summary>
	/// When not connected, this connects and then calls itself again with the same arguments. No
	/// timeout callback is given, so a failed connect ends silently.
	/// </summary>
	public void CreateRoom (int bet, int tilesCount, int time, bool bonuses, bool rotation, string secretKey = null, System.Action afterCreateAction = null) {
		if (!Connected) {
			Connect(() => CreateRoom(bet, tilesCount, time, bonuses, rotation, secretKey, afterCreateAction));
			return;
		}

		IWSingletonMonoBehaviourAuto<Player>.Instance.ResetProperties();
		
		var lName = string.Empty;
		// The host's nickname starts the user names list, and the host device is stored for
		// GetFilteredByDeviceRoomInfos.
		var options = new RoomOptions {
			maxPlayers = MAX_PLAYERS_IN_ROOM,
            customRoomProperties = new ExitGames.Client.Photon.Hashtable {
                {BET_PROPERTY_NAME, bet},
                {CHUNKS_COUNT_PROPERTY_NAME, tilesCount},
                {TIME_PROPERTY_NAME, time},
                {BONUSES_PROPERTY_NAME, bonuses},
				{ROTATION_PROPERTY_NAME, rotation},
				{SECRET_KEY_PROPERTY_NAME, secretKey},
				{GAME_STARTED_PROPERTY_NAME, false},
				{USER_NAMES_PROPERTY_NAME, new string[] {IWSingletonMonoBehaviourAuto<UserData>.Instance.NickName}},
                {HOST_DEVICE_PROPERTY_NAME, IWSingletonScriptable<GlobalVariables>.Instance.CurrentDevice.ToString()},

            },
			customRoomPropertiesForLobby = new[] {
				BET_PROPERTY_NAME,
				CHUNKS_COUNT_PROPERTY_NAME,
				TIME_PROPERTY_NAME,
				BONUSES_PROPERTY_NAME,
				ROTATION_PROPERTY_NAME,
				SECRET_KEY_PROPERTY_NAME,
				GAME_STARTED_PROPERTY_NAME,
                USER_NAMES_PROPERTY_NAME,
                HOST_DEVICE_PROPERTY_NAME
			}
		};
		PhotonNetwork.CreateRoom(lName, options, TypedLobby.Default);

		if (afterCreateAction != null) {
			System.Action timeOutedAction = () => {
                Debug.Log("Cant join to created room");
			};

			// Waits without limit until the room is entered, then runs afterCreateAction.
			StartCoroutine(WaitToConnectRoom(afterCreateAction, timeOut: -1, timeOutedAction: timeOutedAction));
		}
	}
	
	/// <summary>
	/// Polls every frame. The room name is cached after the callback, and only if a room was
	/// entered.
	/// </summary>
	private IEnumerator WaitToConnectRoom(System.Action afterConnectAction, float timeOut = -1, System.Action timeOutedAction = null) {
		float timeLast = 0;
		while (!InRoom && (timeOut.Equals(-1) || timeLast < timeOut)) {
			timeLast += Time.deltaTime;
			yield return null;
		}
		
		if (!InRoom) {
			Debug.Log("Time out!");
			if (timeOutedAction != null) {
				timeOutedAction();
			}
		} else if (afterConnectAction != null) {
			afterConnectAction();
		}

        if (InRoom) {
            CachedRoomName = CurrentRoom.name;
        }
	}
	
	/// <summary>
	/// In both branches, leaving a started game resets OnlineWinsInRow to 0 and clears GameStarted.
	/// A Photon game also calls LeaveGame and leaves the Photon room. An AI game deactivates
	/// bonuses and AIManager, which stops the bot loops.
	/// </summary>
	public void LeaveRoom () {
		if (!IWSingletonMonoBehaviourAuto<AIManager>.Instance.Activated) {
			if (IWSingletonMonoBehaviour<OnlineGameManager>.Instance.GameStarted) {
				IWSingletonMonoBehaviour<OnlineGameManager>.Instance.LeaveGame();
				IWSingletonMonoBehaviourAuto<UserData>.Instance.OnlineWinsInRow = 0;
			}
			IWSingletonMonoBehaviour<OnlineGameManager>.Instance.GameStarted = false;
			PhotonNetwork.LeaveRoom();
		} else {
			if (IWSingletonMonoBehaviour<OnlineGameManager>.Instance.GameStarted) {
				IWSingletonMonoBehaviourAuto<UserData>.Instance.OnlineWinsInRow = 0;
				IWSingletonMonoBehaviour<BonusesManager>.Instance.DeactivateAllBonuses();
			}
			IWSingletonMonoBehaviour<OnlineGameManager>.Instance.GameStarted = false;
			IWSingletonMonoBehaviourAuto<AIManager>.Instance.Activated = false;
		}
	}
	
	/// <summary>
	/// In an AI game, the list ends with the local player.
	/// </summary>
	public PhotonPlayer[] GetPlayersInRoom () {
		return IWSingletonMonoBehaviourAuto<AIManager>.Instance.Activated ? IWSingletonMonoBehaviourAuto<AIManager>.Instance.GetCurrentRoom().PlayersList : PhotonNetwork.playerList;
	}

}
