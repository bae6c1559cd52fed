using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The single-player puzzle: Play scatters the pieces, the mouse drags them, neighbours snap, groups fix at home,
/// rotation and double clicks, completion, the next picture and the first launch's tutorial.
/// </summary>
public class PuzzleTests
{
	#region Player's actions
	static Scene Started()
	{
		Scene scene = GameHost.Start();
		GameHost.Until(() => scene.Windows[WindowType.MainWindow].IsShown, "main window");
		return scene;
	}

	/// <summary>Opens the configure window on a picture as the picture list does (with the remembered piece count and
	/// distortion, the knob shape), turns rotation on if asked and presses Play; returns once the pieces lie in the
	/// storage, or at once when asked not to wait.</summary>
	static void Play(Scene scene, string pack, string picture, int side, bool rotation = false, float distortion = 0f, int knob = 0, bool wait = true)
	{
		UIBaseWindow window = scene.Windows[WindowType.ConfigurePuzzleWindow];
		GameHost.Do(() =>
		{
			UserData.Instance.LastTilesCountValue = side;
			UserData.Instance.LastDistortionValue = distortion;
			scene.Puzzle.SelectedPinPrefabIndex = knob;
			UIChoosePackWindow.CurrentPackId = pack;
			UIChoosePuzzleWindow.CurrentPuzzleId = picture;
			UIManager.Instance.ShowWindow(WindowType.ConfigurePuzzleWindow, new Dictionary<string, object>
			{
				{ UIConfigurePuzzleWindow.TargetPackIdParameterName, pack }, { UIConfigurePuzzleWindow.TargetPuzzleIdParameterName, picture }
			});
		});
		GameHost.Until(() => SceneBuilder.GetField<bool>(window, "imageDefined") && !SceneBuilder.GetField<bool>(window, "updatingPuzzleNow"), "preview");
		if (scene.Puzzle.RotationEnabled != rotation)
		{
			GameHost.Click(scene, "RotationClicked");
		}
		GameHost.Click(scene, "Play");
		if (wait)
		{
			Scattered(scene);
		}
	}

	static void Scattered(Scene scene)
	{
		GameHost.Until(() => scene.Puzzle.solvingPuzzle && !GridTile.rotatedNow
			&& Tiles(scene).All(t => t.FreeToMove && t.GetComponent<Collider>().enabled), "pieces in the storage");
	}

	static IEnumerable<GridTile> Tiles(Scene scene)
	{
		return scene.Puzzle.grid.tiles.SelectMany(row => row);
	}

	static GridTile Tile(Scene scene, int row, int column)
	{
		return scene.Puzzle.grid.tiles[row][column];
	}

	static Vector3 Screen(Vector3 world)
	{
		return Camera.main.WorldToScreenPoint(world);
	}

	static GridTile Under(Vector3 world)
	{
		RaycastHit hit;
		return Physics.Raycast(Camera.main.ScreenPointToRay(Screen(world)), out hit) ? hit.collider.GetComponent<GridTile>() : null;
	}

	/// <summary>Where to take hold of a piece: its centre, or a point around it when other pieces cover the centre;
	/// null when the piece can't be reached.</summary>
	static Vector3? Grip(GridTile tile)
	{
		Vector2 q = PuzzleCreator.Instance.grid.quadSize / 6f;
		for (int i = 0; i < 25; i++)
		{
			Vector3 offset = new Vector3((i % 5 - 2) * q.x, (i / 5 - 2) * q.y);
			if (Under(tile.transform.position + offset) == tile)
			{
				return offset;
			}
		}
		return null;
	}

	/// <summary>Presses the mouse on the piece, drags it so its centre comes to the point and releases it.</summary>
	internal static void Drag(GridTile tile, Vector3 to)
	{
		Vector3 grip = Grip(tile) ?? throw new Xunit.Sdk.XunitException(tile.name + " is covered");
		Vector3 from = Screen(tile.transform.position + grip), target = Screen(to + grip);
		Engine.MouseDown(from);
		Engine.Step();
		Engine.MouseMove((from + target) / 2f);
		Engine.Step();
		Engine.MouseMove(target);
		Engine.Step();
		Engine.MouseUp();
		// A player takes longer than a double click's half second before taking the same piece again.
		Engine.RunFor(0.5f);
	}

