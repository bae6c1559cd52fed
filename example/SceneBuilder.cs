// The start's scene: builds the objects and components that the game's Unity scene holds, with
// their inspector values, on the engine stand-in. The example program and the tests both use it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public class Scene
{
	public GameObject Root;
	public Camera Camera;
	public UIManager UI;
	public PuzzleCreator Puzzle;
	public Dictionary<WindowType, UIBaseWindow> Windows = new Dictionary<WindowType, UIBaseWindow>();

	public T Window<T>() where T : UIBaseWindow
	{
		return SceneBuilder.All<T>(Root, true).FirstOrDefault();
	}

	/// <summary>Active buttons whose object has the given name, as a player finds them on screen.</summary>
	public Button FindButton(string name)
	{
		return Find<Button>(name);
	}

	/// <summary>The n-th (from 1) active control whose object has the given name, as a player finds it on screen.</summary>
	public T Find<T>(string name, int n = 1) where T : Component
	{
		return SceneBuilder.All<T>(Root, false).Where(c => c.name == name).Skip(n - 1).FirstOrDefault();
	}
}

public static class SceneBuilder
{
	const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

	// Scroll lists: the item type that each list window's scroll holds.
	static readonly Dictionary<string, Type> scrollItemTypes = new Dictionary<string, Type>
	{
		{ "UIAchievementsWindow.achievementItemsScroll", typeof(UIScrollAchievementItem) },
		{ "UIChoosePackWindow.catalogItemsScroll", typeof(UIScrollChoosePackItem) },
		{ "UIChoosePuzzleWindow.packImages", typeof(UIScrollChoosePuzzleItem) },
		{ "UIFreeGamesWindow.gameDescriptionScroll", typeof(UIScrollFreeGamesItem) },
		{ "UIIncompletedPuzzlesWindow.incompletedGamesItemsScroll", typeof(UIScrollIncompletedPuzzleItem) },
		{ "UILeaderboardWindow.leaders", typeof(UIScrollLeaderboardItem) },
		{ "UIStoreChoosePackageWindow.storePackageItems", typeof(UIScrollChoosePackageItem) },
		{ "UIStoreWindow.storeItemsScroll", typeof(UIScrollStoreItem) },
	};

	// Scroll items' buttons: the button field and the item's method that its onClick calls (bound to the item,
	// so a cloned row's button calls the clone).
	static readonly Dictionary<Type, string[]> itemButtons = new Dictionary<Type, string[]>
	{
		{ typeof(UIScrollChoosePackItem), new[] { "packButton", "PackWasClicked" } },
		{ typeof(UIScrollChoosePuzzleItem), new[] { "puzzleButton", "OnPuzzleClicked" } },
		{ typeof(UIScrollStoreItem), new[] { "packButton", "OnPackClicked" } },
	};

	public static Scene Build()
	{
		Scene scene = new Scene();
		scene.Root = new GameObject("Scene");
		// Objects are built inactive and switched on together, so every Awake sees a full scene.
		scene.Root.SetActive(false);

		BuildCamera(scene);
		BuildPuzzle(scene);
		BuildManagers(scene);
		BuildUI(scene);

		scene.Root.SetActive(true);
		return scene;
	}

	#region Camera and puzzle
	static void BuildCamera(Scene scene)
	{
		GameObject go = Child(scene.Root, "Main Camera");
		Camera camera = go.AddComponent<Camera>();
		camera.orthographic = true;
		camera.orthographicSize = 552.5f;
		go.transform.position = Vector3.zero;
		CameraController controller = go.AddComponent<CameraController>();
		controller.renderTexture = new RenderTexture(Screen.width, Screen.height, 24);
		scene.Camera = camera;
	}

	static void BuildPuzzle(Scene scene)
	{
		GameObject go = Child(scene.Root, "Puzzle");
		PuzzleCreator creator = go.AddComponent<PuzzleCreator>();
		creator.splinesMaterial = new Material(Shader.Find("Sprites/Default"));
		creator.puzzleBlocker = Child(go, "PuzzleBlocker");
		creator.localeSpinner = Child(go, "Spinner");
		creator.prefabs_pins = new List<TilePinPrefab> { Pin(go, "Pin0", 1f), Pin(go, "Pin1", 1.3f) };

		GameObject gridGo = Child(go, "Grid");
		Grid grid = gridGo.AddComponent<Grid>();
		grid.deviationInfo = new GridDeviationInfo
		{
			distortion_splines = 1f,
			distortion_points = 0.2f,
			distorionMult_splines = new Vector2(0.15f, 0.15f),
			distorionMult_points = new Vector2(0.1f, 0.1f)
		};
		// The tile prefab stays inactive, as prefabs are not part of the running scene.
		GameObject tile = new GameObject("Tile");
		tile.SetActive(false);
		tile.AddComponent<MeshFilter>();
		tile.AddComponent<MeshRenderer>();
		tile.AddComponent<MeshCollider>();
		tile.AddComponent<GridTile>();
		grid.prefab_tile = tile;
		creator.grid = grid;
		scene.Puzzle = creator;
	}

