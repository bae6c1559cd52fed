/*
 * Drives the store, currency store and restore-purchases flows through the real windows, with
 * purchases answered by AndroidInAppPurchaseManager's test hooks. The constructor and Dispose both
 * clear those hooks' static state, so each test starts with no purchases and no pending success.
 * The helpers launch with an optional cached catalog, open windows through menu panels, read
 * window members by name, and wait with GameHost.Until for prices and pictures that arrive later.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// J17 store, J17 currency store and J11 restore purchases, driven through the start's scene against the
/// billing stand-in (unpaid unless a test lets a purchase succeed) and the local parse-server's prices.
/// </summary>
public class StoreTests : IDisposable
{
	/// <summary>
	/// A pack's SKU is this prefix followed by the lowercased pack id.
	/// </summary>
	const string Prefix = PurchasesManager.PACK_SKU_PREFIX;
	// A catalog cached on disk where every pack is for sale, one tape each.
	const string AllForSaleCatalog = "{\"packs_short\":["
		+ "{\"id\":\"nature\",\"name_eng\":\"Nature\",\"name_ru\":\"N\",\"isFree\":false,\"isNew\":true,\"isPopular\":true,\"discountPercent\":0.5},"
		+ "{\"id\":\"cities\",\"name_eng\":\"Cities\",\"name_ru\":\"C\",\"isFree\":false,\"isNew\":false,\"isPopular\":true,\"discountPercent\":0.5},"
		+ "{\"id\":\"animals\",\"name_eng\":\"Animals\",\"name_ru\":\"A\",\"isFree\":false,\"isNew\":false,\"isPopular\":false,\"discountPercent\":0.25}]}";
	/// <summary>
	/// The only pack is free, so nothing is for sale and the store list comes out empty.
	/// </summary>
	const string AllFreeCatalog = "{\"packs_short\":[{\"id\":\"nature\",\"name_eng\":\"Nature\",\"name_ru\":\"N\",\"isFree\":true}]}";

	public StoreTests()
	{
		// Clearing in both the constructor and Dispose keeps purchase state from carrying over
		// between tests in either direction.
		AndroidInAppPurchaseManager.TestClear();
	}

	public void Dispose()
	{
		AndroidInAppPurchaseManager.TestClear();
	}

	#region Helpers
	/// <summary>Starts the game (with a catalog already cached on disk when given) and waits for the main window.</summary>
	static Scene Launch(string cachedCatalog = null)
	{
		string data = null;
		if (cachedCatalog != null)
		{
			// Each call gets a fresh temporary data directory with the catalog file under Catalog;
			// with no catalog, null leaves GameHost's default data location.
			data = Path.Combine(Path.GetTempPath(), "jigsaw-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(data, "Catalog"));
			File.WriteAllText(Path.Combine(data, "Catalog", "catalog"), cachedCatalog);
		}
		Scene scene = GameHost.Start(data);
		GameHost.Until(() => scene.Windows[WindowType.MainWindow].IsShown, "main window");
		return scene;
	}

	/// <summary>Shows a menu panel and presses one of its buttons, as the player opens a window.</summary>
	static void Menu(Scene scene, WindowType panel, string button)
	{
		GameHost.Do(() => scene.UI.ShowWindow(panel));
		// Half a second lets the panel finish appearing before its button is pressed by name.
		Engine.RunFor(0.5f);
		GameHost.Click(scene, button);
	}

	static void Click(Button button)
	{
		// Sends a pointer click event rather than invoking onClick, so the button's own click
		// handling runs, including its interactable check.
		GameHost.Do(() => button.OnPointerClick(new PointerEventData(EventSystem.current)));
	}

	static T Field<T>(object target, string name)
	{
		return SceneBuilder.GetField<T>(target, name);
	}

	static string Text(object target, string name)
	{
		return Field<Text>(target, name).text;
	}

	static bool Active(object target, string name)
	{
		return Field<GameObject>(target, name).activeSelf;
	}

	static string Loc(string key)
	{
		return LocalizationManager.Instance.GetLocalizedString(key);
	}

	static List<UIScrollStoreItem> StoreItems(Scene scene)
	{
		return SceneBuilder.All<UIScrollStoreItem>(scene.Windows[WindowType.StoreWindow].gameObject, false).ToList();
	}

	static UIScrollStoreItem StoreItem(Scene scene, string name)
	{
		// Waits until the store has built a row with that pack name, then returns the first such
		// row.
		GameHost.Until(() => StoreItems(scene).Any(i => Text(i, "packNameLabel") == name), name + " in the store");
		return StoreItems(scene).First(i => Text(i, "packNameLabel") == name);
	}

	/// <summary>Opens a pack from the store list and waits for its pictures and its price (or its no-internet marker).</summary>
	static UIStoreChoosePackageWindow OpenPack(Scene scene, string name)
	{
		Menu(scene, WindowType.MainMenuPanel, "StoreButton");
		Click(Field<Button>(StoreItem(scene, name), "packButton"));
		UIStoreChoosePackageWindow pack = (UIStoreChoosePackageWindow)scene.Windows[WindowType.StoreChoosePackageWindow];
		Assert.True(pack.IsShown);
		// Waits for the price spinner to hide and for every picture row to hold its picture info,
		// so callers never see partial rows.
		GameHost.Until(() => !Active(pack, "priceLoadingGo"), "pack price");
		GameHost.Until(() => Shown<UIScrollChoosePackageItem>(scene, WindowType.StoreChoosePackageWindow).All(i => i.targetImgInfo != null), "pictures");
		return pack;
	}

	static List<T> Shown<T>(Scene scene, WindowType window)
	{
		return SceneBuilder.All<T>(scene.Windows[window].gameObject, false).ToList();
	}

	static List<string> PacksCanBe(bool forSale)
	{
		List<string> ids = null;
		// Picks the catalog's buy-list or use-list method, which share one callback shape, and
		// records the ids when the callback runs; Until then waits, since the callback may come
		// later.
		GameHost.Do(() => (forSale ? (Action<Action<List<ShortImagesPackInfo>>>)Catalog.Instance.GetPackInfosCanBeBought : Catalog.Instance.GetPackInfosCanBeUsed)(l => ids = l.Select(p => p.id).ToList()));
		GameHost.Until(() => ids != null, "pack list");
		return ids;
	}
	#endregion

	#region J17 Store
	[Fact]
	public void StoreListsThePackForSaleWithItsPriceAndAnUnpaidBuyBuysNothing()
	{
		Scene scene = Launch();
		UIStoreChoosePackageWindow pack = OpenPack(scene, "Animals");
		// With no cached catalog the store lists only Animals, and its 0.25 discount shows as a
		// sale tape reading 25.
		UIScrollStoreItem item = StoreItems(scene).Single();
		Assert.True(Active(item, "discoutTape"));
		Assert.Equal(Loc("lbl_store_sale") + " 25", Text(item, "tapeLabel"));
		Assert.NotNull(Field<RawImage>(item, "packImage").texture);

		Assert.Equal("$1.99", Text(pack, "packagePriceLabel"));
		Assert.Equal(new[] { "animals_01", "animals_02", "animals_03", "animals_04" },
			Shown<UIScrollChoosePackageItem>(scene, WindowType.StoreChoosePackageWindow).Select(i => i.targetImgInfo.id));

		// With no success set up, the buy leaves the pack window open and grants nothing: no
		// bought pack, no VIP flag and no purchase event sent to analytics.
		GameHost.Click(scene, "BuyButtonClicked");
		Engine.RunFor(0.5f);
		Assert.True(pack.IsShown);
		Assert.False(UserData.Instance.BoughtPacksManager.Contains("animals"));
		Assert.False(UserData.Instance.Vip);
		Assert.DoesNotContain(AndroidGoogleAnalytics.instance.SentHits, h => h.StartsWith("event|Purchases"));
	}

	[Fact]
	public void PaidPackIsBoughtUsableAndMakesThePlayerVip()
	{
		Scene scene = Launch();
		OpenPack(scene, "Animals");
		// Only the next purchase of exactly this SKU is set to succeed.
		AndroidInAppPurchaseManager.TestSetNextPurchaseSucceeds(Prefix + "animals");
		GameHost.Click(scene, "BuyButtonClicked");
		GameHost.Until(() => scene.Windows[WindowType.ChoosePuzzleWindow].IsShown, "the bought pack's pictures");
		Assert.False(scene.Windows[WindowType.StoreChoosePackageWindow].IsShown);
		// The menu switched from the store to the packs, where the bought pack is now listed.
		Assert.False(scene.Windows[WindowType.StoreWindow].IsShown);
		Assert.True(scene.Windows[WindowType.ChoosePackWindow].IsShown);
		Assert.True(UserData.Instance.BoughtPacksManager.Contains("animals"));
		Assert.True(UserData.Instance.Vip);
		Assert.Equal("animals", UIChoosePackWindow.CurrentPackId);
		Assert.Contains("event|Purchases|Packs|animals|0", AndroidGoogleAnalytics.instance.SentHits);

		GameHost.Until(() => Shown<UIScrollChoosePackItem>(scene, WindowType.ChoosePackWindow).Any(i => Text(i, "packageNameLabel") == "Animals"), "animals usable");
		GameHost.Click(scene, "StoreButton");
		// With every pack owned, the store shows the all-bought label and no rows.
		GameHost.Until(() => Active(scene.Windows[WindowType.StoreWindow], "packsBoughtLabel"), "all bought label");
		Assert.Empty(StoreItems(scene));
	}

	// Only one tape shows: new beats popular, popular beats sale.
	[Fact]
	public void StoreItemShowsOneTapeNewOverPopularOverSale()
	{
		Scene scene = Launch(AllForSaleCatalog);
		Menu(scene, WindowType.MainMenuPanel, "StoreButton");
		// Nature is new and popular, Cities only popular, Animals neither, so each shows its
		// highest flag's tape; Nature's 0.5 discount is not shown at all.
		Assert.Equal(new[] { "newTape", Loc("lbl_store_new") }, Tape(StoreItem(scene, "Nature")));
		Assert.Equal(new[] { "popularTape", Loc("lbl_store_popular") }, Tape(StoreItem(scene, "Cities")));
		Assert.Equal(new[] { "discoutTape", Loc("lbl_store_sale") + " 25" }, Tape(StoreItem(scene, "Animals")));
	}

	static string[] Tape(UIScrollStoreItem item)
	{
		// Exactly one of the three tape objects may be active; its object name and its label text
		// are returned together.
		string[] tapes = new[] { "newTape", "popularTape", "discoutTape" }.Where(t => Active(item, t)).ToArray();
		Assert.Single(tapes);
		return new[] { tapes[0], Text(item, "tapeLabel") };
	}

	// An empty sale list means all bought when the player owns packs, else a failed load.
	[Theory]
	[InlineData(true, "packsBoughtLabel")]
	[InlineData(false, "noInternetIcon")]
	public void EmptyStoreShowsAllBoughtOrNoInternet(bool ownsAPack, string shown)
	{
		Scene scene = Launch(AllFreeCatalog);
		if (ownsAPack)
		{
			// The owned id is not in the catalog; owning any pack is enough to turn the empty list
			// into all-bought.
			GameHost.Do(() => UserData.Instance.BoughtPacksManager.Add("old"));
		}
		Menu(scene, WindowType.MainMenuPanel, "StoreButton");
		UIBaseWindow store = scene.Windows[WindowType.StoreWindow];
		GameHost.Until(() => Active(store, shown), shown);
		Assert.False(Active(store, ownsAPack ? "noInternetIcon" : "packsBoughtLabel"));
		Assert.Empty(StoreItems(scene));
	}

	// The pack's SKU is the prefix plus its lowercased id, both to price it and to buy it.
	[Fact]
	public void PackSkuIsThePrefixPlusTheLowercasedPackId()
	{
		Scene scene = Launch();
		// The id has a capital letter, so pricing and buying both depend on lowercasing it to
		// reach the SKU set up below.
		ShortImagesPackInfo info = new ShortImagesPackInfo { id = "Animals", name_eng = "Animals" };
		GameHost.Do(() => UIManager.Instance.ShowWindow(WindowType.StoreChoosePackageWindow,
			new Dictionary<string, object> { { UIStoreChoosePackageWindow.TargetPackParameterName, info } }));
		UIBaseWindow pack = scene.Windows[WindowType.StoreChoosePackageWindow];
		GameHost.Until(() => !Active(pack, "priceLoadingGo"), "pack price");
		Assert.Equal("$1.99", Text(pack, "packagePriceLabel"));

		bool? paid = null;
		AndroidInAppPurchaseManager.TestSetNextPurchaseSucceeds(Prefix + "animals");
		// BuyPack's callback must report success, and the inventory must then hold the lowercased
		// SKU.
		GameHost.Do(() => PurchasesManager.Instance.BuyPack("Animals", ok => paid = ok));
		GameHost.Until(() => paid.HasValue, "purchase answer");
		Assert.True(paid.Value);
		Assert.Contains(Prefix + "animals", AndroidInAppPurchaseManager.instance.inventory.purchases.Select(p => p.SKU));
	}

	// A pack the billing service does not know gets the no-internet marker instead of a price.
	[Fact]
	public void UnknownProductShowsTheNoInternetMarker()
	{
		Scene scene = Launch();
		// The billing service has no product for this id.
		GameHost.Do(() => UIManager.Instance.ShowWindow(WindowType.StoreChoosePackageWindow,
			new Dictionary<string, object> { { UIStoreChoosePackageWindow.TargetPackParameterName, new ShortImagesPackInfo { id = "unknown", name_eng = "Unknown" } } }));
		UIBaseWindow pack = scene.Windows[WindowType.StoreChoosePackageWindow];
		GameHost.Until(() => !Active(pack, "priceLoadingGo"), "pack price");
		// The no-internet marker takes the price label's place, and the label stays hidden.
		Assert.True(Active(pack, "priceNoInternetGo"));
		Assert.False(Field<Text>(pack, "packagePriceLabel").gameObject.activeSelf);
	}
	#endregion

	#region J17 Currency store
	static UICurrencyStoreWindow OpenCurrencyStore(Scene scene)
	{
		Menu(scene, WindowType.SecondaryPanel, "CurrencyStoreButton");
		return (UICurrencyStoreWindow)scene.Windows[WindowType.CurrencyStoreWindow];
	}

	static void WaitLoaded(IEnumerable<UICurrencyStoreElement> elements)
	{
		// Waits for every loading icon to hide, then requires each element to show a price and no
		// no-internet icon, naming the element in a failure.
		GameHost.Until(() => elements.All(e => !e.LoadingIcon.activeSelf), "currency packs loaded");
		Assert.All(elements, e => Assert.True(e.priceLabel.gameObject.activeSelf && !e.NoInternetIcon.activeSelf, e.name));
	}

	[Fact]
	public void CoinsTabShowsParseAmountsWithStorePricesAndUnpaidBuyAddsNothing()
	{
		Scene scene = Launch();
		UICurrencyStoreWindow window = OpenCurrencyStore(scene);
		// The coins tab opens first, with every chips element hidden.
		Assert.All(window.ChipsCurrencyStoreElements, e => Assert.False(e.gameObject.activeSelf));
		WaitLoaded(window.CoinsCurrencyStoreElements);
		// Amounts come from the server and prices from the store, and each price is prefixed by
		// the localized buy label.
		Assert.Equal(new[] { "100", "300", "800", "2000" }, window.CoinsCurrencyStoreElements.Select(e => e.rewardLabel.text));
		Assert.Equal(new[] { "$0.99", "$1.99", "$4.99", "$9.99" }.Select(p => Loc("lbl_currency_store_buy") + " " + p),
			window.CoinsCurrencyStoreElements.Select(e => e.priceLabel.text));
		Assert.Equal(Loc("lbl_currency_store_coins_pack1"), window.CoinsCurrencyStoreElements[1].nameLabel.text);

		int coins = UserData.Instance.CoinsCount;
		// An unpaid buy adds no coins and leaves no purchase in the inventory.
		GameHost.Click(scene, "CoinsPack0");
		Engine.RunFor(0.5f);
		Assert.Equal(coins, UserData.Instance.CoinsCount);
		Assert.Empty(AndroidInAppPurchaseManager.instance.inventory.purchases);
	}

	// Coins packs are SKU coins0<Index+1>; a paid one is consumed before the reward, so it can be bought again.
	[Fact]
	public void PaidCoinsPackIsConsumedThenRewardedAndCanBeBoughtAgain()
	{
		Scene scene = Launch();
		WaitLoaded(OpenCurrencyStore(scene).CoinsCurrencyStoreElements);
		int coins = UserData.Instance.CoinsCount;
		for (int time = 1; time <= 2; time++)
		{
			// CoinsPack2 is index 2, so its SKU ends in 3. Each paid round adds 800, so round 2
			// waits for the start plus 1600, and the inventory is empty again after each round
			// because the purchase was consumed.
			AndroidInAppPurchaseManager.TestSetNextPurchaseSucceeds(PurchasesManager.COINS_SKU_PREFIX + "3");
			GameHost.Click(scene, "CoinsPack2");
			GameHost.Until(() => UserData.Instance.CoinsCount == coins + 800 * time, "coins reward " + time);
			Assert.Empty(AndroidInAppPurchaseManager.instance.inventory.purchases);
		}
		// One analytics event per paid round, two in all.
		Assert.Equal(2, AndroidGoogleAnalytics.instance.SentHits.Count(h => h == "event|Purchases|Currency|Coins|800"));
	}

	// The reward waits for the consumption: a purchase that cannot be consumed gives no coins.
	[Fact]
	public void CoinsPackNotConsumedGivesNoReward()
	{
		Scene scene = Launch();
		WaitLoaded(OpenCurrencyStore(scene).CoinsCurrencyStoreElements);
		int coins = UserData.Instance.CoinsCount;
		AndroidInAppPurchaseManager.TestSetNextPurchaseSucceeds(PurchasesManager.COINS_SKU_PREFIX + "1");
		GameHost.Click(scene, "CoinsPack0");
		// The purchase reaches the inventory with no coins given yet.
		GameHost.Until(() => AndroidInAppPurchaseManager.instance.inventory.purchases.Count == 1, "purchase answer");
		Assert.Equal(coins, UserData.Instance.CoinsCount);
		// The store loses the purchase before the game's consume request is answered.
		AndroidInAppPurchaseManager.TestClear();
		Engine.RunFor(0.5f);
		Assert.Equal(coins, UserData.Instance.CoinsCount);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void ChipsTabBuysChipsWithCoinsAfterConfirmOrShowsNotEnoughCoins(bool enoughCoins)
	{
		Scene scene = Launch();
		UICurrencyStoreWindow window = OpenCurrencyStore(scene);
		GameHost.Click(scene, "ShowChips");
		Assert.All(window.CoinsCurrencyStoreElements, e => Assert.False(e.gameObject.activeSelf));
		WaitLoaded(window.ChipsCurrencyStoreElements);
		Assert.Equal(new[] { "1500", "5000", "12000", "30000" }, window.ChipsCurrencyStoreElements.Select(e => e.rewardLabel.text));
		Assert.Equal(Loc("lbl_currency_store_buy") + " 30", window.ChipsCurrencyStoreElements[1].priceLabel.text);

		// The second chips pack costs 30 coins, so 35 leaves 5 after buying, and 29 is one short.
		GameHost.Do(() => UserData.Instance.CoinsCount = enoughCoins ? 35 : 29);
		int chips = UserData.Instance.ChipsCount;
		GameHost.Click(scene, "ChipsPack1");
		if (!enoughCoins)
		{
			// With too few coins the error window appears straight away, with no confirm step and
			// no change to either balance.
			Assert.True(scene.Windows[WindowType.ErrorWindow].IsShown);
			Assert.Equal(Loc("lbl_error_not_enough_coins_header"), Text(scene.Windows[WindowType.ErrorWindow], "headerLabel"));
			Assert.False(scene.Windows[WindowType.ConfirmWindow].IsShown);
			Assert.Equal(29, UserData.Instance.CoinsCount);
			Assert.Equal(chips, UserData.Instance.ChipsCount);
			return;
		}
		Assert.True(scene.Windows[WindowType.ConfirmWindow].IsShown);
		// Coins are taken only after Ok on the confirm window: 35 − 30 = 5, and 5000 chips are
		// added.
		Assert.Equal(35, UserData.Instance.CoinsCount);
		GameHost.Click(scene, "OnOkButton_Clicked");
		Assert.False(scene.Windows[WindowType.ConfirmWindow].IsShown);
		Assert.Equal(5, UserData.Instance.CoinsCount);
		Assert.Equal(chips + 5000, UserData.Instance.ChipsCount);
		Assert.Contains("event|Purchases|Currency|Chips|5000", AndroidGoogleAnalytics.instance.SentHits);
	}
	#endregion

	#region J11 Restore purchases
	// Restoring keeps exactly the packs the store lists as purchased (SKU minus the prefix), then says so.
	[Fact]
	public void RestorePurchasesKeepsTheStoresPacksAndShowsRestored()
	{
		Scene scene = Launch();
		// The store holds animals while the player's data holds cities; restore must replace the
		// local list with the store's.
		AndroidInAppPurchaseManager.TestAddPurchase(Prefix + "animals");
		GameHost.Do(() => UserData.Instance.BoughtPacksManager.Add("cities"));
		Menu(scene, WindowType.MainMenuPanel, "OptionsButton");
		GameHost.Click(scene, "OnRestorePurchasesButton_Clicked");
		// The loading window covers the restore until the result message shows.
		Assert.True(scene.Windows[WindowType.LoadingWindow].IsShown);
		UIBaseWindow error = scene.Windows[WindowType.ErrorWindow];
		GameHost.Until(() => error.IsShown, "restored message");
		Assert.False(scene.Windows[WindowType.LoadingWindow].IsShown);
		Assert.Equal(Loc("lbl_alert_purchases_restored_header"), Text(error, "headerLabel"));
		Assert.Equal(Loc("lbl_alert_purchases_restored_body"), Text(error, "bodyLabel"));
		Assert.True(UserData.Instance.BoughtPacksManager.Contains("animals"));
		Assert.False(UserData.Instance.BoughtPacksManager.Contains("cities"));
		Assert.Equal(1, UserData.Instance.BoughtPacksManager.Count());
		// Animals becomes usable after the restore, listed after nature and cities.
		Assert.Equal(new[] { "nature", "cities", "animals" }, PacksCanBe(forSale: false));
	}
	#endregion
}