	static void DoubleClick(GridTile tile)
	{
		Vector3 point = Screen(tile.transform.position + Grip(tile).Value);
		for (int i = 0; i < 2; i++)
		{
			Engine.MouseDown(point);
			Engine.Step();
			Engine.MouseUp();
			Engine.Step();
		}
		GameHost.Until(() => !GridTile.rotatedNow, "the turn");
	}

	/// <summary>Double clicks until the piece stands upright: four quarter turns at most.</summary>
	static void TurnUpright(GridTile tile)
	{
		for (int turns = 0; Mathf.Abs(Angle(tile)) > 1f; turns++)
		{
			Assert.True(turns < 4, tile.name + " turns on a double click");
			DoubleClick(tile);
		}
	}

	static float Angle(GridTile tile)
	{
		return Mathf.DeltaAngle(0f, tile.transform.eulerAngles.z);
	}

	/// <summary>Turns each free piece upright with double clicks and drags it home, until every piece is fixed.</summary>
	static void Solve(Scene scene)
	{
		while (Tiles(scene).Any(t => t.FreeToMove))
		{
			GridTile tile = Tiles(scene).First(t => t.FreeToMove && Grip(t) != null);
			TurnUpright(tile);
			Drag(tile, tile.StartPosition);
			Assert.False(tile.FreeToMove, tile.name + " fixed at home");
		}
	}

	static void AssertJoined(GridTile a, GridTile b)
	{
		Vector3 home = b.StartPosition - a.StartPosition, now = b.transform.position - a.transform.position;
		Assert.Equal(home.x, now.x, 2);
		Assert.Equal(home.y, now.y, 2);
		Assert.Contains(b, a.GetChunkWithThisTile());
	}
	#endregion

	[Fact]
	public void PlayScattersThePiecesAndDraggingEachHomeSolvesThePuzzle()
	{
		Scene scene = Started();
		int completedWith = 0;
		GameHost.Do(() => GameEventsManager.Instance.AddActionToEvent(GameEventType.PuzzleCompleted, p => completedWith = (int)p["tilesCount"]));
		Play(scene, "nature", "nature_02", 3);

		Assert.True(scene.Windows[WindowType.SingleplayGameplayWindow].IsShown);
		Assert.False(scene.Windows[WindowType.ConfigurePuzzleWindow].IsShown);
		float half = scene.Puzzle.texture.width / 2f;
		Assert.All(Tiles(scene), t => Assert.True(Mathf.Abs(t.transform.position.x) > half, t.name + " beside the picture"));
		Solve(scene);
		Animator completion = SceneBuilder.GetField<Animator>(scene.UI, "puzzleCompletedImg");
		GameHost.Until(() => completion.gameObject.activeSelf, "completion picture");
		GameHost.Until(() => scene.Windows[WindowType.PuzzleCompletedPanel].IsShown, "completed panel");
		Assert.True(scene.Windows[WindowType.MainMenuPanel].IsShown);
		Assert.Equal(9, completedWith);
		Assert.All(Tiles(scene), t => Assert.Equal(t.StartPosition.x, t.transform.position.x, 3));
	}

	[Fact]
	public void APieceReleasedByItsNeighbourSnapsAndTheGroupMovesAndFixesAsOne()
	{
		Scene scene = Started();
		Play(scene, "cities", "cities_01", 2);
		GridTile a = Tile(scene, 0, 0), b = Tile(scene, 0, 1);
		Vector3 spot = a.StartPosition + new Vector3(100f, 150f);

		Drag(a, spot);
		Drag(b, spot + (b.StartPosition - a.StartPosition) + new Vector3(20f, -15f));
		AssertJoined(a, b);
		Assert.True(a.FreeToMove && b.FreeToMove);

		Drag(a, spot + new Vector3(-60f, 40f));
		AssertJoined(a, b);
		Drag(b, b.StartPosition + new Vector3(25f, 20f));
		Assert.False(a.FreeToMove || b.FreeToMove);
		Assert.Equal(a.StartPosition.x, a.transform.position.x, 3);
		Assert.Equal(b.StartPosition.y, b.transform.position.y, 3);
	}