	/// <summary>A knob prefab: child points from the left base over a round head to the right base, in
	/// units that the tile scales by its size.</summary>
	static TilePinPrefab Pin(GameObject parent, string name, float width)
	{
		GameObject go = Child(parent, name);
		TilePinPrefab pin = go.AddComponent<TilePinPrefab>();
		pin.points = new List<GameObject>();
		float unit = 1f / GridTileInfo.SCALE_FACTOR;
		Vector2[] outline =
		{
			new Vector2(-0.1f, 0f), new Vector2(-0.06f, 0.04f), new Vector2(-0.1f, 0.1f), new Vector2(-0.07f, 0.17f),
			new Vector2(0f, 0.2f), new Vector2(0.07f, 0.17f), new Vector2(0.1f, 0.1f), new Vector2(0.06f, 0.04f), new Vector2(0.1f, 0f)
		};
		for (int i = 0; i < outline.Length; i++)
		{
			GameObject point = Child(go, "Point" + i);
			point.transform.localPosition = new Vector3(outline[i].x * width * unit, outline[i].y * unit, 0f);
			pin.points.Add(point);
		}
		pin.pinCollider = go.AddComponent<SphereCollider>();
		pin.pinCollider.enabled = false;
		return pin;
	}
	#endregion

	#region Managers
	static void BuildManagers(Scene scene)
	{
		GameObject go = Child(scene.Root, "Managers");
		// Parse first, as the profile's setters reach it while it loads; the profile loads before the trophies listen
		// to its experience.
		Child(go, "ParseManager").AddComponent<ParseManager>();
		Child(go, "UserData").AddComponent<UserData>();
		Child(go, "BonusesManager").AddComponent<BonusesManager>();
		AchievementsManager achievements = Child(go, "AchievementsManager").AddComponent<AchievementsManager>();
		SetField(achievements, "achievements", Achievements());
		GameObject online = Child(go, "OnlineGameManager");
		OnlineGameManagerPhotonAdapter adapter = online.AddComponent<OnlineGameManagerPhotonAdapter>();
		SetField(online.AddComponent<OnlineGameManager>(), "onlineGameManagerPhotonAdapter", adapter);
		Child(go, "PurchasesManager").AddComponent<PurchasesManager>();
		SetField(Child(go, "AnalyticsManager").AddComponent<AnalyticsManager>(), "trackingId", "UA-LOCAL-1");
		Child(go, "AudioManager").AddComponent<AudioManager>();
	}

	/// <summary>One trophy per AchievementType; the target is the number in its name (one puzzle for the piece-count
	/// ones, whose number is the pieces), counted ones show their progress, the reward grows with the target.</summary>
	public static List<Achievement> Achievements()
	{
		List<Achievement> list = new List<Achievement>();
		foreach (AchievementType type in Enum.GetValues(typeof(AchievementType)))
		{
			string digits = new string(type.ToString().Where(char.IsDigit).ToArray());
			int target = digits.Length > 0 && !type.ToString().StartsWith("trophy_puzzle") ? int.Parse(digits) : 1;
			Achievement achievement = new Achievement();
			SetField(achievement, "type", type);
			SetField(achievement, "targetPoints", target);
			SetField(achievement, "rewardPoints", 10 + 5 * (int)Math.Sqrt(target));
			SetField(achievement, "showProgress", target > 1);
			list.Add(achievement);
		}
		return list;
	}
	#endregion

	#region UI
	static void BuildUI(Scene scene)
	{
		GameObject root = Child(scene.Root, "UI");
		root.AddComponent<RectTransform>();
		UIManager ui = root.AddComponent<UIManager>();
		scene.UI = ui;
		// Windows are wired after UIManager so its own fields exist before any window looks them up.
		Wire(ui);
		ui.possibleBackgrounds = new List<Sprite> { NamedSprite("background_wood"), NamedSprite("background_stone"), NamedSprite("background_paper") };
		// One window per WindowType, of its class (UI + the value's name); one without a class of its own
		// is a plain window.
		foreach (WindowType windowType in Enum.GetValues(typeof(WindowType)))
		{
			Type type = typeof(UIBaseWindow).Assembly.GetType("UI" + windowType) ?? typeof(UIBaseWindow);
			UIBaseWindow window = (UIBaseWindow)Child(root, windowType.ToString()).AddComponent(type);
			window.WindowType = windowType;
			scene.Windows[windowType] = window;
		}
		foreach (UIBaseWindow window in scene.Windows.Values.ToList())
		{
			Wire(window);
			window.gameObject.AddComponent<Animator>();
			AddButtons(window);
		}
		NestWindows(scene);
		ConfigureWindows(scene);
		MenuButton(scene, "ChoosePackButton", WindowType.ChoosePackWindow);
		OnlineWindows(scene);
		SavesWindows(scene);
		OptionsWindow(scene);
		Animations(scene);
		MenuButtons(scene);
		StoreWindows(scene);
		TrophiesWindow(scene);
		ProfileWindow(scene);
		PuzzleUI(scene);
	}

