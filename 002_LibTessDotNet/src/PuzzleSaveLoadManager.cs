/*
 * Keeps saved games in a container keyed by the position strings "0", "1" and so on, and mirrors
 * it to a JSON file named savedGames in the persistent data path. The cache is loaded on OnEnable.
 * SaveGame, RemoveGame and ClearSavedGames each rewrite the whole file after changing the cache.
 * Photo puzzles also have a texture that is stored and deleted through Catalog under their package
 * and puzzle id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class PuzzleSaveLoadManager : IWSingletonScriptable<PuzzleSaveLoadManager>
{
	private const string TARGET_FILE_NAME = "savedGames";

	public const string PHOTO_PUZZLE_PACKAGE_NAME = "photoPuzzlePackage";

	private const string PHOTO_PUZZLE_NAME_PREFIX = "photoPuzzle";

	private IWConfigCachedContainer<PuzzleSaveLoadInformation> puzzleSaveLoadInformations = new IWConfigCachedContainer<PuzzleSaveLoadInformation>("puzzleSaveLoadInformations");

	/// <summary>
	/// Cap on stored games: SaveGame evicts from position 0 until fewer than this remain, then adds
	/// the new one.
	/// </summary>
	private int availableSlots
	{
		get
		{
			return 9;
		}
	}

	public IWConfigCachedContainer<PuzzleSaveLoadInformation> PuzzleSaveLoadInformations
	{
		get
		{
			return puzzleSaveLoadInformations;
		}
		set
		{
			puzzleSaveLoadInformations = value;
		}
	}

	private void OnEnable()
	{
		LoadGames();
	}

	/// <summary>
	/// -1 means the newest game, at position Count - 1; with no games that is still -1, so null is
	/// returned. An index outside 0..Count-1 makes the list indexer throw.
	/// </summary>
	public PuzzleSaveLoadInformation GetGameForLoading(int index = -1)
	{
		if (index == -1)
		{
			index = PuzzleSaveLoadInformations.CachedElements.Count - 1;
		}
		if (index == -1)
		{
			return null;
		}
		return PuzzleSaveLoadInformations.CachedElements.Values.ToList()[index];
	}

	/// <summary>
	/// Finds the first entry matching both ids and deletes its photo texture if it is a photo game.
	/// It closes the gap and writes the file, even when nothing matched.
	/// </summary>
	public void RemoveGame(string targetPackageId, string targetPuzzleId)
	{
		for (int i = 0; i < puzzleSaveLoadInformations.CachedElements.Count; i++)
		{
			PuzzleSaveLoadInformation puzzleSaveLoadInformation = puzzleSaveLoadInformations.CachedElements.Values.ToList()[i];
			// Both ids must match; an entry with the same puzzle id in another package is left
			// alone.
			if (puzzleSaveLoadInformation.TargetPackageId.Equals(targetPackageId) && puzzleSaveLoadInformation.TargetPuzzleId.Equals(targetPuzzleId))
			{
				if (puzzleSaveLoadInformations.CachedElements.Values.ToList()[i].Photo)
				{
					IWSingletonMonoBehaviourAuto<Catalog>.Instance.DeletePhotoPuzzleTexture(targetPackageId, targetPuzzleId);
				}
				// Later entries shift down one key, so the keys stay 0..Count-1 and the next save's
				// key (the count) is free.
				for (int j = i; j < puzzleSaveLoadInformations.CachedElements.Count - 1; j++)
				{
					puzzleSaveLoadInformations.CachedElements[j.ToString()] = puzzleSaveLoadInformations.CachedElements[(j + 1).ToString()];
				}
				puzzleSaveLoadInformations.CachedElements.Remove((puzzleSaveLoadInformations.CachedElements.Count - 1).ToString());
				break;
			}
		}
		SaveGames();
	}

	public void SaveGame(PuzzleSaveLoadInformation game)
	{
		// Photo games are forced into the photo package, which also becomes PuzzleCreator's
		// current pack. The creator's current texture is then saved under that package and the
		// game's puzzle id.
		if (game.Photo)
		{
			game.TargetPackageId = (IWSingletonMonoBehaviour<PuzzleCreator>.Instance.CurrentPackId = "photoPuzzlePackage");
			IWSingletonMonoBehaviourAuto<Catalog>.Instance.SavePhotoPuzzleTexture("photoPuzzlePackage", game.TargetPuzzleId, IWSingletonMonoBehaviour<PuzzleCreator>.Instance.texture);
		}
		// An earlier save of the same puzzle is removed with the same shift-down, so saving a
		// puzzle again moves it to the newest position rather than duplicating it.
		for (int i = 0; i < puzzleSaveLoadInformations.CachedElements.Count; i++)
		{
			PuzzleSaveLoadInformation puzzleSaveLoadInformation = puzzleSaveLoadInformations.CachedElements.Values.ToList()[i];
			if (puzzleSaveLoadInformation.TargetPackageId.Equals(game.TargetPackageId) && puzzleSaveLoadInformation.TargetPuzzleId.Equals(game.TargetPuzzleId))
			{
				for (int j = i; j < puzzleSaveLoadInformations.CachedElements.Count - 1; j++)
				{
					puzzleSaveLoadInformations.CachedElements[j.ToString()] = puzzleSaveLoadInformations.CachedElements[(j + 1).ToString()];
				}
				puzzleSaveLoadInformations.CachedElements.Remove((puzzleSaveLoadInformations.CachedElements.Count - 1).ToString());
				break;
			}
		}
		// Example: with 9 slots and 9 stored games, one pass deletes entry "0" and its photo
		// texture if it has one, then renumbers the other eight to "0".."7". The new game then
		// goes in as "8".
		while (PuzzleSaveLoadInformations.CachedElements.Count >= availableSlots)
		{
			if (PuzzleSaveLoadInformations.CachedElements.Values.ToList()[0].Photo)
			{
				IWSingletonMonoBehaviourAuto<Catalog>.Instance.DeletePhotoPuzzleTexture(PuzzleSaveLoadInformations.CachedElements.Values.ToList()[0].TargetPackageId, PuzzleSaveLoadInformations.CachedElements.Values.ToList()[0].TargetPuzzleId);
			}
			for (int k = 0; k < PuzzleSaveLoadInformations.CachedElements.Count - 1; k++)
			{
				PuzzleSaveLoadInformations.CachedElements[k.ToString()] = PuzzleSaveLoadInformations.CachedElements[(k + 1).ToString()];
			}
			PuzzleSaveLoadInformations.CachedElements.Remove((PuzzleSaveLoadInformations.CachedElements.Count - 1).ToString());
		}
		// While the keys run 0..Count-1 this key is free and Add runs; if a key by that name
		// already exists, it is overwritten rather than Add throwing.
		if (PuzzleSaveLoadInformations.CachedElements.ContainsKey(PuzzleSaveLoadInformations.CachedElements.Count.ToString()))
		{
			PuzzleSaveLoadInformations.CachedElements[PuzzleSaveLoadInformations.CachedElements.Count.ToString()] = game;
		}
		else
		{
			PuzzleSaveLoadInformations.CachedElements.Add(PuzzleSaveLoadInformations.CachedElements.Count.ToString(), game);
		}
		SaveGames();
	}

	/// <summary>
	/// Returns the lowest photoPuzzleN not used by a saved photo game. For example, with
	/// photoPuzzle0 and photoPuzzle2 saved, num stops at 1 and photoPuzzle1 is returned.
	/// </summary>
	public string GetPhotoPuzzleId()
	{
		List<string> list = new List<string>();
		foreach (PuzzleSaveLoadInformation item in PuzzleSaveLoadInformations.CachedElements.Values.Where((PuzzleSaveLoadInformation x) => x.Photo))
		{
			list.Add(item.TargetPuzzleId);
		}
		int num = 0;
		while (list.FirstOrDefault((string x) => x.Equals("photoPuzzle" + num)) != null)
		{
			num++;
		}
		return "photoPuzzle" + num;
	}

	private void SaveGames()
	{
		File.WriteAllText(Application.persistentDataPath + "/savedGames", PuzzleSaveLoadInformations.Serialize(null).ToJson());
	}

	public void ClearSavedGames()
	{
		// An empty JSON object is written and then reloaded, so the cache is emptied through the
		// same path as a normal load.
		File.WriteAllText(Application.persistentDataPath + "/savedGames", "{}");
		LoadGames();
	}

	private void LoadGames()
	{
		// Cleared first so entries from before a reload do not survive it; when the file is
		// missing, Create is passed null.
		PuzzleSaveLoadInformations.CachedElements.Clear();
		string configString = null;
		if (File.Exists(Application.persistentDataPath + "/savedGames"))
		{
			configString = File.ReadAllText(Application.persistentDataPath + "/savedGames");
		}
		PuzzleSaveLoadInformations.Deserialize(IWConfig.Create(configString));
		// Removes entries without ids, since the Equals calls on TargetPackageId and
		// TargetPuzzleId elsewhere in this class need both to be set.
		ClearNullSaveLoadInformations();
	}

	private void ClearNullSaveLoadInformations()
	{
		for (int i = 0; i < puzzleSaveLoadInformations.CachedElements.Count; i++)
		{
			string text = puzzleSaveLoadInformations.CachedElements.Keys.ToList()[i];
			if (puzzleSaveLoadInformations.CachedElements[text].TargetPackageId == null || puzzleSaveLoadInformations.CachedElements[text].TargetPuzzleId == null)
			{
				// i steps back before the removal because the following key then takes position i
				// in the key list, which is rebuilt on each check.
				i--;
				puzzleSaveLoadInformations.CachedElements.Remove(text);
				Debug.Log("Warning! Some saveload infos were deleted!");
			}
		}
	}

	/// <summary>
	/// Returns the first entry matching both ids, or null when none does.
	/// </summary>
	public PuzzleSaveLoadInformation GetSaveLoadInformation(string packId, string puzzleId)
	{
		return puzzleSaveLoadInformations.CachedElements.Values.FirstOrDefault((PuzzleSaveLoadInformation x) => x.TargetPackageId.Equals(packId) && x.TargetPuzzleId.Equals(puzzleId));
	}
}
