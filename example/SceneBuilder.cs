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
		return SceneBuilder.All<Button>(Root, false).FirstOrDefault(b => b.name == name);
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
		go.transform.position = new Vector3(0f, 0f, -100f);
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
		Child(go, "BonusesManager").AddComponent<BonusesManager>();
		AchievementsManager achievements = Child(go, "AchievementsManager").AddComponent<AchievementsManager>();
		SetField(achievements, "achievements", Achievements());
		GameObject online = Child(go, "OnlineGameManager");
		OnlineGameManagerPhotonAdapter adapter = online.AddComponent<OnlineGameManagerPhotonAdapter>();
		SetField(online.AddComponent<OnlineGameManager>(), "onlineGameManagerPhotonAdapter", adapter);
		Child(go, "ParseManager").AddComponent<ParseManager>();
		Child(go, "PurchasesManager").AddComponent<PurchasesManager>();
		SetField(Child(go, "AnalyticsManager").AddComponent<AnalyticsManager>(), "trackingId", "UA-LOCAL-1");
		Child(go, "AudioManager").AddComponent<AudioManager>();
	}

	/// <summary>One trophy per AchievementType; the target is the number in its name, the reward grows with it.</summary>
	public static List<Achievement> Achievements()
	{
		List<Achievement> list = new List<Achievement>();
		foreach (AchievementType type in Enum.GetValues(typeof(AchievementType)))
		{
			string digits = new string(type.ToString().Where(char.IsDigit).ToArray());
			int target = digits.Length > 0 ? int.Parse(digits) : 1;
			Achievement achievement = new Achievement();
			SetField(achievement, "type", type);
			SetField(achievement, "targetPoints", target);
			SetField(achievement, "rewardPoints", 10 + 5 * (int)Math.Sqrt(target));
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
	}

	/// <summary>Windows that the menus open from their buttons are nested in them, not registered in UIManager.</summary>
	static void NestWindows(Scene scene)
	{
	}

	/// <summary>A button for each of the window's own public actions, as the scene's buttons call them.</summary>
	static void AddButtons(UIBaseWindow window)
	{
		for (Type t = window.GetType(); t != typeof(UIBaseWindow) && t != null; t = t.BaseType)
		{
			foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
			{
				if (method.GetParameters().Length != 0 || method.IsSpecialName || method.ReturnType != typeof(void)
					|| method.Name == "UpdateData" || method.Name == "Show" || method.Name == "Hide")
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