	/// <summary>The tap area over the screen (first launch: the tutorial puzzle; later: the main menu), the back panel's
	/// button, the completion picture (hidden until a puzzle is done) with its show clip, and the gameplay right button's
	/// pulse.</summary>
	static void PuzzleUI(Scene scene)
	{
		OnClick(Child(scene.UI.gameObject, "PressTap"), scene.UI.PressTapClicked);
		OnClick(Child(scene.Windows[WindowType.BackPanel].gameObject, "Back"), scene.UI.Back);
		Animator completed = GetField<Animator>(scene.UI, "puzzleCompletedImg");
		completed.AddState("PuzzleCompletedImgShow", 1f, null);
		completed.gameObject.SetActive(false);
		GetField<Animator>(scene.Windows[WindowType.SingleplayGameplayWindow], "rightButton").AddState("Scaling", 1f, null);
	}

	/// <summary>An incomplete-puzzles row's button hands its row to the window.</summary>
	static void SavesWindows(Scene scene)
	{
		UIItemsScroll scroll = GetField<UIItemsScroll>(scene.Windows[WindowType.IncompletedPuzzlesWindow], "incompletedGamesItemsScroll");
		GameObject row = GetField<List<UIScrollItem>>(scroll, "scrollItems")[0].gameObject;
		// Bound to the row's object, so a cloned row's button passes the clone (as a persistent call's argument).
		GetField<Button>(row.GetComponent<UIScrollIncompletedPuzzleItem>(), "button").onClick.AddListener((UnityEngine.Events.UnityAction)Delegate.CreateDelegate(
			typeof(UnityEngine.Events.UnityAction), row, typeof(SceneBuilder).GetMethod("IncompletedRow", BindingFlags.Static | BindingFlags.NonPublic)));
	}

	static void IncompletedRow(GameObject row)
	{
		row.GetComponentInParent<UIIncompletedPuzzlesWindow>().IncompletedGameClicked(row);
	}

	/// <summary>The online windows' inspector wiring: the main menu's online button; the secondary panel's buttons
	/// open its nested windows (free games by default); sliders and toggles call their windows' handlers; a free-games
	/// row's button joins its room; the right panel's bonus rows; the left panel's live scores.</summary>
	static void OnlineWindows(Scene scene)
	{
		MenuButton(scene, "OnlineButton", WindowType.OnlineWindow);
		UIRoomWindow room = (UIRoomWindow)scene.Windows[WindowType.RoomWindow];
		room.onlineButton = scene.Windows[WindowType.MainMenuPanel].transform.Cast<Transform>().Last(t => t.name == "OnlineButton").GetComponent<Button>();
		UISecondaryPanel panel = (UISecondaryPanel)scene.Windows[WindowType.SecondaryPanel];
		SetField(panel, "selectedButton", null);
		panel.defaultButton = PanelButton(panel, "FreeGamesButton", scene.Windows[WindowType.FreeGamesWindow]);
		PanelButton(panel, "CreateGameButton", scene.Windows[WindowType.CreateGameWindow]);
		PanelButton(panel, "PrivateGamesButton", scene.Windows[WindowType.PrivateGamesWindow]);

		UIFreeGamesWindow games = (UIFreeGamesWindow)scene.Windows[WindowType.FreeGamesWindow];
		games.filtersWindow = scene.Windows[WindowType.FiltersWindow].gameObject;
		GameObject row = GetField<List<UIScrollItem>>(games.gameDescriptionScroll, "scrollItems")[0].gameObject;
		// Bound to the row's object, so a cloned row's button passes the clone (as a persistent call's argument).
		((Button)Make(typeof(Button), row, "", "JoinRoomButton")).onClick.AddListener((UnityEngine.Events.UnityAction)Delegate.CreateDelegate(
			typeof(UnityEngine.Events.UnityAction), row, typeof(SceneBuilder).GetMethod("JoinRow", BindingFlags.Static | BindingFlags.NonPublic)));

		UIFiltersWindow filters = (UIFiltersWindow)scene.Windows[WindowType.FiltersWindow];
		Listen(filters.minBetSlider, filters.OnMinBetSlider_ChangedValue);
		Listen(filters.maxBetSlider, filters.OnMaxBetSlider_ChangedValue);
		Listen(filters.minTimeSlider, filters.OnMinTimeSlider_ChangedValue);
		Listen(filters.maxTimeSlider, filters.OnMaxTimeSlider_ChangedValue);
		Listen(filters.minChunksCountSlider, filters.OnMinChunksCountSlider_ChangedValue);
		Listen(filters.maxChunksCountSlider, filters.OnMaxChunksCountSlider_ChangedValue);
		UICreateGameWindow create = (UICreateGameWindow)scene.Windows[WindowType.CreateGameWindow];
		Listen(create.betSlider, create.OnSliderBet_ChangedValue);
		Listen(create.timeSlider, create.OnSliderTime_ChangedValue);
		Listen(create.chunksSlider, create.OnSliderChunks_ChangedValue);
		create.privateToggle.onValueChanged.AddListener(create.OnTogglePrivate_Clicked);
		// The typed keys: an input field shows what is typed in the label that the window reads.
		foreach (Text key in new[] { ((UICreatePrivateGamesWindow)scene.Windows[WindowType.CreatePrivateGamesWindow]).inputSecretKey,
			((UIPrivateGamesWindow)scene.Windows[WindowType.PrivateGamesWindow]).secretKey })
		{
			key.gameObject.AddComponent<InputField>().textComponent = key;
		}
		UIExitConfirmWindow exit = (UIExitConfirmWindow)scene.Windows[WindowType.ExitConfirmWindow];
		((Toggle)Make(typeof(Toggle), exit.gameObject, "", "DontShowAgainToggle")).onValueChanged.AddListener(exit.OnDontShowAgainToggle_ChangedValue);

		Rows(room, "roomPlayers");
		Rows(scene.Windows[WindowType.ResultsWindow], "playerInfos");
		IList bonuses = Rows(scene.Windows[WindowType.OnlineGameplayRightPanel], "bonuses");
		BonusType[] types = { BonusType.ShowPicture, BonusType.ShowBorder, BonusType.Tile4, BonusType.Tile8 };
		for (int i = 0; i < types.Length; i++)
		{
			SetField(bonuses[i], "bonusType", types[i]);
		}
		UIOnlineGameplayLeftPanel left = (UIOnlineGameplayLeftPanel)scene.Windows[WindowType.OnlineGameplayLeftPanel];
		Rows(left.ministatisticsWindow.AddComponent<MinistatisticsWindow>(), "players");
		left.ministatisticsWindow.SetActive(false);
		left.optionsButtonImage.sprite = left.buttonNormSprite;
		Button leftButton = (Button)Make(typeof(Button), scene.Windows[WindowType.MultiplayerGameplayWindow].gameObject, "", "LeftPanelButton");
		leftButton.onClick.AddListener(() => left.Show());
		GetField<Animator>(scene.Windows[WindowType.MultiplayerGameplayWindow], "rightButton").AddState("Scaling", 1f, null);
		((UIPlayerDisconnectedWindow)scene.Windows[WindowType.PlayerDisconnectedWindow]).puzzleBlocker = scene.Puzzle.puzzleBlocker;
	}

