/*
 * Tests for the in-game bonuses, trophies, Google Play sync, options, data reset and menu
 * navigation, played through GameHost's engine loop the way a player's taps would. Solving starts
 * the game, opens the configure window for the first picture and presses Play, and Fix then drops
 * pieces onto their places so bonuses and completion can be checked. Static state that outlives a
 * test, such as GooglePlayConnection.Account, the console writer or the current culture, is set
 * inside try/finally and put back afterwards. Restart keeps the data folder, so asserting after a
 * restart shows what was saved to disk.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenusTests
{
	/// <summary>
	/// Reads a named field of a window or row, so the tests can check state that the game does not
	/// expose publicly.
	/// </summary>
	static T F<T>(object target, string field) => SceneBuilder.GetField<T>(target, field);
	/// <summary>
	/// Flattens the grid's rows of tiles into one sequence in row order; First() in the tests below
	/// is simply the first tile of the first row.
	/// </summary>
	static IEnumerable<GridTile> Tiles(Scene scene) => scene.Puzzle.grid.tiles.SelectMany(r => r);
	static Achievement Trophy(AchievementType type) => AchievementsManager.Instance.GetAchievementByType(type);
	static bool On(BonusType type) => BonusesManager.Instance.BonusIsActivated(type);
	static bool Shown(Scene scene, WindowType type) => scene.Windows[type].IsShown;
	static string Localized(string key) => LocalizationManager.Instance.GetLocalizedString(key);

	/// <summary>Clicks an active button as a player's tap on it does.</summary>
	static void Click(Scene scene, string name)
	{
		GameHost.Click(scene, name);
		Engine.RunFor(0.1f);
	}

	/// <summary>A side x side puzzle of the first picture, being solved.</summary>
	static Scene Solving(int side)
	{
		// A plain Start shows the main window only; the configure window is then opened directly
		// with the pack and picture ids rather than through the menus.
		Scene scene = GameHost.Start();
		GameHost.Until(() => scene.Windows[WindowType.MainWindow].IsShown, "main window");
		UIBaseWindow configure = scene.Windows[WindowType.ConfigurePuzzleWindow];
		GameHost.Do(() =>
		{
			// The configure window starts from this remembered side, so Solving(3) gives a 3 x 3
			// puzzle of nine pieces with exactly one inner tile.
			UserData.Instance.LastTilesCountValue = side;
			UIChoosePackWindow.CurrentPackId = "nature";
			UIChoosePuzzleWindow.CurrentPuzzleId = "nature_01";
			UIManager.Instance.ShowWindow(WindowType.ConfigurePuzzleWindow, new Dictionary<string, object> { { "targetPuzzleId", "nature_01" }, { "targetPackId", "nature" } });
		});
		// Play is pressed only once the window holds its picture and is no longer rebuilding the
		// puzzle.
		GameHost.Until(() => F<bool>(configure, "imageDefined") && !F<bool>(configure, "updatingPuzzleNow"), "picture");
		Click(scene, "Play");
		GameHost.Until(() => scene.Puzzle.solvingPuzzle, "solving");
		// Three seconds of frames pass before returning, so every test begins from a settled start
		// of solving.
		Engine.RunFor(3f);
		return scene;
	}

	/// <summary>Puts pieces on their places and lets the game snap them there, as releasing them there does.</summary>
	static void Fix(params GridTile[] tiles)
	{
		foreach (GridTile tile in tiles)
		{
			GameHost.Do(() =>
			{
				// Only x and y move to the tile's StartPosition, its solved place; z is kept so
				// the tile's depth stays as it was.
				tile.transform.position = new Vector3(tile.StartPosition.x, tile.StartPosition.y, tile.transform.position.z);
				// The game's own update then decides the snap, as it would after a drag ends
				// there.
				tile.UpdateTile(true, true);
			});
			// A tenth of a second per tile lets each placement be handled before the next one,
			// which the bonus checks between Fix calls rely on.
			Engine.RunFor(0.1f);
		}
	}

	static void WithAccount(string account, Action test)
	{
		// Account is static, so finally resets it to null even when the test fails, and later
		// tests do not sign in with it.
		GooglePlayConnection.Account = account;
		try { test(); }
		finally { GooglePlayConnection.Account = null; }
	}

	[Fact]
	public void BonusesWhileSolvingAloneShowPictureBorderAndArrange()
	{
		Scene scene = Solving(3);
		var right = (UISingleplayGameplayRightPanel)scene.Windows[WindowType.SingleplayGameplayRightPanel];
		Click(scene, "OnRightButton_Clicked");
		Assert.True(right.IsShown);

		// The first tap shows the picture at half opacity and marks the button selected; the
		// second tap hides it and restores the normal sprite.
		Click(scene, "OnButtonShowImage_Clicked");
		Assert.Equal((true, 0.5f, right.buttonSelectedSprite), (scene.Puzzle.image.activeSelf, scene.Puzzle.image.GetComponent<Renderer>().sharedMaterial.color.a, right.showPictureBack.sprite));
		Click(scene, "OnButtonShowImage_Clicked");
		Assert.Equal((false, right.buttonNormSprite), (scene.Puzzle.image.activeSelf, right.showPictureBack.sprite));

		Click(scene, "OnButtonShowBorders_Clicked");
		// While the border bonus is on, only border tiles stay active; turning it off shows every
		// tile again.
		Assert.All(Tiles(scene), t => Assert.Equal(t.IsBorderTile, t.gameObject.activeSelf));
		Assert.Same(right.buttonSelectedSprite, right.showBorderBack.sprite);
		Click(scene, "OnButtonShowBorders_Clicked");
		Assert.All(Tiles(scene), t => Assert.True(t.gameObject.activeSelf));
		Assert.Same(right.buttonNormSprite, right.showBorderBack.sprite);

		// A loose piece left in the middle goes back to the side storage.
		GridTile loose = Tiles(scene).First();
		// The origin is the middle of the picture, the place Arrange should clear.
		GameHost.Do(() => loose.transform.position = new Vector3(0f, 0f, loose.transform.position.z));
		Click(scene, "OnButtonArrange_Clicked");
		Engine.RunFor(3f);
		// After Arrange the tile lies beyond half the picture's width from the centre, outside the
		// picture, and the bonus is not left switched on.
		Assert.True(Mathf.Abs(loose.transform.position.x) > scene.Puzzle.image.transform.localScale.x / 2f);
		Assert.False(On(BonusType.Arrange));

		// The picture stays until the puzzle ends.
		Click(scene, "OnButtonShowImage_Clicked");
		// Fixing all but one tile keeps the picture bonus on; the last piece ends the puzzle, and
		// the bonus and picture go off over frames, hence the wait.
		Fix(Tiles(scene).Skip(1).ToArray());
		Assert.True(On(BonusType.ShowPicture));
		Fix(Tiles(scene).First());
		GameHost.Until(() => !On(BonusType.ShowPicture) && !scene.Puzzle.image.activeSelf, "picture bonus ends");
	}

	[Fact]
	public void BorderBonusEndsOnTheLastLooseBorderPiece()
	{
		Scene scene = Solving(3);
		Click(scene, "OnRightButton_Clicked");
		Click(scene, "OnButtonShowBorders_Clicked");
		// A 3 x 3 grid has eight border tiles and one inner tile, which Single checks.
		List<GridTile> border = Tiles(scene).Where(t => t.IsBorderTile).ToList();
		GridTile inner = Tiles(scene).Single(t => !t.IsBorderTile);
		Fix(border.Take(border.Count - 1).ToArray());
		Assert.True(On(BonusType.ShowBorder) && !inner.gameObject.activeSelf);
		Fix(border.Last());
		Assert.True(!On(BonusType.ShowBorder) && inner.gameObject.activeSelf);
		// With no loose border piece left the bonus does not start.
		Click(scene, "OnButtonShowBorders_Clicked");
		Assert.True(!On(BonusType.ShowBorder) && inner.gameObject.activeSelf);
	}

	[Theory]
	[InlineData(false, true, true, 1000, true)]    // alone: free, no cooldown
	[InlineData(true, true, true, 1000, true)]     // online: paid, cooling down
	[InlineData(true, false, true, 1000, false)]   // the game has not started
	[InlineData(true, true, false, 1000, false)]   // the room has bonuses off
	[InlineData(true, true, true, 1, false)]       // too few coins
	public void BonusActivationAloneOrOnline(bool online, bool started, bool roomBonuses, int coins, bool activated)
	{
		// Even the alone case creates a room, so only the online flag and the started, room-bonus
		// and coin columns decide the outcome.
		Scene scene = Solving(2);
		GameHost.Do(() => MultiplayerController.Instance.CreateRoom(0, 2, 1, roomBonuses, false));
		GameHost.Until(() => PhotonNetwork.inRoom, "room");
		BonusesManager bonuses = BonusesManager.Instance;
		int price = bonuses.GetPrice(BonusType.ShowPicture);
		GameHost.Do(() =>
		{
			OnlineGameManager.Instance.GameStarted = started;
			UserData.Instance.CoinsCount = coins;
			bonuses.ActivateBonus(BonusType.ShowPicture, online);
		});
		Assert.Equal(activated, On(BonusType.ShowPicture));
		// Only an online activation costs coins: with 1000 coins it leaves 1000 minus the
		// ShowPicture price, adds one trophy_bonus point and starts a 120-second cooldown; alone
		// or refused, all three stay untouched.
		Assert.Equal(online && activated ? coins - price : coins, UserData.Instance.CoinsCount);
		Assert.Equal(online && activated ? 1 : 0, Trophy(AchievementType.trophy_bonus).CurrentPoints);
		Assert.Equal(online && activated ? 120 : 0, bonuses.BonusWillBeReadySeconds(BonusType.ShowPicture));
		// RemoveAllCooldowns brings the remaining time back to zero whatever it was.
		GameHost.Do(bonuses.RemoveAllCooldowns);
		Assert.Equal(0, bonuses.BonusWillBeReadySeconds(BonusType.ShowPicture));
		// Leaving the room keeps the next case from starting inside this one's room.
		PhotonNetwork.LeaveRoom();
	}

	[Fact]
	public void CompletingAPuzzleAdvancesTrophiesThatAreClaimedAndKept()
	{
		Scene scene = Solving(3);
		// Fixing all nine tiles completes the puzzle, which raises the trophy pop-up.
		Fix(Tiles(scene).ToArray());
		GameHost.Until(() => Shown(scene, WindowType.GetAchievePanel), "trophy pop-up");
		Assert.EndsWith(Localized("trophy_puzzle9"), F<Text>(scene.Windows[WindowType.GetAchievePanel], "achieveText").text);
		Assert.True(Trophy(AchievementType.trophy_puzzle9).IsCompleted);
		// The puzzle was played without rotation or a user photo, so those trophies stay at 0,
		// while the two solve-count trophies each gain one point.
		Assert.Equal((0, 0, 1, 1), (Trophy(AchievementType.trophy_puzzle9_r).CurrentPoints, Trophy(AchievementType.trophy_photo).CurrentPoints,
			Trophy(AchievementType.trophy_solve10).CurrentPoints, Trophy(AchievementType.trophy_solve1000).CurrentPoints));
		// The main menu shows after the puzzle with the unclaimed badge.
		UIBaseWindow menu = scene.Windows[WindowType.MainMenuPanel];
		GameHost.Until(() => menu.IsShown, "main menu");
		Assert.True(F<GameObject>(menu, "unclaimedAchievementsIcon").activeSelf);
		Assert.Equal("1", F<Text>(menu, "unclaimedAchievementsCountLabel").text);
		// After four seconds the pop-up has closed on its own.
		Engine.RunFor(4f);
		Assert.False(Shown(scene, WindowType.GetAchievePanel));

		Click(scene, "AchievementsButton");
		UIBaseWindow window = scene.Windows[WindowType.AchievementsWindow];
		List<UIScrollAchievementItem> rows = SceneBuilder.All<UIScrollAchievementItem>(window.gameObject, false).ToList();
		// The window has one row per AchievementType value.
		Assert.Equal(Enum.GetValues(typeof(AchievementType)).Length, rows.Count);
		UIScrollAchievementItem solve10 = rows.Single(r => F<Achievement>(r, "targetAchievement").Type == AchievementType.trophy_solve10);
		Assert.Equal("1/10", F<Text>(solve10, "progressLabel").text);
		// solve10 is at 1/10 and has no active claim button, so the claim click lands on another
		// row; the next assertion shows it claimed trophy_puzzle9.
		Assert.False(F<GameObject>(solve10, "claimButton").activeSelf);
		Click(scene, "claimButton");
		int reward = Trophy(AchievementType.trophy_puzzle9).RewardPoints;
		Assert.True(Trophy(AchievementType.trophy_puzzle9).Claimed);
		Assert.Equal(reward.ToString(), F<Text>(window, "totalAchievementPointsLabel").text);
		Assert.False(F<GameObject>(menu, "unclaimedAchievementsIcon").activeSelf);
		GameHost.Do(() => scene.Windows[WindowType.ProfileWindow].UpdateData());
		// The profile's experience equals the reward of the single claimed trophy.
		Assert.Equal(reward.ToString(), ((UIProfileWindow)scene.Windows[WindowType.ProfileWindow]).experienceLabel.text);

		GameHost.Restart();
		// After the restart the claim, the solve50 point and the achievement points all come back
		// from the saved data.
		Assert.Equal((true, 1, reward), (Trophy(AchievementType.trophy_puzzle9).Claimed, Trophy(AchievementType.trophy_solve50).CurrentPoints, AchievementsManager.Instance.GetAchievementPoints()));
	}

	[Theory]
	[InlineData(4, false, false, new[] { AchievementType.trophy_puzzle4 })]
	[InlineData(16, true, false, new[] { AchievementType.trophy_puzzle16, AchievementType.trophy_puzzle16_r })]
	[InlineData(9, false, true, new[] { AchievementType.trophy_puzzle9, AchievementType.trophy_photo })]
	public void TrophiesAreNamedFromThePieceCount(int pieces, bool rotation, bool photo, AchievementType[] advanced)
	{
		GameHost.Start();
		// The event alone, with no puzzle played, drives the trophies: the piece count picks the
		// trophy_puzzle one, rotation adds its _r variant, and a user photo adds trophy_photo.
		GameHost.Do(() => GameEventsManager.Instance.CallEvent(GameEventType.PuzzleCompleted, new Dictionary<string, object>
			{ { "tilesCount", pieces }, { "rotationEnabled", rotation }, { "userPhoto", photo } }));
		// Every puzzle-size trophy and the photo trophy not listed in the case stays at 0.
		Assert.All(AchievementsManager.Instance.Achievements.Where(a => a.Type.ToString().StartsWith("trophy_puzzle") || a.Type == AchievementType.trophy_photo),
			a => Assert.Equal(advanced.Contains(a.Type) ? 1 : 0, a.CurrentPoints));
		// Any completion counts toward solve10, whatever the piece count.
		Assert.Equal(1, Trophy(AchievementType.trophy_solve10).CurrentPoints);
	}

	[Fact]
	public void ScoreTrophiesFollowExperience()
	{
		GameHost.Start();
		// 1200 experience completes trophy_score1000 and becomes trophy_score5000's progress.
		GameHost.Do(() => GameEventsManager.Instance.CallEvent(GameEventType.ExpierenceChanged, new Dictionary<string, object> { { "exp", 1200 } }));
		Assert.Equal((true, 1200), (Trophy(AchievementType.trophy_score1000).IsCompleted, Trophy(AchievementType.trophy_score5000).CurrentPoints));
		// The value replaces the progress; a completed trophy keeps its completion.
		GameHost.Do(() => GameEventsManager.Instance.CallEvent(GameEventType.ExpierenceChanged, new Dictionary<string, object> { { "exp", 300 } }));
		// 300 replaces the progress rather than adding to it; score1000 stays completed.
		Assert.Equal((true, 300), (Trophy(AchievementType.trophy_score1000).IsCompleted, Trophy(AchievementType.trophy_score5000).CurrentPoints));
		// Claimed but not completed adds nothing; completed and claimed adds its reward.
		GameHost.Do(() => AchievementsManager.Instance.ClaimAchievement(Trophy(AchievementType.trophy_score5000)));
		// Claiming score5000 with 300 of 5000 adds nothing to the achievement points.
		Assert.Equal(0, AchievementsManager.Instance.GetAchievementPoints());
		GameHost.Do(() => AchievementsManager.Instance.ClaimAchievement(Trophy(AchievementType.trophy_score1000)));
		Assert.Equal(Trophy(AchievementType.trophy_score1000).RewardPoints, AchievementsManager.Instance.GetAchievementPoints());
		GameHost.Restart();
		Assert.Equal((true, 300), (Trophy(AchievementType.trophy_score1000).IsCompleted, Trophy(AchievementType.trophy_score5000).CurrentPoints));
	}

	// Each branch of the reconciliation with the account's Google Play achievement.
	[Theory]
	[InlineData("<ACHIEVEMENT_ID_SOLVE10>", true, 10, true, 3, 10, true, 10, true)]    // unlocked there: completed and claimed here
	[InlineData("<ACHIEVEMENT_ID_SOLVE10>", true, 10, true, 10, 10, false, 10, true)]  // both completed: nothing changes
	[InlineData("<ACHIEVEMENT_ID_PUZZLE9>", false, 0, false, 1, 1, false, 0, true)]    // standard completed here: unlocked there
	[InlineData("<ACHIEVEMENT_ID_SOLVE10>", true, 4, false, 10, 10, false, 10, true)]  // completed here: the missing steps sent
	[InlineData("<ACHIEVEMENT_ID_SOLVE10>", true, 5, false, 2, 5, false, 5, false)]    // more steps there: taken here
	[InlineData("<ACHIEVEMENT_ID_SOLVE10>", true, 1, false, 4, 4, false, 4, false)]    // more here: the difference sent
	public void GooglePlaySyncReconcilesBothWays(string id, bool incremental, int steps, bool unlocked, int local,
		int localAfter, bool claimedAfter, int stepsAfter, bool unlockedAfter)
	{
		// A fresh account per case keeps achievements stored by other cases apart, so
		// TestStoredAchievements holds exactly one.
		string account = "acc-" + Guid.NewGuid().ToString("N");
		WithAccount(account, () =>
		{
			Scene scene = GameHost.Start();
			// Incremental achievements are defined with ten total steps, standard ones with one.
			GooglePlayManager.TestDefineAchievement(account, id, incremental ? GPAchievementType.TYPE_INCREMENTAL : GPAchievementType.TYPE_STANDARD, incremental ? 10 : 1, steps, unlocked);
			AchievementType type = id.Contains("PUZZLE9") ? AchievementType.trophy_puzzle9 : AchievementType.trophy_solve10;
			GameHost.Do(() =>
			{
				Trophy(type).CurrentPoints = local;
				UIManager.Instance.ShowWindow(WindowType.AchievementsWindow);
			});
			Click(scene, "GooglePlayButtonClicked");
			// The sync is over once the loading window has closed.
			GameHost.Until(() => !Shown(scene, WindowType.LoadingWindow), "sync");
			GPAchievement there = GooglePlayManager.TestStoredAchievements(account).Single();
			Assert.Equal((localAfter, claimedAfter), (Trophy(type).CurrentPoints, Trophy(type).Claimed));
			Assert.Equal((stepsAfter, unlockedAfter), (there.currentSteps, there.state == GPAchievementState.STATE_UNLOCKED));
			Assert.True(UserData.Instance.ConnectedToGooglePlay && !Shown(scene, WindowType.ErrorWindow));
		});
	}

	[Fact]
	public void FailedGooglePlaySignInShowsNoInternet()
	{
		// An empty account name makes the sign-in fail.
		WithAccount("", () =>
		{
			Scene scene = GameHost.Start();
			GameHost.Do(() => UIManager.Instance.ShowWindow(WindowType.AchievementsWindow));
			Click(scene, "GooglePlayButtonClicked");
			GameHost.Until(() => Shown(scene, WindowType.ErrorWindow), "error");
			Assert.False(Shown(scene, WindowType.LoadingWindow) || UserData.Instance.ConnectedToGooglePlay);
			Assert.Equal(Localized("lbl_no_internet_body"), ((UIErrorWindow)scene.Windows[WindowType.ErrorWindow]).bodyLabel.text);
			// The online window's sign-in fails alike and leaves no loading window over the menu.
			Click(scene, "OnOkButton_Clicked");
			GameHost.Do(() => UIManager.Instance.ShowWindow(WindowType.MainMenuPanel));
			Engine.RunFor(0.5f);
			Click(scene, "OnlineButton");
			Click(scene, "LoginViaGooglePlay");
			GameHost.Until(() => Shown(scene, WindowType.ErrorWindow), "online sign-in error");
			Assert.False(Shown(scene, WindowType.LoadingWindow));
		});
	}

	[Fact]
	public void OptionsSetLanguageVolumesNotificationsBackgroundAndRestore()
	{
		Scene scene = GameHost.StartReturning();
		var options = (UIOptionsWindow)scene.Windows[WindowType.OptionsWindow];
		Click(scene, "OptionsButton");
		Assert.True(options.IsShown);
		// The button's only Text child is its label, watched across the locale change.
		Text label = SceneBuilder.All<Text>(scene.FindButton("OptionsButton").gameObject, false).Single();
		Assert.Equal("Options", label.text);
		Click(scene, "ChangeLocale");
		Assert.Equal(("ru", "Настройки"), (LocalizationManager.Instance.currentLocale, label.text));
		// Every localized text in the scene is read again for the new locale.
		Assert.All(SceneBuilder.All<LocalizationItem>(scene.Root, false), i => Assert.Equal(Localized(i.stringId), i.GetComponent<Text>().text));
		Assert.Same(F<Sprite>(options, "ruLanguageFlag"), F<Image>(options, "languageImage").sprite);
		Click(scene, "ChangeLocale");
		Assert.Equal("Options", label.text);

		// The sound slider's 30 is stored as is, while the music slider's 40 becomes a music
		// volume of 0.4.
		GameHost.Do(() => F<Slider>(options, "soundSlider").value = 30);
		GameHost.Do(() => F<Slider>(options, "musicSlider").value = 40);
		AudioSource music = AudioManager.Instance.gameObject.GetComponents<AudioSource>().Single(a => a.loop);
		Assert.Equal((30, 0.4f, true), (UserData.Instance.SoundVolume, music.volume, music.isPlaying));
		// The music-on button mutes: volume and slider go to 0, the loop stops, and the off button
		// shows in its place.
		Click(scene, "musicOnButton");
		Assert.Equal((0, false, true, 0f), (UserData.Instance.MusicVolume, music.isPlaying, F<GameObject>(options, "musicOffButton").activeSelf, F<Slider>(options, "musicSlider").value));
		Click(scene, "musicOffButton");
		Assert.True(music.isPlaying);
		Click(scene, "soundOnButton");
		Assert.True(UserData.Instance.IsMuteSound);
		Click(scene, "notificationsOnButton");
		Assert.True(!UserData.Instance.UseNotifications && F<GameObject>(options, "notificationsOffButton").activeSelf);

		// Picking Background1 sets the gameplay background to index 1, and only the second
		// background image shows its marker child.
		Click(scene, "Background1");
		Assert.Same(scene.UI.possibleBackgrounds[1], F<Image>(scene.UI, "gameplayBackgroundImage").sprite);
		Assert.Equal(new[] { false, true, false }, F<List<Image>>(options, "backgroundImgs").Select(i => i.transform.Cast<Transform>().Single().gameObject.activeSelf));

		Click(scene, "OnRestorePurchasesButton_Clicked");
		GameHost.Until(() => Shown(scene, WindowType.ErrorWindow), "restored message");
		Assert.Equal(Localized("lbl_alert_purchases_restored_body"), ((UIErrorWindow)scene.Windows[WindowType.ErrorWindow]).bodyLabel.text);

		GameHost.Restart();
		// The restart reads these settings back from the kept data folder.
		Assert.Equal(("background_stone", 100, false), (UIManager.Instance.SelectedBackground.name, UserData.Instance.MusicVolume, UserData.Instance.UseNotifications));
	}

	[Fact]
	public void ResetClearsPrefsFilesAndTrophiesAndSignsOut()
	{
		Scene scene = GameHost.StartReturning();
		GameHost.Do(() =>
		{
			// Progress, a Google Play sign-in, a nickname and a prefs key are set up so the reset
			// can be seen clearing each one.
			GameEventsManager.Instance.CallEvent(GameEventType.PuzzleCompleted, new Dictionary<string, object> { { "tilesCount", 9 }, { "rotationEnabled", false }, { "userPhoto", false } });
			GooglePlayConnection.instance.connect();
			UserData.Instance.NickName = "Nick";
			PlayerPrefs.SetString("locale", "ru");
		});
		GameHost.Until(() => GooglePlayConnection.state == GPConnectionState.STATE_CONNECTED, "signed in");
		Directory.CreateDirectory(Path.Combine(GameHost.DataPath, "photos"));
		File.WriteAllText(Path.Combine(GameHost.DataPath, "photos", "a.jpg"), "x");
		Click(scene, "ResetUserData");
		// The reset leaves the data folder with no files or folders at all, including the photo
		// written above.
		Assert.Empty(Directory.GetFileSystemEntries(GameHost.DataPath));
		Assert.True(!PlayerPrefs.HasKey("locale") && UserData.Instance.NickName == null && Parse.ParseUser.CurrentUser == null);
		Assert.Equal(GPConnectionState.STATE_DISCONNECTED, GooglePlayConnection.state);
		GameHost.Restart();
		// After a restart every trophy is back at zero, so no progress survived on disk.
		Assert.All(AchievementsManager.Instance.Achievements, a => Assert.Equal(0, a.CurrentPoints));
	}

	[Fact]
	public void MenusShowTheirWindowsAndKeepOneButtonHighlighted()
	{
		Scene scene = GameHost.StartReturning();
		UIMainMenuPanel menu = (UIMainMenuPanel)scene.Windows[WindowType.MainMenuPanel];
		Sprite highlight = F<Sprite>(menu, "selectedButtonBackground");
		// The pack hint shows once, after the slide in; any menu button hides it.
		Assert.True(F<GameObject>(menu, "hint").activeSelf);
		Button store = scene.FindButton("StoreButton"), options = scene.FindButton("OptionsButton");
		// The store button's own sprite is kept to check it comes back once another button takes
		// the highlight.
		Sprite own = store.image.sprite;
		Click(scene, "StoreButton");
		Assert.True(!F<GameObject>(menu, "hint").activeSelf && Shown(scene, WindowType.StoreWindow));
		Assert.Same(highlight, store.image.sprite);
		Click(scene, "OptionsButton");
		Assert.True(!Shown(scene, WindowType.StoreWindow) && Shown(scene, WindowType.OptionsWindow));
		Assert.Equal((own, highlight), (store.image.sprite, options.image.sprite));
		// Exactly one button of the menu carries the highlight sprite.
		Assert.Single(SceneBuilder.All<Button>(menu.gameObject, false), b => b.image.sprite == highlight);
		// A window opens only from its own menu.
		GameHost.Do(() => menu.ShowNestedWindow(scene.Windows[WindowType.ProfileWindow].gameObject));
		Assert.True(Shown(scene, WindowType.OptionsWindow) && !Shown(scene, WindowType.ProfileWindow));
		Assert.Contains(Engine.ErrorLog, e => e.Contains("have no nested window"));

		// The tap slides the menu out: its windows close and the highlight goes; the hint does not come back.
		Click(scene, "PressTap");
		// Right after the tap the menu is still shown; it is gone once the half-second slide has
		// run.
		Assert.True(menu.IsShown);
		Engine.RunFor(0.5f);
		Assert.True(!menu.IsShown && !Shown(scene, WindowType.OptionsWindow) && options.image.sprite != highlight);
		Click(scene, "PressTap");
		Engine.RunFor(0.5f);
		Assert.True(menu.IsShown && !F<GameObject>(menu, "hint").activeSelf);

		// The badge counts the completed trophies not claimed yet.
		GameHost.Do(() => GameEventsManager.Instance.CallEvent(GameEventType.ExpierenceChanged, new Dictionary<string, object> { { "exp", 5000 } }));
		// With 5000 experience the badge counts 2 completed trophies not yet claimed.
		Assert.Equal((true, "2"), (F<GameObject>(menu, "unclaimedAchievementsIcon").activeSelf, F<Text>(menu, "unclaimedAchievementsCountLabel").text));
	}

	[Fact]
	public void OnlineMenuOpensOnFreeGamesAndShowsFreeChipsOnceTheCooldownEnds()
	{
		Scene scene = GameHost.StartReturning();
		GameHost.Do(() =>
		{
			UserData.Instance.NickName = "Nick";
			// The last free chips are set 599.5 seconds back, so the cooldown is still running
			// when the panel opens and ends within the ten-second wait below.
			UserData.Instance.GotFreeChipsLastTime = DateTime.Now.AddSeconds(-599.5);
		});
		Click(scene, "OnlineButton");
		UISecondaryPanel panel = (UISecondaryPanel)scene.Windows[WindowType.SecondaryPanel];
		Assert.True(panel.IsShown && Shown(scene, WindowType.FreeGamesWindow) && !panel.getFreeChipsIcon.activeSelf);
		Assert.Same(F<Sprite>(panel, "selectedButtonBackground"), panel.defaultButton.image.sprite);
		Click(scene, "LeaderboardButton");
		Assert.True(Shown(scene, WindowType.LeaderboardWindow) && !Shown(scene, WindowType.FreeGamesWindow));
		GameHost.Until(() => panel.getFreeChipsIcon.activeSelf, "free chips icon", 10);
	}

	/// <summary>A date saved while the phone is set to one language is read after it is set to another.</summary>
	[Fact]
	public void SavedDatesSurviveAChangeOfThePhonesLanguage()
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		// The exact moment, seconds included, must come back unchanged.
		DateTime taken = new DateTime(2026, 12, 13, 21, 33, 25);
		try
		{
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			GameHost.Start();
			GameHost.Do(() => UserData.Instance.GotFreeChipsLastTime = taken);
			// The game closes, saving, before the language changes.
			Engine.Reset();
			CultureInfo.CurrentCulture = new CultureInfo("en-US");
			GameHost.Restart();
			Assert.Equal(taken, UserData.Instance.GotFreeChipsLastTime);
		}
		finally
		{
			// The test's culture is restored even when an assertion fails, so later tests run
			// under the usual culture.
			CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void ShowFpsDrawsTheFrameRateAndGoogleTestLogsTheAchievements()
	{
		GameHost.Start();
		GameHost.Do(() => new GameObject("fps").AddComponent<ShowFPS>());
		Engine.RunFor(0.5f);
		// At 60 frames per second the label reads 60.00, and 1000 / 60 = 16.67 ms rounds to 16.7,
		// followed by the screen size.
		Assert.Contains(GUI.drawnLabels, l => l.text.StartsWith("FPS: 60.00 (16.7ms)\n" + Screen.width + ":" + Screen.height));

		string account = "acc-" + Guid.NewGuid().ToString("N");
		GooglePlayManager.TestDefineAchievement(account, "<ACHIEVEMENT_ID_BONUS>", GPAchievementType.TYPE_STANDARD);
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		WithAccount(account, () =>
		{
			GameHost.Do(() => GooglePlayConnection.instance.connect());
			GameHost.Until(() => GooglePlayConnection.state == GPConnectionState.STATE_CONNECTED, "signed in");
			// GoogleTest logs to the console, so Console.Out goes to a StringWriter while it runs
			// and is put back afterwards.
			Console.SetOut(log);
			GameHost.Do(() => new GameObject("google").AddComponent<GoogleTest>());
			Engine.RunFor(0.2f);
		});
		Console.SetOut(console);
		Assert.Contains("<ACHIEVEMENT_ID_BONUS>", log.ToString());
		// The log names the one defined achievement and a total of one.
		Assert.Contains("Total Achievements:1", log.ToString());
	}
}
