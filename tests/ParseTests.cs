/*
 * Runs the game's online features (account sign-in, profile, free chips, leaderboard and bonus
 * prices) through its UI against a Parse REST server, then checks both `UserData` and the stored
 * user records. `Rest` and the `ServerUser`/`ServerField` helpers read and write the server
 * directly with the URL captured at startup. Each test calls `NewAccount` before `OpenOnline` or
 * `SignIn`, so the game signs in as a fresh, recorded username. `Dispose` then restores
 * `PARSE_SERVER_URL` and deletes every recorded account.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The Parse backend's jobs (account, profile, leaderboard, prices) against the parse-server that .ci/run
/// starts. Accounts are unique per test and deleted afterwards, so the leaderboard stays the same size.</summary>
public class ParseTests : IDisposable
{
	/// <summary>
	/// Captured once in the static constructor; `Rest` always uses this value, so repointing the
	/// environment variable affects only the game, never the test's own server calls.
	/// </summary>
	static readonly string ServerUrl;
	/// <summary>
	/// One client shared by all tests; each request carries its own headers, so no default headers
	/// are set on it.
	/// </summary>
	static readonly HttpClient http = new HttpClient();
	/// <summary>
	/// Usernames in creation order, per test instance; the leaderboard test indexes into it (entry
	/// 0 is the signed-in player).
	/// </summary>
	readonly List<string> accounts = new List<string>();

	// Read before any test points the setting elsewhere.
	static ParseTests()
	{
		// Falls back to a local server when the variable is unset.
		ServerUrl = Environment.GetEnvironmentVariable("PARSE_SERVER_URL") ?? "http://127.0.0.1:1337/parse";
	}

	public void Dispose()
	{
		// `ServerDown` and the price-loading test repoint the variable; restoring it keeps the
		// next test on the real server.
		Environment.SetEnvironmentVariable("PARSE_SERVER_URL", ServerUrl);
		GooglePlayConnection.Account = null;
		foreach (string account in accounts)
		{
			// Logs in with password "1", which the tests' own posted users also use; an account
			// never created on the server makes `Rest` throw, and it is skipped.
			try
			{
				var login = Rest(HttpMethod.Post, "/login", new { username = account, password = "1" });
				// Deleting a user needs that user's session token, taken from the login reply.
				Rest(HttpMethod.Delete, "/users/" + login.GetProperty("objectId").GetString(), null, login.GetProperty("sessionToken").GetString());
			}
			catch (HttpRequestException)
			{
			}
		}
	}

	#region Helpers
	/// <summary>
	/// Sends a synchronous request with the app id (and a session token when given), throws
	/// `HttpRequestException` with the path and reply text on any non-success status, and returns
	/// the parsed JSON root. For example, POST "/login" returns an object holding `objectId` and
	/// `sessionToken`.
	/// </summary>
	static JsonElement Rest(HttpMethod method, string path, object body = null, string session = null)
	{
		var request = new HttpRequestMessage(method, ServerUrl + path);
		request.Headers.Add("X-Parse-Application-Id", Environment.GetEnvironmentVariable("PARSE_APP_ID") ?? "jigsaw");
		if (session != null)
			request.Headers.Add("X-Parse-Session-Token", session);
		if (body != null)
			request.Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
		HttpResponseMessage response = http.Send(request);
		string text = response.Content.ReadAsStringAsync().Result;
		if (!response.IsSuccessStatusCode)
			throw new HttpRequestException(path + ": " + text);
		return JsonDocument.Parse(text).RootElement;
	}

	static JsonElement ServerUser(string username)
	{
		// Builds a Parse `where` clause such as {"username":"acc-…"} and URL-escapes it for the
		// query string.
		string where = Uri.EscapeDataString(JsonSerializer.Serialize(new { username }));
		// `Single` throws when no user or more than one user matches the name.
		return Rest(HttpMethod.Get, "/users?where=" + where).GetProperty("results").EnumerateArray().Single();
	}

	static long ServerField(string username, string field)
	{
		JsonElement value;
		// Returns `long.MinValue` when the field is absent, so a polled comparison with a real
		// count stays false instead of throwing.
		return ServerUser(username).TryGetProperty(field, out value) ? value.GetInt64() : long.MinValue;
	}

	static void ServerDown()
	{
		// Changes only the environment variable the game reads; `Rest` keeps using `ServerUrl`.
		Environment.SetEnvironmentVariable("PARSE_SERVER_URL", "http://127.0.0.1:9/parse");
	}

	string NewAccount()
	{
		// The "N" format gives 32 hex digits without hyphens, making each username unique per run.
		string account = "acc-" + Guid.NewGuid().ToString("N");
		accounts.Add(account);
		// Sets the name the game's sign-in will use, so this must run before `SignIn` or a login
		// click.
		GooglePlayConnection.Account = account;
		return account;
	}

	/// <summary>Start, the main menu, its online button: the online window with its login buttons.</summary>
	static Scene OpenOnline()
	{
		Scene scene = GameHost.Start();
		GameHost.Until(() => scene.Windows[WindowType.MainWindow].IsShown, "main window");
		GameHost.Do(() => scene.UI.ShowWindow(WindowType.MainMenuPanel));
		Engine.RunFor(0.5f);
		GameHost.Click(scene, "OnlineButton");
		Engine.RunFor(0.5f);
		return scene;
	}

	static Scene SignIn()
	{
		Scene scene = OpenOnline();
		GameHost.Click(scene, "LoginViaGooglePlay");
		// Sign-in counts as finished only once the secondary panel is up and the loading window
		// has gone.
		GameHost.Until(() => scene.Windows[WindowType.SecondaryPanel].IsShown && !scene.Windows[WindowType.LoadingWindow].IsShown, "secondary panel");
		return scene;
	}

	#endregion

	#region J12 Account
	[Fact]
	public void NewAccountIsSignedUpWithStartingChipsAndCoins()
	{
		string account = NewAccount();
		Scene scene = SignIn();
		Assert.False(scene.Windows[WindowType.OnlineWindow].IsShown);
		Assert.Equal(account, UserData.Instance.NickName);
		Assert.Equal(5000, UserData.Instance.ChipsCount);
		Assert.Equal(100, UserData.Instance.CoinsCount);
		// Polled rather than asserted at once, because the server copy may be written after the
		// local values are already set.
		GameHost.Until(() => ServerField(account, "chips") == 5000 && ServerField(account, "coins") == 100, "chips and coins on the server");
		JsonElement user = ServerUser(account);
		Assert.Equal(account, user.GetProperty("nickname").GetString());
		Assert.Equal(0, user.GetProperty("score").GetInt64());
		Assert.Equal(0, user.GetProperty("experience").GetInt64());
	}

	// The sign-in stops at a failure of the server and says so: the server is down (the profile query fails), the
	// account has another password (the login fails), or its name is taken in other letters (the sign-up fails).
	[Theory]
	[InlineData("down")]
	[InlineData("password")]
	[InlineData("taken")]
	public void FailedSignInShowsNoInternetAndNoLoading(string failure)
	{
		string account = NewAccount();
		JsonElement other = default;
		// The "taken" case registers the same name in capitals ("acc-3f…" becomes "ACC-3F…"); the
		// "password" case registers the same name with password "2".
		if (failure != "down")
		{
			other = Rest(HttpMethod.Post, "/users", failure == "taken" ? new { username = account.ToUpperInvariant(), password = "1" } : new { username = account, password = "2" });
		}
		try
		{
			Scene scene = OpenOnline();
			if (failure == "down")
			{
				// Taken down only after the online window is open, so opening it still succeeds.
				ServerDown();
			}
			GameHost.Click(scene, "LoginViaGooglePlay");
			GameHost.Until(() => scene.Windows[WindowType.ErrorWindow].IsShown, "error");
			Assert.False(scene.Windows[WindowType.LoadingWindow].IsShown || scene.Windows[WindowType.SecondaryPanel].IsShown);
			Assert.Null(UserData.Instance.NickName);
		}
		finally
		{
			// The conflicting user is removed here with the session token from its own sign-up
			// reply; in the "down" case none was created.
			if (failure != "down")
			{
				Rest(HttpMethod.Delete, "/users/" + other.GetProperty("objectId").GetString(), null, other.GetProperty("sessionToken").GetString());
			}
		}
	}

	[Fact]
	public void ExistingAccountLogsInAndLoadsItsData()
	{
		string account = NewAccount();
		SignIn();
		// An online game's end counts as these changes; each is pushed to the user.
		GameHost.Do(() =>
		{
			// Expected on the server: gamesCount 3, winsCount 2, experience 40, coins 100 − 30 =
			// 70, and score 40, equal to the experience gained.
			UserData.Instance.GamesAmount += 3;
			UserData.Instance.WinsAmount += 2;
			UserData.Instance.ExperienceAmount += 40;
			UserData.Instance.CoinsCount -= 30;
		});
		GameHost.Until(() => ServerField(account, "gamesCount") == 3 && ServerField(account, "winsCount") == 2
			&& ServerField(account, "experience") == 40 && ServerField(account, "coins") == 70 && ServerField(account, "score") == 40, "pushed values");

		// Another device: a fresh data folder logs in to the same account.
		Scene scene = OpenOnline();
		int chipsEvents = 0;
		// Counts chip change events raised during the second login.
		GameHost.Do(() => UserData.Instance.chipsCountChangedEvent += () => chipsEvents++);
		GameHost.Click(scene, "LoginViaGooglePlay");
		GameHost.Until(() => scene.Windows[WindowType.SecondaryPanel].IsShown, "secondary panel");
		// Chips stay at the starting 5000; the other values come from the first device's pushes.
		Assert.Equal(new[] { 5000, 70, 3, 2, 40 }, new[] { UserData.Instance.ChipsCount, UserData.Instance.CoinsCount,
			UserData.Instance.GamesAmount, UserData.Instance.WinsAmount, UserData.Instance.ExperienceAmount });
		Assert.Equal(account, UserData.Instance.NickName);
		// InitDataFromParse sets the fields directly: no change event.
		Assert.Equal(0, chipsEvents);

		GameHost.Click(scene, "ProfileButton");
		Engine.Step();
		UIProfileWindow profile = (UIProfileWindow)scene.Windows[WindowType.ProfileWindow];
		// "(66%)" is 2 wins of 3 games, 66.7% shown without its fraction.
		Assert.Equal(new[] { account, "40", "70", "5000", "2", "3", "(66%)" }, new[] { profile.nicknameLabel.text, profile.experienceLabel.text,
			profile.coinsLabel.text, profile.chipsLabel.text, profile.winsAmountLabel.text, profile.gamesAmountLabel.text, profile.winsPercentageLabel.text });
	}

	[Fact]
	public void RestartOfTheLoggedInUserKeepsItsDataAndPushesLastActivityDate()
	{
		string account = NewAccount();
		SignIn();
		GameHost.Do(() =>
		{
			UserData.Instance.CoinsCount -= 30;
			UserData.Instance.ExperienceAmount += 40;
		});
		var login = Rest(HttpMethod.Post, "/login", new { username = account, password = "1" });
		// Writes a value that is not a date, so the test can tell when the restarted game
		// overwrites it.
		Rest(HttpMethod.Put, "/users/" + login.GetProperty("objectId").GetString(), new { lastActivityDate = "long ago" }, login.GetProperty("sessionToken").GetString());
		GameHost.Restart();
		// 100 − 30 = 70 coins and 40 experience survive the restart.
		Assert.Equal(new[] { 70, 40 }, new[] { UserData.Instance.CoinsCount, UserData.Instance.ExperienceAmount });
		GameHost.Until(() => ServerUser(account).GetProperty("lastActivityDate").GetString() != "long ago", "last activity pushed");
		DateTime pushed = DateTime.Parse(ServerUser(account).GetProperty("lastActivityDate").GetString());
		// The pushed time must lie within one minute of the local clock, in either direction.
		Assert.InRange((DateTime.Now - pushed).TotalMinutes, -1, 1);
	}
	#endregion

	#region J12 Profile
	[Theory]
	[InlineData(false, 100)]
	[InlineData(true, 500)]
	public void FreeChipsAddThenCountDownTenMinutes(bool boughtPack, int amount)
	{
		string account = NewAccount();
		Scene scene = SignIn();
		if (boughtPack)
			GameHost.Do(() => UserData.Instance.BoughtPacksManager.Add("pack_bought"));
		GameHost.Click(scene, "ProfileButton");
		Engine.Step();
		UIProfileWindow profile = (UIProfileWindow)scene.Windows[WindowType.ProfileWindow];
		GameObject icon = ((UISecondaryPanel)scene.Windows[WindowType.SecondaryPanel]).getFreeChipsIcon;
		Assert.Equal(amount.ToString(), profile.freeChipsAmountLabel.text);
		Assert.True(icon.activeSelf);

		GameHost.Click(scene, "OnButtonGetFreeChips_Clicked");
		Engine.Step();
		Assert.Equal((5000 + amount).ToString(), profile.chipsLabel.text);
		Assert.Null(scene.FindButton("OnButtonGetFreeChips_Clicked"));
		// Either label is accepted, as a second may pass between the claim and the read.
		Assert.Contains(profile.getFreeChipsCooldownLabel.text, new[] { "10:00", "09:59" });
		Assert.Equal(45f, profile.getFreeChipsProgress.sizeDelta.x);
		Assert.False(icon.activeSelf);
		GameHost.Until(() => ServerField(account, "chips") == 5000 + amount, "chips pushed");

		// Half the cooldown later (wall clock), the label and the bar follow.
		GameHost.Do(() => UserData.Instance.GotFreeChipsLastTime = DateTime.Now.AddSeconds(-300));
		Engine.RunFor(1.1f);
		Assert.Contains(profile.getFreeChipsCooldownLabel.text, new[] { "05:00", "04:59" });
		Assert.InRange(profile.getFreeChipsProgress.sizeDelta.x, 240f, 244f);

		// 601 seconds is just past the ten-minute cooldown, so the button and icon return.
		GameHost.Do(() => UserData.Instance.GotFreeChipsLastTime = DateTime.Now.AddSeconds(-601));
		Engine.RunFor(1.1f);
		Assert.NotNull(scene.FindButton("OnButtonGetFreeChips_Clicked"));
		Assert.False(profile.getFreeChipsCooldownLabel.gameObject.activeSelf);
		Assert.True(icon.activeSelf);
	}
	#endregion

	#region J13 Leaderboard
	[Fact]
	public void LeaderboardListsTopUsersByScore()
	{
		NewAccount();
		Scene scene = SignIn();
		// Eleven users above everyone: scores 30P, 12P, 9P, 8P .. 1P (P a power of ten above the best score),
		// so the numeric order differs from the text order ("9.." > "12..").
		long best = Rest(HttpMethod.Get, "/users?limit=1000&keys=score").GetProperty("results").EnumerateArray()
			.Select(u => u.TryGetProperty("score", out JsonElement s) ? s.GetInt64() : 0).DefaultIfEmpty(0).Max();
		// Smallest power of ten (at least 10) above the best score; for best = 4700, p = 10000,
		// giving scores 300000, 120000, 90000 … 10000.
		long p = 10;
		while (p <= best)
			p *= 10;
		long[] scores = new[] { 30, 12, 9, 8, 7, 6, 5, 4, 3, 2, 1 }.Select(n => n * p).ToArray();
		// Posted lowest first, so `accounts[1]` holds 1·p and `accounts[11]` holds 30·p.
		foreach (long score in scores.Reverse())
		{
			string name = NewAccount();
			Rest(HttpMethod.Post, "/users", new { username = name, password = "1", nickname = name, score });
		}

		GameHost.Click(scene, "LeaderboardButton");
		UILeaderboardWindow window = (UILeaderboardWindow)scene.Windows[WindowType.LeaderboardWindow];
		GameObject spinner = SceneBuilder.GetField<GameObject>(window, "spinner");
		UIItemsScroll leaders = SceneBuilder.GetField<UIItemsScroll>(window, "leaders");
		// Each visible row becomes [rank, nickname, score] text.
		Func<List<string[]>> rows = () => SceneBuilder.GetField<List<UIScrollItem>>(leaders, "scrollItems").Where(i => i.gameObject.activeSelf)
			.Select(i => new[] { "topLabel", "nicknameLabel", "scoreLabel" }.Select(f => SceneBuilder.GetField<Text>(i, f).text).ToArray()).ToList();
		GameHost.Until(() => !spinner.activeSelf, "leaders loaded");
		List<string[]> top = rows();
		Assert.Equal(10, top.Count);
		for (int i = 0; i < 10; i++)
		{
			// Rank i+1 shows `scores[i]`, which belongs to `accounts[11 - i]` because the users
			// were posted in reverse.
			Assert.Equal(new[] { (i + 1).ToString(), accounts[11 - i], scores[i].ToString() }, top[i]);
		}

		GameHost.Click(scene, "OnTop100Button_Clicked");
		GameHost.Until(() => !spinner.activeSelf && rows().Count > 10, "top 100");
		// The eleventh row appears only in the top 100 and holds the lowest posted score, 1·p.
		Assert.Equal(new[] { "11", accounts[1], scores[10].ToString() }, rows()[10]);
		List<long> shown = rows().Select(r => long.Parse(r[2])).ToList();
		// Every shown score must be in descending numeric order.
		Assert.Equal(shown.OrderByDescending(s => s), shown);
	}

	[Fact]
	public void LeaderboardWithServerDownShowsNoInternetIcon()
	{
		NewAccount();
		Scene scene = SignIn();
		ServerDown();
		GameHost.Click(scene, "LeaderboardButton");
		UILeaderboardWindow window = (UILeaderboardWindow)scene.Windows[WindowType.LeaderboardWindow];
		GameObject icon = SceneBuilder.GetField<GameObject>(window, "noInternetIcon");
		GameHost.Until(() => icon.activeSelf, "no internet icon");
		Assert.False(SceneBuilder.GetField<GameObject>(window, "spinner").activeSelf);
	}
	#endregion

	#region Prices
	/// <summary>
	/// Prices are returned in the order Picture, Border, Tile4, Tile8.
	/// </summary>
	static int[] Prices()
	{
		return new[] { BonusType.ShowPicture, BonusType.ShowBorder, BonusType.Tile4, BonusType.Tile8 }.Select(BonusesManager.Instance.GetPrice).ToArray();
	}

	[Fact]
	public void RoomWindowLoadsOnlineBonusPrices()
	{
		NewAccount();
		// The server is down while the online window opens, so the game keeps its default prices.
		ServerDown();
		Scene scene = OpenOnline();
		Assert.Equal(new[] { 10, 20, 30, 40 }, Prices());
		// Restored before the login click, so sign-in and the room reach the real server.
		Environment.SetEnvironmentVariable("PARSE_SERVER_URL", ServerUrl);
		GameHost.Click(scene, "LoginViaGooglePlay");
		GameHost.Until(() => scene.Windows[WindowType.SecondaryPanel].IsShown, "secondary panel");
		Assert.Equal(new[] { 10, 20, 30, 40 }, Prices());
		GameHost.Click(scene, "CreateGameButton");
		Engine.RunFor(0.5f);
		GameHost.Do(() => ((UICreateGameWindow)scene.Windows[WindowType.CreateGameWindow]).betSlider.value = 3);
		GameHost.Click(scene, "OnButtonPlay_Clicked");
		GameHost.Until(() => scene.Windows[WindowType.RoomWindow].IsShown, "room window");
		// Waits until the Tile8 price leaves its default of 40.
		GameHost.Until(() => Prices()[3] != 40, "prices");
		Assert.Equal(new[] { 15, 25, 35, 45 }, Prices());
	}

	// Prices apply in order Picture, Border, Tile4, Tile8; the first missing row stops the rest.
	[Theory]
	[InlineData("Picture,Border,Tile4,Tile8", 15, 25, 35, 45)]
	[InlineData("Picture,Border,Tile8", 15, 25, 30, 40)]
	[InlineData("Border,Tile4,Tile8", 10, 20, 30, 40)]
	public void PriceLoadingStopsAtTheFirstMissingRow(string rows, int picture, int border, int tile4, int tile8)
	{
		var costs = new Dictionary<string, int> { { "Picture", 15 }, { "Border", 25 }, { "Tile4", 35 }, { "Tile8", 45 } };
		// For "Picture,Border,Tile8" the reply lists three rows with costs 15, 25 and 45; with
		// Tile4 missing, Tile4 and Tile8 keep their defaults of 30 and 40.
		string answer = JsonSerializer.Serialize(new { results = rows.Split(',').Select(b => new { objectId = b, Bonus = b, Cost = costs[b] }) });
		using (HttpListener listener = new HttpListener())
		{
			// A port from 19000 to 19999 derived from the process id; for example, process 41234
			// gets 19234.
			int port = 19000 + Environment.ProcessId % 1000;
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			// Background thread answering every request: paths ending in "/OnlineBonusesCosts" get
			// the built reply, any other path gets an empty results list. The loop ends when
			// `GetContext` throws `HttpListenerException`.
			new Thread(() =>
			{
				try
				{
					while (true)
					{
						HttpListenerContext context = listener.GetContext();
						byte[] body = Encoding.UTF8.GetBytes(context.Request.Url.AbsolutePath.EndsWith("/OnlineBonusesCosts") ? answer : "{\"results\":[]}");
						context.Response.OutputStream.Write(body, 0, body.Length);
						context.Response.Close();
					}
				}
				catch (HttpListenerException)
				{
				}
			}) { IsBackground = true }.Start();
			// Points the game at the local listener; `Dispose` restores the real URL.
			Environment.SetEnvironmentVariable("PARSE_SERVER_URL", "http://127.0.0.1:" + port + "/parse");
			GameHost.Start();
			// Reads the manager's private `gettingPricesFromParseNow` flag through reflection and
			// waits until the price query has finished.
			GameHost.Until(() => !(bool)typeof(BonusesManager).GetField("gettingPricesFromParseNow", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
				.GetValue(BonusesManager.Instance), "price query answered");
			Assert.Equal(new[] { picture, border, tile4, tile8 }, Prices());
		}
	}
	#endregion
}