	/// <summary>A secondary-panel button that opens one of its nested windows.</summary>
	static Button PanelButton(UIButtonsGroup panel, string name, UIBaseWindow window)
	{
		GetField<List<UIBaseWindow>>(panel, "nestedWindows").Add(window);
		Button button = (Button)Make(typeof(Button), panel.gameObject, "", name);
		button.onClick.AddListener(() =>
		{
			panel.MarkButtonAsSelected(button);
			panel.ShowNestedWindow(window.gameObject);
		});
		return button;
	}

	/// <summary>Fills a list of rows (one per seat of a room), which the stand-in's AddComponent left empty.</summary>
	static IList Rows(Component target, string name)
	{
		FieldInfo field = target.GetType().GetField(name, Inst);
		field.SetValue(target, Make(field.FieldType, target.gameObject, "", name));
		return (IList)field.GetValue(target);
	}

	static void Listen(Slider slider, Action handler)
	{
		slider.wholeNumbers = true;
		slider.onValueChanged.AddListener(v => handler());
	}

	/// <summary>A free-games row's join button: the row's window joins the row's room.</summary>
	static void JoinRow(GameObject row)
	{
		row.GetComponentInParent<UIFreeGamesWindow>().OnJoinRoomButton_Clicked(row);
	}

	/// <summary>The configure windows' inspector values: the sliders' ranges (squared piece counts, distortion
	/// 0..1) and one knob picture per knob prefab.</summary>
	static void ConfigureWindows(Scene scene)
	{
		foreach (UIConfigurePuzzleWindow window in scene.Windows.Values.OfType<UIConfigurePuzzleWindow>())
		{
			Slider chunks = GetField<Slider>(window, "chunksSlider");
			chunks.minValue = PuzzleCreator.MIN_TILES_COUNT * PuzzleCreator.MIN_TILES_COUNT;
			chunks.maxValue = PuzzleCreator.MAX_TILES_COUNT * PuzzleCreator.MAX_TILES_COUNT;
			chunks.onValueChanged.AddListener(v => window.UpdateChunksLabel());
			Slider distortion = GetField<Slider>(window, "distortionSlider");
			distortion.minValue = PuzzleCreator.MIN_DISTORTION;
			distortion.maxValue = PuzzleCreator.MAX_DISTORTION;
			distortion.onValueChanged.AddListener(v => window.UpdateDistortionLabel());
			SetField(window, "possibleTileImages", scene.Puzzle.prefabs_pins.Select(p => NamedSprite("tile_" + p.name)).ToList());
		}
	}

