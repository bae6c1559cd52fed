/*
 * A Room subclass holding one or two generated players plus the local player, so room-reading code
 * can run a bot game without joining a Photon room.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class AIRoom : Room {

	private AIPhotonPlayer[] playersList;
	/// <summary>
	/// Builds a new array on each read, with the bots first and the local player last.
	/// </summary>
	public PhotonPlayer[] PlayersList {
		get {
			List<PhotonPlayer> results = new List<PhotonPlayer>();
			foreach (var player in playersList) {
				results.Add(player);
			}
			results.Add(PhotonNetwork.player);
			return results.ToArray();
		}
	}

	private const int MIN_BOTS_COUNT = 1;
	private const int MAX_BOTS_COUNT = 2;
	
	private int GetNeedPlayersCount () {
		// The integer Random.Range excludes its maximum, hence the +1, so this gives 1 or 2.
		return Random.Range(MIN_BOTS_COUNT, MAX_BOTS_COUNT + 1);
	}

	internal AIRoom(string roomName, RoomOptions options) : base (roomName, options) {
		playersList = new AIPhotonPlayer[GetNeedPlayersCount()];
		for (int i = 0; i < playersList.Length; i++) {
			playersList[i] = AIPhotonPlayer.CreateNew();
		}
		var playerNames = playersList.Select(x => x.name).ToArray();
		customProperties.Add(MultiplayerController.USER_NAMES_PROPERTY_NAME, playerNames);
		name = "AIRoom";
	}

}
