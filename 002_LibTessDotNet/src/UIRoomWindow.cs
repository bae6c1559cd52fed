/*
 * Drives the multiplayer room lobby: it fills a fixed set of player slots from the room's players
 * and their custom properties, then runs one-second countdowns based on who is ready. Show
 * subscribes to player-property and connect/disconnect events only when the window is not yet
 * shown, and Hide removes them only while it is shown, so each subscription is paired with one
 * removal. Each of those events leads to UpdateData, which refreshes the slots first and then
 * reads their active and ready flags to decide whether the auto-leave or game-start countdown
 * should run. When the auto-leave countdown ends, the player leaves the room; when the start
 * countdown ends, the multiplayer gameplay window opens and the game starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIRoomWindow : UIBaseWindow
{
	/// <summary>
	/// One on-screen player slot, serialized so its labels can be assigned in the inspector; the
	/// countdown checks count its active flag and its readyLabel state.
	/// </summary>
	[Serializable]
	public class UIRoomPlayer
	{
		public Text nicknameLabel;

		public Text gamesCountLabel;

		public Text winsPercentageLabel;

		public GameObject readyLabel;

		/// <summary>
		/// True while the slot shows a room player; Init sets it and Clear resets it.
		/// </summary>
		public bool active;

		public void Clear()
		{
			nicknameLabel.text = string.Empty;
			gamesCountLabel.text = string.Empty;
			winsPercentageLabel.text = string.Empty;
			readyLabel.SetActive(false);
			active = false;
		}

		/// <summary>
		/// A missing property key leaves its label untouched, so a reused slot keeps the earlier
		/// text or ready state until the key appears.
		/// </summary>
		public void Init(PhotonPlayer player)
		{
			active = true;
			nicknameLabel.text = player.name;
			object value;
			if (player.customProperties.TryGetValue("isReady", out value))
			{
				readyLabel.SetActive((bool)value);
			}
			object value2;
			if (player.customProperties.TryGetValue("games", out value2))
			{
				gamesCountLabel.text = value2.ToString();
			}
			object value3;
			if (player.customProperties.TryGetValue("wins", out value3))
			{
				if (((int)value2).Equals(0))
				{
					winsPercentageLabel.text = "0%";
				}
				else
				{
					// The percentage is truncated, not rounded: 1 win out of 3 games gives 33.33,
					// which is cast to 33 and shown as "33%".
					winsPercentageLabel.text = (int)((float)(int)value3 / (float)(int)value2 * 100f) + "%";
				}
			}
		}
	}

	private const float AUTO_LEAVE_DELAY_SECONDS = 20f;

	private const float GAME_WILL_BE_STARTED_IN_DELAY = 10f;

	[SerializeField]
	public Text chipsAmount;

	public List<UIRoomPlayer> roomPlayers;

	public Text autoLeaveInLabel;

	public GameObject autoLeaveSpinner;

	public GameObject autoLeaveLabel;

	public Text gameWillBeStartedInLabel;

	public GameObject gameWillBeStartedSpinner;

	public GameObject gameWillBeStartedLabel;

	public GameObject readyLabel;

	public GameObject readyButton;

	public GameObject notReadyButton;

	public Button onlineButton;

	/// <summary>
	/// Tracks whether AutoLeaveCoroutine is running, so UpdateData starts or stops it only on a
	/// change; StartAutoLeaveCoroutine and StopAutoLeaveCoroutine keep it in step.
	/// </summary>
	private bool autoleavingCoroutineActive;

	/// <summary>
	/// Plays the same role for GameWillBeStartedCoroutine.
	/// </summary>
	private bool startingGame;

	/// <summary>
	/// Raised only when Show moves the window from hidden to shown, not on repeated Show calls
	/// while it is visible.
	/// </summary>
	public static event Action WindowShown;

	public override void Show(Dictionary<string, object> parameters)
	{
		IWSingletonMonoBehaviour<PuzzleCreator>.Instance.PuzzleBlockerSetActive(true);
		if (!base.IsShown)
		{
			IWSingletonMonoBehaviourAuto<GameEventsManager>.Instance.AddActionToEvent(GameEventType.PlayersPropertyChanged, PlayerPropertiesChangedEvent);
			IWSingletonMonoBehaviour<OnlineGameManager>.Instance.PlayerConnectedEvent += PlayerConnectedOrDisconnected_handler;
			IWSingletonMonoBehaviour<OnlineGameManager>.Instance.PlayerDisconnectedEvent += PlayerConnectedOrDisconnected_handler;
			if (UIRoomWindow.WindowShown != null)
			{
				UIRoomWindow.WindowShown();
			}
		}
		// Both countdowns are cancelled on every Show, and UpdateData decides afresh whether to
		// restart them.
		StopAutoLeaveCoroutine();
		StopGameWillBeStartedCoroutine();
		base.Show(parameters);
		IWSingletonMonoBehaviour<UIManager>.Instance.ShowWindow(WindowType.TopPanel);
		IWSingletonMonoBehaviour<UIManager>.Instance.HideWindow(WindowType.PuzzleCompletedPanel);
		IWSingletonMonoBehaviour<UIManager>.Instance.PuzzleBackgroundSetActive(true);
	}

	private void PlayerConnectedOrDisconnected_handler(PhotonPlayer player)
	{
		UpdateData();
	}

	public override void Hide()
	{
		IWSingletonMonoBehaviour<PuzzleCreator>.Instance.PuzzleBlockerSetActive(false);
		if (base.IsShown)
		{
			IWSingletonMonoBehaviourAuto<GameEventsManager>.Instance.RemoveActionFromEvent(GameEventType.PlayersPropertyChanged, PlayerPropertiesChangedEvent);
			IWSingletonMonoBehaviour<OnlineGameManager>.Instance.PlayerConnectedEvent -= PlayerConnectedOrDisconnected_handler;
			IWSingletonMonoBehaviour<OnlineGameManager>.Instance.PlayerDisconnectedEvent -= PlayerConnectedOrDisconnected_handler;
		}
		base.Hide();
	}

	public override void UpdateData()
	{
		base.UpdateData();
		readyButton.SetActive(!IWSingletonMonoBehaviourAuto<Player>.Instance.IsReady);
		notReadyButton.SetActive(IWSingletonMonoBehaviourAuto<Player>.Instance.IsReady);
		// The room must carry a "bet" property, because it is read through the indexer.
		chipsAmount.text = IWSingletonMonoBehaviourAuto<MultiplayerController>.Instance.CurrentRoom.customProperties["bet"].ToString();
		int num = 0;
		// Players fill slots in room order from index 0, and the loop below clears every slot
		// after the last player, so a player who left no longer shows.
		foreach (PhotonPlayer item in IWSingletonMonoBehaviourAuto<MultiplayerController>.Instance.GetPlayersInRoom())
		{
			roomPlayers[num].Init(item);
			num++;
		}
		for (; num <= roomPlayers.Count - 1; num++)
		{
			roomPlayers[num].Clear();
		}
		// Each countdown starts or stops only when the needed state differs from its flag, so a
		// running countdown is not restarted on every property change.
		if (NeedToStartAutoLeaveCoroutine() && !autoleavingCoroutineActive)
		{
			StartAutoLeaveCoroutine();
		}
		else if (!NeedToStartAutoLeaveCoroutine() && autoleavingCoroutineActive)
		{
			StopAutoLeaveCoroutine();
		}
		if (NeedToStartGameWillBeStartedCoroutine() && !startingGame)
		{
			StartGameWillBeStartedCoroutine();
		}
		else if (!NeedToStartGameWillBeStartedCoroutine() && startingGame)
		{
			StopGameWillBeStartedCoroutine();
		}
		// The ready prompt is hidden while the auto-leave countdown shows; otherwise it shows only
		// while the local player is not ready.
		if (autoleavingCoroutineActive)
		{
			readyLabel.SetActive(false);
		}
		else
		{
			readyLabel.SetActive(!IWSingletonMonoBehaviourAuto<Player>.Instance.IsReady);
		}
	}

	/// <summary>
	/// True only when the local player is not ready and exactly one active slot lacks the ready
	/// label. Example: three active slots, two showing ready, local player not ready gives an
	/// unready count of 1, so the 20-second auto-leave runs. A single active slot never triggers
	/// it.
	/// </summary>
	private bool NeedToStartAutoLeaveCoroutine()
	{
		bool isReady = IWSingletonMonoBehaviourAuto<Player>.Instance.IsReady;
		if (isReady)
		{
			return false;
		}
		if (roomPlayers.Count((UIRoomPlayer x) => x.active) == 1)
		{
			return false;
		}
		return roomPlayers.Count((UIRoomPlayer x) => x.active && !x.readyLabel.activeSelf) == 1;
	}

	private void StartAutoLeaveCoroutine()
	{
		autoleavingCoroutineActive = true;
		autoLeaveSpinner.SetActive(true);
		autoLeaveInLabel.gameObject.SetActive(true);
		autoLeaveLabel.SetActive(true);
		// Started by name so that StopCoroutine with the same string can stop it.
		StartCoroutine("AutoLeaveCoroutine");
	}

	private void StopAutoLeaveCoroutine()
	{
		StopCoroutine("AutoLeaveCoroutine");
		autoLeaveSpinner.SetActive(false);
		autoLeaveInLabel.gameObject.SetActive(false);
		autoLeaveLabel.SetActive(false);
		autoleavingCoroutineActive = false;
	}

	/// <summary>
	/// Shows 20 down to 1, one number per second, then leaves the room through the close-button
	/// path.
	/// </summary>
	private IEnumerator AutoLeaveCoroutine()
	{
		int seconds = 0;
		while ((float)seconds < 20f)
		{
			autoLeaveInLabel.text = (20f - (float)seconds).ToString();
			yield return new WaitForSeconds(1f);
			seconds++;
		}
		OnCloseButton_Clicked();
	}

	/// <summary>
	/// True when every active slot shows ready, except when exactly one slot is active. Example:
	/// two active slots that are both ready give 2 equals 2, so the 10-second start countdown runs.
	/// </summary>
	private bool NeedToStartGameWillBeStartedCoroutine()
	{
		if (roomPlayers.Count((UIRoomPlayer x) => x.active) == 1)
		{
			return false;
		}
		return roomPlayers.Count((UIRoomPlayer x) => x.readyLabel.activeSelf) == roomPlayers.Count((UIRoomPlayer x) => x.active);
	}

	private void StartGameWillBeStartedCoroutine()
	{
		startingGame = true;
		gameWillBeStartedInLabel.gameObject.SetActive(true);
		gameWillBeStartedLabel.gameObject.SetActive(true);
		gameWillBeStartedSpinner.gameObject.SetActive(true);
		StartCoroutine("GameWillBeStartedCoroutine");
	}

	private void StopGameWillBeStartedCoroutine()
	{
		startingGame = false;
		gameWillBeStartedInLabel.gameObject.SetActive(false);
		gameWillBeStartedLabel.gameObject.SetActive(false);
		gameWillBeStartedSpinner.gameObject.SetActive(false);
		StopCoroutine("GameWillBeStartedCoroutine");
	}

	/// <summary>
	/// Shows 10 down to 1, then swaps the single-player and main windows for the multiplayer
	/// gameplay window with its tutorial tip flag before starting the online game.
	/// </summary>
	private IEnumerator GameWillBeStartedCoroutine()
	{
		int seconds = 0;
		while ((float)seconds < 10f)
		{
			gameWillBeStartedInLabel.text = (10f - (float)seconds).ToString();
			yield return new WaitForSeconds(1f);
			seconds++;
		}
		IWSingletonMonoBehaviour<UIManager>.Instance.HideWindow(WindowType.SingleplayGameplayWindow);
		IWSingletonMonoBehaviour<UIManager>.Instance.HideWindow(WindowType.SingleplayGameplayRightPanel);
		IWSingletonMonoBehaviour<UIManager>.Instance.HideWindow(WindowType.MainWindow);
		IWSingletonMonoBehaviour<UIManager>.Instance.ShowWindow(WindowType.MultiplayerGameplayWindow, new Dictionary<string, object>
		{
			{ "tutorialTip", true }
		});
		IWSingletonMonoBehaviour<OnlineGameManager>.Instance.StartGame();
	}

	public void OnReadyButton_Clicked()
	{
		// Only flips the local flag; this handler does not refresh the buttons itself.
		IWSingletonMonoBehaviourAuto<Player>.Instance.IsReady = !IWSingletonMonoBehaviourAuto<Player>.Instance.IsReady;
	}

	/// <summary>
	/// Leaves the room, restores the single-player view with the saved puzzle and main menu, and
	/// simulates a click on the online button. Hide runs last, so the event subscriptions are
	/// dropped after everything else. The auto-leave countdown also ends here.
	/// </summary>
	public void OnCloseButton_Clicked()
	{
		IWSingletonMonoBehaviourAuto<MultiplayerController>.Instance.LeaveRoom();
		IWSingletonMonoBehaviour<UIManager>.Instance.HideWindow(WindowType.MultiplayerGameplayWindow);
		IWSingletonMonoBehaviour<UIManager>.Instance.ShowWindow(WindowType.SingleplayGameplayWindow);
		IWSingletonMonoBehaviour<UIManager>.Instance.HideWindow(WindowType.TopPanel);
		IWSingletonMonoBehaviour<UIManager>.Instance.UpdateDataOnWindow(WindowType.FreeGamesWindow);
		IWSingletonMonoBehaviourAuto<AIManager>.Instance.Activated = false;
		IWSingletonMonoBehaviour<PuzzleCreator>.Instance.Clear(true);
		IWSingletonMonoBehaviour<PuzzleCreator>.Instance.LoadSavedPuzzle(true);
		IWSingletonMonoBehaviour<UIManager>.Instance.InstantShowMainMenuPanel();
		onlineButton.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
		Hide();
	}

	private void PlayerPropertiesChangedEvent(Dictionary<string, object> parameters)
	{
		UpdateData();
	}
}