	/// <summary>The store windows: a bought pack's window presses the main menu's choose-pack button; the currency
	/// store's packs are one element per row of Parse CoinsCosts / ChipsCosts (Index 0..3), each a button buying it,
	/// its labels shown once its price is loaded.</summary>
	static void StoreWindows(Scene scene)
	{
		SetField(scene.Windows[WindowType.StoreChoosePackageWindow], "choosePackageButton",
			scene.Windows[WindowType.MainMenuPanel].transform.Cast<Transform>().Last(t => t.name == "ChoosePackButton").GetComponent<Button>());
		UICurrencyStoreWindow window = (UICurrencyStoreWindow)scene.Windows[WindowType.CurrencyStoreWindow];
		for (int i = 0; i < 4; i++)
		{
			window.CoinsCurrencyStoreElements.Add(CurrencyStoreElement<UICoinsCurrencyStoreElement>(window, "CoinsPack" + i, i));
			window.ChipsCurrencyStoreElements.Add(CurrencyStoreElement<UIChipsCurrencyStoreElement>(window, "ChipsPack" + i, i));
		}
	}

	static T CurrencyStoreElement<T>(UIBaseWindow window, string name, int index) where T : UICurrencyStoreElement
	{
		T element = Child(window.gameObject, name).AddComponent<T>();
		element.Index = index;
		Wire(element);
		element.ControlObjects = new List<GameObject> { element.rewardLabel.gameObject, element.priceLabel.gameObject, element.nameLabel.gameObject, element.purchacingIcon.gameObject };
		Button button = element.gameObject.AddComponent<Button>();
		button.image = element.gameObject.AddComponent<Image>();
		button.onClick.AddListener(element.ElementWasClicked);
		return element;
	}

	/// <summary>A main-menu button that opens a window nested in the menu, as the menu's buttons do.</summary>
	static void MenuButton(Scene scene, string name, WindowType windowType)
	{
		UIMainMenuPanel menu = (UIMainMenuPanel)scene.Windows[WindowType.MainMenuPanel];
		UIBaseWindow window = scene.Windows[windowType];
		GetField<List<UIBaseWindow>>(menu, "nestedWindows").Add(window);
		Button button = Child(menu.gameObject, name).AddComponent<Button>();
		button.image = button.gameObject.AddComponent<Image>();
		button.onClick.AddListener(() =>
		{
			menu.MarkButtonAsSelected(button);
			menu.ShowNestedWindow(window.gameObject);
		});
	}

