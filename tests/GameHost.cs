using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the example does: a fresh engine, a data folder, the start's scene. A restart keeps
/// the data folder and, as a new process would, forgets every static.
/// </summary>
public static class GameHost
{
	public static string DataPath { get; private set; }

	public static Scene Start(string dataPath = null)
	{
		DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "jigsaw-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(DataPath);
		Engine.Reset();
		ForgetStatics();
		Engine.PersistentDataPath = DataPath;
		PlayerPrefs.Reload();
		Scene scene = null;
		Engine.Run(() => scene = SceneBuilder.Build());
		Engine.Step();
		return scene;
	}

	public static Scene Restart()
	{
		return Start(DataPath);
	}

	/// <summary>A returning player's start: the tap opens the main menu, which slides in before the next tap.</summary>
	public static Scene StartReturning(string dataPath = null)
	{
		Scene scene = Start(dataPath);
		Until(() => scene.Windows[WindowType.MainWindow].IsShown, "main window");
		Do(() => UserData.Instance.FirstLaunch = false);
		Click(scene, "PressTap");
		Engine.RunFor(0.5f);
		Assert.True(scene.Windows[WindowType.MainMenuPanel].IsShown);
		return scene;
	}

	/// <summary>Steps frames until the condition holds; fails the test when it never does.</summary>
	public static void Until(Func<bool> condition, string what, float seconds = 20f)
	{
		Assert.True(Engine.RunUntil(condition, seconds), "timed out waiting for: " + what);
	}

	/// <summary>A player's tap on the active button of that name, of the given window when several windows have one.</summary>
	public static void Click(Scene scene, string name, WindowType? window = null)
	{
		UnityEngine.UI.Button button = window == null ? scene.FindButton(name)
			: SceneBuilder.All<UnityEngine.UI.Button>(scene.Windows[window.Value].gameObject, false).FirstOrDefault(b => b.name == name);
		Assert.True(button != null, "no active button " + name);
		Do(() => button.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null)));
	}

	/// <summary>Runs a player's action on the loop's thread, as a button's click would.</summary>
	public static void Do(Action action)
	{
		Engine.Run(action);
	}

	static void ForgetStatics()
	{
		IWSingletonScriptable<PuzzleSaveLoadManager>.Instance.Refresh();
		IWSingletonScriptable<GlobalVariables>.Instance.Refresh();
		IWSingletonScriptable<RoomFiltersController>.Instance.Refresh();
		typeof(GridTile).GetField("tiles", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
			.SetValue(null, new System.Collections.Generic.List<GameObject>());
		UIChoosePackWindow.CurrentPackId = null;
		UIChoosePuzzleWindow.CurrentPuzzleId = null;
	}
}
