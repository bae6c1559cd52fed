using ExitGames.Client.Photon;
using UnityEngine;

public class OnlineGameManagerPhotonAdapter : PhotonView{

	[RPC]
	private void StartGameRPC(string packId, string puzzleId){
		IWSingletonMonoBehaviour<OnlineGameManager> .Instance.StartGameRPC(packId, puzzleId);
	}
	
	[RPC]
	private void GetNewPuzzleRPC(string packId, string puzzleId){
		IWSingletonMonoBehaviour<OnlineGameManager> .Instance.GetNewPuzzleRPC (packId, puzzleId);
	}

	[RPC]
	private void LeaveGameRPC(string leaverName){
		IWSingletonMonoBehaviour<OnlineGameManager>.Instance.LeaveGameRPC(leaverName);
	}
	[RPC]
	private void DownloadPuzzleRPC(string packId, string puzzleId){
		IWSingletonMonoBehaviour<OnlineGameManager> .Instance.DownloadPuzzleRPC(packId, puzzleId);
	}

	[RPC]
	private void HandleOtherPlayerDownloadedPuzzleRPC(){
		IWSingletonMonoBehaviour<OnlineGameManager> .Instance.HandleOtherPlayerDownloadedPuzzleRPC();
	}

	void OnPhotonPlayerConnected(PhotonPlayer newPlayer){
		IWSingletonMonoBehaviour<OnlineGameManager>.Instance.CallPlayerConnectedEvent(newPlayer);
	}
	
	void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer){
		IWSingletonMonoBehaviour<OnlineGameManager>.Instance.CallPlayerDisconnectedEvent(otherPlayer);
	}

	void OnConnectionFail(){
		IWSingletonMonoBehaviour<OnlineGameManager>.Instance.CallDisconnectedEvent();
	}

	/// <summary>
	/// Any player's property change, such as a new score, is re-raised with an empty dictionary.
	/// UpdatePlayers ignores that dictionary and rereads all room players.
	/// </summary>
	void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps){
		var player = playerAndUpdatedProps [0] as PhotonPlayer;
		IWSingletonMonoBehaviourAuto<GameEventsManager>.Instance.CallEvent(GameEventType.PlayersPropertyChanged, new System.Collections.Generic.Dictionary<string, object>());
	}
}