	/// <summary>The item's button calls the item's click method.</summary>
	static void ItemButton(UIScrollItem item)
	{
		string[] names;
		if (itemButtons.TryGetValue(item.GetType(), out names))
		{
			MethodInfo method = item.GetType().GetMethod(names[1]);
			GetField<Button>(item, names[0]).onClick.AddListener((UnityEngine.Events.UnityAction)Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), item, method));
		}
	}

	/// <summary>Windows that only the menus' buttons open are nested in them (hidden, not registered in UIManager); no
	/// menu button starts highlighted, the pack hint starts hidden.</summary>
	static void NestWindows(Scene scene)
	{
		Nest(scene, WindowType.MainMenuPanel, WindowType.IncompletedPuzzlesWindow, WindowType.ConfigurePhotoPuzzleWindow, WindowType.OnlineWindow, WindowType.StoreBuyPremiumWindow);
		Nest(scene, WindowType.SecondaryPanel, WindowType.CreateGameWindow, WindowType.PrivateGamesWindow, WindowType.LeaderboardWindow, WindowType.CurrencyStoreWindow);
		foreach (WindowType panel in new[] { WindowType.MainMenuPanel, WindowType.SecondaryPanel })
		{
			UnityEngine.Object.Destroy(GetField<Button>(scene.Windows[panel], "selectedButton").gameObject);
			SetField(scene.Windows[panel], "selectedButton", null);
		}
		GetField<GameObject>(scene.Windows[WindowType.MainMenuPanel], "hint").SetActive(false);
		GetField<GameObject>(scene.Windows[WindowType.MainMenuPanel], "hintBack").SetActive(false);
	}

	static void Nest(Scene scene, WindowType panel, params WindowType[] windows)
	{
		foreach (WindowType window in windows)
		{
			scene.Windows[window].gameObject.SetActive(false);
			scene.Windows[window].transform.SetParent(scene.Windows[panel].transform, false);
		}
	}

	/// <summary>The profile's free-chips button sits on its free-chips object, so it hides during the cooldown.</summary>
	static void ProfileWindow(Scene scene)
	{
		UIProfileWindow profile = (UIProfileWindow)scene.Windows[WindowType.ProfileWindow];
		profile.transform.Cast<Transform>().First(t => t.name == "OnButtonGetFreeChips_Clicked").SetParent(profile.getFreeChips.transform, false);
	}

	/// <summary>The menus' buttons not given above (each opens its window) and their localized labels.</summary>
	static void MenuButtons(Scene scene)
	{
		UIButtonsGroup menu = (UIButtonsGroup)scene.Windows[WindowType.MainMenuPanel], online = (UIButtonsGroup)scene.Windows[WindowType.SecondaryPanel];
		var buttons = new (UIButtonsGroup panel, string name, WindowType window, string label)[]
		{
			(menu, "ChoosePackButton", WindowType.ChoosePackWindow, "lbl_menu_puzzles"),
			(menu, "IncompletedPuzzlesButton", WindowType.IncompletedPuzzlesWindow, "lbl_menu_incompleted"),
			(menu, "PhotoPuzzleButton", WindowType.ConfigurePhotoPuzzleWindow, "lbl_menu_photo"),
			(menu, "OnlineButton", WindowType.OnlineWindow, "lbl_menu_online"),
			(menu, "StoreButton", WindowType.StoreWindow, "lbl_menu_store"),
			(menu, "StoreBuyPremiumButton", WindowType.StoreBuyPremiumWindow, "lbl_get_premium"),
			(menu, "OptionsButton", WindowType.OptionsWindow, "lbl_menu_options"),
			(menu, "AchievementsButton", WindowType.AchievementsWindow, "lbl_menu_achievements"),
			(online, "FreeGamesButton", WindowType.FreeGamesWindow, "lbl_free_games"),
			(online, "CreateGameButton", WindowType.CreateGameWindow, "lbl_create_game"),
			(online, "PrivateGamesButton", WindowType.PrivateGamesWindow, "lbl_private_games"),
			(online, "ProfileButton", WindowType.ProfileWindow, "lbl_menu_profile"),
			(online, "LeaderboardButton", WindowType.LeaderboardWindow, "lbl_menu_leaderboard"),
			(online, "CurrencyStoreButton", WindowType.CurrencyStoreWindow, "lbl_currency_store"),
		};
		foreach (var b in buttons)
		{
			if (!GetField<List<UIBaseWindow>>(b.panel, "nestedWindows").Contains(scene.Windows[b.window]))
			{
				if (b.panel == menu)
				{
					MenuButton(scene, b.name, b.window);
				}
				else
				{
					PanelButton(b.panel, b.name, scene.Windows[b.window]);
				}
			}
			Transform button = b.panel.transform.Cast<Transform>().FirstOrDefault(t => t.name == b.name);
			if (button != null)
			{
				Label(button.gameObject, b.label);
			}
		}
		Label(scene.Windows[WindowType.MainWindow].gameObject, "lbl_tap_to_start");
	}

	/// <summary>A trophy row's claim button claims the row's trophy (bound to the row, so a cloned row's button calls
	/// the clone); the main menu's unclaimed count shows on its badge.</summary>
	static void TrophiesWindow(Scene scene)
	{
		UIBaseWindow menu = scene.Windows[WindowType.MainMenuPanel];
		GetField<Text>(menu, "unclaimedAchievementsCountLabel").transform.SetParent(GetField<GameObject>(menu, "unclaimedAchievementsIcon").transform, false);
		UIItemsScroll scroll = GetField<UIItemsScroll>(scene.Windows[WindowType.AchievementsWindow], "achievementItemsScroll");
		UIScrollItem row = GetField<List<UIScrollItem>>(scroll, "scrollItems")[0];
		OnClick(GetField<GameObject>(row, "claimButton"), (UnityEngine.Events.UnityAction)Delegate.CreateDelegate(
			typeof(UnityEngine.Events.UnityAction), row, typeof(UIScrollAchievementItem).GetMethod("OnClaimButton_Clicked")));
	}

	/// <summary>A text child showing a localized string.</summary>
	static Text Label(GameObject parent, string stringId)
	{
		GameObject go = Child(parent, "Label");
		go.AddComponent<RectTransform>();
		Text text = go.AddComponent<Text>();
		go.AddComponent<LocalizationItem>().stringId = stringId;
		return text;
	}

	static Button OnClick(GameObject go, UnityEngine.Events.UnityAction action)
	{
		Button button = go.AddComponent<Button>();
		button.image = go.GetComponent<Image>() ?? go.AddComponent<Image>();
		button.onClick.AddListener(action);
		return button;
	}

	/// <summary>The windows' slides: the show slide (played when a window opens) ends in ShowAfterAnimation, the hide
	/// slides that the code plays end in HideAfterAnimation; the pop-ups' slide up switches them off. The secondary
	/// panel has no show slide: its Show calls ShowAfterAnimation itself.</summary>
	static void Animations(Scene scene)
	{
		foreach (UIBaseWindow window in scene.Windows.Values)
		{
			if (HasMethod(window, "ShowAfterAnimation") && !(window is UISecondaryPanel))
			{
				window.Animator.AddState("PanelShow", 0.3f, "ShowAfterAnimation");
				window.Animator.defaultState = "PanelShow";
			}
			if (HasMethod(window, "HideAfterAnimation"))
			{
				window.Animator.AddState("PanelMoveToLeftAndHide", 0.3f, "HideAfterAnimation");
				window.Animator.AddState("PanelMoveToRightAndHide", 0.3f, "HideAfterAnimation");
			}
		}
		scene.Windows[WindowType.GetAchievePanel].Animator.AddState("PanelMoveToUp", 0.3f, null, true);
		scene.Windows[WindowType.TipPanel].Animator.AddState("PanelMoveToUp", 0.3f, null, true);
	}

	static bool HasMethod(object target, string name)
	{
		for (Type t = target.GetType(); t != null; t = t.BaseType)
		{
			if (t.GetMethod(name, Inst, null, Type.EmptyTypes, null) != null)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>The options window: volume sliders 0..100 and the on/off buttons beside them (on shows while the sound
	/// plays and mutes it), the notifications buttons, one picture per possible background (its highlight child shows
	/// the chosen one; clicking it chooses it), its labels. The single-player right panel's border button.</summary>
	static void OptionsWindow(Scene scene)
	{
		UIOptionsWindow options = (UIOptionsWindow)scene.Windows[WindowType.OptionsWindow];
		Slider sound = GetField<Slider>(options, "soundSlider"), music = GetField<Slider>(options, "musicSlider");
		foreach (Slider slider in new[] { sound, music })
		{
			slider.maxValue = 100;
			slider.wholeNumbers = true;
		}
		sound.onValueChanged.AddListener(options.ChangeSoundValue);
		music.onValueChanged.AddListener(options.ChangeMusicValue);
		OnClick(GetField<GameObject>(options, "soundOnButton"), () => options.ChangeSoundValue(0));
		OnClick(GetField<GameObject>(options, "soundOffButton"), () => options.ChangeSoundValue(100));
		OnClick(GetField<GameObject>(options, "musicOnButton"), () => options.ChangeMusicValue(0));
		OnClick(GetField<GameObject>(options, "musicOffButton"), () => options.ChangeMusicValue(100));
		OnClick(GetField<GameObject>(options, "notificationsOnButton"), () => options.ChangeNotificationsState(false));
		OnClick(GetField<GameObject>(options, "notificationsOffButton"), () => options.ChangeNotificationsState(true));
		List<Image> pictures = GetField<List<Image>>(options, "backgroundImgs");
		for (int i = 0; i < scene.UI.possibleBackgrounds.Count; i++)
		{
			Image picture = (Image)Make(typeof(Image), options.gameObject, "", "Background" + i);
			Child(picture.gameObject, "Selected");
			pictures.Add(picture);
			OnClick(picture.gameObject, () => options.ChangeBackground(picture));
		}
		foreach (string label in new[] { "lbl_sound", "lbl_music", "lbl_notifications", "lbl_language", "lbl_restore_purchases" })
		{
			Label(options.gameObject, label).gameObject.name = label;
		}
		UISingleplayGameplayRightPanel right = (UISingleplayGameplayRightPanel)scene.Windows[WindowType.SingleplayGameplayRightPanel];
		OnClick(Child(right.gameObject, "OnButtonShowBorders_Clicked"), () => right.OnButtonShowBorders_Clicked(right.showBorderBack));
	}

	/// <summary>A button for each of the window's own public actions, as the scene's buttons call them.</summary>
	static void AddButtons(UIBaseWindow window)
	{
		for (Type t = window.GetType(); t != typeof(UIBaseWindow) && t != null; t = t.BaseType)
		{
			foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
			{
				if (method.GetParameters().Length != 0 || method.IsSpecialName || method.ReturnType != typeof(void)
					|| method.Name == "UpdateData" || method.Name == "Show" || method.Name == "Hide"
					|| method.Name == "OnAddMoneyButton_Clicked")
				{
					continue;
				}
				if (window.transform.Cast<Transform>().Any(c => c.name == method.Name))
				{
					continue;
				}
				Button button = Child(window.gameObject, method.Name).AddComponent<Button>();
				button.image = button.gameObject.AddComponent<Image>();
				UIBaseWindow target = window;
				button.onClick.AddListener(() => method.Invoke(target, null));
			}
		}
	}
	#endregion

	#region Wiring
	/// <summary>
	/// Fills every serialized reference that the scene would hold: a child object with the component
	/// that the field asks for, a named sprite, a material, a list with its items.
	/// </summary>
	public static void Wire(object target, GameObject owner = null)
	{
		Component component = target as Component;
		owner = owner ?? component.gameObject;
		for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
		{
			foreach (FieldInfo field in t.GetFields(Inst))
			{
				if (field.IsStatic || field.IsInitOnly || field.IsNotSerialized
					|| (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)
					|| typeof(Delegate).IsAssignableFrom(field.FieldType))
				{
					continue;
				}
				if (field.GetValue(target) == null || (field.GetValue(target) is UnityEngine.Object o && o == null))
				{
					object value = Make(field.FieldType, owner, t.Name + "." + field.Name, field.Name);
					if (value != null)
					{
						field.SetValue(target, value);
					}
				}
			}
		}
	}

	static object Make(Type type, GameObject owner, string key, string name)
	{
		if (type == typeof(string))
		{
			return string.Empty;
		}
		if (type == typeof(GameObject))
		{
			return Child(owner, name);
		}
		if (type == typeof(Sprite))
		{
			return NamedSprite(name);
		}
		if (type == typeof(Texture) || type == typeof(Texture2D))
		{
			return new Texture2D(4, 4) { name = name };
		}
		if (type == typeof(Material))
		{
			return new Material(Shader.Find("Sprites/Default"));
		}
		if (type == typeof(Font))
		{
			return new Font();
		}
		if (type == typeof(UIItemsScroll) && scrollItemTypes.ContainsKey(key))
		{
			GameObject go = Child(owner, name);
			UIItemsScroll scroll = (UIItemsScroll)go.AddComponent(key.EndsWith(".leaders") ? typeof(UILeaderboardItemsScroll) : typeof(UIItemsScroll));
			go.AddComponent<RectTransform>();
			GameObject itemGo = Child(go, "Item");
			UIScrollItem item = (UIScrollItem)itemGo.AddComponent(scrollItemTypes[key]);
			Wire(item);
			ItemButton(item);
			SetField(scroll, "scrollItems", new List<UIScrollItem> { item });
			return scroll;
		}
		if (typeof(Component).IsAssignableFrom(type))
		{
			// A reference to a window that holds this object points at that window.
			Component ancestor = null;
			for (Transform t = owner.transform; t != null && ancestor == null; t = t.parent)
			{
				ancestor = t.GetComponent(type);
			}
			if (ancestor != null && typeof(UIBaseWindow).IsAssignableFrom(type))
			{
				return ancestor;
			}
			if (type.IsAbstract || typeof(UIBaseWindow).IsAssignableFrom(type))
			{
				return null;
			}
			GameObject go = Child(owner, name);
			if (typeof(Graphic).IsAssignableFrom(type) || typeof(Selectable).IsAssignableFrom(type) || type == typeof(RectTransform))
			{
				go.AddComponent<RectTransform>();
			}
			Component made = type == typeof(RectTransform) ? go.GetComponent<RectTransform>() : go.AddComponent(type);
			if (made is Selectable selectable)
			{
				Image image = go.AddComponent<Image>();
				selectable.image = image;
				image.sprite = NamedSprite(name + "_normal");
			}
			if (made is MonoBehaviour && !(made is Graphic) && !(made is Selectable))
			{
				Wire(made);
			}
			return made;
		}
		if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
		{
			IList list = (IList)Activator.CreateInstance(type);
			Type item = type.GetGenericArguments()[0];
			if (!typeof(UnityEngine.Object).IsAssignableFrom(item) && item.IsClass && item != typeof(string))
			{
				// Player rows of the online windows: one per seat of a room.
				for (int i = 0; i < MultiplayerController.MAX_PLAYERS_IN_ROOM; i++)
				{
					object row = Activator.CreateInstance(item, true);
					GameObject rowGo = Child(owner, name + i);
					Wire(row, rowGo);
					list.Add(row);
				}
			}
			return list;
		}
		if (type.IsClass && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null && type.Namespace == null
			&& type.GetCustomAttribute<SerializableAttribute>() != null)
		{
			object value = Activator.CreateInstance(type);
			Wire(value, owner);
			return value;
		}
		return null;
	}

	/// <summary>Components of a type under an object, the inactive ones too when asked.</summary>
	public static IEnumerable<T> All<T>(GameObject root, bool includeInactive)
	{
		if (!includeInactive && !root.activeSelf)
		{
			yield break;
		}
		foreach (T component in root.GetComponents<Component>().OfType<T>())
		{
			yield return component;
		}
		foreach (Transform child in root.transform)
		{
			foreach (T component in All<T>(child.gameObject, includeInactive))
			{
				yield return component;
			}
		}
	}

	public static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	public static Sprite NamedSprite(string name)
	{
		Texture2D texture = new Texture2D(4, 4);
		Sprite sprite = Sprite.Create(texture, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
		sprite.name = name;
		return sprite;
	}

	public static T GetField<T>(object target, string name)
	{
		for (Type t = target.GetType(); t != null; t = t.BaseType)
		{
			FieldInfo field = t.GetField(name, Inst);
			if (field != null)
			{
				return (T)field.GetValue(target);
			}
		}
		throw new MissingFieldException(target.GetType().Name, name);
	}

	public static void SetField(object target, string name, object value)
	{
		for (Type t = target.GetType(); t != null; t = t.BaseType)
		{
			FieldInfo field = t.GetField(name, Inst);
			if (field != null)
			{
				field.SetValue(target, value);
				return;
			}
		}
		throw new MissingFieldException(target.GetType().Name, name);
	}
	#endregion
}
