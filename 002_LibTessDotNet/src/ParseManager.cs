/*
 * Keeps the signed-in Parse user's record in step with local game state. The constants name the
 * record's columns. Start subscribes to achievement-claim and experience-change events, so the
 * score column is recomputed whenever either changes, then stamps the last activity time.
 * UpdateParameter and UpdateParameters write onto ParseUser.CurrentUser and start a save; with no
 * signed-in user they do nothing. PurchasesManager uses UpdateParameters to record several
 * purchase fields in one save.
 */
using UnityEngine;
using System.Collections.Generic;
using Parse;

public class ParseManager : IWSingletonMonoBehaviour<ParseManager>
{
    public const string SCORE_PARAMETER_NAME = "score";
    public const string LAST_ACTIVITY_DATE_PARAMETER_NAME = "lastActivityDate";
    public const string NICKNAME_PARAMETER_NAME = "nickname";
    public const string GOOGLE_PLAY_ID_PARAMETER_NAME = "googlePlayId";
    public const string CHIPS_PARAMETER_NAME = "chips";
    public const string COINS_PARAMETER_NAME = "coins";
    public const string GAMES_COUNT_PARAMETER_NAME = "gamesCount";
    public const string WINS_COUNT_PARAMETER_NAME = "winsCount";
    public const string EXP_PARAMETER_NAME = "experience";
    public const string LAST_COINS_PURCHASE_DATE_PARAMETER_NAME = "lastCoinsPurchaseDate";
    public const string LAST_COINS_PURCHASE_COUNT_PARAMETER_NAME = "lastCoinsPurchaseCount";
    public const string LAST_CHIPS_PURCHASE_DATE_PARAMETER_NAME = "lastChipsPurchaseDate";
    public const string LAST_CHIPS_PURCHASE_COUNT_PARAMETER_NAME = "lastChipsPurchaseCount";

    // Use this for initialization
    void Start()
    {
        // Both handlers push the same sum, for example 40 achievement points plus 260 experience
        // stores a score of 300.
        AchievementsManager.Instance.achievementClaimedEvent += () => {
            UpdateParameter(SCORE_PARAMETER_NAME, AchievementsManager.Instance.GetAchievementPoints() + UserData.Instance.ExperienceAmount);
        };
        UserData.Instance.expChangedEvent += () => {
            UpdateParameter(SCORE_PARAMETER_NAME, AchievementsManager.Instance.GetAchievementPoints() + UserData.Instance.ExperienceAmount);
        };

        // Stored as a string from local time in the current culture's format, not as a Parse date
        // value.
        UpdateParameter(LAST_ACTIVITY_DATE_PARAMETER_NAME, System.DateTime.Now.ToString());
    }

    public void UpdateParameter(string key, object value)
    {
        if(ParseUser.CurrentUser != null)
        {
            ParseUser.CurrentUser[key] = value;
            // The save is started but not awaited, so this returns before the server holds the
            // value.
            ParseUser.CurrentUser.SaveAsync();
        }
    }

    public void UpdateParameters(Dictionary<string, object> parameters)
    {
        if(ParseUser.CurrentUser != null)
        {
            // Each pair overwrites any existing value under that key, and a single save follows so
            // all keys are sent together.
            foreach(var pair in parameters)
            {
                ParseUser.CurrentUser[pair.Key] = pair.Value;
            }

            ParseUser.CurrentUser.SaveAsync();
        }
    }
}