	[Fact]
	public void WithRotationThePiecesStartTurnedAndADoubleClickTurnsAGroupAQuarter()
	{
		Scene scene = Started();
		Play(scene, "nature", "nature_02", 3, rotation: true);
		Assert.All(Tiles(scene), t => Assert.Equal(0f, Mathf.DeltaAngle(Angle(t), Mathf.Round(Angle(t) / 90f) * 90f), 1));
		Assert.Contains(Tiles(scene), t => Mathf.Abs(Angle(t)) > 1f);

		// Two upright neighbours joined turn together about their middle.
		GridTile a = Tile(scene, 1, 1), b = Tile(scene, 1, 2);
		foreach (GridTile tile in new[] { a, b })
		{
			TurnUpright(tile);
		}
		Vector3 spot = a.StartPosition + new Vector3(-80f, -150f);
		Drag(a, spot);
		Drag(b, spot + (b.StartPosition - a.StartPosition) + new Vector3(10f, 10f));
		AssertJoined(a, b);
		Vector3 middle = (a.transform.position + b.transform.position) / 2f;
		DoubleClick(a);
		Assert.Equal(90f, Angle(a), 1);
		Assert.Equal(90f, Angle(b), 1);
		Vector3 turned = b.transform.position - a.transform.position;
		Assert.Equal(0f, turned.x, 1);
		Assert.Equal(b.StartPosition.x - a.StartPosition.x, turned.y, 1);
		Assert.Equal(middle.x, (a.transform.position.x + b.transform.position.x) / 2f, 1);

		Solve(scene);
		GameHost.Until(() => scene.Windows[WindowType.PuzzleCompletedPanel].IsShown, "completed panel");
	}

	/// <summary>A piece turned just short of upright fixes at home; a fixed piece stays home when a turned neighbour is
	/// released beside it, which comes to it instead.</summary>
	[Fact]
	public void WithRotationAPieceUprightToLessThanADegreeFixesAndAFixedPieceStaysHome()
	{
		Scene scene = Started();
		Play(scene, "cities", "cities_01", 2, rotation: true);
		GridTile a = Tile(scene, 0, 0), b = Tile(scene, 0, 1);
		GameHost.Do(() => a.transform.rotation = Quaternion.Euler(0f, 0f, 359.5f));
		Drag(a, a.StartPosition);
		Assert.False(a.FreeToMove);

		if (Mathf.Abs(Angle(b)) < 1f)
		{
			DoubleClick(b);
		}
		Drag(b, b.StartPosition + new Vector3(20f, -15f));
		Assert.Equal(a.StartPosition.x, a.transform.position.x, 3);
		Assert.Equal(a.StartPosition.y, a.transform.position.y, 3);
		AssertJoined(a, b);
	}

	/// <summary>Another picture chosen while the pieces still fly to the storage starts as a first one does: its pieces
	/// turn and it is saved.</summary>
	[Fact]
	public void AnotherPictureChosenWhilePiecesFlyStartsAndSaves()
	{
		Scene scene = Started();
		Play(scene, "nature", "nature_01", 8, rotation: true, wait: false);
		GameHost.Until(() => SceneBuilder.GetField<int>(scene.Puzzle, "movingTiles") > 0, "pieces flying");

		Play(scene, "cities", "cities_01", 2, rotation: true);
		GameHost.Until(() => PuzzleSaveLoadManager.Instance.GetSaveLoadInformation("cities", "cities_01") != null, "first save");
		Assert.Contains(Tiles(scene), t => Mathf.Abs(Angle(t)) > 1f);
	}

