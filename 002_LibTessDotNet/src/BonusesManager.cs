/*
 * Holds one bonus object per BonusType and activates, deactivates and queries them by type. Online
 * activation needs all of these: a started game, an idle bonus, enough coins and a room that
 * allows bonuses. The price is then charged before the bonus runs. Each price starts at its
 * constructor value and is replaced by values from a Parse query. That query runs at start and
 * again each time the room window is shown, until all four priced bonuses are read. Cooldown time
 * left comes from each bonus's UseTime and Cooldown.
 */
using System.Collections.Generic;
using System.Linq;
using Parse;
using System.Collections;
using System;
using UnityEngine;

public class BonusesManager : IWSingletonMonoBehaviour<BonusesManager>
{

    /// <summary>
    /// These are the values of the Bonus field in the OnlineBonusesCosts rows. Arrange has no key,
    /// so its price stays at its constructor value.
    /// </summary>
    private const string SHOW_PICTURE_PARSE_KEY = "Picture";
    private const string SHOW_BORDER_PARSE_KEY = "Border";
    private const string TILE_4_PARSE_KEY = "Tile4";
    private const string TILE_8_PARSE_KEY = "Tile8";

    /// <summary>
    /// Field names in each cost row: the price, and the bonus name that rows are indexed by.
    /// </summary>
    private const string COINS_COSTS_PARSE_KEY = "Cost";
    private const string BONUS_NAME_PARSE_KEY = "Bonus";

    /// <summary>
    /// Set in Awake. Methods that index it directly, rather than checking ContainsKey first, throw
    /// KeyNotFoundException for a type not listed there.
    /// </summary>
    private Dictionary<BonusType, Bonus> bonuses;

    /// <summary>
    /// pricesFromParseGot stops further fetches once all four prices are read.
    /// gettingPricesFromParseNow stops a second query from starting while one is pending.
    /// </summary>
    private bool pricesFromParseGot = false;
    private bool gettingPricesFromParseNow = false;

    private void Awake()
    {
        base.Awake();
        // TilesBonus takes stacking count, cooldown and price. For example, Tile8 stacks 8 tiles,
        // has a cooldown of 60 and starts at 40 coins.
        bonuses = new Dictionary<BonusType, Bonus>()
        {
            { BonusType.Arrange, new ArrangeBonus() },
            { BonusType.ShowBorder, new BorderBonus() },
            { BonusType.ShowPicture, new ImageBonus() },
            { BonusType.Tile4, new TilesBonus(4, 60, 30) },
            { BonusType.Tile8, new TilesBonus(8, 60, 40) },
        };
    }

    void Start() {
        // Попытаться получить из парса актуальные цены на бонусы
        UIRoomWindow.WindowShown += GetPricesFromParse;
        // The handler stays subscribed until a full price set is read, so each showing of the room
        // window retries a failed or partial fetch.
        GetPricesFromParse();

    }

