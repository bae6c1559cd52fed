using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LibTessDotNet;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Issue 3's catalog jobs: browsing packs and pictures (J3), configuring a puzzle (J4), the
/// tessellation library (J19), and the rules they rest on.</summary>
public class CatalogTests
{
	const string CatalogUrl = "https://files.example/JigsawPuzzleOnline/Catalog/";

	static T Field<T>(object target, string name)
	{
		return SceneBuilder.GetField<T>(target, name);
	}

	static List<T> Rows<T>(UIBaseWindow window) where T : UIScrollItem
	{
		return SceneBuilder.All<T>(window.gameObject, false).ToList();
	}

	/// <summary>A data folder whose cached catalog file holds these packs.</summary>
	static string CachedCatalog(string packs)
	{
		string dataPath = Path.Combine(Path.GetTempPath(), "jigsaw-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(dataPath, "Catalog"));
		File.WriteAllText(Path.Combine(dataPath, "Catalog", "catalog"), "{\"packs_short\":[" + packs + "]}");
		return dataPath;
	}

	/// <summary>The main menu's button opens the pack list; waits for its loaded rows' names.</summary>
	static List<UIScrollChoosePackItem> OpenPacks(Scene scene, params string[] names)
	{
		GameHost.Click(scene, "ChoosePackButton");
		UIBaseWindow packs = scene.Windows[WindowType.ChoosePackWindow];
		GameHost.Until(() => Rows<UIScrollChoosePackItem>(packs).Select(r => Field<Text>(r, "packageNameLabel").text).SequenceEqual(names)
			&& !Rows<UIScrollChoosePackItem>(packs).Any(r => Field<GameObject>(r, "downloadingObject").activeSelf), "pack rows " + string.Join(",", names));
		return Rows<UIScrollChoosePackItem>(packs);
	}

	/// <summary>Menu, pack, picture: the configure window of the first pack's first picture.</summary>
	static UIConfigurePuzzleWindow OpenConfigure(Scene scene)
	{
		GameHost.Do(() => Field<Button>(OpenPacks(scene, "Nature", "Cities")[0], "packButton").onClick.Invoke());
		UIBaseWindow pictures = scene.Windows[WindowType.ChoosePuzzleWindow];
		GameHost.Until(() => pictures.IsShown && Field<Button>(Rows<UIScrollChoosePuzzleItem>(pictures)[0], "puzzleButton").interactable, "picture rows");
		GameHost.Do(() => Field<Button>(Rows<UIScrollChoosePuzzleItem>(pictures)[0], "puzzleButton").onClick.Invoke());
		return (UIConfigurePuzzleWindow)scene.Windows[WindowType.ConfigurePuzzleWindow];
	}

	/// <summary>Waits for the preview's rebuild: the camera's picture of a grid of this side.</summary>
	static void Rebuilt(Scene scene, UIConfigurePuzzleWindow window, int side)
	{
		GameHost.Until(() => Field<RawImage>(window, "imgPreview").texture == scene.Camera.targetTexture
			&& !Field<GameObject>(window, "loadingIcon").activeSelf
			&& Field<List<List<GridTileInfo>>>(scene.Puzzle.grid, "tilesInfos")?.Count == side, "preview of side " + side);
	}

	#region Jobs
	// J3: the usable packs (the paid one left out) with names and previews; a pack opens its pictures.
	[Fact]
	public void BrowsePacksThenPictures()
	{
		Scene scene = GameHost.StartReturning();
		List<UIScrollChoosePackItem> rows = OpenPacks(scene, "Nature", "Cities");
		Assert.All(rows, r => Assert.True(Field<Button>(r, "packButton").interactable));
		Assert.All(rows, r => Assert.True(Field<RawImage>(r, "packPreviewImage").texture.width > 4));
		GameHost.Do(() => Field<Button>(rows[1], "packButton").onClick.Invoke());
		UIBaseWindow pictures = scene.Windows[WindowType.ChoosePuzzleWindow];
		GameHost.Until(() => pictures.IsShown && Rows<UIScrollChoosePuzzleItem>(pictures).Count(r => Field<Button>(r, "puzzleButton").interactable) == 3, "picture rows");
		Assert.False(scene.Windows[WindowType.ChoosePackWindow].IsShown);
		Assert.Equal("Cities", Field<Text>(pictures, "header").text);
		Assert.All(Rows<UIScrollChoosePuzzleItem>(pictures), r => Assert.NotNull(Field<RawImage>(r, "puzzlePreviewImage").texture));
		// The back panel's button returns to the pack list.
		GameHost.Click(scene, "Back");
		Assert.False(pictures.IsShown);
		Assert.True(scene.Windows[WindowType.ChoosePackWindow].IsShown);
		Assert.Empty(Engine.ErrorLog);
	}

	// J3: a pack id that the catalog does not hold shows the no-internet row.
	[Fact]
	public void MissingPackShowsNoInternetRow()
	{
		Scene scene = GameHost.StartReturning();
		UIBaseWindow pictures = scene.Windows[WindowType.ChoosePuzzleWindow];
		GameHost.Do(() => scene.UI.ShowWindow(WindowType.ChoosePuzzleWindow, new Dictionary<string, object> { { UIChoosePuzzleWindow.TargetPackIdParameterName, "missing" } }));
		GameHost.Until(() => Rows<UIScrollChoosePuzzleItem>(pictures).Any(r => Field<GameObject>(r, "noInternetObject").activeSelf), "no-internet row");
		UIScrollChoosePuzzleItem row = Assert.Single(Rows<UIScrollChoosePuzzleItem>(pictures));
		Assert.False(Field<Button>(row, "puzzleButton").interactable);
		Assert.False(Field<GameObject>(row, "downloadingObject").activeSelf);
	}

	// J4: piece count through squares, distortion by tenths, knob shapes, rotation; each change rebuilds
	// the preview; the last piece count and distortion survive a restart.
	[Fact]
	public void ConfigureStepsRebuildAndRemember()
	{
		Scene scene = GameHost.StartReturning();
		UIConfigurePuzzleWindow window = OpenConfigure(scene);
		Rebuilt(scene, window, 8);
		Text chunks = Field<Text>(window, "chunksValueLabel");
		Text distortion = Field<Text>(window, "distortionValueLabel");
		Assert.Equal("64", chunks.text);
		Assert.Equal("0", distortion.text);
		for (int side = 7; side >= 3; side--)
		{
			GameHost.Click(scene, "OnDecreaseChunksCountButton_Clicked");
			Assert.Equal((side * side).ToString(), chunks.text);
		}
		Rebuilt(scene, window, 3);
		GameHost.Click(scene, "OnIncreaseDistortionButton_Clicked");
		Assert.Equal("0.1", distortion.text);
		Rebuilt(scene, window, 3);
		Assert.Equal(0.1f, scene.Puzzle.grid.deviationInfo.distortion_splines, 4);

		Image knob = Field<Image>(window, "selectedTileImage");
		List<Sprite> knobs = Field<List<Sprite>>(window, "possibleTileImages");
		Assert.Same(knobs[0], knob.sprite);
		GameHost.Click(scene, "TileClicked");
		Rebuilt(scene, window, 3);
		Assert.Same(knobs[1], knob.sprite);
		Assert.Same(scene.Puzzle.prefabs_pins[1], Field<TilePinPrefab>(scene.Puzzle.grid, "pinPrefab"));
		GameHost.Click(scene, "TileClicked");
		Rebuilt(scene, window, 3);
		Assert.Same(knobs[0], knob.sprite);

		Image rotation = Field<Image>(window, "rotationImage");
		GameHost.Click(scene, "RotationClicked");
		Assert.True(scene.Puzzle.RotationEnabled);
		Assert.Same(Field<Sprite>(window, "rotationEnabledSprite"), rotation.sprite);
		GameHost.Click(scene, "RotationClicked");
		Assert.Same(Field<Sprite>(window, "rotationDisabledSprite"), rotation.sprite);

		scene = GameHost.StartReturning(GameHost.DataPath);
		window = OpenConfigure(scene);
		Rebuilt(scene, window, 3);
		Assert.Equal("9", Field<Text>(window, "chunksValueLabel").text);
		Assert.Equal("0.1", Field<Text>(window, "distortionValueLabel").text);
		Assert.Empty(Engine.ErrorLog);
	}

	// J19: a tile outline from a built grid (its four edges end and start on the same corner points) is
	// covered by triangles, all wound counter-clockwise, whose areas add up to the outline's.
	[Fact]
	public void TessCoversTileOutline()
	{
		Scene scene = GameHost.Start();
		bool built = false;
		GameHost.Do(() =>
		{
			scene.Puzzle.texture = new Texture2D(300, 200);
			scene.Puzzle.SetDistortion(0.5f);
			scene.Puzzle.ApplyTilesCount(3, () => built = true);
		});
		GameHost.Until(() => built, "grid built");
		List<Vector3> outline = Field<List<List<GridTileInfo>>>(scene.Puzzle.grid, "tilesInfos")[1][1].GetVertices();
		Assert.Contains(outline.Skip(1), p => outline.Count(q => q == p) > 1);

		Tess tess = new Tess();
		tess.AddContour(outline.Select(p => new ContourVertex { Position = new Vec3(p.x, p.y, p.z) }).ToArray(), ContourOrientation.CounterClockwise);
		tess.Tessellate(WindingRule.EvenOdd, ElementType.Polygons, 3);
		double sum = 0;
		for (int i = 0; i < tess.ElementCount; i++)
		{
			Vec3 a = tess.Vertices[tess.Elements[3 * i]].Position, b = tess.Vertices[tess.Elements[3 * i + 1]].Position, c = tess.Vertices[tess.Elements[3 * i + 2]].Position;
			double area = ((double)b.X - a.X) * ((double)c.Y - a.Y) - ((double)b.Y - a.Y) * ((double)c.X - a.X);
			Assert.True(area >= 0, "triangle " + i + " is wound clockwise");
			sum += area / 2;
		}
		double outlineArea = 0;
		for (int i = 0; i < outline.Count; i++)
		{
			Vector3 p = outline[i], q = outline[(i + 1) % outline.Count];
			outlineArea += ((double)p.x * q.y - (double)q.x * p.y) / 2;
		}
		Assert.True(tess.ElementCount > outline.Distinct().Count() / 2);
		Assert.Equal(Math.Abs(outlineArea), sum, Math.Abs(outlineArea) * 1e-4);
	}
	#endregion

	#region Rules
	// The catalog comes from the cached file before the bundled copy; a new published version drops the
	// cache, and the list is read again from the catalog's URL (and cached).
	[Fact]
	public void CachedCatalogWinsUntilNewVersion()
	{
		string served = Path.Combine(Path.GetTempPath(), "jigsaw-catalog-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(served);
		File.WriteAllText(Path.Combine(served, "version"), "{\"version\":3}");
		File.WriteAllText(Path.Combine(served, "catalog"), "{\"packs_short\":[{\"id\":\"cities\",\"name_eng\":\"New cities\",\"isFree\":true}]}");
		try
		{
			Scene scene = GameHost.StartReturning(CachedCatalog("{\"id\":\"nature\",\"name_eng\":\"Old nature\",\"isFree\":true}"));
			OpenPacks(scene, "Old nature");

			Environment.SetEnvironmentVariable("GAME_URL_MAP", CatalogUrl + "=" + new Uri(served + "/").AbsoluteUri);
			scene = GameHost.StartReturning(GameHost.DataPath);
			OpenPacks(scene, "New cities");
			Assert.Equal(3, UserData.Instance.CatalogVersion);
			Assert.Contains("New cities", File.ReadAllText(Path.Combine(GameHost.DataPath, "Catalog", "catalog")));
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_URL_MAP", null);
			Directory.Delete(served, true);
		}
	}

	// A text file missing on disk and at its URL comes from the bundled copy, also when its path names the extension.
	[Fact]
	public void TextFileNamedWithItsExtensionFallsBackToTheBundledCopy()
	{
		GameHost.Start();
		string text = null;
		bool found = false;
		GameHost.Do(() => CachesManager.Instance.GetTextFile(Application.persistentDataPath + "/Catalog/catalog.txt", "http://127.0.0.1:9/catalog.txt", (t, r) => { text = t; found = r; }));
		GameHost.Until(() => text != null, "text");
		Assert.True(found);
		Assert.Equal(File.ReadAllText(Path.Combine(Resources.RootPath, "Cache", "Catalog", "catalog.txt")), text);
	}

	// No usable pack (only a paid one in the catalog) shows the pack list's no-internet row.
	[Fact]
	public void NoUsablePackShowsNoInternetRow()
	{
		Scene scene = GameHost.StartReturning(CachedCatalog("{\"id\":\"animals\",\"name_eng\":\"Animals\",\"isFree\":false}"));
		GameHost.Click(scene, "ChoosePackButton");
		UIBaseWindow packs = scene.Windows[WindowType.ChoosePackWindow];
		GameHost.Until(() => Field<GameObject>(Rows<UIScrollChoosePackItem>(packs)[0], "noInternetObject").activeSelf, "no-internet row");
		UIScrollChoosePackItem row = Assert.Single(Rows<UIScrollChoosePackItem>(packs));
		Assert.False(Field<Button>(row, "packButton").interactable);
	}

	// Piece-count buttons: to the next or previous square of a side, within the slider's 4..400; the label
	// and the remembered side follow. Sides above the free limit of 8 stay playable, the VIP marks hidden.
	[Theory]
	[InlineData(64f, true, 81f, "81", 9)]
	[InlineData(10f, true, 16f, "16", 4)]
	[InlineData(10f, false, 4f, "4", 2)]
	[InlineData(5f, false, 4f, "4", 2)]
	[InlineData(4f, false, 4f, "4", 2)]
	[InlineData(399f, true, 400f, "400", 20)]
	[InlineData(400f, true, 400f, "400", 20)]
	public void PieceCountSteps(float from, bool up, float to, string label, int side)
	{
		Scene scene = GameHost.Start();
		UIConfigurePuzzleWindow window = scene.Window<UIConfigurePuzzleWindow>();
		Slider slider = Field<Slider>(window, "chunksSlider");
		GameHost.Do(() =>
		{
			slider.value = from;
			window.UpdatePuzzle();
			if (up) window.OnIncreaseChunksCountButton_Clicked();
			else window.OnDecreaseChunksCountButton_Clicked();
		});
		Assert.Equal(to, slider.value);
		Assert.Equal(label, Field<Text>(window, "chunksValueLabel").text);
		Assert.Equal(side, UserData.Instance.LastTilesCountValue);
		Assert.True(Field<GameObject>(window, "playButton").activeSelf);
		Assert.False(Field<GameObject>(window, "getPremiumButton").activeSelf);
		Assert.False(Field<GameObject>(window, "chunksAvailableInVip").activeSelf);
	}

	// Distortion buttons: tenths from 0 up to 1 and back down to 0, every tenth shown once, the ends held.
	[Fact]
	public void DistortionStepsByTenths()
	{
		Scene scene = GameHost.Start();
		UIConfigurePuzzleWindow window = scene.Window<UIConfigurePuzzleWindow>();
		Text label = Field<Text>(window, "distortionValueLabel");
		List<string> seen = new List<string>();
		GameHost.Do(() =>
		{
			window.UpdatePuzzle();
			for (int i = 0; i < 11; i++)
			{
				window.OnIncreaseDistortionButton_Clicked();
				seen.Add(label.text);
			}
			for (int i = 0; i < 11; i++)
			{
				window.OnDecreaseDistortionButton_Clicked();
				seen.Add(label.text);
			}
		});
		Assert.Equal("0.1 0.2 0.3 0.4 0.5 0.6 0.7 0.8 0.9 1 1 0.9 0.8 0.7 0.6 0.5 0.4 0.3 0.2 0.1 0 0", string.Join(" ", seen));
		Assert.Equal(0f, UserData.Instance.LastDistortionValue);
	}

	sealed class Key
	{
		public int Value;
		public string Tag;
	}

	// Dict: kept sorted; equal keys go after the ones already in; Find gives the first key not below the
	// one asked, or the head (null key) past the end; InsertBefore searches back from the given node.
	[Fact]
	public void DictKeepsOrder()
	{
		Dict<Key> dict = new Dict<Key>((a, b) => a.Value <= b.Value);
		Assert.Null(dict.Min().Key);
		Dict<Key>.Node five = null;
		foreach (string tag in new[] { "5", "1", "3a", "3b", "2" })
		{
			Dict<Key>.Node node = dict.Insert(new Key { Value = tag[0] - '0', Tag = tag });
			if (tag == "5") five = node;
		}
		dict.InsertBefore(five, new Key { Value = 4, Tag = "4" });
		Func<string> order = () =>
		{
			List<string> tags = new List<string>();
			for (Dict<Key>.Node n = dict.Min(); n.Key != null; n = n.Next) tags.Add(n.Key.Tag);
			return string.Join(" ", tags);
		};
		Assert.Equal("1 2 3a 3b 4 5", order());
		Assert.Equal("3a", dict.Find(new Key { Value = 3 }).Key.Tag);
		Assert.Null(dict.Find(new Key { Value = 6 }).Key);
		Assert.Equal("5", dict.Min().Prev.Prev.Key.Tag);
		dict.Remove(dict.Find(new Key { Value = 3 }));
		dict.Remove(dict.Min());
		Assert.Equal("2 3b 4 5", order());
	}
	#endregion
}