	[Fact]
	public void TheFirstLaunchTapBuildsATutorialPuzzleAndTheFirstJoinEndsIt()
	{
		Scene scene = Started();
		Assert.True(UserData.Instance.FirstLaunch);
		GameHost.Click(scene, "PressTap");
		GameHost.Until(() => scene.Windows[WindowType.TipPanel].IsShown, "tip panel");
		Assert.Equal(3, scene.Puzzle.tilesCount);
		Assert.Equal("nature", UIChoosePackWindow.CurrentPackId);
		Assert.Equal("nature_01", UIChoosePuzzleWindow.CurrentPuzzleId);
		Scattered(scene);

		GridTile a = Tile(scene, 0, 0), b = Tile(scene, 1, 0);
		Vector3 spot = a.StartPosition + new Vector3(200f, 100f);
		Drag(a, spot);
		Assert.True(scene.Windows[WindowType.TipPanel].IsShown);
		Drag(b, spot + (b.StartPosition - a.StartPosition) + new Vector3(-10f, 10f));
		AssertJoined(a, b);
		GameHost.Until(() => !scene.Windows[WindowType.TipPanel].IsShown, "tip hidden");
		Assert.False(UserData.Instance.FirstLaunch);

		scene = GameHost.Restart();
		GameHost.Until(() => !scene.Windows[WindowType.LoadingWindow].IsShown, "start");
		Assert.False(UserData.Instance.FirstLaunch);
		GameHost.Click(scene, "PressTap");
		Assert.True(scene.Windows[WindowType.MainMenuPanel].IsShown);
		Assert.False(scene.Windows[WindowType.TipPanel].IsShown);
	}

	[Fact]
	public void TheCompletedPanelsNextButtonBuildsTheFollowingPicture()
	{
		Scene scene = Started();
		Play(scene, "nature", "nature_01", 2);
		Solve(scene);
		GameHost.Until(() => scene.Windows[WindowType.PuzzleCompletedPanel].IsShown, "completed panel");

		GameHost.Click(scene, "NextPuzzleButtonClicked");
		GameHost.Until(() => scene.Puzzle.CurrentPuzzleId == "nature_02" && scene.Puzzle.solvingPuzzle, "next puzzle");
		Scattered(scene);
		GameHost.Until(() => !scene.Windows[WindowType.LoadingWindow].IsShown, "loading window hidden");
		Assert.False(scene.Windows[WindowType.PuzzleCompletedPanel].IsShown);
		Assert.Equal(1024, scene.Puzzle.texture.height);
		Assert.Equal(4, Tiles(scene).Count());
	}

