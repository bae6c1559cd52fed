// Stand-in for Google Play in-app billing (billing): there is no Play Store here, so every purchase
// answers unpaid (user cancelled) unless a test's own call, TestSetNextPurchaseSucceeds, lets the
// next purchase of that SKU succeed. Product details and prices come from products.json beside this
// file (embedded in the assembly); owned purchases start empty. Answers come a frame later.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

public class AndroidInAppPurchaseManager : SA_Singleton<AndroidInAppPurchaseManager>
{
	#region Fields
	public static event Action<BillingResult> ActionBillingSetupFinished;
	public static event Action<BillingResult> ActionRetrieveProducsFinished;
	public static event Action<BillingResult> ActionProductPurchased;
	public static event Action<BillingResult> ActionProductConsumed;

	private const string WILDCARD = "*";

	private static List<GoogleProductTemplate> productList;
	// The account's purchases on the (absent) store; only tests add to it, through successful purchases.
	private static readonly List<GooglePurchaseTemplate> owned = new List<GooglePurchaseTemplate>();
	private static readonly HashSet<string> succeedingSkus = new HashSet<string>();

	private readonly List<string> addedSkus = new List<string>();
	private readonly AndroidInventory storeInventory = new AndroidInventory();
	#endregion

	#region Properties
	public AndroidInventory inventory { get { return storeInventory; } }

	/// <summary>The product list of products.json (entries ending in "*" price any added SKU with that prefix).</summary>
	public static List<GoogleProductTemplate> Products
	{
		get { return productList ?? (productList = ReadProducts()); }
	}
	#endregion

	#region Methods
	static AndroidInAppPurchaseManager()
	{
		// The scene's subscribers die with Engine.Reset; so do their subscriptions.
		Engine.ResetHooks.Add(() => ActionBillingSetupFinished = ActionRetrieveProducsFinished = ActionProductPurchased = ActionProductConsumed = null);
	}

	public void addProduct(string sku)
	{
		if (!addedSkus.Contains(sku))
		{
			addedSkus.Add(sku);
		}
	}

	public void loadStore()
	{
		StartCoroutine(Answer(() =>
		{
			Raise(ActionBillingSetupFinished, new BillingResult(BillingResult.OK, "Billing set up"));
		}));
	}

	/// <summary>Fills the inventory with the details of the known products and the account's purchases.</summary>
	public void retrieveProducDetails()
	{
		StartCoroutine(Answer(() =>
		{
			storeInventory.products.Clear();
			IEnumerable<string> skus = Products.Where(p => !p.SKU.EndsWith(WILDCARD)).Select(p => p.SKU).Union(addedSkus);
			foreach (string sku in skus)
			{
				GoogleProductTemplate product = FindProduct(sku);
				if (product != null)
				{
					storeInventory.products.Add(product);
				}
			}
			storeInventory.purchases.Clear();
			storeInventory.purchases.AddRange(owned);
			Raise(ActionRetrieveProducsFinished, new BillingResult(BillingResult.OK, "Products retrieved"));
		}));
	}

	public void purchase(string sku)
	{
		StartCoroutine(Answer(() =>
		{
			BillingResult result;
			if (owned.Any(p => p.SKU == sku))
			{
				result = new BillingResult(BillingResult.ITEM_ALREADY_OWNED, "Item already owned", new GooglePurchaseTemplate(sku));
			}
			else if (FindProduct(sku) == null)
			{
				result = new BillingResult(BillingResult.ITEM_UNAVAILABLE, "Item unavailable", new GooglePurchaseTemplate(sku));
			}
			else if (!succeedingSkus.Remove(sku))
			{
				result = new BillingResult(BillingResult.USER_CANCELED, "User cancelled: no payment", new GooglePurchaseTemplate(sku));
			}
			else
			{
				GooglePurchaseTemplate bought = NewPurchase(sku);
				storeInventory.purchases.Add(bought);
				result = new BillingResult(BillingResult.OK, "Purchased", bought);
			}
			Raise(ActionProductPurchased, result);
		}));
	}

	public void consume(string sku)
	{
		StartCoroutine(Answer(() =>
		{
			GooglePurchaseTemplate bought = owned.FirstOrDefault(p => p.SKU == sku);
			BillingResult result;
			if (bought == null)
			{
				result = new BillingResult(BillingResult.ITEM_NOT_OWNED, "Item not owned", new GooglePurchaseTemplate(sku));
			}
			else
			{
				owned.Remove(bought);
				storeInventory.purchases.RemoveAll(p => p.SKU == sku);
				result = new BillingResult(BillingResult.OK, "Consumed", bought);
			}
			Raise(ActionProductConsumed, result);
		}));
	}

