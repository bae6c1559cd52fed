// The start: does the host's part of the engine: builds the scene and runs the player loop in real
// time. A player acts through console lines (see Help); the windows log themselves as they open.
using System;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
	const string Help = "commands: windows | buttons | texts | pieces | click <button> [n] | slider <name> <value> [n] | toggle <name> [n] | type <name> <text> "
		+ "| tap | down <x> <y> | drag <x> <y> | up | wait <seconds> | quit";

	public static void Main(string[] args)
	{
		Scene scene = null;
		Engine.Run(() => scene = SceneBuilder.Build());
		Console.WriteLine(Help);
		Thread input = new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				lock (pending) pending.Enqueue(line);
			}
			lock (pending) pending.Enqueue("quit");
		}) { IsBackground = true };
		input.Start();
		float waitUntil = 0f;
		System.Collections.Generic.HashSet<WindowType> shown = new System.Collections.Generic.HashSet<WindowType>();
		while (true)
		{
			Engine.Step(1f / 30);
			Thread.Sleep(33);
			foreach (UIBaseWindow window in scene.Windows.Values)
			{
				if (window.IsShown && shown.Add(window.WindowType)) Console.WriteLine("[window] " + window.WindowType + " shown");
				else if (!window.IsShown && shown.Remove(window.WindowType)) Console.WriteLine("[window] " + window.WindowType + " hidden");
			}
			string command = null;
			if (Time.realtimeSinceStartup >= waitUntil)
			{
				lock (pending) if (pending.Count > 0) command = pending.Dequeue();
			}
			if (command == null)
			{
				continue;
			}
			string[] parts = command.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0)
			{
				continue;
			}
			switch (parts[0])
			{
				case "quit":
					// Quitting destroys the scene, as closing the app does, so the scripts save what they keep.
					Engine.Reset();
					return;
				case "windows":
					Console.WriteLine("shown: " + string.Join(", ", scene.Windows.Values.Where(w => w.IsShown).Select(w => w.WindowType)));
					break;
				case "buttons":
					Console.WriteLine(string.Join(", ", SceneBuilder.All<Button>(scene.Root, false).Select(b => b.name).Distinct()));
					break;
				case "pieces":
					// What the screen would show of the puzzle: each piece's place in screen pixels.
					foreach (GridTile tile in SceneBuilder.All<GridTile>(scene.Root, false))
					{
						Vector3 at = scene.Camera.WorldToScreenPoint(tile.GetComponent<Renderer>().bounds.center);
						Console.WriteLine(tile.name + " at " + (int)at.x + " " + (int)at.y + (tile.FreeToMove ? "" : " (fixed)"));
					}
					break;
				case "texts":
					// What the screen shows: the text of every active label.
					foreach (Text text in SceneBuilder.All<Text>(scene.UI.gameObject, false).Where(t => t.text.Length > 0))
					{
						Console.WriteLine(text.name + ": " + text.text);
					}
					break;
				case "click":
					Use(parts.Length > 1 ? scene.Find<Button>(parts[1], Nth(parts, 2)) : null, "button", b => b.OnPointerClick(new PointerEventData(EventSystem.current)));
					break;
				case "slider":
					// A finger drags the handle: the value moves only on an interactable slider, and its events fire.
					Use(parts.Length > 2 ? scene.Find<Slider>(parts[1], Nth(parts, 3)) : null, "slider", s => { if (s.IsInteractable()) s.value = float.Parse(parts[2]); });
					break;
				case "toggle":
					Use(parts.Length > 1 ? scene.Find<Toggle>(parts[1], Nth(parts, 2)) : null, "toggle", t => t.OnPointerClick(new PointerEventData(EventSystem.current)));
					break;
				case "type":
					Use(parts.Length > 2 ? scene.Find<InputField>(parts[1]) : null, "input field", f => { if (f.IsInteractable()) f.text = string.Join(" ", parts.Skip(2)); });
					break;
				case "tap":
					Act(scene.UI.PressTapClicked);
					break;
				case "down":
					Engine.MouseDown(new Vector3(float.Parse(parts[1]), float.Parse(parts[2])));
					break;
				case "drag":
					Engine.MouseMove(new Vector3(float.Parse(parts[1]), float.Parse(parts[2])));
					break;
				case "up":
					Engine.MouseUp();
					break;
				case "wait":
					waitUntil = Time.realtimeSinceStartup + float.Parse(parts[1]);
					break;
				default:
					Console.WriteLine(Help);
					break;
			}
		}
	}

	/// <summary>A player's action runs in a frame; an exception of a handler is logged and the game goes on, as Unity's
	/// event system does.</summary>
	static void Act(Action action)
	{
		Engine.Run(() =>
		{
			try { action(); }
			catch (Exception e) { Debug.LogException(e); }
		});
	}

	/// <summary>The player's action on the control found on screen, or a word that there is none of that kind.</summary>
	static void Use<T>(T control, string kind, Action<T> action) where T : Component
	{
		if (control == null) Console.WriteLine("no such " + kind + " on screen");
		else Act(() => action(control));
	}

	/// <summary>The optional place (from 1) of a control among those of the same name.</summary>
	static int Nth(string[] parts, int index)
	{
		return parts.Length > index ? int.Parse(parts[index]) : 1;
	}

	static readonly System.Collections.Generic.Queue<string> pending = new System.Collections.Generic.Queue<string>();
}