	#region Rules
	/// <summary>The picture after the current one in catalog order (packs as the catalog lists them), the first after
	/// the last; a photo puzzle is followed by the catalog's first picture.</summary>
	[Theory]
	[InlineData("nature", "nature_01", false, "nature_02")]
	[InlineData("nature", "nature_03", false, "cities_01")]
	[InlineData("animals", "animals_04", false, "nature_01")]
	[InlineData("cities", "cities_02", true, "nature_01")]
	public void NextPuzzleFollowsTheCatalogAndWrapsAround(string pack, string picture, bool photo, string next)
	{
		Scene scene = Started();
		// The packs are loaded one by one first, as browsing them does, so their answers come in catalog order.
		foreach (string id in new[] { "nature", "cities", "animals" })
		{
			bool loaded = false;
			GameHost.Do(() => Catalog.Instance.GetImagesPacksCatalog(c => c.GetPackById(id, p => loaded = p != null)));
			GameHost.Until(() => loaded, id);
		}
		string found = null;
		GameHost.Do(() =>
		{
			scene.Puzzle.CurrentPackId = pack;
			scene.Puzzle.CurrentPuzzleId = picture;
			scene.Puzzle.PhotoPuzzle = photo;
			typeof(PuzzleCreator).GetMethod("GetNextPuzzle", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(scene.Puzzle, new object[] { (Action<string, string>)((p, id) => found = id) });
		});
		GameHost.Until(() => found != null, "next puzzle");
		Assert.Equal(next, found);
	}

	/// <summary>The pieces cover the picture exactly, each outline a simple loop, for every picture shape, distortion
	/// and knob shape.</summary>
	[Theory]
	[InlineData("nature", "nature_03", 7, 0f, 1)]
	[InlineData("nature", "nature_01", 5, 1f, 0)]
	[InlineData("cities", "cities_02", 12, 0.5f, 1)]
	public void ThePiecesCoverThePictureExactly(string pack, string picture, int side, float distortion, int knob)
	{
		Scene scene = Started();
		Play(scene, pack, picture, side, distortion: distortion, knob: knob);
		double total = 0;
		foreach (GridTile tile in Tiles(scene))
		{
			Vector3[] v = tile.mesh.vertices;
			int[] tr = tile.mesh.triangles;
			double area = 0, outline = 0;
			for (int k = 0; k < tr.Length; k += 3)
			{
				area += Math.Abs((v[tr[k + 1]].x - v[tr[k]].x) * (v[tr[k + 2]].y - v[tr[k]].y) - (v[tr[k + 2]].x - v[tr[k]].x) * (v[tr[k + 1]].y - v[tr[k]].y)) / 2;
			}
			List<Vector3> c = tile.info.GetVertices();
			for (int k = 0; k < c.Count; k++)
			{
				outline += (c[k].x * c[(k + 1) % c.Count].y - c[(k + 1) % c.Count].x * c[k].y) / 2;
			}
			Assert.Equal(Math.Abs(outline), area, 1.0);
			total += area;
		}
		Assert.Equal(scene.Puzzle.texture.width * scene.Puzzle.texture.height, total, 10.0);
	}

	/// <summary>Each piece gets its own storage slot beside the picture, inside the view, for pictures of every shape.</summary>
	[Theory]
	[InlineData("nature", "nature_01", 2)]
	[InlineData("nature", "nature_03", 4)]
	[InlineData("cities", "cities_02", 5)]
	public void TheStorageHoldsEveryPieceBesideThePicture(string pack, string picture, int side)
	{
		Scene scene = Started();
		Play(scene, pack, picture, side);
		Camera camera = Camera.main;
		float half = scene.Puzzle.texture.width / 2f, cell = scene.Puzzle.grid.quadSize.x / 2f;
		foreach (GridTile tile in Tiles(scene))
		{
			Vector3 viewport = camera.WorldToViewportPoint(tile.transform.position);
			Assert.True(Mathf.Abs(tile.transform.position.x) - cell >= half - 1f, tile.name + " beside the picture");
			Assert.InRange(viewport.x, 0f, 1f);
			Assert.InRange(viewport.y, 0f, 1f);
		}
		Assert.Equal(side * side, Tiles(scene).Select(t => new Vector2(t.transform.position.x, t.transform.position.y)).Distinct().Count());
	}

	/// <summary>A piece fixes within the connect radius of its home and snaps within it of a neighbour's knob; the radius
	/// is a quarter of a piece's width, at most 60.</summary>
	[Theory]
	[InlineData(2, 58f, true)]
	[InlineData(2, 63f, false)]
	[InlineData(5, 49f, true)]
	[InlineData(5, 54f, false)]
	public void FixingAndSnappingNeedTheConnectRadius(int side, float distance, bool joins)
	{
		Scene scene = Started();
		Play(scene, "cities", "cities_01", side);
		Vector3 offset = new Vector3(0.6f, 0.8f) * distance;
		GridTile a = Tile(scene, 0, 0), b = Tile(scene, side - 1, 0), c = Tile(scene, side - 1, 1);

		Drag(a, a.StartPosition + offset);
		Assert.Equal(!joins, a.FreeToMove);

		Vector3 spot = b.StartPosition + new Vector3(150f, -200f);
		Drag(b, spot);
		Drag(c, spot + (c.StartPosition - b.StartPosition) + offset);
		Assert.Equal(joins, b.GetChunkWithThisTile().Contains(c));
	}

	[Fact]
	public void ProgressIsTheShareOfJoinedKnobsRoundedDown()
	{
		Scene scene = Started();
		Play(scene, "nature", "nature_02", 3);
		GridTile a = Tile(scene, 1, 1), b = Tile(scene, 1, 2), c = Tile(scene, 2, 1);
		Vector3 spot = a.StartPosition + new Vector3(-100f, -150f);
		Func<int> progress = () => PuzzleSaveLoadManager.Instance.GetSaveLoadInformation("nature", "nature_02").ProgressPercents;

		Drag(a, spot);
		Drag(b, spot + (b.StartPosition - a.StartPosition) + new Vector3(10f, 0f));
		Assert.Equal(8, progress()); // 2 of 24 knobs
		Drag(c, spot + (c.StartPosition - a.StartPosition) + new Vector3(0f, 10f));
		Assert.Equal(16, progress());
	}
	#endregion
}
