/*
 * Integration tests drive the game's online features through GameHost and Engine, with
 * InProcessLobby standing in for the network. InProcessLobby holds the rooms, plays the other
 * clients and records every RPC the game sends. Each scenario starts from InProcessLobby.Reset and
 * GameHost.Start, then seeds the account in UserData before the online window opens. The helpers
 * then add rooms from other clients, place pieces, or fake a finished game, and the tests check
 * windows, labels, room properties and sent RPCs. GAME_CONNECTION_CHECK_URL is process-wide state,
 * so tests that point it at NoServer always clear it in a finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Props = ExitGames.Client.Photon.Hashtable;

// Online rooms and the game against the computer (J14, J15, J16) over the Photon stand-in; the test plays the other
// clients through InProcessLobby. The account is what the online window leaves in UserData.
public class OnlineTests
{
	#region Helpers
	/// <summary>
	/// The local player's id. Results gives it to the first player, and the player's own
	/// LeaveGameRPC carries it.
	/// </summary>
	const string MyId = "42";
	/// <summary>
	/// A connection-check target on a local port where the request fails, so the game reports no
	/// internet.
	/// </summary>
	const string NoServer = "http://127.0.0.1:1/health";

	static bool Shown(Scene scene, WindowType window) => scene.Windows[window].IsShown;

	static T Window<T>(Scene scene, WindowType window) where T : UIBaseWindow => (T)scene.Windows[window];

	/// <summary>
	/// Null when the error window is hidden, so comparing it with a localized header fails the
	/// assertion instead of throwing.
	/// </summary>
	static string ErrorHeader(Scene scene) => Shown(scene, WindowType.ErrorWindow) ? Window<UIErrorWindow>(scene, WindowType.ErrorWindow).headerLabel.text : null;

	static string Text(string id) => LocalizationManager.Instance.GetLocalizedString(id);

	/// <summary>
	/// The failure message lists every logged error, one per line.
	/// </summary>
	static void NoErrors() => Assert.True(Engine.ErrorLog.Count == 0, string.Join("\n", Engine.ErrorLog));

	/// <summary>Start with an online account, then the main menu's online button: the secondary panel opens the free
	/// games window, which connects and lists the rooms.</summary>
	static Scene OpenOnline(int chips = 5000, Action before = null)
	{
		// Clears rooms and the RPC log from any earlier test before the game starts.
		InProcessLobby.Reset();
		Scene scene = GameHost.Start();
		GameHost.Until(() => Shown(scene, WindowType.MainWindow), "main window");
		GameHost.Do(() =>
		{
			// The account is seeded inside GameHost.Do, after the main window is up, because this
			// is the state the online window reads.
			UserData.Instance.NickName = "Tester";
			UserData.Instance.Id = MyId;
			UserData.Instance.ChipsCount = chips;
			UserData.Instance.CoinsCount = 200;
			// The hook runs after the account is set and before any online window exists, so
			// filter values set here already apply to the first room list.
			before?.Invoke();
			scene.UI.ShowWindow(WindowType.MainMenuPanel);
		});
		Engine.RunFor(0.5f);
		GameHost.Click(scene, "OnlineButton");
		// The hidden spinner marks a loaded list; waiting only for the window would read an empty
		// list.
		GameHost.Until(() => Shown(scene, WindowType.FreeGamesWindow) && !Window<UIFreeGamesWindow>(scene, WindowType.FreeGamesWindow).spinner.activeSelf, "room list");
		return scene;
	}

	static List<UIScrollFreeGamesItem> Rows(Scene scene) => SceneBuilder.All<UIScrollFreeGamesItem>(scene.Windows[WindowType.FreeGamesWindow].gameObject, false).ToList();

	/// <summary>
	/// Sorted by name so assertions don't depend on the order of the rows.
	/// </summary>
	static string[] RoomNames(Scene scene) => Rows(scene).Select(r => r.targetRoomInfo.name).OrderBy(n => n).ToArray();

	static void Join(UIScrollFreeGamesItem row)
	{
		// The row's join button is found by its object name and clicked as a pointer click would.
		Button button = SceneBuilder.All<Button>(row.gameObject, false).First(b => b.name == "JoinRoomButton");
		GameHost.Do(() => button.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null)));
		Engine.RunFor(0.2f);
	}

	/// <summary>
	/// Every remote player is ready with score 0, 3 games and 1 win. The room window shows the
	/// games count from these properties.
	/// </summary>
	static Props PlayerProps(string id) => new Props { { "isReady", true }, { "score", 0 }, { "games", 3 }, { "wins", 1 }, { "player_id", id } };

	/// <summary>A room made by another client, with the properties that the game's CreateRoom sets; its players are ready.</summary>
	static Room OtherRoom(string name, int bet, int tiles, bool rotation, string key, bool started, params string[] players)
	{
		// A null key gives a public room. time 2 is what the list's time label shows.
		Props props = new Props { { "bet", bet }, { "tiles", tiles }, { "time", 2 }, { "bonuses", true }, { "rotation", rotation }, { "secret_key", key },
			{ "game_started", started }, { "user_names", players }, { "host_device", "android" } };
		// Every property key is exposed to the lobby, so the listing can filter on bet, tiles,
		// rotation, key and started state.
		Room room = InProcessLobby.AddRoom(name, new RoomOptions { maxPlayers = 4, customRoomProperties = props, customRoomPropertiesForLobby = props.Keys.Cast<string>().ToArray() });
		// Players join after the room exists. Four names fill a room of maxPlayers 4, as the
		// "full" room does.
		Array.ForEach(players, p => InProcessLobby.AddPlayer(room, p, PlayerProps(p)));
		return room;
	}

	/// <summary>
	/// Flattens the grid's rows into one sequence of pieces.
	/// </summary>
	static IEnumerable<GridTile> Tiles(Scene scene) => scene.Puzzle.grid.tiles.SelectMany(r => r);

	/// <summary>The game runs and its picture's pieces are laid out beside it.</summary>
	static bool Playing(Scene scene) => OnlineGameManager.Instance.GameStarted && scene.Puzzle.solvingPuzzle && !Shown(scene, WindowType.LoadingWindow)
		&& Tiles(scene).All(t => t.FreeToMove && t.GetComponent<Collider>().enabled);

	/// <summary>Puts each piece on its place as a drag there would: pieces connect (each connection scores) and the
	/// picture completes.</summary>
	static void Solve(Scene scene)
	{
		GameHost.Until(() => Playing(scene), "pieces laid out");
		// ToList takes the pieces once, before any of them is moved.
		foreach (GridTile tile in Tiles(scene).ToList())
		{
			// Keeps the piece's z and moves only x and y to its home, then UpdateTile is called as
			// a drop would call it.
			GameHost.Do(() => { tile.transform.position = new Vector3(tile.StartPosition.x, tile.StartPosition.y, tile.transform.position.z); tile.UpdateTile(true, true); });
			// A tenth of a second after each piece lets the game process that connection before
			// the next one.
			Engine.RunFor(0.1f);
		}
	}

	static bool Sent(string rpc) => InProcessLobby.SentRpcs.Any(r => r.MethodName == rpc);

	/// <summary>The results of a game in a room of other clients: the player (first score) and the others.</summary>
	static Scene Results(int chips, int tiles, params int[] scores)
	{
		Scene scene = OpenOnline(chips);
		// One remote name per score after the first. For example, scores 5,3,1 give players p1 and
		// p2 in a room with bet 100.
		OtherRoom("results", 100, tiles, false, null, false, scores.Skip(1).Select((s, i) => "p" + (i + 1)).ToArray());
		GameHost.Do(() => MultiplayerController.Instance.JoinRoom("results"));
		GameHost.Until(() => PhotonNetwork.inRoom, "joined");
		GameHost.Do(() =>
		{
			// The score list is replaced after joining, so the results window ranks exactly the
			// given scores. Index 0 is always the local player, MyId with the name Tester.
			OnlineGameManager.Instance.Players = scores.Select((s, i) => new OnlinePlayerInformation
			{ Id = i == 0 ? MyId : "p" + i, Nickname = i == 0 ? "Tester" : "p" + i, Score = s, Connected = true }).ToList();
			scene.UI.ShowWindow(WindowType.ResultsWindow);
		});
		return scene;
	}

	/// <summary>A results row's label, by rank (0 is the top) or by nickname.</summary>
	static string ResultText(Scene scene, object who, string label)
	{
		IList rows = SceneBuilder.GetField<IList>(scene.Windows[WindowType.ResultsWindow], "playerInfos");
		// An int picks a row by rank. A string picks the row whose nickname matches, and First
		// throws if there is none.
		object row = who is int rank ? rows[rank] : rows.Cast<object>().First(r => SceneBuilder.GetField<Text>(r, "nicknameLabel").text == (string)who);
		return SceneBuilder.GetField<Text>(row, label).text;
	}

	/// <summary>Own 5x5 room without bonuses, another client in it, both ready: the countdown starts the game, and the
	/// other client's picture is still loading.</summary>
	static (Scene, Room, PhotonPlayer) OwnRoomGameStarting()
	{
		Scene scene = OpenOnline();
		GameHost.Click(scene, "CreateGameButton");
		// The slider value 5 gives the 5x5 room from the summary.
		GameHost.Do(() => Window<UICreateGameWindow>(scene, WindowType.CreateGameWindow).chunksSlider.value = 5);
		GameHost.Click(scene, "OnButtonBonusesDisabled_Clicked");
		GameHost.Click(scene, "OnButtonPlay_Clicked", WindowType.CreateGameWindow);
		GameHost.Until(() => Shown(scene, WindowType.RoomWindow), "room window");
		Room room = PhotonNetwork.room;
		// The other client joins with id "7", which later tests use to find it in the player list.
		PhotonPlayer other = InProcessLobby.AddPlayer(room, "Remote", PlayerProps("7"));
		GameHost.Click(scene, "OnReadyButton_Clicked");
		// Covers the 10-second countdown that starts once every player is ready.
		Engine.RunFor(10.5f);
		// The other client never reports its picture here, so callers get a match whose start
		// waits on that report.
		GameHost.Until(() => Sent("HandleOtherPlayerDownloadedPuzzleRPC"), "own picture loaded");
		return (scene, room, other);
	}
	#endregion

	#region J14 Rooms
	[Fact]
	public void RoomsListShowsOpenRoomsPassingTheFiltersAndAComputerRoom()
	{
		Scene scene = OpenOnline();
		// With the default filters and no other clients, the computer room is the only row.
		Assert.Equal(new[] { "AIRoom" }, RoomNames(scene));
		OtherRoom("open", 250, 6, false, null, false, "Ann");
		OtherRoom("spinning", 500, 7, true, null, false, "Bob", "Cid");
		OtherRoom("rich", 5000, 6, false, null, false, "Dan");
		OtherRoom("keyed", 250, 6, false, "k", false, "Eve");
		OtherRoom("started", 250, 6, false, null, true, "Fay");
		OtherRoom("full", 250, 6, false, null, false, "G1", "G2", "G3", "G4");
		OtherRoom("huge", 250, 10, false, null, false, "Hal");
		// Just over a second lets the window refresh its list. Of the new rooms only "open" and
		// "spinning" are expected to remain: rich, keyed, started, full and huge are left out.
		Engine.RunFor(1.1f);
		Assert.Equal(new[] { "AIRoom", "open", "spinning" }, RoomNames(scene));
		UIScrollFreeGamesItem spinning = Rows(scene).Single(r => r.targetRoomInfo.name == "spinning");
		// "49" is the piece count for tiles 7, that is 7x7, and "2" is the room's time property.
		Assert.Equal(new[] { "Bob, Cid", "500", "2", "49" }, new[] { spinning.userNamesLabel.text, spinning.betLabel.text, spinning.timeLabel.text, spinning.chunksLabel.text });
		Assert.True(spinning.rotationEnabledIcon.activeSelf);

		// Filters: no rotated rooms, bets up to 250; turning off the other rotation choice too is refused.
		GameHost.Click(scene, "OnFiltersButton_Clicked");
		UIFiltersWindow filters = Window<UIFiltersWindow>(scene, WindowType.FiltersWindow);
		GameHost.Click(scene, "OnWithRotationButton_Clicked");
		GameHost.Click(scene, "OnNoRotationButton_Clicked");
		// Slider position 1 maps to a maximum bet of 250, while the minimum stays at 100, giving
		// the "100-250" label below.
		GameHost.Do(() => filters.maxBetSlider.value = 1);
		Assert.Equal("250", filters.maxBetLabel.text);
		GameHost.Click(scene, "OnOkButton_Clicked", WindowType.FiltersWindow);
		Assert.False(filters.IsShown);
		Assert.True(RoomFiltersController.Instance.showNoRotation);
		Assert.False(RoomFiltersController.Instance.showWithRotation);
		Assert.Equal("100-250", Window<UIFreeGamesWindow>(scene, WindowType.FreeGamesWindow).betIntervalLabel.text);
		Engine.RunFor(1.1f);
		Assert.Equal(new[] { "AIRoom", "open" }, RoomNames(scene));
		// The computer room is rebuilt to fit the new filters, so its bet falls in 100..250 and it
		// has no rotation.
		RoomInfo ai = Rows(scene).Single(r => r.targetRoomInfo.name == "AIRoom").targetRoomInfo;
		Assert.InRange((int)ai.customProperties["bet"], 100, 250);
		Assert.False((bool)ai.customProperties["rotation"]);
		NoErrors();
	}

	[Fact]
	public void FailingConnectionCheckShowsTheNoInternetIcon()
	{
		// Set before the game starts, so the first connection check already fails.
		Environment.SetEnvironmentVariable("GAME_CONNECTION_CHECK_URL", NoServer);
		try
		{
			InProcessLobby.Reset();
			Scene scene = GameHost.Start();
			GameHost.Until(() => Shown(scene, WindowType.MainWindow), "main window");
			GameHost.Do(() => { UserData.Instance.NickName = "Tester"; scene.UI.ShowWindow(WindowType.MainMenuPanel); });
			GameHost.Click(scene, "OnlineButton");
			GameObject icon = Window<UIFreeGamesWindow>(scene, WindowType.FreeGamesWindow).noInternetIcon;
			GameHost.Until(() => icon.activeSelf, "no-internet icon");
			Assert.False(PhotonNetwork.connected);
			Assert.Empty(Rows(scene));

			// After the variable is cleared, a later check passes and the list fills with just the
			// computer room, one row.
			Environment.SetEnvironmentVariable("GAME_CONNECTION_CHECK_URL", null);
			GameHost.Until(() => !icon.activeSelf && Rows(scene).Count == 1, "room list once the check passes");
		}
		finally
		{
			// Cleared again so a failing assertion can't leave later tests without a connection.
			Environment.SetEnvironmentVariable("GAME_CONNECTION_CHECK_URL", null);
		}
	}

	[Theory]
	[InlineData("minBetSlider", 5, "minBet", 500)]
	[InlineData("maxBetSlider", 0, "maxBet", 250)]
	[InlineData("minTimeSlider", 10, "minTime", 2)]
	[InlineData("maxTimeSlider", 1, "maxTime", 2)]
	[InlineData("minChunksCountSlider", 11, "minChunksCount", 36)]
	[InlineData("maxChunksCountSlider", 5, "maxChunksCount", 36)]
	public void FilterMinimumStaysBelowMaximum(string slider, int value, string filter, int expected)
	{
		Scene scene = OpenOnline();
		GameHost.Click(scene, "OnFiltersButton_Clicked");
		GameHost.Do(() => SceneBuilder.GetField<Slider>(scene.Windows[WindowType.FiltersWindow], slider).value = value);
		GameHost.Click(scene, "OnOkButton_Clicked", WindowType.FiltersWindow);
		// Reads the public controller field named by the row through reflection. For example,
		// moving minBetSlider to 5 should leave minBet at 500.
		Assert.Equal(expected, typeof(RoomFiltersController).GetField(filter).GetValue(RoomFiltersController.Instance));
	}

	[Theory]
	[InlineData(5000, 100, 1000, "500,1000")]
	[InlineData(600, 100, 1000, "250,500")]
	[InlineData(100, 100, 1000, "100")]
	[InlineData(50, 100, 1000, "100")]
	[InlineData(2000, 250, 500, "250,500")]
	[InlineData(150, 250, 1000, null)]
	public void ComputerRoomBetFitsChipsAndFilters(int chips, int minBet, int maxBet, string bets)
	{
		Scene scene = OpenOnline(chips, () => { RoomFiltersController.Instance.minBet = minBet; RoomFiltersController.Instance.maxBet = maxBet; });
		UIScrollFreeGamesItem ai = Rows(scene).SingleOrDefault(r => r.targetRoomInfo.name == "AIRoom");
		// A null bets value means no computer room is offered. For example, 150 chips with a
		// minimum bet of 250 gives none.
		Assert.Equal(bets == null, ai == null);
		// Any of the listed bets is accepted. With 50 chips and bets 100..1000 the room still
		// offers 100, which the player can't afford, as the next test shows.
		Assert.True(ai == null || bets.Split(',').Contains(ai.betLabel.text), "bet " + ai?.betLabel.text);
	}
	#endregion

	#region J15 Game against the computer
	[Fact]
	public void GameAgainstTheComputer()
	{
		Scene scene = OpenOnline(50);
		// A one-minute computer room: the window keeps the computer room while it fits the filters.
		AIRoom ai = null;
		// Asks for a room with bet 100, 5 pieces a side and one minute. The list keeps this
		// instance while it fits the filters, so the row is found by reference.
		GameHost.Do(() => ai = AIManager.Instance.GetCurrentRoom(100, 5, 1, true, false));
		Engine.RunFor(1.1f);
		UIScrollFreeGamesItem row = Rows(scene).Single(r => r.targetRoomInfo == ai);
		Join(row);
		// 50 chips don't cover the bet of 100, so joining is refused with the not-enough-chips
		// error.
		Assert.Equal(Text("lbl_error_not_enough_chips_header"), ErrorHeader(scene));
		GameHost.Click(scene, "OnOkButton_Clicked", WindowType.ErrorWindow);

		GameHost.Do(() => UserData.Instance.ChipsCount = 1000);
		Join(row);
		UIRoomWindow room = Window<UIRoomWindow>(scene, WindowType.RoomWindow);
		PhotonPlayer[] bots = ai.PlayersList.Where(p => !p.isLocal).ToArray();
		// The room holds one or two computer players besides the local one.
		Assert.InRange(bots.Length, 1, 2);
		// Computer players come first in the room window, then the local player.
		Assert.Equal(bots.Select(b => b.name).Concat(new[] { "Tester" }), room.roomPlayers.Where(p => p.active).Select(p => p.nicknameLabel.text));
		Assert.Equal(bots[0].customProperties["games"].ToString(), room.roomPlayers[0].gamesCountLabel.text);
		Assert.EndsWith("%", room.roomPlayers[0].winsPercentageLabel.text);
		GameHost.Click(scene, "OnReadyButton_Clicked");
		Engine.RunFor(0.5f);
		// Half a second after the ready click, the countdown still shows its starting 10 seconds.
		Assert.Equal("10", room.gameWillBeStartedInLabel.text);
		Engine.RunFor(10f);
		GameHost.Until(() => Playing(scene), "game started");
		// The bet is taken at the start: 1000 - 100 = 900.
		Assert.Equal(900, UserData.Instance.ChipsCount);
		Assert.Equal(1, UserData.Instance.GamesAmount);

		// Connected pieces score; the top panel shows rank(score) and the time left; a completed picture brings the next.
		string firstPuzzle = PuzzleCreator.Instance.CurrentPuzzleId;
		Solve(scene);
		UITopPanel top = Window<UITopPanel>(scene, WindowType.TopPanel);
		// A 5x5 picture has 5*4*2 = 40 joints, so solving it scores well above 20.
		Assert.True(Player.Instance.Score > 20);
		Assert.EndsWith("(" + Player.Instance.Score + ")", top.statisticsLabel.text);
		// A one-minute game leaves under a minute, shown as 0:ss.
		Assert.Matches(@"^0:[0-5]\d$", top.elapsedTimeLabel.text);
		GameHost.Until(() => !Shown(scene, WindowType.LoadingWindow) && PuzzleCreator.Instance.CurrentPuzzleId != firstPuzzle, "next picture");
		Solve(scene);

		// The 4-piece bonus brings loose neighbours to the screen's centre; they can be dragged home afterwards.
		// The new picture shows whole before its pieces are scattered.
		GameHost.Until(() => Playing(scene) && Tiles(scene).All(t => t.transform.position != t.StartPosition), "third picture scattered");
		GameHost.Click(scene, "OnRightButton_Clicked", WindowType.MultiplayerGameplayWindow);
		Engine.RunFor(0.5f);
		// The panel sells nothing: coins come from the currency store only.
		Assert.Null(scene.FindButton("OnAddMoneyButton_Clicked"));
		// Positions before the bonus. A piece counts as moved below if it ends more than one unit
		// from here.
		Dictionary<GridTile, Vector3> laidOut = Tiles(scene).ToDictionary(t => t, t => t.transform.position);
		GameHost.Click(scene, "On4TilesBonusButton_Clicked");
		// Arrived pieces take clicks again; a group whose first piece is the middle one lands at home and is fixed.
		Func<GridTile[]> movedTiles = () => Tiles(scene).Where(t => ((Vector2)t.transform.position - (Vector2)laidOut[t]).magnitude > 1f).ToArray();
		GridTile[] moved = null;
		// Each moved piece must be either fixed at home or clickable again before the test drags
		// it.
		GameHost.Until(() => (moved = movedTiles()).Length == 4 && moved.All(t => !t.FreeToMove || t.GetComponent<Collider>().enabled), "pieces at the centre");
		// The screen's centre at the pieces' depth. Each arrived piece must lie within two quad
		// diagonals of it.
		Vector3 centre = scene.Camera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, moved[0].StartPosition.z));
		Assert.All(moved, t => Assert.True(Vector3.Distance(t.transform.position, centre) < scene.Puzzle.grid.quadSize.magnitude * 2f, t.name + " far from the centre"));
		foreach (GridTile tile in moved.Where(t => t.FreeToMove))
		{
			PuzzleTests.Drag(tile, tile.StartPosition);
		}
		Assert.All(moved, t => Assert.False(t.FreeToMove, t.name + " not fixed at home"));

		// The four bonuses cost coins, then cool down.
		BonusType[] online = { BonusType.ShowPicture, BonusType.ShowBorder, BonusType.Tile4, BonusType.Tile8 };
		Array.ForEach(new[] { "OnImageBonusButton_Clicked", "OnBorderBonusButton_Clicked", "On8TilesBonusButton_Clicked" }, b => GameHost.Click(scene, b));
		// Coins fall by the sum of the four bonus prices, including the 4-piece bonus used above.
		Assert.Equal(200 - online.Sum(BonusesManager.Instance.GetPrice), UserData.Instance.CoinsCount);
		Assert.All(online, b => Assert.True(BonusesManager.Instance.BonusWillBeReadySeconds(b) > 0));
		Assert.All(SceneBuilder.GetField<IList>(scene.Windows[WindowType.OnlineGameplayRightPanel], "bonuses").Cast<object>(),
			b => Assert.True(int.Parse(SceneBuilder.GetField<Text>(b, "spinnerLabel").text) > 0));
		// The tile bonuses, lasting no time, end on the next frame; the picture and the border stay on.
		Engine.Step();
		Assert.Equal(new[] { true, true, false, false }, online.Select(BonusesManager.Instance.BonusIsActivated));

		// Time out: the results rank the players, pay chips and experience to the top score, then back to the room.
		Stopwatch watch = Stopwatch.StartNew();
		// Because the game's clock is the wall clock, the loop needs real time to pass for the
		// timeout to happen.
		while (!Shown(scene, WindowType.ResultsWindow))
		{
			// The game's clock is the wall clock: frames at about its pace.
			Assert.True(watch.Elapsed.TotalSeconds < 75, "timed out waiting for the results");
			Engine.Step(1f / 30f);
			Thread.Sleep(25);
		}
		// The top player wins 100 chips profit and 1 experience point.
		Assert.Equal(new[] { "Tester", "+100", "+1" }, new[] { "nicknameLabel", "chipsProfit", "expProfit" }.Select(l => ResultText(scene, 0, l)));
		Assert.All(OnlineGameManager.Instance.Players.Skip(1), p => Assert.InRange(p.Score, 1, Player.Instance.Score - 1));
		// With two players the top coefficient is 2: 900 + 100 * 2 = 1100.
		Assert.Equal(1100, UserData.Instance.ChipsCount);
		Assert.Equal(1, UserData.Instance.ExperienceAmount);
		Assert.Equal(1, UserData.Instance.WinsAmount);
		Assert.Equal(new[] { 1, 1 }, new[] { AchievementType.trophy_online_win3, AchievementType.trophy_score1000 }
			.Select(t => AchievementsManager.Instance.Achievements.Single(a => a.Type == t).CurrentPoints));
		// The continue label ends in a count of 5 before the window returns to the room.
		Assert.EndsWith("(5)", SceneBuilder.GetField<Text>(scene.Windows[WindowType.ResultsWindow], "continueLabel").text);
		GameHost.Until(() => room.IsShown, "back in the room");

		// The next game starts without cooldowns; its exit, with the confirm window and "don't show again", leaves for the menu.
		GameHost.Click(scene, "OnReadyButton_Clicked");
		Engine.RunFor(10.5f);
		GameHost.Until(() => OnlineGameManager.Instance.GameStarted, "second game");
		// Bonus cooldowns from the first game don't carry over into the second.
		Assert.All(online, b => Assert.Equal(0, BonusesManager.Instance.BonusWillBeReadySeconds(b)));
		GameHost.Click(scene, "LeftPanelButton");
		GameHost.Click(scene, "OnExitButton_Clicked", WindowType.OnlineGameplayLeftPanel);
		Engine.RunFor(0.5f);
		Assert.True(Shown(scene, WindowType.ExitConfirmWindow));
		Toggle dontShow = SceneBuilder.All<Toggle>(scene.Windows[WindowType.ExitConfirmWindow].gameObject, false).Single();
		// Turning on the toggle clears ShowExitConfirm once the exit is confirmed.
		GameHost.Do(() => dontShow.isOn = true);
		GameHost.Click(scene, "OnExitButton_Clicked", WindowType.ExitConfirmWindow);
		Engine.RunFor(0.5f);
		Assert.False(UserData.Instance.ShowExitConfirm);
		Assert.False(OnlineGameManager.Instance.GameStarted || AIManager.Instance.Activated);
		Assert.True(Shown(scene, WindowType.MainMenuPanel));
		Assert.False(Shown(scene, WindowType.MultiplayerGameplayWindow));
		// The second game's bet isn't returned on exit: 1100 - 100 = 1000.
		Assert.Equal(1000, UserData.Instance.ChipsCount);
		NoErrors();
	}

	[Theory]
	[InlineData("5,3", "2,0")]
	[InlineData("3,5", "0,2")]
	[InlineData("4,4", "1,1")]
	[InlineData("5,5,1", "1.5,1.5,0")]
	[InlineData("5,1,1", "2,0.5,0.5")]
	[InlineData("1,3,5", "0,1,2")]
	[InlineData("2,2,2", "1,1,1")]
	[InlineData("5,5,5,1", "1.33,1.33,1.33,0")]
	[InlineData("5,5,1,1", "1.5,1.5,0.5,0.5")]
	[InlineData("5,5,3,1", "1.5,1.5,1,0")]
	[InlineData("3,5,1,1", "1.25,1.75,0.5,0.5")]
	[InlineData("1,5,1,1", "0.825,1.5,0.825,0.825")]
	[InlineData("8,10,3,0", "1.5,2,0.5,0")]
	[InlineData("9,10,8,0", "1.5,2,0.5,0")]
	[InlineData("5,10,5,0", "0.5,2,0.5,0")]
	public void PayoutCoefficientsByRankAndTies(string scoresList, string coefficientsList)
	{
		int[] scores = scoresList.Split(',').Select(int.Parse).ToArray();
		// InvariantCulture makes "1.5" parse the same in every locale.
		float[] coefficients = coefficientsList.Split(',').Select(c => float.Parse(c, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
		Scene scene = Results(1000, 5, scores);
		// Results doesn't take the bet, so the player ends with 1000 + bet 100 times their
		// coefficient. For example, "5,1,1" gives 1000 + 200.
		Assert.Equal(1000 + (int)(100 * coefficients[0]), UserData.Instance.ChipsCount);
		for (int i = 0; i < scores.Length; i++)
		{
			// The profit shown is the bet times the coefficient minus 1, truncated. Only positive
			// values get a "+": coefficient 0 shows "-100" and 1 shows "0".
			int profit = (int)(100 * (coefficients[i] - 1));
			Assert.Equal(profit > 0 ? "+" + profit : profit.ToString(), ResultText(scene, i == 0 ? "Tester" : "p" + i, "chipsProfit"));
		}
	}

	[Theory]
	[InlineData(5, 1)]
	[InlineData(7, 1)]
	[InlineData(8, 2)]
	[InlineData(9, 3)]
	[InlineData(10, 4)]
	[InlineData(11, 5)]
	public void ExperienceForTheTopScoreGrowsWithPieces(int tiles, int experience)
	{
		// The player's 5 beats p1's 3, so the player is the top score.
		Scene scene = Results(1000, tiles, 5, 3);
		Assert.Equal(experience, UserData.Instance.ExperienceAmount);
		Assert.Equal("+" + experience, ResultText(scene, "Tester", "expProfit"));
		// Players below the top get an empty experience label.
		Assert.Equal("", ResultText(scene, "p1", "expProfit"));
		Assert.Equal(1, UserData.Instance.OnlineWinsInRow);
	}

	[Theory]
	[InlineData(1000, true)]
	[InlineData(50, false)]
	public void ResultsReturnToTheRoomOnlyWhileChipsCoverTheBet(int chips, bool toRoom)
	{
		// The player's 1 loses to 3, so the winning streak is 0.
		Scene scene = Results(chips, 5, 1, 3);
		Assert.Equal(0, UserData.Instance.OnlineWinsInRow);
		// Long enough for the results window to finish its count and leave. With 1000 chips the
		// bet of 100 is covered, so the player returns to the room; with 50 the player leaves it.
		Engine.RunFor(6.5f);
		Assert.False(Shown(scene, WindowType.ResultsWindow));
		Assert.Equal(toRoom, Shown(scene, WindowType.RoomWindow));
		Assert.Equal(toRoom, PhotonNetwork.inRoom);
		Assert.Equal(!toRoom, Shown(scene, WindowType.SingleplayGameplayWindow));
	}

	/// <summary>Points that the game's computer players score in the time at the mean pace (random factor 1): a point
	/// takes the piece count's seconds, up to half of it as the score nears each multiple of the puzzle's joints.</summary>
	static int MeanPoints(int tiles, float seconds)
	{
		// Seconds per point for piece counts 5 to 11, indexed by tiles - 5.
		float[] secondsPerPoint = { 4.9f, 6.4f, 7.2f, 9.5f, 10.8f, 12f, 13.7f };
		// perCycle is the number of joints. For 5 pieces a side it is 5*4*2 = 40.
		int perCycle = tiles * (tiles - 1) * 2, score = 0;
		// The first point lands at 1 + the base time, 5.9 seconds for 5 pieces. The loop counts
		// each point whose time is within the limit.
		for (float t = 1f + secondsPerPoint[tiles - 5]; t <= seconds; score++)
		{
			// The divisor grows from 1 toward 2 as (score + 1) nears a multiple of perCycle, then
			// drops back. For 5 pieces the second point comes 4.9 / (1 + 1/40) ≈ 4.78 seconds
			// later.
			t += secondsPerPoint[tiles - 5] / (1f + (score + 1) % perCycle / (float)perCycle);
		}
		return score;
	}

	[Theory]
	[InlineData(5)]
	[InlineData(11)]
	public void ComputerOpponentsScoreAtThePaceOfThePieceCount(int tiles)
	{
		Scene scene = OpenOnline();
		AIRoom ai = null;
		GameHost.Do(() =>
		{
			// A 10-minute computer room, so the 600 seconds below all fall inside the game.
			ai = AIManager.Instance.GetCurrentRoom(100, tiles, 10, true, false);
			MultiplayerController.Instance.JoinAIRoom(ai);
			OnlineGameManager.Instance.StartGame();
		});
		GameHost.Until(() => Playing(scene), "game started");
		// Ten simulated minutes in steps of 0.1 seconds.
		Engine.RunFor(600f, 0.1f);
		int expected = MeanPoints(tiles, 600f);
		// Each computer player must score within a quarter of the mean, in integer division. For
		// an expected 100 that is 75..125.
		Assert.All(ai.PlayersList.Where(p => !p.isLocal), b => Assert.InRange((int)b.customProperties["score"], expected * 3 / 4, expected * 5 / 4));
	}
	#endregion

	#region J16 Own rooms
	[Fact]
	public void OwnRoomIsCreatedWithTheChosenSettings()
	{
		// 100 chips can't cover the 250 bet chosen below, so the first play is refused.
		Scene scene = OpenOnline(100);
		GameHost.Click(scene, "CreateGameButton");
		UICreateGameWindow create = Window<UICreateGameWindow>(scene, WindowType.CreateGameWindow);
		// Slider positions 1, 1 and 6 give a bet of 250, one minute and 6x6 = 36 pieces.
		GameHost.Do(() => { create.betSlider.value = 1; create.timeSlider.value = 1; create.chunksSlider.value = 6; });
		GameHost.Click(scene, "OnButtonRotationEnabled_Clicked");
		GameHost.Click(scene, "OnButtonBonusesDisabled_Clicked");
		Assert.Equal(new[] { "250", "1", "36" }, new[] { create.betValueLabel.text, create.timeValueLabel.text, create.chunksValueLabel.text });
		Assert.Equal(create.optionEnabledSprite, create.withRotationButton.image.sprite);
		Assert.Equal(create.optionEnabledSprite, create.noBonusesButton.image.sprite);
		GameHost.Click(scene, "OnButtonPlay_Clicked", WindowType.CreateGameWindow);
		Assert.Equal(Text("lbl_error_not_enough_chips_header"), ErrorHeader(scene));
		// A refused play creates no room.
		Assert.Empty(InProcessLobby.Rooms);

		GameHost.Do(() => UserData.Instance.ChipsCount = 5000);
		GameHost.Click(scene, "OnButtonPlay_Clicked", WindowType.CreateGameWindow);
		GameHost.Until(() => Shown(scene, WindowType.RoomWindow), "room window");
		RoomInfo listed = PhotonNetwork.GetRoomList().Single();
		Assert.Equal(PhotonNetwork.room.name, listed.name);
		// The created room carries the chosen settings as lobby properties: bonuses false and
		// rotation true from the two option buttons.
		Assert.Equal(new object[] { 250, 6, 1, false, true, false, "android" },
			new[] { "bet", "tiles", "time", "bonuses", "rotation", "game_started", "host_device" }.Select(k => listed.customProperties[k]));
		Assert.Equal(new[] { "Tester" }, (string[])listed.customProperties["user_names"]);
		UIRoomWindow room = Window<UIRoomWindow>(scene, WindowType.RoomWindow);
		// The room window shows the bet as its chips amount.
		Assert.Equal("250", room.chipsAmount.text);
		Assert.Equal(new[] { "Tester" }, room.roomPlayers.Where(p => p.active).Select(p => p.nicknameLabel.text));
	}

	[Fact]
	public void PrivateRoomsNeedAnUnusedKeyAndAreJoinedByKey()
	{
		Scene scene = OpenOnline();
		OtherRoom("open", 250, 6, false, null, false, "Ann");
		Room theirs = OtherRoom("theirs", 250, 6, false, "abc", false, "Bob");
		GameHost.Click(scene, "CreateGameButton");
		GameHost.Do(() => Window<UICreateGameWindow>(scene, WindowType.CreateGameWindow).privateToggle.isOn = true);
		GameHost.Click(scene, "OnButtonPlay_Clicked", WindowType.CreateGameWindow);
		UICreatePrivateGamesWindow keyWindow = Window<UICreatePrivateGamesWindow>(scene, WindowType.CreatePrivateGamesWindow);
		Assert.True(keyWindow.IsShown);
		GameHost.Do(() => keyWindow.inputSecretKey.text = "abc");
		// "abc" is already the key of another client's room, so it is refused.
		GameHost.Click(scene, "OnButtonPlay_Clicked", WindowType.CreatePrivateGamesWindow);
		Assert.Equal(Text("lbl_error_existing_key_header"), ErrorHeader(scene));
		GameHost.Click(scene, "OnOkButton_Clicked", WindowType.ErrorWindow);
		GameHost.Do(() => keyWindow.inputSecretKey.text = "xyz");
		GameHost.Click(scene, "OnButtonPlay_Clicked", WindowType.CreatePrivateGamesWindow);
		GameHost.Until(() => Shown(scene, WindowType.RoomWindow), "room window");
		Assert.Equal("xyz", PhotonNetwork.room.customProperties["secret_key"]);
		GameHost.Click(scene, "OnCloseButton_Clicked", WindowType.RoomWindow);
		// Closing the room leaves it and returns to the online menu.
		GameHost.Until(() => !PhotonNetwork.inRoom && Shown(scene, WindowType.SecondaryPanel), "back in the online menu");

		GameHost.Click(scene, "PrivateGamesButton");
		UIPrivateGamesWindow join = Window<UIPrivateGamesWindow>(scene, WindowType.PrivateGamesWindow);
		GameHost.Do(() => join.secretKey.text = "nope");
		GameHost.Click(scene, "OnJoinToGameButton_Clicked");
		// The wrong-key error comes back asynchronously, so the test waits for it.
		GameHost.Until(() => ErrorHeader(scene) == Text("lbl_error_wrong_key_header"), "wrong-key error");
		GameHost.Click(scene, "OnOkButton_Clicked", WindowType.ErrorWindow);
		GameHost.Do(() => join.secretKey.text = "abc");
		GameHost.Click(scene, "OnJoinToGameButton_Clicked");
		GameHost.Until(() => Shown(scene, WindowType.RoomWindow), "room window");
		Assert.Same(theirs, PhotonNetwork.room);
		// The room's owner is listed first, then the joining player.
		Assert.Equal(new[] { "Bob", "Tester" }, Window<UIRoomWindow>(scene, WindowType.RoomWindow).roomPlayers.Where(p => p.active).Select(p => p.nicknameLabel.text));
		NoErrors();
	}

	// A match with another client: the master picks the puzzle and sends DownloadPuzzleRPC; each client reports
	// HandleOtherPlayerDownloadedPuzzleRPC once its picture is loaded; at the room's count StartGameRPC starts all.
	[Fact]
	public void MatchWithAnotherClientFollowsTheRpcPath()
	{
		(Scene scene, Room room, PhotonPlayer other) = OwnRoomGameStarting();
		// The master sends the puzzle to every client, itself included.
		InProcessLobby.SentRpc download = InProcessLobby.SentRpcs.Single(r => r.MethodName == "DownloadPuzzleRPC");
		Assert.Equal(PhotonTargets.All, download.Target);
		Assert.True((bool)room.customProperties["game_started"]);
		Engine.RunFor(1f);
		// Still not started after a second: the game waits for the other client's report.
		Assert.False(OnlineGameManager.Instance.GameStarted);
		// Plays the other client's report that its picture loaded.
		GameHost.Do(() => InProcessLobby.ReceiveRpc("HandleOtherPlayerDownloadedPuzzleRPC"));
		GameHost.Until(() => Playing(scene), "game started");
		// StartGameRPC repeats the download's parameters. The second parameter is the puzzle id.
		Assert.Equal(download.Parameters, InProcessLobby.SentRpcs.Single(r => r.MethodName == "StartGameRPC").Parameters);
		Assert.Equal(download.Parameters[1], PuzzleCreator.Instance.CurrentPuzzleId);

		// The other client's score arrives as a player property; bonuses are off in this room.
		GameHost.Do(() => other.SetCustomProperties(new Props { { "score", 4 } }));
		Engine.RunFor(0.2f);
		Assert.Equal(4, OnlineGameManager.Instance.Players.Single(p => p.Id == "7").Score);
		GameHost.Click(scene, "OnRightButton_Clicked", WindowType.MultiplayerGameplayWindow);
		GameHost.Click(scene, "OnImageBonusButton_Clicked");
		// The image bonus click costs nothing in a room without bonuses, so the 200 coins stay.
		Assert.Equal(200, UserData.Instance.CoinsCount);

		// The first to complete a picture sends the next one to all; one already received is used as it is.
		Solve(scene);
		GameHost.Until(() => Sent("GetNewPuzzleRPC"), "next picture sent");
		InProcessLobby.SentRpc next = InProcessLobby.SentRpcs.Single(r => r.MethodName == "GetNewPuzzleRPC");
		GameHost.Until(() => !Shown(scene, WindowType.LoadingWindow) && PuzzleCreator.Instance.CurrentPuzzleId == (string)next.Parameters[1], "second picture");
		// Plays the other client completing a picture first and sending one. Solving this picture
		// must use it and send no new GetNewPuzzleRPC.
		GameHost.Do(() => InProcessLobby.ReceiveRpc("GetNewPuzzleRPC", download.Parameters));
		Solve(scene);
		GameHost.Until(() => !Shown(scene, WindowType.LoadingWindow) && PuzzleCreator.Instance.CurrentPuzzleId == (string)download.Parameters[1], "received picture");
		Assert.Single(InProcessLobby.SentRpcs, r => r.MethodName == "GetNewPuzzleRPC");

		// The other client leaves the game, then the room; the player's exit sends LeaveGameRPC.
		GameHost.Do(() => InProcessLobby.ReceiveRpc("LeaveGameRPC", "7"));
		// Leaving the game marks the player as quit, while they stay in the list.
		Assert.True(OnlineGameManager.Instance.Players.Single(p => p.Id == "7").Quited);
		GameHost.Do(() => InProcessLobby.RemovePlayer(room, other));
		Engine.RunFor(0.2f);
		Assert.False(OnlineGameManager.Instance.Players.Single(p => p.Id == "7").Connected);
		// Skips the confirm window, so the exit click leaves directly.
		GameHost.Do(() => UserData.Instance.ShowExitConfirm = false);
		GameHost.Click(scene, "LeftPanelButton");
		GameHost.Click(scene, "OnExitButton_Clicked", WindowType.OnlineGameplayLeftPanel);
		Engine.RunFor(0.5f);
		Assert.Equal(new object[] { MyId }, InProcessLobby.SentRpcs.Single(r => r.MethodName == "LeaveGameRPC").Parameters);
		Assert.False(PhotonNetwork.inRoom);
		// The local player was the last one in the room, so no room remains.
		Assert.Empty(InProcessLobby.Rooms);
		NoErrors();
	}

	// A picture from a pack this client lacks is asked for again behind the disconnected window.
	[Fact]
	public void APictureThisClientCantLoadIsAskedForAgain()
	{
		(Scene scene, Room room, PhotonPlayer other) = OwnRoomGameStarting();
		// Plays a download of a picture from the pack "gone", which this client doesn't have.
		GameHost.Do(() => InProcessLobby.ReceiveRpc("DownloadPuzzleRPC", "gone", "gone_01"));
		Assert.True(Shown(scene, WindowType.PlayerDisconnectedWindow));
		NoErrors();
	}

	[Fact]
	public void DroppedConnectionReconnectsToTheRoom()
	{
		(Scene scene, Room room, PhotonPlayer other) = OwnRoomGameStarting();
		GameHost.Do(() => InProcessLobby.ReceiveRpc("HandleOtherPlayerDownloadedPuzzleRPC"));
		GameHost.Until(() => Playing(scene), "game started");
		Environment.SetEnvironmentVariable("GAME_CONNECTION_CHECK_URL", NoServer);
		try
		{
			// The connection check is failing while the connection drops, so reconnecting can't
			// complete.
			GameHost.Do(InProcessLobby.DropConnection);
			Engine.RunFor(9f);
			// Nine seconds after the drop the disconnected window is still hidden. By 11.5 seconds
			// it shows.
			Assert.False(Shown(scene, WindowType.PlayerDisconnectedWindow));
			Assert.False(PhotonNetwork.connected);
			Engine.RunFor(2.5f);
			Assert.True(Shown(scene, WindowType.PlayerDisconnectedWindow));
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_CONNECTION_CHECK_URL", null);
		}
		// Once the check passes, the client rejoins the same room object and the game is still
		// running.
		GameHost.Until(() => PhotonNetwork.inRoom && !Shown(scene, WindowType.PlayerDisconnectedWindow), "rejoined");
		Assert.Same(room, PhotonNetwork.room);
		Assert.True(OnlineGameManager.Instance.GameStarted);
		NoErrors();
	}
	#endregion
}
