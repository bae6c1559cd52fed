/*
 * Runs one timed online puzzle match. The master client, or the local player in an AI game, picks
 * random puzzles from a catalog index, every client downloads each one, and play starts once as
 * many download reports arrive as there are players in the room. RPCs arrive through
 * OnlineGameManagerPhotonAdapter and land in the *RPC methods, which share packInfosForCurGame,
 * the list of puzzles dealt so far in this game. After a puzzle is completed, the next listed
 * puzzle is built, or a new one is dealt and broadcast. Failed loads and lost connections are
 * retried on a short timer, and the game stops when the room's time runs out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

public class OnlineGameManager : IWSingletonMonoBehaviour<OnlineGameManager>{
	/// <summary>
	/// Delay between retries of failed loads and between reconnect ticks, in seconds. 30 ticks add
	/// up to 10.2 s, just past the 10 s window delay below.
	/// </summary>
	private const float ATTEMPTING_TO_RECONNECT_INTERVAL_SECONDS = 0.34f;
	/// <summary>
	/// The disconnected window appears once reconnect attempts pass this many seconds, or when this
	/// many seconds or fewer remain in the game.
	/// </summary>
	private const float SHOW_DISCONNECTED_WINDOW_DELAY_SECONDS = 10f;

	public event Action<PhotonPlayer> PlayerDisconnectedEvent;
	public event Action<PhotonPlayer> PlayerConnectedEvent;

	public OnlineGameManagerPhotonAdapter onlineGameManagerPhotonAdapter;
	public bool GameStarted { get; set;}
	/// <summary>
	/// Set when the first puzzle has been built, and LeftTimeToFinish counts down from it.
	/// </summary>
	private DateTime gameStartedTime;

	/// <summary>
	/// Room property "time" holds whole minutes, so 5 gives 300 seconds. The cast unboxes, so the
	/// property must be stored as an int.
	/// </summary>
	private int GameTimeSeconds{
		get{
			return ((int) IWSingletonMonoBehaviourAuto<MultiplayerController>.Instance.CurrentRoom.customProperties["time"])*60;
		}
	}
	/// <summary>
	/// Game length minus the time since gameStartedTime, clamped at zero. With 300 s and 120 s
	/// elapsed this gives 180, and past 300 s it stays 0.
	/// </summary>
	public float LeftTimeToFinish{
		get{
			return Mathf.Max((float)(GameTimeSeconds-(DateTime.Now-gameStartedTime).TotalSeconds),0f);
		}
	}
	private List<OnlinePlayerInformation> players = new List<OnlinePlayerInformation>();
	public List<OnlinePlayerInformation> Players {
		get {
			return this.players;
		}
		set {
			this.players = value;
		}
	}
    
	/// <summary>
	/// Puzzles dealt in this game, in order. The entry at index puzzlesCompleted is the one to
	/// build next.
	/// </summary>
	private List<PackInfo> packInfosForCurGame; 
	/// <summary>
	/// Maps each pack id to its puzzle ids. It is built once by GenerateRandomPack and kept across
	/// games, and null means it is not built yet.
	/// </summary>
	private Dictionary<string, List<string>> allPuzzles;
	/// <summary>
	/// Puzzles already dealt in this game, grouped by pack, so picks don't repeat until every
	/// puzzle has been used. Cleared in StartGame.
	/// </summary>
	private Dictionary<string, List<string>> generatedPacks = new Dictionary<string, List<string>>();
	private int puzzlesCompleted = 0;
	/// <summary>
	/// Set by a client that dealt a new puzzle, so it builds that puzzle once its own
	/// GetNewPuzzleRPC comes back.
	/// </summary>
	private Action puzzleReceievedCallback;
	/// <summary>
	/// True while the disconnected window is up during reconnection. While it is true, FinishGame
	/// leaves the room instead of showing results.
	/// </summary>
	private bool playerDisconnectedWindowShowed = false;
	private float attemptingToReconnectTimePast = 0;

	/// <summary>
	/// True while AttemptingToReconnect runs. Read on pause to decide whether to restart the loop
	/// on resume.
	/// </summary>
	private bool reconnectingNow = false;
	/// <summary>
	/// Download reports counted by the master client for the current game. Reset in StartGame.
	/// </summary>
	private int playersDownloadedPuzzle = 0;
	/// <summary>
	/// The last puzzle this client finished downloading. The master sends this pair in
	/// StartGameRPC.
	/// </summary>
	private string curPackId;
	private string curPuzzleId;
	private bool needToReconnect = false;

	void Awake(){
		base.Awake ();
		GameStarted = false;
		// Puzzle completions drive GetNewPuzzle. The handler ignores them while no game is
		// running.
		IWSingletonMonoBehaviourAuto<GameEventsManager>.Instance.AddActionToEvent (GameEventType.PuzzleCompleted, PuzzleCompletedHandler);
	}

	/// <summary>
	/// Only the master client, or the local player in an AI game, deals the first puzzle. Other
	/// clients only reset their state and wait for DownloadPuzzleRPC.
	/// </summary>
	public void StartGame(){
		playersDownloadedPuzzle = 0;

		Players.Clear ();
		generatedPacks.Clear ();
        SA_Singleton<AndroidGoogleAnalytics>.instance.SendEvent("OnlineGame", "Game started", DateTime.Now.ToString());
		IWSingletonMonoBehaviour<AnalyticsManager>.Instance.InitGameStartedTime();
		// One entry per player in the room, matched later by the player_id custom property.
		foreach (var item in IWSingletonMonoBehaviourAuto<MultiplayerController>.Instance.GetPlayersInRoom()) {
			Players.Add(new OnlinePlayerInformation(){ Connected = true, Nickname = item.name, Score = 0, Quited = false, Id = (string) item.customProperties["player_id"]});
		}

		IWSingletonMonoBehaviour<UIManager>.Instance.HideWindow (WindowType.RoomWindow);
		IWSingletonMonoBehaviour<UIManager>.Instance.HideWindow (WindowType.SingleplayGameplayWindow);
		IWSingletonMonoBehaviour<UIManager> .Instance.ShowWindow(WindowType.MultiplayerGameplayWindow);
		IWSingletonMonoBehaviour<UIManager>.Instance.HideWindow (WindowType.MainMenuPanel);
		IWSingletonMonoBehaviour<UIManager> .Instance.ShowWindow(WindowType.LoadingWindow);

		if (IWSingletonMonoBehaviourAuto<AIManager> .Instance.Activated) {
			// Against AI no other client has to download, so the puzzle starts directly.
			GenerateRandomPack(StartGameRPC);
		} else if(PhotonNetwork.isMasterClient){
			var roomProperties = IWSingletonMonoBehaviourAuto<MultiplayerController>.Instance.CurrentRoom.customProperties;
			roomProperties["game_started"] = true;
			IWSingletonMonoBehaviourAuto<MultiplayerController>.Instance.CurrentRoom.SetCustomProperties(roomProperties);

			GenerateRandomPack(delegate(string packId, string puzzleId) {
				// Sent to all clients, the master included, so the master's own download also
				// counts toward the start.
				onlineGameManagerPhotonAdapter.RPC("DownloadPuzzleRPC",PhotonTargets.All , packId, puzzleId);
			});
		}
	}

	/// <summary>
	/// The start fires exactly when the count equals the room's player count, for example on the
	/// third report in a three-player room. A fourth report no longer matches, so it does not fire
	/// again.
	/// </summary>
	public void HandleOtherPlayerDownloadedPuzzleRPC(){
		if (PhotonNetwork.isMasterClient) {
			playersDownloadedPuzzle++;
			if ((int)playersDownloadedPuzzle == (int)(IWSingletonMonoBehaviourAuto<MultiplayerController>.Instance.CurrentRoom.playerCount)) {
				// Sends the pair that the master itself last downloaded.
				onlineGameManagerPhotonAdapter.RPC ("StartGameRPC", PhotonTargets.All,  curPackId, curPuzzleId);
			}
		}
	}

	public void DownloadPuzzleRPC(string packId, string puzzleId){
		IWSingletonMonoBehaviourAuto<Catalog>.Instance.GetImagesPacksCatalog(delegate(ImagesPacksCatalog imgsPacksCatalog) {
			imgsPacksCatalog.GetPackById(packId, delegate(ImagesPackInfo pack) {
				// A missing pack or image counts as a failed load: the disconnected window is
				// shown and the same download is retried after the interval.
				ImageInfo puzzleImageInfo = pack == null ? null : pack.images.CachedElements.Values.FirstOrDefault(x=> x.id.Equals(puzzleId));
				if(puzzleImageInfo == null){
					HandlePlayerDisconnected(() => DownloadPuzzleRPC(packId, puzzleId));
					return;
				}
				// This client reports to the master only after the full image is fetched, so the
				// start waits for its download.
				puzzleImageInfo.GetFullImage(delegate(Texture2D fullImg) {
					curPackId = packId;
					curPuzzleId = puzzleId;
					onlineGameManagerPhotonAdapter.RPC("HandleOtherPlayerDownloadedPuzzleRPC", PhotonTargets.MasterClient);
				});
			});
		});

	}

	/// <summary>
	/// Builds the pack-to-puzzle index once from the catalog and reuses it afterwards. If any pack
	/// fails to load, the index is dropped and the whole load is retried once after the reconnect
	/// delay.
	/// </summary>
	private void GenerateRandomPack(Action<string, string> actionAfterGenerate){
		if (allPuzzles == null) {
			// The local puzzles keeps the dictionary this attempt fills, so callbacks of an
			// abandoned attempt write only into their own copy.
			var puzzles = allPuzzles = new Dictionary<string, List<string>> ();
			IWSingletonMonoBehaviourAuto<Catalog>.Instance.GetImagesPacksCatalog (delegate(ImagesPacksCatalog imgPacks) {
				// The pick happens in the callback of the last pack to load. With three packs, the
				// third successful load triggers it.
				var packsShouldBeLoaded = imgPacks.packs_short.CachedElements.Count;
				var packsLoaded = 0;
				foreach (var item in imgPacks.packs_short.CachedElements.Values) {
					puzzles.Add(item.id, new List<string>());
					var packShortInfo = item;
					imgPacks.GetPackById(item.id, delegate(ImagesPackInfo pack) {
						if(pack == null){
							// Setting this to null forces a full rebuild on the retry, so a partly
							// filled index is never used. Only the attempt's first failure retries;
							// its other callbacks fill only the attempt's own index.
							if (allPuzzles == puzzles) {
								allPuzzles = null;
								HandlePlayerDisconnected(delegate {
									GenerateRandomPack (actionAfterGenerate);
								});
							}
							return;
						}
						packsLoaded++;
						foreach (var item2 in pack.images.CachedElements.Values) {
							puzzles[packShortInfo.id].Add(item2.id);
						}

						if(packsLoaded == packsShouldBeLoaded){
							IWSingletonMonoBehaviour<UIManager>.Instance.HideWindow(WindowType.PlayerDisconnectedWindow);
							GetRandomPuzzleFromAllPuzzles(actionAfterGenerate);
						}
					});
				}
			});
		} else {
			IWSingletonMonoBehaviour<UIManager>.Instance.HideWindow(WindowType.PlayerDisconnectedWindow);
			GetRandomPuzzleFromAllPuzzles (actionAfterGenerate);
		}
	}

	/// <summary>
	/// Picks a puzzle not yet dealt in this game. Example: index A{a1,a2}, B{b1} with a1 and b1
	/// dealt leaves A{a2}, so a2 is chosen. Once a2 is also dealt nothing is left, so the history
	/// is cleared and the pick restarts from the full index.
	/// </summary>
	private void GetRandomPuzzleFromAllPuzzles(Action<string,string> actionAfterGenerate){
		// Copies each list so that the removals below leave allPuzzles intact.
		var allPuzzlesClone = new Dictionary<string, List<string>> ();
		foreach(var item in allPuzzles){
			// A pack without pictures has nothing to give out.
			if (item.Value.Count == 0) {
				continue;
			}
			allPuzzlesClone.Add(item.Key, new List<string>());
			foreach(var item2 in item.Value){
				allPuzzlesClone[item.Key].Add(item2);
			}
		}

		List<string> keysToRemove = new List<string> ();
		foreach (var item in generatedPacks) {
			foreach(var item2 in item.Value){
				allPuzzlesClone[item.Key].Remove(item2);
			}
			if(allPuzzlesClone[item.Key].Count == 0){
				keysToRemove.Add(item.Key);
			}
		}

		foreach (var item in keysToRemove) {
			allPuzzlesClone.Remove(item);
		}

		if (allPuzzlesClone.Count == 0) {
			// Every puzzle has been dealt, so repeats are allowed again from the full set.
			generatedPacks.Clear ();
			GetRandomPuzzleFromAllPuzzles (actionAfterGenerate);
			return;
		}

		var packKeysList = allPuzzlesClone.Keys.ToList ();
		// Random.Range with ints excludes its upper bound, so the index stays within the list.
		var packId = packKeysList[UnityEngine.Random.Range(0, allPuzzlesClone .Count)];

		var puzzleId = allPuzzlesClone[packId][UnityEngine.Random.Range(0, allPuzzlesClone [packId].Count)];
		if (!generatedPacks.ContainsKey (packId)) {
			generatedPacks.Add (packId, new List<string>());
		}
		// Records the pick before the callback runs, so the next call skips it.
		generatedPacks [packId].Add (puzzleId);
		actionAfterGenerate (packId, puzzleId);
	}

	/// <summary>
	/// Stops the game when the clock reaches zero. After that, PuzzleCompletedHandler ignores
	/// further completions.
	/// </summary>
	void Update(){
		if (GameStarted) {
			if(LeftTimeToFinish <= 0){
				GameStarted = false;
			}
		}
	}

	/// <summary>
	/// Runs on every client and resets the dealt list to contain only the given first puzzle.
	/// </summary>
	public void StartGameRPC(string targetPackId, string targetPuzzleId){

		IWSingletonMonoBehaviour<BonusesManager>.Instance.RemoveAllCooldowns();

		IWSingletonMonoBehaviour<UIManager> .Instance.ShowWindow(WindowType.LoadingWindow);
	
			puzzlesCompleted = 0;
			packInfosForCurGame = new List<PackInfo>(){new PackInfo(){ packId = targetPackId, puzzleId = targetPuzzleId}};

			StartSolveFirstPuzzle ();
		
			// Removed again in FinishGame.
			IWSingletonMonoBehaviourAuto<GameEventsManager>.Instance.AddActionToEvent (GameEventType.PlayersPropertyChanged, UpdatePlayers);

		IWSingletonMonoBehaviourAuto<UserData>.Instance.GamesAmount++;
        IWSingletonMonoBehaviourAuto<Player>.Instance.IsReady = false;
	}

    /// <summary>
    /// Builds packInfosForCurGame[0]. A missing image or a null full image is retried through
    /// HandlePlayerDisconnected, which calls this method again.
    /// </summary>
    private void StartSolveFirstPuzzle(){
        string targetPackId = packInfosForCurGame [0].packId;
        string targetPuzzleId = packInfosForCurGame [0].puzzleId; 
        IWSingletonMonoBehaviourAuto<Catalog>.Instance.GetImagesPacksCatalog(delegate(ImagesPacksCatalog packCatalog) {
			packCatalog.GetPackById(targetPackId, delegate(ImagesPackInfo pack) {
				ImageInfo puzzleImageInfo = pack.images.CachedElements.Values.FirstOrDefault(x=> x.id.Equals(targetPuzzleId));

				if(puzzleImageInfo == null){
					HandlePlayerDisconnected(StartSolveFirstPuzzle);
					return;
				}

				puzzleImageInfo.GetFullImage(delegate(Texture2D fullImg) {

					if(fullImg == null){
						HandlePlayerDisconnected(StartSolveFirstPuzzle);
						return;
					}
					IWSingletonMonoBehaviour<UIManager>.Instance.HideWindow(WindowType.PlayerDisconnectedWindow);

					// Rotation and tile count come from room properties, so all players build the
					// same kind of puzzle.
					IWSingletonMonoBehaviour<PuzzleCreator>.Instance.RotationEnabled = (bool) IWSingletonMonoBehaviourAuto<MultiplayerController>.Instance.CurrentRoom.customProperties["rotation"];
					IWSingletonMonoBehaviour<PuzzleCreator>.Instance.SelectedPinPrefabIndex = 0;
					IWSingletonMonoBehaviour<PuzzleCreator>.Instance.SetDistortion(0f);
					IWSingletonMonoBehaviour<PuzzleCreator>.Instance.CreatePuzzle(targetPackId, targetPuzzleId, delegate {
						IWSingletonMonoBehaviour<UIManager> .Instance.HideWindow(WindowType.SingleplayGameplayWindow);
						IWSingletonMonoBehaviour<UIManager>.Instance.UpdateDataOnWindow(WindowType.TopPanel);
						// The room's bet is taken from the chips only after the puzzle is built,
						// and the clock starts in the same step.
						IWSingletonMonoBehaviourAuto<UserData>.Instance.ChipsCount -= (int)IWSingletonMonoBehaviourAuto<MultiplayerController>.Instance.CurrentRoom.customProperties["bet"];
						GameStarted = true;
						IWSingletonMonoBehaviourAuto<GameEventsManager>.Instance.CallEvent(GameEventType.OnlineGameStarted, null);
						gameStartedTime = DateTime.Now;
					}, (int) IWSingletonMonoBehaviourAuto<MultiplayerController>.Instance.CurrentRoom.customProperties["tiles"], true);
				});
			});

		});
	}

	/// <summary>
	/// Each failed attempt schedules another one, so retries continue until tryMethod succeeds. The
	/// window stays up until a success path hides it.
	/// </summary>
	private void HandlePlayerDisconnected(Action tryMethod){
		IWSingletonMonoBehaviour<UIManager>.Instance.ShowWindow(WindowType.PlayerDisconnectedWindow);
		StartCoroutine(TryingStartSolveFirstPuzzle(tryMethod));
	}

	private IEnumerator TryingStartSolveFirstPuzzle(Action tryMethod){
		yield return new WaitForSeconds(ATTEMPTING_TO_RECONNECT_INTERVAL_SECONDS);
		tryMethod();
	}

	/// <summary>
	/// Once incremented, puzzlesCompleted indexes the next entry of packInfosForCurGame.
	/// </summary>
	void PuzzleCompletedHandler(Dictionary<string, object> parameters){
		if (!GameStarted)
			return;
		puzzlesCompleted++;
		GetNewPuzzle ();
	}


	void GetNewPuzzle(){
		// When the index already exists, GenerateRandomPack calls back at once, so GetNewPuzzleRPC
		// has already appended the entry read on the next line. For example, after the first
		// puzzle puzzlesCompleted is 1 and the list has two entries.
		if (IWSingletonMonoBehaviourAuto<AIManager> .Instance.Activated) {
			GenerateRandomPack(GetNewPuzzleRPC);
			PackInfo packInfo = packInfosForCurGame[puzzlesCompleted];
			IWSingletonMonoBehaviour<UIManager> .Instance.ShowWindow(WindowType.LoadingWindow);
			IWSingletonMonoBehaviour<PuzzleCreator>.Instance.CreatePuzzle(packInfo.packId, packInfo.puzzleId,null, null, true);
		} else {
			// Another player already dealt this puzzle through GetNewPuzzleRPC, so this client
			// only builds it.
			if(packInfosForCurGame.Count > puzzlesCompleted){
				PackInfo packInfo = packInfosForCurGame[puzzlesCompleted];
				IWSingletonMonoBehaviour<UIManager>.Instance.ShowWindow(WindowType.LoadingWindow);
				IWSingletonMonoBehaviour<PuzzleCreator>.Instance.CreatePuzzle(packInfo.packId, packInfo.puzzleId,null, null, true);
			}else{
				// Otherwise this client deals the puzzle. The broadcast reaches this client too
				// and appends the pair, and the stored callback then reruns GetNewPuzzle, which
				// finds it. Example: with two entries and two puzzles completed, the RPC makes
				// three entries and entry 2 is built.
				GenerateRandomPack(delegate(string packId, string puzzleId) {
					puzzleReceievedCallback = delegate {
						GetNewPuzzle ();
					};
					onlineGameManagerPhotonAdapter.RPC("GetNewPuzzleRPC", PhotonTargets.All, packId, puzzleId);

				});
			}
		}
	}

	/// <summary>
	/// If the disconnected window is up, the player goes back to the menu without results, as in
	/// ExitGame but without loading the saved puzzle, and the reconnect loop is stopped.
	/// </summary>
	public void FinishGame(){
		GameStarted = false;

		IWSingletonMonoBehaviour<UIManager>.Instance.HideWindow(WindowType.OnlineGameplayLeftPanel);
		IWSingletonMonoBehaviour<UIManager>.Instance.HideWindow(WindowType.OnlineGameplayRightPanel);
		IWSingletonMonoBehaviourAuto<GameEventsManager>.Instance.RemoveActionFromEvent(GameEventType.PlayersPropertyChanged, UpdatePlayers);
        IWSingletonMonoBehaviour<AnalyticsManager>.Instance.SendOnlineGameTime();
		if (!playerDisconnectedWindowShowed) {
			IWSingletonMonoBehaviour<UIManager>.Instance.ShowWindow (WindowType.ResultsWindow);
		} else {
			IWSingletonMonoBehaviourAuto<UserData>.Instance.OnlineWinsInRow = 0;
			IWSingletonMonoBehaviourAuto<GameEventsManager>.Instance.CallEvent(GameEventType.OnlineGameCompleted, null);
			IWSingletonMonoBehaviourAuto<MultiplayerController>.Instance.LeaveRoom();
			IWSingletonMonoBehaviour<UIManager>.Instance.HideWindow(WindowType.PlayerDisconnectedWindow);
			IWSingletonMonoBehaviour<UIManager>.Instance.HideWindow (WindowType.TopPanel);
			IWSingletonMonoBehaviour<UIManager>.Instance.ShowWindow (WindowType.SingleplayGameplayWindow);
			IWSingletonMonoBehaviour<UIManager>.Instance.InstantShowMainMenuPanel();
			IWSingletonMonoBehaviour<UIManager>.Instance.HideWindow (WindowType.MultiplayerGameplayWindow);
			IWSingletonMonoBehaviour<PuzzleCreator>.Instance.Clear(false);
			reconnectingNow = false;
			// Stopping by name works because every StartCoroutine call for this loop passes its
			// name.
			StopCoroutine("AttemptingToReconnect");
		}
	}

	/// <summary>
	/// The pending callback runs once and is then cleared, so later deals by other players only
	/// append to the list.
	/// </summary>
	public void GetNewPuzzleRPC(string packId, string puzzleId){
		packInfosForCurGame.Add (new PackInfo (){ packId = packId, puzzleId = puzzleId});
		if (puzzleReceievedCallback != null) {
			puzzleReceievedCallback();
			puzzleReceievedCallback = null;
		}
	}

	/// <summary>
	/// Subscribers run first. Then, during a game, the matching entry is marked connected and
	/// PlayersPropertyChanged notifies listeners.
	/// </summary>
	public void CallPlayerConnectedEvent(PhotonPlayer player){
		if (PlayerConnectedEvent != null) {
			PlayerConnectedEvent(player);
		}
		if (GameStarted) {
			Players.FirstOrDefault(x=> x.Id.Equals(player.customProperties["player_id"].ToString())).Connected = true;
			IWSingletonMonoBehaviourAuto<GameEventsManager> .Instance.CallEvent(GameEventType.PlayersPropertyChanged, null);
		}
	}

	public void CallPlayerDisconnectedEvent(PhotonPlayer player){
		if (PlayerDisconnectedEvent != null) {
			PlayerDisconnectedEvent(player);
		}
		if (GameStarted) {
			Players.FirstOrDefault(x=> x.Id.Equals(player.customProperties["player_id"].ToString())).Connected = false;
			IWSingletonMonoBehaviourAuto<GameEventsManager> .Instance.CallEvent(GameEventType.PlayersPropertyChanged, null);
		}

	}

	/// <summary>
	/// Reconnection is attempted only while a game is running. The timer and the window flag start
	/// fresh for each drop.
	/// </summary>
	public void CallDisconnectedEvent(){
		if (GameStarted) {
			attemptingToReconnectTimePast = 0;
			playerDisconnectedWindowShowed = false;
			StartCoroutine("AttemptingToReconnect");
			reconnectingNow = true;
		}
	}

	/// <summary>
	/// Ticks once per interval until a rejoin succeeds. attemptingNow allows only one Connect at a
	/// time, and the failure callbacks clear it so the next tick tries again. Success callbacks set
	/// reconnected, which is checked after the next wait.
	/// </summary>
	private IEnumerator AttemptingToReconnect(){
		bool reconnected = false;
		bool attemptingNow = false;
		while (!reconnected) {
			yield return new WaitForSeconds(ATTEMPTING_TO_RECONNECT_INTERVAL_SECONDS);
			attemptingToReconnectTimePast+=ATTEMPTING_TO_RECONNECT_INTERVAL_SECONDS;
			if(reconnected){
				reconnectingNow = false;
				yield break;
			}
			if(!playerDisconnectedWindowShowed){
				// For example, after 30 ticks 10.2 s have passed and the window appears. It also
				// appears on the first tick if 10 s or less of the game remain.
				if(attemptingToReconnectTimePast > SHOW_DISCONNECTED_WINDOW_DELAY_SECONDS || LeftTimeToFinish <= SHOW_DISCONNECTED_WINDOW_DELAY_SECONDS){
					playerDisconnectedWindowShowed = true;
				 	IWSingletonMonoBehaviour<UIManager>.Instance.ShowWindow(WindowType.PlayerDisconnectedWindow);
				}
			}

			if(!attemptingNow){
				attemptingNow = true;
                IWSingletonMonoBehaviourAuto<MultiplayerController>.Instance.Connect(delegate {
                        if(IWSingletonMonoBehaviourAuto<AIManager>.Instance.Activated){
                            // An AI game rejoins its AI room and counts as reconnected right after
                            // the join call, without waiting for the join to finish.
                            IWSingletonMonoBehaviourAuto<MultiplayerController>.Instance.JoinAIRoom(IWSingletonMonoBehaviourAuto<AIManager>.Instance.GetCurrentRoom(), false);
							attemptingNow = false;
							if(playerDisconnectedWindowShowed) {
								IWSingletonMonoBehaviour<UIManager>.Instance.HideWindow(WindowType.PlayerDisconnectedWindow);
								playerDisconnectedWindowShowed = false;
							}
                            reconnected = true;
                        }else{

                            // A normal game rejoins the cached room name, and only the join's
                            // success callback marks it as reconnected.
                            IWSingletonMonoBehaviourAuto<MultiplayerController>.Instance.JoinRoom(IWSingletonMonoBehaviourAuto<MultiplayerController>.Instance.CachedRoomName, delegate {
								attemptingNow = false;
								if(playerDisconnectedWindowShowed) {
									IWSingletonMonoBehaviour<UIManager>.Instance.HideWindow(WindowType.PlayerDisconnectedWindow);
									playerDisconnectedWindowShowed = false;
								}
                                reconnected = true;
							}, -1f, delegate {
								attemptingNow = false;
							}, false);
                        }
						}, -1f, delegate {
							attemptingNow = false;
						}, false);
			}
		}
		// Reached when success was set within the same tick, before the loop condition is checked
		// again.
		reconnectingNow = false;
	}

	/// <summary>
	/// Copies each room player's score property onto the matching entry, skipping room players that
	/// have no entry. The parameters are ignored.
	/// </summary>
	void UpdatePlayers (Dictionary<string, object> paramters){
		foreach (var item in IWSingletonMonoBehaviourAuto<MultiplayerController>.Instance.GetPlayersInRoom()) {
			var player = item;
			var info = Players.FirstOrDefault(x=> x.Id.Equals(player.customProperties["player_id"].ToString()));
			if (info == null){continue;}

			info.Score = (int) player.customProperties["score"];
		}
	}

	/// <summary>
	/// The leave is broadcast to all clients, this one included, so every client marks the same
	/// player as quit.
	/// </summary>
	public void LeaveGame(){
		if (!GameStarted)
			return;
		IWSingletonMonoBehaviour<BonusesManager>.Instance.DeactivateAllBonuses();
		onlineGameManagerPhotonAdapter.RPC ("LeaveGameRPC", PhotonTargets.All, IWSingletonMonoBehaviourAuto<UserData>.Instance.Id);
	}

	public void LeaveGameRPC(string leaverId){
		players.FirstOrDefault (x => x.Id.Equals (leaverId)).Quited = true;
		IWSingletonMonoBehaviourAuto<GameEventsManager> .Instance.CallEvent (GameEventType.PlayersPropertyChanged, null);
	}

	/// <summary>
	/// On pause, remembers whether a reconnect was running. On resume, the loop is stopped and
	/// started again so only one instance runs. The elapsed time is kept, so the window delay is
	/// not reset.
	/// </summary>
	void OnApplicationPause(bool paused){
		if (paused) {
			needToReconnect = reconnectingNow;
		} else if (needToReconnect) {
			StopCoroutine("AttemptingToReconnect");
			StartCoroutine("AttemptingToReconnect");
		}
	}

    /// <summary>
    /// Leaves the online game for the menu and restores the saved single-player puzzle.
    /// </summary>
    public void ExitGame()
    {
        SA_Singleton<AndroidGoogleAnalytics>.instance.SendEvent("OnlineGame", "Leave game", IWSingletonMonoBehaviourAuto<UserData>.Instance.NickName);
        IWSingletonMonoBehaviourAuto<UserData>.Instance.OnlineWinsInRow = 0;
        IWSingletonMonoBehaviourAuto<GameEventsManager>.Instance.CallEvent(GameEventType.OnlineGameCompleted, null);
        IWSingletonMonoBehaviourAuto<MultiplayerController>.Instance.LeaveRoom();
        IWSingletonMonoBehaviour<UIManager>.Instance.HideWindow(WindowType.TopPanel);
        IWSingletonMonoBehaviour<UIManager>.Instance.HideWindow(WindowType.OnlineGameplayLeftPanel);
        IWSingletonMonoBehaviour<UIManager>.Instance.HideWindow(WindowType.OnlineGameplayRightPanel);
        IWSingletonMonoBehaviour<UIManager>.Instance.ShowWindow(WindowType.SingleplayGameplayWindow);
        IWSingletonMonoBehaviour<UIManager>.Instance.InstantShowMainMenuPanel();
        IWSingletonMonoBehaviour<UIManager>.Instance.HideWindow(WindowType.MultiplayerGameplayWindow);
        IWSingletonMonoBehaviour<PuzzleCreator>.Instance.Clear(false);
        IWSingletonMonoBehaviour<PuzzleCreator>.Instance.LoadSavedPuzzle(true);
    }

    /// <summary>
    /// One dealt puzzle, made of a pack id and a puzzle id.
    /// </summary>
    private class PackInfo{
		public string packId;
		public string puzzleId;
	}
}
