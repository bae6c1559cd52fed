/*
 * Exercises the game's saved-puzzle store end to end: it starts the game through GameHost, drives
 * input with Engine, and reads the save file back from disk with the same container type the game
 * writes. The helpers start a scene, drag pieces by screen coordinates, wait for a rebuilt grid
 * and compare every piece against its saved record. The Jobs tests play through the windows, while
 * the Rules tests call PuzzleSaveLoadManager directly inside GameHost.Do. Saved() rereads the file
 * on each call, so assertions see only what the game has written, not its in-memory state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SavesTests : IDisposable
{
	/// <summary>
	/// Resets the static picked-photo path after each test, since the photo tests set it and a
	/// leftover value would feed the next test's pick.
	/// </summary>
	public void Dispose()
	{
		AndroidCamera.PickedPhotoPath = null;
	}

	#region Helpers
	/// <summary>
	/// The save file sits directly under the data directory GameHost provides; a test that never
	/// saved has none, which Saved() treats as no games.
	/// </summary>
	static string SaveFile { get { return Path.Combine(GameHost.DataPath, "savedGames"); } }

	/// <summary>
	/// A photo puzzle's picture is a JPEG named by the puzzle id inside the photo package folder;
	/// the tests check that it appears on a photo save and disappears when that save goes.
	/// </summary>
	static string PhotoFile(string id) { return Path.Combine(GameHost.DataPath, PuzzleSaveLoadManager.PHOTO_PUZZLE_PACKAGE_NAME, id + ".jpg"); }

	/// <summary>The games in the save file, oldest first.</summary>
	static List<PuzzleSaveLoadInformation> Saved()
	{
		// Parses the file with a container keyed under the same root name the game writes, and
		// returns the cached values in stored order; a missing file yields an empty list instead
		// of an exception.
		return !File.Exists(SaveFile) ? new List<PuzzleSaveLoadInformation>() : new IWConfigCachedContainer<PuzzleSaveLoadInformation>("puzzleSaveLoadInformations")
			.Deserialize(IWConfig.Create(File.ReadAllText(SaveFile))).CachedElements.Values.ToList();
	}

	/// <summary>
	/// Flattens the grid's rows into one list, row by row, so AssertAsSaved can pair piece i with
	/// the save's i-th tile entry.
	/// </summary>
	static List<GridTile> Tiles(Scene scene) { return scene.Puzzle.grid.tiles.SelectMany(r => r).ToList(); }

	/// <summary>
	/// Reads a member of a window or row by its name through SceneBuilder, so the tests can reach
	/// labels and buttons by the names those classes use.
	/// </summary>
	static T Field<T>(object target, string name) { return SceneBuilder.GetField<T>(target, name); }

	/// <summary>
	/// Collects every T component SceneBuilder finds under the window's game object, which is how
	/// the scroll rows each window builds are reached.
	/// </summary>
	static List<T> Rows<T>(UIBaseWindow window) { return SceneBuilder.All<T>(window.gameObject, false).ToList(); }

	/// <summary>A returning player opens the main menu and presses one of its buttons.</summary>
	static void Menu(Scene scene, string button)
	{
		// Clearing FirstLaunch first makes the tap open the menu rather than start the guided
		// puzzle that a first launch begins with.
		GameHost.Do(() => UserData.Instance.FirstLaunch = false);
		GameHost.Do(scene.UI.PressTapClicked);
		GameHost.Do(() => scene.FindButton(button).onClick.Invoke());
	}

	/// <summary>Presses a piece where no other lies over it, moves it to a world point and releases it there.</summary>
	static void Drag(Scene scene, GridTile tile, Vector3 to)
	{
		Bounds bounds = tile.GetComponent<Renderer>().bounds;
		// Samples a 9 by 9 grid of cell centres across the piece's bounds (i = 0 gives fractions
		// 0.5/9, i = 80 gives 8.5/9; column is i % 9, row i / 9). It keeps only the screen points
		// whose ray hits this piece's own collider first, and takes the one nearest the bounds'
		// centre on screen. First() throws if the piece is covered at every sample.
		Vector3 grip = Enumerable.Range(0, 81).Select(i => scene.Camera.WorldToScreenPoint(new Vector3(Mathf.Lerp(bounds.min.x, bounds.max.x, (i % 9 + 0.5f) / 9f), Mathf.Lerp(bounds.min.y, bounds.max.y, (i / 9 + 0.5f) / 9f), bounds.center.z)))
			.Where(p => Physics.Raycast(scene.Camera.ScreenPointToRay(p), out RaycastHit hit) && hit.collider.gameObject == tile.gameObject)
			.OrderBy(p => (p - scene.Camera.WorldToScreenPoint(bounds.center)).sqrMagnitude).First();
		// The offset is measured in screen space from the piece's pivot to the target and then
		// added to the grip, so the grip travels exactly as far as the pivot must.
		Vector3 move = scene.Camera.WorldToScreenPoint(to) - scene.Camera.WorldToScreenPoint(tile.transform.position);
		// Press, a halfway move and the full move each get a frame step, so the game sees a drag
		// in progress before the release. The short run afterwards lets the drop and the save that
		// follows it take effect.
		Engine.MouseDown(grip);
		Engine.Step();
		Engine.MouseMove(grip + move / 2);
		Engine.Step();
		Engine.MouseMove(grip + move);
		Engine.Step();
		Engine.MouseUp();
		Engine.RunFor(0.2f);
	}

	/// <summary>A first launch whose tap starts the guided puzzle (3x3 of the first picture), solved until its first save.</summary>
	static Scene StartGuidedPuzzle()
	{
		Scene scene = GameHost.Start();
		GameHost.Until(() => scene.Windows[WindowType.MainWindow].IsShown, "main window");
		// FirstLaunch is left as a fresh start sets it, so this tap starts the guided puzzle
		// instead of opening the menu.
		GameHost.Do(scene.UI.PressTapClicked);
		// Nine tile entries means the 3x3 grid has been written, so callers can read Saved()[0] as
		// the guided puzzle's save.
		GameHost.Until(() => Saved().Count == 1 && Saved()[0].TileInformations.CachedElements.Count == 9, "first save");
		return scene;
	}

	/// <summary>Waits until a saved game has been rebuilt: a new grid, the loading window gone.</summary>
	static void Rebuilt(Scene scene, object oldTiles)
	{
		// A rebuild is recognised by the grid's tiles object differing from the one captured
		// before the load, while solving and with the loading window hidden. After a restart
		// callers pass null, so any grid counts as new. The short run afterwards lets the placed
		// pieces settle before their positions are read.
		GameHost.Until(() => scene.Puzzle.solvingPuzzle && scene.Puzzle.grid.tiles != oldTiles && !scene.Windows[WindowType.LoadingWindow].IsShown, "rebuilt puzzle");
		Engine.RunFor(0.2f);
	}

	/// <summary>Every piece where the save has it, turned as saved, with the saved knob shape and directions.</summary>
	static void AssertAsSaved(Scene scene, PuzzleSaveLoadInformation game)
	{
		List<GridTile> tiles = Tiles(scene);
		List<TileSaveLoadInformation> saved = game.TileInformations.CachedElements.Values.ToList();
		// The grid is square, so a save with TilesCount 3 must produce 9 pieces.
		Assert.Equal(game.TilesCount * game.TilesCount, tiles.Count);
		for (int i = 0; i < tiles.Count; i++)
		{
			// Only x and y are compared, within 0.01; rotation must agree within a tenth of a
			// degree.
			Assert.Equal(saved[i].Position.x, tiles[i].transform.position.x, 0.01f);
			Assert.Equal(saved[i].Position.y, tiles[i].transform.position.y, 0.01f);
			Assert.True(Quaternion.Angle(saved[i].Rotation, tiles[i].transform.rotation) < 0.1f);
			// Knob directions are compared in left, top, right, bottom order, which is the order
			// the save's list must hold.
			Assert.Equal(saved[i].PinsDirections, new List<bool> { tiles[i].LeftPinIsConvex(), tiles[i].TopPinIsConvex(), tiles[i].RightPinIsConvex(), tiles[i].BottomPinIsConvex() });
		}
		// PinIndex picks a knob prefab from the puzzle's list; the first piece's right knob must
		// be that very object, which is how the saved knob shape is checked.
		Assert.Same(scene.Puzzle.prefabs_pins[game.PinIndex], tiles[0].info.prefab_pin_right);
	}

	/// <summary>
	/// Builds a game record for the manager-level tests: size 2, with one tile under key "0" that
	/// has a set position, a quarter turn about z and alternating knob directions.
	/// </summary>
	static PuzzleSaveLoadInformation Game(string pack, string puzzle, bool photo = false)
	{
		PuzzleSaveLoadInformation game = new PuzzleSaveLoadInformation { TargetPackageId = pack, TargetPuzzleId = puzzle, Photo = photo, TilesCount = 2 };
		game.TileInformations.CachedElements.Add("0", new TileSaveLoadInformation { Position = new Vector3(1.5f, -2f, 9f), Rotation = Quaternion.Euler(0, 0, 90), PinsDirections = new List<bool> { true, false, true, false } });
		return game;
	}

	static Scene Fresh()
	{
		// Starts the game and waits for the main window without tapping, so no guided puzzle
		// begins and the save file holds only what the test writes.
		Scene scene = GameHost.Start();
		GameHost.Until(() => scene.Windows[WindowType.MainWindow].IsShown, "main window");
		return scene;
	}
	#endregion

	#region Jobs
	// J7: a release, a fix and a connection each save; the incomplete-puzzles window lists the save and rebuilds it.
	[Fact]
	public void SolvingSavesAndIncompleteWindowRebuildsTheGame()
	{
		Scene scene = StartGuidedPuzzle();
		List<GridTile> tiles = Tiles(scene);
		// The spot keeps the piece's own depth and lies at x = -600; the save must record that x
		// for tile key "2" as soon as the drag ends, which shows that a release saves.
		Vector3 spot = new Vector3(-600f, 0f, tiles[2].transform.position.z);
		Drag(scene, tiles[2], spot);
		Assert.Equal(-600f, Saved()[0].TileInformations.CachedElements["2"].Position.x, 0.1f);
		// Tile 0 dropped on its start position is fixed and no longer free; tile 1 dropped home
		// next to it then connects.
		Drag(scene, tiles[0], tiles[0].StartPosition);
		Assert.False(tiles[0].FreeToMove);
		Drag(scene, tiles[1], tiles[1].StartPosition);
		PuzzleSaveLoadInformation game = Saved().Single();
		// The fields are compared as one array, so a failing run shows every field at once.
		Assert.Equal(new object[] { "nature", "nature_01", 3, false, false, 8 }, new object[] { game.TargetPackageId, game.TargetPuzzleId, game.TilesCount, game.RotationEnabled, game.Photo, game.ProgressPercents });

		Menu(scene, "IncompletedPuzzlesButton");
		UIBaseWindow window = scene.Windows[WindowType.IncompletedPuzzlesWindow];
		List<UIScrollIncompletedPuzzleItem> rows = Rows<UIScrollIncompletedPuzzleItem>(window);
		// Nine rows are built; only the first holds the save, and the rest must not be clickable.
		Assert.Equal(9, rows.Count);
		// The first row shows a piece count of 9 and a progress of "8%", matching the saved
		// TilesCount squared and ProgressPercents.
		Assert.Equal(new[] { "9", "8%" }, new[] { Field<Text>(rows[0], "chunksCountLabel").text, Field<Text>(rows[0], "progressLabel").text });
		// The preview arrives later; the wait ends once the image no longer shows the row's
		// default texture.
		GameHost.Until(() => Field<RawImage>(rows[0], "puzzleImage").texture != Field<Texture>(rows[0], "defaultSprite"), "preview");
		Assert.All(rows.Skip(1), r => Assert.False(Field<Button>(r, "button").interactable));

		// The current tiles object is captured so Rebuilt can tell the loaded grid from the one
		// already on screen.
		object oldTiles = scene.Puzzle.grid.tiles;
		GameHost.Do(() => Field<Button>(rows[0], "button").onClick.Invoke());
		Rebuilt(scene, oldTiles);
		Assert.False(window.IsShown);
		AssertAsSaved(scene, game);
		// Tile 0, placed before the save, stays fixed after the load, while tile 2, left loose at
		// -600, is still free.
		Assert.False(Tiles(scene)[0].FreeToMove);
		Assert.True(Tiles(scene)[2].FreeToMove);
	}

	// J1: a restart resumes the last save; a save that is already complete opens on the completed panel.
	[Fact]
	public void RestartResumesTheLastSave()
	{
		Scene scene = StartGuidedPuzzle();
		PuzzleSaveLoadInformation game = Saved()[0];
		// The restart keeps the same save file, since the assertions that follow read the game
		// captured before it; null goes to Rebuilt because the new scene has no earlier grid.
		scene = GameHost.Restart();
		Rebuilt(scene, null);
		AssertAsSaved(scene, game);
		Assert.False(scene.Windows[WindowType.PuzzleCompletedPanel].IsShown);

		// Every piece laid home before the game could notice: the save is complete.
		GameHost.Do(() =>
		{
			Tiles(scene).ForEach(t => t.transform.position = t.StartPosition);
			// Positions and save data are set in one GameHost.Do, so no frame runs between them in
			// which the game could react to the finished board.
			scene.Puzzle.InitSaveLoadInformation();
		});
		scene = GameHost.Restart();
		Rebuilt(scene, null);
		GameHost.Until(() => scene.Windows[WindowType.PuzzleCompletedPanel].IsShown, "completed panel");
		Assert.True(scene.Puzzle.PuzzleIsCompleted());
		// The main menu panel shows together with the completed panel.
		Assert.True(scene.Windows[WindowType.MainMenuPanel].IsShown);

		// A last save whose picture is no longer in the catalog opens on the main window, as no save does.
		GameHost.Do(() => PuzzleSaveLoadManager.Instance.SaveGame(Game("gone", "gone_01")));
		scene = GameHost.Restart();
		GameHost.Until(() => scene.Windows[WindowType.MainWindow].IsShown, "main window");
		Assert.False(scene.Windows[WindowType.LoadingWindow].IsShown);
	}

	// J7: a picture with a save asks "continue or new" on Play: continue loads it, new starts afresh and replaces it.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void PlayOnSavedPictureAsksContinueOrNew(bool continueSaved)
	{
		Scene scene = StartGuidedPuzzle();
		PuzzleSaveLoadInformation game = Saved()[0];
		// A size of 2 differs from the saved 3, so continuing must bring back 3x3 while starting
		// new produces 2x2.
		GameHost.Do(() => UserData.Instance.LastTilesCountValue = 2);
		Menu(scene, "ChoosePackButton");
		UIBaseWindow packs = scene.Windows[WindowType.ChoosePackWindow], pictures = scene.Windows[WindowType.ChoosePuzzleWindow];
		GameHost.Until(() => Rows<UIScrollChoosePackItem>(packs).Any(r => Field<Button>(r, "packButton").interactable), "pack rows");
		// The first pack's first picture is the guided puzzle's picture, which is what makes Play
		// find the save.
		GameHost.Do(() => Field<Button>(Rows<UIScrollChoosePackItem>(packs)[0], "packButton").onClick.Invoke());
		GameHost.Until(() => pictures.IsShown && Field<Button>(Rows<UIScrollChoosePuzzleItem>(pictures)[0], "puzzleButton").interactable, "picture rows");
		GameHost.Do(() => Field<Button>(Rows<UIScrollChoosePuzzleItem>(pictures)[0], "puzzleButton").onClick.Invoke());
		UIBaseWindow configure = scene.Windows[WindowType.ConfigurePuzzleWindow];
		// The preview counts as ready when the image shows the camera's render texture and the
		// loading icon is hidden; the same wait follows the knob change because that rebuilds the
		// preview.
		GameHost.Until(() => Field<RawImage>(configure, "imgPreview").texture == scene.Camera.targetTexture && !Field<GameObject>(configure, "loadingIcon").activeSelf, "preview");
		// The other knob shape chosen: continuing brings the saved shape back.
		GameHost.Click(scene, "TileClicked", configure.WindowType);
		GameHost.Until(() => Field<RawImage>(configure, "imgPreview").texture == scene.Camera.targetTexture && !Field<GameObject>(configure, "loadingIcon").activeSelf, "preview");

		GameHost.Click(scene, "Play", configure.WindowType);
		UIBaseWindow dialog = scene.Windows[WindowType.ConfirmDialog];
		Assert.True(dialog.IsShown);
		Assert.Contains("Continue it or start a new one", Field<Text>(dialog, "bodyText").text);
		object oldTiles = scene.Puzzle.grid.tiles;
		// Ok on the dialog continues the save; Cancel starts afresh.
		GameHost.Click(scene, continueSaved ? "OnOkButton_Clicked" : "OnCancelButton_Clicked", dialog.WindowType);
		Rebuilt(scene, oldTiles);
		if (continueSaved)
		{
			AssertAsSaved(scene, game);
		}
		else
		{
			// Starting new gives four pieces and a save whose TilesCount turns to 2, still as the
			// single entry, so the new game replaced the old save rather than adding one.
			Assert.Equal(4, Tiles(scene).Count);
			GameHost.Until(() => Saved()[0].TilesCount == 2, "new save");
			Assert.Single(Saved());
		}
	}

	// J9: a picked photo, its area chosen and dragged, cropped to 850x850, played, saved beside the saves, resumed, and deleted with its save on completion.
	[Fact]
	public void PhotoPuzzleFromPickedPicture()
	{
		Scene scene = Fresh();
		GameHost.Do(() => UserData.Instance.LastTilesCountValue = 2);
		// A 1200x1000 picture, larger than 850 on both sides, is what the gallery pick returns.
		AndroidCamera.PickedPhotoPath = WritePicture(1200, 1000);
		Menu(scene, "PhotoPuzzleButton");
		UIBaseWindow window = scene.Windows[WindowType.ConfigurePhotoPuzzleWindow];
		GameHost.Click(scene, "OnGetImageFromGalleryButton_Clicked", window.WindowType);
		UIChoosePhotoAreaWindow area = (UIChoosePhotoAreaWindow)scene.Windows[WindowType.ChoosePhotoAreaWindow];
		GameHost.Until(() => area.IsShown, "area window");
		RectTransform topLeft = Field<RectTransform>(area, "topLeftBorderPointer"), bottomRight = Field<RectTransform>(area, "bottomRightBorderPointer");
		// The 1000-pixel-high picture is shown 850 high, a scale of 1000/850. The default square
		// covers 850 picture pixels, which is 850 / (1000/850) = 722.5 display units, so half is
		// 361.25 and the corners start at ±361.25.
		float half = 850f / (1000f / 850f) / 2f;
		Assert.Equal(new Vector3(-half, half, 0f), topLeft.localPosition);
		Assert.Equal(new Vector3(half, -half, 0f), bottomRight.localPosition);

		// The top-left corner dragged up-left by 30 pixels: the square grows, the opposite corner stays.
		Engine.MouseMove(new Vector3(300f, 500f));
		GameHost.Do(() => area.OnBorderPoint_BeginDrag(topLeft));
		// From (300, 500) to (270, 530) is 30 left and 30 up; the bottom-left corner takes the new
		// x, and the bottom-right x stays put.
		Engine.MouseMove(new Vector3(270f, 530f));
		GameHost.Do(() => area.OnBorderPoint_Drag(topLeft));
		Assert.Equal(new Vector3(-half - 30f, half + 30f, 0f), topLeft.localPosition);
		Assert.Equal(-half - 30f, Field<RectTransform>(area, "bottomLeftBorderPointer").localPosition.x, 3);
		Assert.Equal(half, bottomRight.localPosition.x, 3);
		// The area dragged right and down follows the pointer, on a picture taller than the display.
		Engine.MouseMove(new Vector3(640f, 360f));
		GameHost.Do(area.OnDraggableArea_BeginDrag);
		// From (640, 360) to (650, 355) is 10 right and 5 down, so the left edge goes from
		// -half-30 to -half-20 and the bottom edge from -half to -half-5.
		Engine.MouseMove(new Vector3(650f, 355f));
		GameHost.Do(area.OnDraggableArea_Drag);
		float scale = 1000f / 850f;
		Assert.Equal(-half - 30f + 10f, topLeft.localPosition.x, 3);
		Assert.Equal(-half - 5f, bottomRight.localPosition.y, 3);
		// Shown 850 high, the 1200-wide picture is 1200 × 850/1000 = 1020 wide, so adding 510 and
		// 425 moves the centred coordinates to a lower-left origin before scaling to picture
		// pixels. The square is now 2·361.25 + 30 = 752.5 units high, giving (int)(752.5 ×
		// 1000/850) = 885 pixels.
		int size = (int)((topLeft.localPosition.y - bottomRight.localPosition.y) * scale);
		int startX = (int)((topLeft.localPosition.x + 510f) * scale), startY = (int)((bottomRight.localPosition.y + 425f) * scale);

		GameHost.Click(scene, "OnOkButton_Clicked", area.WindowType);
		GameHost.Until(() => !scene.Windows[WindowType.LoadingWindow].IsShown && Field<RawImage>(window, "imgPreview").texture == scene.Camera.targetTexture, "photo preview");
		Texture2D cropped = scene.Puzzle.texture;
		Assert.Equal(new[] { 850, 850 }, new[] { cropped.width, cropped.height });
		// Red in the source is x/1199 and green y/999, so the colours at the cropped corners
		// reveal the first and last source pixels; the crop of size pixels is scaled to 850, and
		// its last pixel must come from startX + size - 1.
		Assert.Equal(startX / 1199f, cropped.GetPixel(0, 0).r, 0.01f);
		Assert.Equal((startX + size - 1) / 1199f, cropped.GetPixel(849, 849).r, 0.01f);
		Assert.Equal((startY + size - 1) / 999f, cropped.GetPixel(849, 849).g, 0.01f);

		GameHost.Click(scene, "Play", window.WindowType);
		// Play saves at once. The photo game is recorded under the photo package with the lowest
		// free id, here photoPuzzle0, and its picture is written beside the save file.
		GameHost.Until(() => Saved().Count == 1, "photo save");
		PuzzleSaveLoadInformation game = Saved()[0];
		Assert.Equal(new object[] { "photoPuzzlePackage", "photoPuzzle0", true }, new object[] { game.TargetPackageId, game.TargetPuzzleId, game.Photo });
		Assert.True(File.Exists(PhotoFile("photoPuzzle0")));

		scene = GameHost.Restart();
		Rebuilt(scene, null);
		Assert.True(scene.Puzzle.PhotoPuzzle);
		Assert.Equal(850, scene.Puzzle.texture.width);
		AssertAsSaved(scene, game);
		// Each piece still loose is laid home (a chunk goes with it).
		foreach (GridTile tile in Tiles(scene).Where(t => t.FreeToMove))
		{
			Drag(scene, tile, tile.StartPosition);
		}
		GameHost.Until(() => scene.Windows[WindowType.PuzzleCompletedPanel].IsShown, "completed");
		// Completing the photo puzzle removes both its save and its JPEG.
		Assert.Empty(Saved());
		Assert.False(File.Exists(PhotoFile("photoPuzzle0")));
	}

	// J9: a picture under 850 pixels on a side shows the wrong-size error; a missing file is a failed pick.
	[Theory]
	[InlineData(849, 1000)]
	[InlineData(1000, 849)]
	[InlineData(0, 0)]
	public void TooSmallOrMissingPhotoIsRefused(int width, int height)
	{
		Scene scene = Fresh();
		// For width 0 the path names a file that is never written, giving a failed pick; otherwise
		// a real picture of the given size is written.
		AndroidCamera.PickedPhotoPath = width == 0 ? Path.Combine(GameHost.DataPath, "none.png") : WritePicture(width, height);
		Menu(scene, "PhotoPuzzleButton");
		UIBaseWindow window = scene.Windows[WindowType.ConfigurePhotoPuzzleWindow];
		GameHost.Click(scene, "OnGetImageFromCameraButton_Clicked", window.WindowType);
		// The loading window shows right after the request and closes once the pick is answered;
		// neither outcome reaches the area window.
		Assert.True(scene.Windows[WindowType.LoadingWindow].IsShown);
		GameHost.Until(() => !scene.Windows[WindowType.LoadingWindow].IsShown, "pick answered");
		Assert.False(scene.Windows[WindowType.ChoosePhotoAreaWindow].IsShown);
		UIErrorWindow error = (UIErrorWindow)scene.Windows[WindowType.ErrorWindow];
		// The error window appears only for a picture that is too small; a failed pick closes
		// without one.
		Assert.Equal(width != 0, error.IsShown);
		if (width != 0)
		{
			Assert.Contains("850", error.bodyLabel.text);
		}
	}

	/// <summary>A PNG whose red grows with x and green with y.</summary>
	static string WritePicture(int width, int height)
	{
		Texture2D texture = new Texture2D(width, height);
		for (int i = 0; i < width * height; i++)
		{
			// Pixel i lies at column i % width and row i / width. Red is column/(width-1) and
			// green row/(height-1), so each runs from 0 at one edge to 1 at the other; column 1199
			// of a 1200-wide picture has red 1.
			texture.SetPixel(i % width, i / width, new Color(i % width / (width - 1f), i / width / (height - 1f), 0f));
		}
		string path = Path.Combine(GameHost.DataPath, "picked.png");
		File.WriteAllBytes(path, texture.EncodeToPNG());
		return path;
	}
	#endregion

	#region Rules
	[Fact]
	public void NineSlotsDropTheOldestAndItsPhoto()
	{
		Scene scene = Fresh();
		GameHost.Do(() =>
		{
			// A texture is set before a photo game is saved, since the photo save must produce the
			// JPEG checked below.
			scene.Puzzle.texture = new Texture2D(8, 8);
			PuzzleSaveLoadManager manager = PuzzleSaveLoadManager.Instance;
			manager.SaveGame(Game("any", "photoPuzzle0", true));
			// The loop saves p1 to p9 and checks that the photo still exists before each save. The
			// save of p9 makes ten games, which pushes out the oldest, the photo game, and its
			// JPEG goes with it.
			for (int i = 1; i <= 9; i++)
			{
				Assert.True(File.Exists(PhotoFile("photoPuzzle0")));
				manager.SaveGame(Game("nature", "p" + i));
			}
		});
		Assert.Equal(Enumerable.Range(1, 9).Select(i => "p" + i), Saved().Select(g => g.TargetPuzzleId));
		// After the drop the manager's keys run 0 to 8 in order, matching positions.
		Assert.Equal(Enumerable.Range(0, 9).Select(i => i.ToString()), PuzzleSaveLoadManager.Instance.PuzzleSaveLoadInformations.CachedElements.Keys);
		Assert.False(File.Exists(PhotoFile("photoPuzzle0")));
	}

	[Fact]
	public void SavingAPuzzleAgainReplacesItsEarlierSaveAtTheEnd()
	{
		Fresh();
		PuzzleSaveLoadInformation again = Game("nature", "a");
		GameHost.Do(() =>
		{
			foreach (string id in new[] { "a", "b", "c" })
			{
				PuzzleSaveLoadManager.Instance.SaveGame(Game("nature", id));
			}
			PuzzleSaveLoadManager.Instance.SaveGame(Game("cities", "b"));
			PuzzleSaveLoadManager.Instance.SaveGame(again);
		});
		// Saving nature/a again removes its first entry and appends the new one; cities/b is kept
		// apart from nature/b because a game is matched on both package and puzzle id.
		Assert.Equal(new[] { "nature/b", "nature/c", "cities/b", "nature/a" }, Saved().Select(g => g.TargetPackageId + "/" + g.TargetPuzzleId));
		// Assert.Same shows the stored record is the very object handed to SaveGame: the last save
		// is what GetGameForLoading returns, and a lookup by ids finds the same object.
		Assert.Same(again, PuzzleSaveLoadManager.Instance.GetGameForLoading());
		Assert.Same(again, PuzzleSaveLoadManager.Instance.GetSaveLoadInformation("nature", "a"));
	}

	[Fact]
	public void RemovingASaveLeavesTheNextSaveItsOwnPlace()
	{
		Fresh();
		GameHost.Do(() =>
		{
			foreach (string id in new[] { "a", "b", "c" })
			{
				PuzzleSaveLoadManager.Instance.SaveGame(Game("nature", id));
			}
			PuzzleSaveLoadManager.Instance.RemoveGame("nature", "b");
			PuzzleSaveLoadManager.Instance.SaveGame(Game("nature", "d"));
		});
		// After b is removed, a and c keep their order and d goes after them, with no gap where b
		// was.
		Assert.Equal(new[] { "a", "c", "d" }, Saved().Select(g => g.TargetPuzzleId));
	}

	[Fact]
	public void SavesWithANullIdAreDroppedOnLoad()
	{
		Fresh();
		// Of the three raw entries, the first lacks a package id and the second a puzzle id; only
		// the third may survive Refresh.
		File.WriteAllText(SaveFile, "{\"puzzleSaveLoadInformations\":[{\"targetPackageId\":null,\"targetPuzzleId\":\"x\"},"
			+ "{\"targetPackageId\":\"nature\",\"targetPuzzleId\":null},{\"targetPackageId\":\"nature\",\"targetPuzzleId\":\"ok\"}]}");
		GameHost.Do(() => PuzzleSaveLoadManager.Instance.Refresh());
		List<PuzzleSaveLoadInformation> games = PuzzleSaveLoadManager.Instance.PuzzleSaveLoadInformations.CachedElements.Values.ToList();
		Assert.Equal("ok", games.Single().TargetPuzzleId);
	}

	[Theory]
	[InlineData("", "photoPuzzle0")]
	[InlineData("photoPuzzle0,photoPuzzle2", "photoPuzzle1")]
	[InlineData("photoPuzzle1,photoPuzzle0", "photoPuzzle2")]
	[InlineData("-photoPuzzle0", "photoPuzzle0")]
	public void PhotoPuzzleIdIsTheLowestFree(string saved, string expected)
	{
		Scene scene = Fresh();
		GameHost.Do(() =>
		{
			scene.Puzzle.texture = new Texture2D(8, 8);
			foreach (string id in saved.Split(',', StringSplitOptions.RemoveEmptyEntries))
			{
				// A leading '-' is a catalog game that happens to bear the name.
				PuzzleSaveLoadManager.Instance.SaveGame(Game("nature", id.TrimStart('-'), !id.StartsWith("-")));
			}
		});
		// Cases: nothing saved gives 0; photos 0 and 2 give 1; photos 1 and 0 give 2; a catalog
		// game that happens to be named photoPuzzle0 does not take 0.
		Assert.Equal(expected, PuzzleSaveLoadManager.Instance.GetPhotoPuzzleId());
	}
	#endregion
}
