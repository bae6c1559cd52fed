// Stand-in for the Google Play Games services manager (sign-in): the signed-in player and the
// account's achievements. The account's achievements are kept in a JSON file per account under
// Application.persistentDataPath ("googleplay/<account>.json") so they survive a restart; an
// account starts with none. Results come a frame later, as the plug-in's do.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using UnityEngine;

public class GooglePlayManager : SA_Singleton<GooglePlayManager>
{
	#region Fields
	public static event Action<GooglePlayResult> ActionAchievementsLoaded;

	private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
	{
		IncludeFields = true,
		WriteIndented = true,
		Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
		Converters = { new JsonStringEnumConverter() }
	};

	private Dictionary<string, GPAchievement> loadedAchievements = new Dictionary<string, GPAchievement>();
	#endregion

	#region Properties
	/// <summary>The signed-in player, null when signed out.</summary>
	public GooglePlayerTemplate player { get; private set; }

	/// <summary>The signed-in account name, null when signed out.</summary>
	public string currentAccount { get; private set; }

	/// <summary>The achievements as of the last load (and this client's changes since), by id.</summary>
	public Dictionary<string, GPAchievement> achievements { get { return loadedAchievements; } }
	#endregion

	#region Methods
	static GooglePlayManager()
	{
		// The scene's subscribers die with Engine.Reset; so do their subscriptions.
		Engine.ResetHooks.Add(() => ActionAchievementsLoaded = null);
	}

	internal void SignedIn(string account)
	{
		currentAccount = account;
		player = new GooglePlayerTemplate(account);
	}

	internal void SignedOut()
	{
		currentAccount = null;
		player = null;
		loadedAchievements.Clear();
	}

	public GPAchievement GetAchievement(string id)
	{
		GPAchievement achievement;
		return loadedAchievements.TryGetValue(id, out achievement) ? achievement : null;
	}

	public void loadAchievements()
	{
		StartCoroutine(LoadingAchievements());
	}

	public void LoadAchievements()
	{
		loadAchievements();
	}

	private IEnumerator LoadingAchievements()
	{
		yield return null;
		GooglePlayResult result;
		if (GooglePlayConnection.state != GPConnectionState.STATE_CONNECTED || currentAccount == null)
		{
			result = new GooglePlayResult(GooglePlayResult.SIGN_IN_REQUIRED, "Not signed in");
		}
		else
		{
			loadedAchievements = ReadStore(currentAccount).ToDictionary(a => a.id);
			result = new GooglePlayResult(GooglePlayResult.SUCCESS, "Achievements loaded");
		}
		if (ActionAchievementsLoaded != null)
		{
			ActionAchievementsLoaded(result);
		}
	}

	public void UnlockAchievementById(string id)
	{
		ChangeAchievement(id, a =>
		{
			a.state = GPAchievementState.STATE_UNLOCKED;
			if (a.type == GPAchievementType.TYPE_INCREMENTAL)
			{
				a.currentSteps = a.totalSteps;
			}
		});
	}

	/// <summary>Adds steps to an incremental achievement, unlocking it when they reach its total.</summary>
	public void IncrementAchievementById(string id, int steps)
	{
		ChangeAchievement(id, a =>
		{
			if (a.type != GPAchievementType.TYPE_INCREMENTAL || a.state == GPAchievementState.STATE_UNLOCKED || steps <= 0)
			{
				return;
			}
			a.currentSteps = Math.Min(a.totalSteps, a.currentSteps + steps);
			if (a.currentSteps >= a.totalSteps)
			{
				a.state = GPAchievementState.STATE_UNLOCKED;
			}
		});
	}

	/// <summary>There is no Google UI here: lists the achievements in the log instead.</summary>
	public void showAchievementsUI()
	{
		foreach (GPAchievement a in loadedAchievements.Values)
		{
			Debug.Log("Achievement " + a.id + " " + a.name + ": " + a.state + " " + a.currentSteps + "/" + a.totalSteps);
		}
	}

	/// <summary>Applies a change to the signed-in account's stored achievement; unknown ids are ignored, as the service rejects them.</summary>
	private void ChangeAchievement(string id, Action<GPAchievement> change)
	{
		if (GooglePlayConnection.state != GPConnectionState.STATE_CONNECTED || currentAccount == null)
		{
			Debug.Log("GooglePlayManager: not signed in, " + id + " not changed");
			return;
		}
		List<GPAchievement> stored = ReadStore(currentAccount);
		GPAchievement achievement = stored.FirstOrDefault(a => a.id == id);
		if (achievement == null)
		{
			Debug.Log("GooglePlayManager: no achievement " + id);
			return;
		}
		change(achievement);
		WriteStore(currentAccount, stored);
		GPAchievement loaded;
		if (loadedAchievements.TryGetValue(id, out loaded))
		{
			// Updated in place: the game changes achievements while it walks the loaded ones.
			loaded.state = achievement.state;
			loaded.currentSteps = achievement.currentSteps;
		}
	}

	private static string StorePath(string account)
	{
		foreach (char c in Path.GetInvalidFileNameChars())
		{
			account = account.Replace(c, '_');
		}
		return Path.Combine(Application.persistentDataPath, "googleplay", account + ".json");
	}

	private static List<GPAchievement> ReadStore(string account)
	{
		string path = StorePath(account);
		if (!File.Exists(path))
		{
			return new List<GPAchievement>();
		}
		return JsonSerializer.Deserialize<List<GPAchievement>>(File.ReadAllText(path), JsonOptions) ?? new List<GPAchievement>();
	}

	private static void WriteStore(string account, List<GPAchievement> stored)
	{
		string path = StorePath(account);
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllText(path, JsonSerializer.Serialize(stored, JsonOptions));
	}

	/// <summary>
	/// Test-only: defines (or redefines) an achievement on an account, as the game's console would;
	/// the game itself never creates achievements.
	/// </summary>
	public static void TestDefineAchievement(string account, string id, GPAchievementType type, int totalSteps = 1, int currentSteps = 0, bool unlocked = false)
	{
		List<GPAchievement> stored = ReadStore(account);
		stored.RemoveAll(a => a.id == id);
		stored.Add(new GPAchievement
		{
			id = id,
			name = id,
			type = type,
			totalSteps = totalSteps,
			currentSteps = currentSteps,
			state = unlocked ? GPAchievementState.STATE_UNLOCKED : GPAchievementState.STATE_REVEALED
		});
		WriteStore(account, stored);
	}

	/// <summary>Test-only: the achievements stored on an account.</summary>
	public static List<GPAchievement> TestStoredAchievements(string account)
	{
		return ReadStore(account);
	}
	#endregion
}

/// <summary>One achievement of the signed-in account.</summary>
public class GPAchievement
{
	public string id;
	public string name;
	public string description = string.Empty;
	public GPAchievementType type = GPAchievementType.TYPE_STANDARD;
	public GPAchievementState state = GPAchievementState.STATE_REVEALED;
	public int currentSteps;
	public int totalSteps;
}

/// <summary>The signed-in player.</summary>
public class GooglePlayerTemplate
{
	public readonly string name;

	public GooglePlayerTemplate(string name)
	{
		this.name = name;
	}
}

/// <summary>The answer to a Google Play request: a status code (0 is success) and a message.</summary>
public class GooglePlayResult
{
	public const int SUCCESS = 0;
	public const int SIGN_IN_REQUIRED = 4;

	public readonly int response;
	public readonly string message;

	public GooglePlayResult(int response, string message)
	{
		this.response = response;
		this.message = message;
	}

	public bool isSuccess { get { return response == SUCCESS; } }
}
