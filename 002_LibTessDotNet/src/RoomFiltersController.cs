/*
 * Singleton holding room-list filter settings as public fields: bet, time and chunk-count ranges,
 * plus flag pairs for rotation and bonuses.
 */
using UnityEngine;

public class RoomFiltersController : IWSingletonScriptable<RoomFiltersController> {

    private const int DEFAULT_MIN_BET = 100;
    private const int DEFAULT_MAX_BET = 1000;

    private const int DEFAULT_MIN_TIME = 1;
    private const int DEFAULT_MAX_TIME = 3;

    private const bool DEFAULT_SHOW_WITH_ROTATION = true;
    private const bool DEFAULT_SHOW_NO_ROTATION = true;

    private const bool DEFAULT_SHOW_WITH_BONUSES = true;
    private const bool DEFAULT_SHOW_NO_BONUSES = true;

    public int minBet = DEFAULT_MIN_BET;
    public int maxBet = DEFAULT_MAX_BET;

    public int minTime = DEFAULT_MIN_TIME;
    public int maxTime = DEFAULT_MAX_TIME;

    /// <summary>
    /// Unlike the other fields, the chunk range defaults are literals with no named constants.
    /// </summary>
    public int minChunksCount = 25;
    public int maxChunksCount = 49;

    /// <summary>
    /// Each flag pair starts with both values true.
    /// </summary>
    public bool showWithRotation = DEFAULT_SHOW_WITH_ROTATION;
    public bool showNoRotation = DEFAULT_SHOW_NO_ROTATION;

    public bool showWithBonuses = DEFAULT_SHOW_WITH_BONUSES;
    public bool showNoBonuses = DEFAULT_SHOW_NO_BONUSES;
}