    /// <summary>
    /// Every check must pass. The room's "bonuses" custom property is unboxed as bool, so the room
    /// must carry that key with a bool value.
    /// </summary>
    public bool BonusCanBeActivated (BonusType type) {
        if (!IWSingletonMonoBehaviour<OnlineGameManager>.Instance.GameStarted) {
            return false;
        }

        if (BonusIsActivated(type)) {
            return false;
        }

        // A price equal to the coin count passes; for example, 20 coins buys a 20-coin bonus.
        if (bonuses[type].CoinsPrice > IWSingletonMonoBehaviourAuto<UserData>.Instance.CoinsCount) {
            return false;
        }

        if (!(bool) IWSingletonMonoBehaviourAuto<MultiplayerController>.Instance.CurrentRoom.customProperties["bonuses"])
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Offline activation skips every check and charge. Online activation spends coins and raises
    /// BonusUsedInOnlineGame before the bonus starts.
    /// </summary>
    public void ActivateBonus(BonusType type, bool onlineMode = false)
    {
        if (!bonuses.ContainsKey(type))
        {
            Debug.LogError("No bonus with " + type + " registered");
            return;
        }
        Bonus bonus = bonuses[type];

        if (bonus.Activated)
        {
            Debug.Log(type + " already activated");
            return;
        }

        if (onlineMode)
        {
            // Any failed check in BonusCanBeActivated returns here without charging.
            if (BonusCanBeActivated(type))
            {
                // Хватает коинов и нет такого бонуса 
                IWSingletonMonoBehaviourAuto<UserData>.Instance.CoinsCount -= bonus.CoinsPrice;
                IWSingletonMonoBehaviourAuto<GameEventsManager>.Instance.CallEvent(GameEventType.BonusUsedInOnlineGame, null);
            } else {
                Debug.Log(type + ": not enough coins");
                return;
            }
        }

        bonus.Activate(onlineMode);

    }

    /// <summary>
    /// Logs and returns when the type is unknown or the bonus is not active, so a repeated call has
    /// no further effect.
    /// </summary>
    public void DeactivateBonus(BonusType type)
    {
        if (!bonuses.ContainsKey(type))
        {
            Debug.LogError("No bonus with " + type + " registered");
            return;
        }
        Bonus bonus = bonuses[type];

        if (!bonus.Activated)
        {
            Debug.Log(type + " already deactivated");
            return;
        }

        bonus.Deacivate();
    }

    public bool BonusIsActivated(BonusType type)
    {
        if (!bonuses.ContainsKey(type))
        {
            Debug.LogError("No bonus with " + type + " registered");
            return false;
        }

        return bonuses[type].Activated;
    }

    /// <summary>
    /// Deactivates every active bonus, then stops all coroutines started on this manager. This
    /// includes ArrangeBonus's arranging coroutine, which is started here.
    /// </summary>
    public void DeactivateAllBonuses()
    {
        foreach (Bonus bonus in bonuses.Values)
        {
            if (bonus.Activated)
            {
                bonus.Deacivate();
            }
        }
        StopAllCoroutines();
    }

    /// <summary>
    /// Sets each UseTime exactly Cooldown seconds back, so BonusWillBeReadySeconds sees the full
    /// cooldown as elapsed and returns 0.
    /// </summary>
    public void RemoveAllCooldowns()
    {
        foreach (Bonus bonus in bonuses.Values)
        {
            bonus.UseTime = DateTime.Now.AddSeconds(-bonus.Cooldown);
        }
    }

    /// <summary>
    /// Returns the whole seconds left on the cooldown, or 0 once it has passed. For example,
    /// Cooldown 120 and 45.7 s since use gives 120 - 45 = 75.
    /// </summary>
    public int BonusWillBeReadySeconds(BonusType type)
    {
        int? result = null;
        if ((DateTime.Now - bonuses[type].UseTime).TotalSeconds < bonuses[type].Cooldown)
        {
            result = bonuses[type].Cooldown - (int)(DateTime.Now - bonuses[type].UseTime).TotalSeconds;
        }
        return result ?? 0;

    }

    public int GetPrice(BonusType type)
    {
        return bonuses[type].CoinsPrice;
    }

    /// <summary>
    /// Returns early while a query is pending, after a full price set has been read, or when the
    /// bonus dictionary is empty.
    /// </summary>
    private void GetPricesFromParse()
    {
        if (pricesFromParseGot || gettingPricesFromParseNow)
        {
            Debug.Log("Prices got : " + pricesFromParseGot + "/nGotting price now : " + gettingPricesFromParseNow);
            return;
        }

        if (bonuses == null || bonuses.Count == 0)
        {
            Debug.Log("Bonuses wasnt inited, so prices cant be upgrade");
            return;
        }

        gettingPricesFromParseNow = true;
        ParseObject.GetQuery("OnlineBonusesCosts")
                .FindAsync().ContinueWith(task =>
                {
                    // The query is answered, so a later show may ask again even when this answer
                    // can't be read.
                    gettingPricesFromParseNow = false;
                    if (!(task.IsCanceled || task.IsFaulted))
                    {
                        IEnumerable<ParseObject> data = task.Result;

                        // Each row's Bonus value must be unique, because ToDictionary throws on a
                        // duplicate key.
                        Dictionary<String, ParseObject> bonusCosts = data.ToDictionary(cost => cost[BONUS_NAME_PARSE_KEY].ToString());

                        int coinCost;

                        // Prices are applied in the order ShowPicture, ShowBorder, Tile4, Tile8.
                        // The first missing or non-integer price stops the rest, keeps the prices
                        // already updated and leaves pricesFromParseGot false, so the next showing
                        // of the room window retries.
                        if (!bonusCosts.ContainsKey(SHOW_PICTURE_PARSE_KEY) ||
                            bonusCosts[SHOW_PICTURE_PARSE_KEY] == null ||
                            !Int32.TryParse(bonusCosts[SHOW_PICTURE_PARSE_KEY][COINS_COSTS_PARSE_KEY].ToString(), out coinCost))
                        {
                            Debug.Log("Loading SHOW_PICTURE cost failed");
                            gettingPricesFromParseNow = false;
                            return;
                        }
                        else
                        {
                            bonuses[BonusType.ShowPicture].CoinsPrice = coinCost;
                        }

                        if (!bonusCosts.ContainsKey(SHOW_BORDER_PARSE_KEY) ||
                            bonusCosts[SHOW_BORDER_PARSE_KEY] == null ||
                            !Int32.TryParse(bonusCosts[SHOW_BORDER_PARSE_KEY][COINS_COSTS_PARSE_KEY].ToString(), out coinCost))
                        {
                            Debug.Log("Loading SHOW_BORDER cost failed");
                            gettingPricesFromParseNow = false;
                            return;
                        }
                        else
                        {
                            bonuses[BonusType.ShowBorder].CoinsPrice = coinCost;
                        }

                        if (!bonusCosts.ContainsKey(TILE_4_PARSE_KEY) ||
                           bonusCosts[TILE_4_PARSE_KEY] == null ||
                           !Int32.TryParse(bonusCosts[TILE_4_PARSE_KEY][COINS_COSTS_PARSE_KEY].ToString(), out coinCost))
                        {
                            Debug.Log("Loading TILE_4 cost failed");
                            gettingPricesFromParseNow = false;
                            return;
                        }
                        else
                        {
                            bonuses[BonusType.Tile4].CoinsPrice = coinCost;
                        }

                        if (!bonusCosts.ContainsKey(TILE_8_PARSE_KEY) ||
                           bonusCosts[TILE_8_PARSE_KEY] == null ||
                           !Int32.TryParse(bonusCosts[TILE_8_PARSE_KEY][COINS_COSTS_PARSE_KEY].ToString(), out coinCost))
                        {
                            Debug.Log("Loading TILE_8 cost failed");
                            gettingPricesFromParseNow = false;
                            return;
                        }
                        else
                        {
                            bonuses[BonusType.Tile8].CoinsPrice = coinCost;
                        }

                        Debug.Log("Prices for bonuses from parse got");
                        // Only here, with all four prices set, is the flag raised and the
                        // room-window handler removed.
                        pricesFromParseGot = true;
                        gettingPricesFromParseNow = false;
                        UIRoomWindow.WindowShown -= GetPricesFromParse;
                        return;
                    }
                    // Reached on a canceled or faulted query; the flags are reset so the next
                    // showing of the room window tries again.
                    Debug.Log("Didnt get prices from parse");
                    pricesFromParseGot = false;
                    gettingPricesFromParseNow = false;
                });}
}