	private static void Raise(Action<BillingResult> action, BillingResult result)
	{
		if (action != null)
		{
			action(result);
		}
	}

	private IEnumerator Answer(Action answer)
	{
		yield return null;
		answer();
	}

	/// <summary>The product's own entry, else a "*" entry whose prefix matches a SKU the game added.</summary>
	private GoogleProductTemplate FindProduct(string sku)
	{
		GoogleProductTemplate product = Products.FirstOrDefault(p => p.SKU == sku);
		if (product == null && addedSkus.Contains(sku))
		{
			GoogleProductTemplate pattern = Products.FirstOrDefault(p => p.SKU.EndsWith(WILDCARD) && sku.StartsWith(p.SKU.Substring(0, p.SKU.Length - 1)));
			if (pattern != null)
			{
				product = new GoogleProductTemplate { SKU = sku, title = pattern.title, description = pattern.description, price = pattern.price };
			}
		}
		return product;
	}

	private static GooglePurchaseTemplate NewPurchase(string sku)
	{
		GooglePurchaseTemplate bought = new GooglePurchaseTemplate(sku);
		bought.state = GooglePurchaseState.PURCHASED;
		owned.Add(bought);
		return bought;
	}

	private static List<GoogleProductTemplate> ReadProducts()
	{
		string json = null;
		using (Stream stream = typeof(AndroidInAppPurchaseManager).Assembly.GetManifestResourceStream("AndroidNative.products.json"))
		{
			if (stream != null)
			{
				json = new StreamReader(stream).ReadToEnd();
			}
		}
		string path = Path.Combine(AppContext.BaseDirectory, "AndroidNative", "products.json");
		if (json == null && File.Exists(path))
		{
			json = File.ReadAllText(path);
		}
		if (json == null)
		{
			Debug.LogError("AndroidInAppPurchaseManager: products.json not found");
			return new List<GoogleProductTemplate>();
		}
		return JsonSerializer.Deserialize<List<GoogleProductTemplate>>(json, new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip });
	}

	/// <summary>Test-only: the next purchase of this SKU succeeds (paid) instead of answering unpaid.</summary>
	public static void TestSetNextPurchaseSucceeds(string sku)
	{
		succeedingSkus.Add(sku);
	}

	/// <summary>Test-only: the account owns this SKU, as if bought earlier (restore purchases lists it).</summary>
	public static GooglePurchaseTemplate TestAddPurchase(string sku)
	{
		return NewPurchase(sku);
	}

	/// <summary>Test-only: forgets the account's purchases and pending successes.</summary>
	public static void TestClear()
	{
		owned.Clear();
		succeedingSkus.Clear();
	}
	#endregion
}

/// <summary>The client's view of the store: product details and purchases as last retrieved.</summary>
public class AndroidInventory
{
	public readonly List<GoogleProductTemplate> products = new List<GoogleProductTemplate>();
	public readonly List<GooglePurchaseTemplate> purchases = new List<GooglePurchaseTemplate>();

	public GoogleProductTemplate GetProductDetails(string sku)
	{
		return products.FirstOrDefault(p => p.SKU == sku);
	}
}

public class GoogleProductTemplate
{
	public string SKU;
	public string title;
	public string description;
	public string price;
}

public enum GooglePurchaseState
{
	PURCHASED,
	CANCELED,
	REFUNDED
}

public class GooglePurchaseTemplate
{
	public string SKU;
	public GooglePurchaseState state = GooglePurchaseState.CANCELED;

	public GooglePurchaseTemplate(string sku)
	{
		SKU = sku;
	}
}

/// <summary>A billing answer: Google Play's response code (0 is OK), a message and the purchase concerned.</summary>
public class BillingResult
{
	public const int OK = 0;
	public const int USER_CANCELED = 1;
	public const int ITEM_UNAVAILABLE = 4;
	public const int ITEM_ALREADY_OWNED = 7;
	public const int ITEM_NOT_OWNED = 8;

	public readonly int response;
	public readonly string message;
	public readonly GooglePurchaseTemplate purchase;

	public BillingResult(int response, string message, GooglePurchaseTemplate purchase = null)
	{
		this.response = response;
		this.message = message;
		this.purchase = purchase;
	}

	public bool isSuccess { get { return response == OK; } }

	public override string ToString()
	{
		return "BillingResult(" + response + ", " + message + (purchase != null ? ", " + purchase.SKU : string.Empty) + ")";
	}
}
