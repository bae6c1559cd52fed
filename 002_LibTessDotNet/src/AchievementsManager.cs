/*
 * Keeps local trophy progress in step with game events and with Google Play achievements. Awake
 * indexes the inspector-set achievements by type, restores saved points and claim flags from
 * UserData, and subscribes four handlers to game events. Each handler advances its trophies
 * through UpdateAchievement, which saves progress and queues newly completed trophies for a
 * coroutine that shows them one at a time. Each handler then asks for a background sync, which
 * goes ahead only if the player has connected to Google Play before. The sync connects if needed,
 * loads the remote achievements and reconciles both sides in OnAchievementsLoaded, and a single
 * pending-callback field carries the result back to the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class AchievementsManager : IWSingletonMonoBehaviour<AchievementsManager>
{
    /// <summary>
    /// The trophy set configured in the inspector; each Type must be unique, because Awake adds
    /// them to a dictionary, which throws on a duplicate key.
    /// </summary>
    [SerializeField]
    private List<Achievement> achievements;

    public List<Achievement> Achievements { get { return achievements; } }

    /// <summary>
    /// Seconds each completion window stays up before the next queued trophy is shown.
    /// </summary>
    private const float DELAY_BETWEEN_SHOWING_COMPLETED_ACHIEVEMENTS_SECONDS = 5;

    /// <summary>
    /// Raised with no arguments by ClaimAchievement after the trophy is marked claimed.
    /// </summary>
    public event Action achievementClaimedEvent;

    /// <summary>
    /// Lookup by type, built in Awake from achievements; a type absent from the list makes
    /// GetAchievementByType throw KeyNotFoundException.
    /// </summary>
    private Dictionary<AchievementType, Achievement> cachedAchievements;

    /// <summary>
    /// Display queue for trophies completed during play; the entry being shown stays at index 0
    /// until its delay ends, so a non-empty list means the display coroutine is still running.
    /// </summary>
    private List<Achievement> instantlyCompletedAchievements = new List<Achievement>();

    /// <summary>
    /// Translates Google Play achievement ids into local types for OnAchievementsLoaded, where a
    /// remote id missing from this table throws KeyNotFoundException.
    /// </summary>
    private Dictionary<string, AchievementType> GPAchievementIdToAchievementType = new Dictionary<string, AchievementType>
    {
        {"<ACHIEVEMENT_ID_PUZZLE4>", AchievementType.trophy_puzzle4 },
        {"<ACHIEVEMENT_ID_PUZZLE9>", AchievementType.trophy_puzzle9 },
        {"<ACHIEVEMENT_ID_PUZZLE16>", AchievementType.trophy_puzzle16 },
        {"<ACHIEVEMENT_ID_PUZZLE25>", AchievementType.trophy_puzzle25 },
        {"<ACHIEVEMENT_ID_PUZZLE36>", AchievementType.trophy_puzzle36 },
        {"<ACHIEVEMENT_ID_PUZZLE49>", AchievementType.trophy_puzzle49 },
        {"<ACHIEVEMENT_ID_PUZZLE64>", AchievementType.trophy_puzzle64 },
        {"<ACHIEVEMENT_ID_PUZZLE81>", AchievementType.trophy_puzzle81 },
        {"<ACHIEVEMENT_ID_PUZZLE100>", AchievementType.trophy_puzzle100 },
        {"<ACHIEVEMENT_ID_PUZZLE121>", AchievementType.trophy_puzzle121 },
        {"<ACHIEVEMENT_ID_PUZZLE144>", AchievementType.trophy_puzzle144 },
        {"<ACHIEVEMENT_ID_PUZZLE169>", AchievementType.trophy_puzzle169 },
        {"<ACHIEVEMENT_ID_PUZZLE196>", AchievementType.trophy_puzzle196 },
        {"<ACHIEVEMENT_ID_PUZZLE225>", AchievementType.trophy_puzzle225 },
        {"<ACHIEVEMENT_ID_PUZZLE256>", AchievementType.trophy_puzzle256 },
        {"<ACHIEVEMENT_ID_PUZZLE289>", AchievementType.trophy_puzzle289 },
        {"<ACHIEVEMENT_ID_PUZZLE324>", AchievementType.trophy_puzzle324 },
        {"<ACHIEVEMENT_ID_PUZZLE361>", AchievementType.trophy_puzzle361 },
        {"<ACHIEVEMENT_ID_PUZZLE400>", AchievementType.trophy_puzzle400 },
        {"<ACHIEVEMENT_ID_PUZZLE4_R>", AchievementType.trophy_puzzle4_r },
        {"<ACHIEVEMENT_ID_PUZZLE9_R>", AchievementType.trophy_puzzle9_r },
        {"<ACHIEVEMENT_ID_PUZZLE16_R>", AchievementType.trophy_puzzle16_r },
        {"<ACHIEVEMENT_ID_PUZZLE25_R>", AchievementType.trophy_puzzle25_r },
        {"<ACHIEVEMENT_ID_PUZZLE36_R>", AchievementType.trophy_puzzle36_r },
        {"<ACHIEVEMENT_ID_PUZZLE49_R>", AchievementType.trophy_puzzle49_r },
        {"<ACHIEVEMENT_ID_PUZZLE64_R>", AchievementType.trophy_puzzle64_r },
        {"<ACHIEVEMENT_ID_PUZZLE81_R>", AchievementType.trophy_puzzle81_r },
        {"<ACHIEVEMENT_ID_PUZZLE100_R>", AchievementType.trophy_puzzle100_r },
        {"<ACHIEVEMENT_ID_PUZZLE121_R>", AchievementType.trophy_puzzle121_r },
        {"<ACHIEVEMENT_ID_PUZZLE144_R>", AchievementType.trophy_puzzle144_r },
        {"<ACHIEVEMENT_ID_PUZZLE169_R>", AchievementType.trophy_puzzle169_r },
        {"<ACHIEVEMENT_ID_PUZZLE196_R>", AchievementType.trophy_puzzle196_r },
        {"<ACHIEVEMENT_ID_PUZZLE225_R>", AchievementType.trophy_puzzle225_r },
        {"<ACHIEVEMENT_ID_PUZZLE256_R>", AchievementType.trophy_puzzle256_r },
        {"<ACHIEVEMENT_ID_PUZZLE289_R>", AchievementType.trophy_puzzle289_r },
        {"<ACHIEVEMENT_ID_PUZZLE324_R>", AchievementType.trophy_puzzle324_r },
        {"<ACHIEVEMENT_ID_PUZZLE361_R>", AchievementType.trophy_puzzle361_r },
        {"<ACHIEVEMENT_ID_PUZZLE400_R>", AchievementType.trophy_puzzle400_r },
        {"<ACHIEVEMENT_ID_PHOTO>", AchievementType.trophy_photo },
        {"<ACHIEVEMENT_ID_SOLVE10>", AchievementType.trophy_solve10 },
        {"<ACHIEVEMENT_ID_SOLVE50>", AchievementType.trophy_solve50 },
        {"<ACHIEVEMENT_ID_SOLVE100>", AchievementType.trophy_solve100 },
        {"<ACHIEVEMENT_ID_SOLVE500>", AchievementType.trophy_solve500 },
        {"<ACHIEVEMENT_ID_SOLVE1000>", AchievementType.trophy_solve1000 },
        {"<ACHIEVEMENT_ID_ONLINE_WIN>", AchievementType.trophy_online_win },
        {"<ACHIEVEMENT_ID_ONLINE_WIN3>", AchievementType.trophy_online_win3 },
        {"<ACHIEVEMENT_ID_ONLINE_WIN5>", AchievementType.trophy_online_win5 },
        {"<ACHIEVEMENT_ID_ONLINE_WIN10>", AchievementType.trophy_online_win10 },
        {"<ACHIEVEMENT_ID_BONUS>", AchievementType.trophy_bonus },
        {"<ACHIEVEMENT_ID_SCORE1000>", AchievementType.trophy_score1000 },
        {"<ACHIEVEMENT_ID_SCORE5000>", AchievementType.trophy_score5000 },
        {"<ACHIEVEMENT_ID_SCORE10000>", AchievementType.trophy_score10000 },
        {"<ACHIEVEMENT_ID_SCORE100000>", AchievementType.trophy_score100000 },
        {"<ACHIEVEMENT_ID_SCORE1000000>", AchievementType.trophy_score1000000 },
    };

    /// <summary>
    /// Callback for the pending sync; SyncAchievementsWithGooglePlus sets it, and it is cleared
    /// just before it is called with the result.
    /// </summary>
    private Action<bool> afterSyncAction;

    private void Awake()
    {
        base.Awake();
        IWSingletonMonoBehaviourAuto<GameEventsManager>.Instance.AddActionToEvent(GameEventType.PuzzleCompleted, PuzzleCompletedHandler);
        IWSingletonMonoBehaviourAuto<GameEventsManager>.Instance.AddActionToEvent(GameEventType.BonusUsedInOnlineGame, BonusUsedHandler);
        IWSingletonMonoBehaviourAuto<GameEventsManager>.Instance.AddActionToEvent(GameEventType.ExpierenceChanged, ExperienceChangedHandler);
        IWSingletonMonoBehaviourAuto<GameEventsManager>.Instance.AddActionToEvent(GameEventType.OnlineGameCompleted, OnlineGameCompletedHandler);

        cachedAchievements = new Dictionary<AchievementType, Achievement>();
        foreach (Achievement achievement in achievements)
        {
            cachedAchievements.Add(achievement.Type, achievement);
        }

        // The list and the dictionary hold the same Achievement objects, so restoring saved state
        // through the list also updates the lookup.
        foreach (Achievement achievement in achievements)
        {
            achievement.CurrentPoints = IWSingletonMonoBehaviourAuto<UserData>.Instance.AchievementPoints[achievement.Type];
            achievement.Claimed = IWSingletonMonoBehaviourAuto<UserData>.Instance.AchievementClaimed[achievement.Type];
        }
    }

    private void PuzzleCompletedHandler(Dictionary<string, object> parameters)
    {
        // Builds the enum name from the tile count: "trophy_puzzle4" without "4" gives
        // "trophy_puzzle", and a tilesCount of 16 makes it "trophy_puzzle16".
        string achievClass = AchievementType.trophy_puzzle4.ToString().Replace("4", string.Empty);
        achievClass = achievClass + parameters["tilesCount"].ToString();

        // Enum.Parse throws ArgumentException if no trophy has that name, e.g. for a tile count
        // with no matching trophy.
        AchievementType achievType = (AchievementType)Enum.Parse(typeof(AchievementType), achievClass);

        UpdateAchievement(achievType);

        bool rotationEnabled = (bool)parameters["rotationEnabled"];

        if (rotationEnabled)
        {
            // A rotated puzzle also advances the rotated variant, e.g. "trophy_puzzle16_r", so it
            // counts toward both trophies.
            achievClass += "_r";
            achievType = (AchievementType)Enum.Parse(typeof(AchievementType), achievClass);

            UpdateAchievement(achievType);
        }

        bool userPhotoUsed = (bool)parameters["userPhoto"];

        if (userPhotoUsed)
        {
            UpdateAchievement(AchievementType.trophy_photo);
        }

        // Every completed puzzle adds one point to each solve trophy, so all five advance together
        // and each completes at its own target.
        UpdateAchievement(AchievementType.trophy_solve10);
        UpdateAchievement(AchievementType.trophy_solve50);
        UpdateAchievement(AchievementType.trophy_solve100);
        UpdateAchievement(AchievementType.trophy_solve500);
        UpdateAchievement(AchievementType.trophy_solve1000);

        // false means no login prompt from gameplay; the sync runs only if the player has
        // connected to Google Play before.
        SyncAchievementsWithGooglePlus(false);
    }

    private void BonusUsedHandler(Dictionary<string, object> parameters)
    {
        UpdateAchievement(AchievementType.trophy_bonus);

        SyncAchievementsWithGooglePlus(false);
    }

    private void ExperienceChangedHandler(Dictionary<string, object> parameters)
    {
        // Experience is passed as an absolute total, so each score trophy's points become the
        // current experience instead of growing by one.
        UpdateAchievement(AchievementType.trophy_score1000, (int)parameters["exp"]);
        UpdateAchievement(AchievementType.trophy_score5000, (int)parameters["exp"]);
        UpdateAchievement(AchievementType.trophy_score10000, (int)parameters["exp"]);
        UpdateAchievement(AchievementType.trophy_score100000, (int)parameters["exp"]);
        UpdateAchievement(AchievementType.trophy_score1000000, (int)parameters["exp"]);

        SyncAchievementsWithGooglePlus(false);
    }

    private void OnlineGameCompletedHandler(Dictionary<string, object> parameters)
    {
        // The current streak is written into each win trophy; with a streak of 2,
        // trophy_online_win3 holds 2 points, and a broken streak lowers the points of trophies not
        // yet completed.
        int onlineWinsInRow = IWSingletonMonoBehaviourAuto<UserData>.Instance.OnlineWinsInRow;
        UpdateAchievement(AchievementType.trophy_online_win, onlineWinsInRow);
        UpdateAchievement(AchievementType.trophy_online_win3, onlineWinsInRow);
        UpdateAchievement(AchievementType.trophy_online_win5, onlineWinsInRow);
        UpdateAchievement(AchievementType.trophy_online_win10, onlineWinsInRow);

        SyncAchievementsWithGooglePlus(false);
    }

    /// <summary>
    /// Without newCurrentPoints the trophy gains one point, and with it the points are overwritten;
    /// progress is saved through UserData, and a trophy that reaches completion here is queued for
    /// display.
    /// </summary>
    private void UpdateAchievement(AchievementType type, int? newCurrentPoints = null)
    {
        Achievement achievement = GetAchievementByType(type);

        // Completed trophies are left unchanged, so they are never queued or shown a second time.
        if (!achievement.IsCompleted)
        {
            if (!newCurrentPoints.HasValue)
            {
                achievement.CurrentPoints++;
            }
            else
            {
                achievement.CurrentPoints = newCurrentPoints.Value;
            }

            IWSingletonMonoBehaviourAuto<UserData>.Instance.UpdateAchievements();

            // Checked after the change, so only the step that completes the trophy refreshes the
            // menu and queues it.
            if (achievement.IsCompleted)
            {
                IWSingletonMonoBehaviour<UIManager>.Instance.UpdateDataOnWindow(WindowType.MainMenuPanel);

                // The coroutine starts only when the queue is empty, because a running coroutine
                // drains whatever is added later.
                if (instantlyCompletedAchievements.Count == 0)
                {
                    StartCoroutine(ShowInstantlyCompletedAchievements());
                }

                instantlyCompletedAchievements.Add(achievement);
            }
        }
    }

    /// <summary>
    /// Marks the trophy claimed, which makes its RewardPoints count in GetAchievementPoints once it
    /// is completed, and notifies listeners.
    /// </summary>
    public void ClaimAchievement(Achievement achievement)
    {
        achievement.Claimed = true;

        if (achievementClaimedEvent != null)
        {
            achievementClaimedEvent();
        }
    }

    private IEnumerator ShowInstantlyCompletedAchievements()
    {
        // Waits one frame, so trophies completed by the same event join the queue before the first
        // window is shown.
        yield return null;

        while (instantlyCompletedAchievements.Count > 0)
        {
            Achievement achievement = instantlyCompletedAchievements[0];

            IWSingletonMonoBehaviour<AudioManager>.Instance.PlaySound("trophie_earned");
            IWSingletonMonoBehaviour<UIManager>.Instance.ShowWindow(WindowType.GetAchievePanel, new Dictionary<string, object>()
                {{"achieveText",IWSingletonMonoBehaviourAuto<LocalizationManager>.Instance.GetLocalizedString("lbl_trophy")  + ":" + IWSingletonMonoBehaviourAuto<LocalizationManager>.Instance.GetLocalizedString(achievement.Type.ToString())}});

            yield return new WaitForSeconds(DELAY_BETWEEN_SHOWING_COMPLETED_ACHIEVEMENTS_SECONDS);

            // The entry is removed only after its delay, which keeps Count above zero while it is
            // on screen.
            instantlyCompletedAchievements.Remove(achievement);
        }
    }

    public Achievement GetAchievementByType(AchievementType type)
    {
        return cachedAchievements[type];
    }

    /// <summary>
    /// Sums RewardPoints over trophies that are both completed and claimed; returns 0 if there are
    /// none.
    /// </summary>
    public int GetAchievementPoints()
    {
        int result = 0;

        foreach (Achievement achievement in achievements)
        {
            if (achievement.IsCompleted && achievement.Claimed)
            {
                result += achievement.RewardPoints;
            }
        }

        return result;
    }

    public void SyncAchievementsWithGooglePlus(bool showLoginPrompt, Action<bool> afterSyncAction = null)
    {
        // The callback is kept in a field; a sync started without one while another is pending
        // keeps the earlier callback.
        if (afterSyncAction != null)
        {
            this.afterSyncAction = afterSyncAction;
        }

        // The sync proceeds for a player who connected before, or when the caller allows a login
        // prompt.
        if (IWSingletonMonoBehaviourAuto<UserData>.Instance.ConnectedToGooglePlay || showLoginPrompt)
        {
            Debug.Log("Going to sync");
            SyncAchievements();
        }
        else
        {
            Debug.Log("Sync aborted: we never logged to gp");
            // Reports false only to a callback passed in this call.
            if (afterSyncAction != null)
            {
                afterSyncAction(false);
            }
        }
    }

    private void SyncAchievements()
    {
        // An existing connection loads at once; otherwise a connect is started, and the check
        // waits until it settles.
        if (GooglePlayConnection.state == GPConnectionState.STATE_CONNECTED)
        {
            Debug.Log("Connected now so call load achievements now");
            CallLoadAchievements();
        }
        else
        {
            GooglePlayConnection.instance.connect();
            StartCoroutine(DoOnConnectingFinished(() =>
            {
                if (GooglePlayConnection.state == GPConnectionState.STATE_CONNECTED)
                {
                    // Recording the connection lets later gameplay syncs, which pass false, go
                    // ahead without a prompt.
                    IWSingletonMonoBehaviourAuto<UserData>.Instance.ConnectedToGooglePlay = true;
                    CallLoadAchievements();
                }
                else
                {
                    // The callback is taken from the field, so a later sync never calls it again.
                    Action<bool> action = afterSyncAction;
                    afterSyncAction = null;
                    if (action != null)
                    {
                        action(false);
                    }
                    Debug.Log("Cant sync achievements because connection failed");
                }
            }));
        }
    }

    private IEnumerator DoOnConnectingFinished(Action doAct)
    {
        // Polls once per frame; if the state is not connecting at the first check, doAct runs
        // right away in the same frame.
        while (GooglePlayConnection.state == GPConnectionState.STATE_CONNECTING)
        {
            yield return null;
        }

        doAct();
    }

    private void CallLoadAchievements()
    {
        // The handler is removed again in OnAchievementsLoaded, and first here, so two loads
        // pending at once subscribe it only once.
        GooglePlayManager.ActionAchievementsLoaded -= OnAchievementsLoaded;
        GooglePlayManager.ActionAchievementsLoaded += OnAchievementsLoaded;
        Debug.Log("Going to call loadAchivements");
        GooglePlayManager.instance.loadAchievements();
        Debug.Log("loadAchivements called");
    }

    private void OnAchievementsLoaded(GooglePlayResult result)
    {
        // Unsubscribes on every load, so a later result reaches this handler only after
        // CallLoadAchievements subscribes it again.
        GooglePlayManager.ActionAchievementsLoaded -= OnAchievementsLoaded;
        if (result.isSuccess)
        {
            foreach (GPAchievement gpAchievement in GooglePlayManager.instance.achievements.Values)
            {
                AchievementType achievementType = GPAchievementIdToAchievementType[gpAchievement.id];
                Achievement achievement = GetAchievementByType(achievementType);

                if (gpAchievement.state == GPAchievementState.STATE_UNLOCKED && achievement.IsCompleted)
                {
                    //do nothing
                }
                else if (gpAchievement.state == GPAchievementState.STATE_UNLOCKED && !achievement.IsCompleted)
                {
                    // Unlocked remotely but not completed locally: local progress is set to the
                    // target and the trophy is marked claimed.
                    achievement.CurrentPoints = achievement.TargetPoints;
                    achievement.Claimed = true;
                }
                else if (gpAchievement.type == GPAchievementType.TYPE_STANDARD)
                {
                    // A standard (non-step) achievement that is not unlocked remotely gets
                    // unlocked only when the local trophy is completed; otherwise nothing changes.
                    if (gpAchievement.state != GPAchievementState.STATE_UNLOCKED && achievement.IsCompleted)
                    {
                        GooglePlayManager.instance.UnlockAchievementById(gpAchievement.id);
                    }
                }
                else if (gpAchievement.state != GPAchievementState.STATE_UNLOCKED && achievement.IsCompleted)
                {
                    // Completes an incremental achievement by adding the steps it lacks, e.g.
                    // totalSteps 50 and currentSteps 30 give an increment of 20.
                    GooglePlayManager.instance.IncrementAchievementById(gpAchievement.id, gpAchievement.totalSteps - gpAchievement.currentSteps);
                }
                else if (gpAchievement.currentSteps > achievement.CurrentPoints)
                {
                    // Remote progress ahead of local is adopted, e.g. 7 remote steps against 5
                    // local points sets local to 7.
                    achievement.CurrentPoints = gpAchievement.currentSteps;
                }
                else if (gpAchievement.currentSteps < achievement.CurrentPoints)
                {
                    // Local progress ahead of remote is pushed as the difference, e.g. 8 local
                    // points against 3 remote steps increments by 5.
                    GooglePlayManager.instance.IncrementAchievementById(gpAchievement.id, achievement.CurrentPoints - gpAchievement.currentSteps);
                }
            }
        }
        else
        {
            Debug.Log("Cant get achievements, error :" + result.message);
        }

        // Reports the load result even if some trophies were only partly reconciled, taking the
        // callback from the field so that a later sync never calls it again.
        Action<bool> action = afterSyncAction;
        afterSyncAction = null;
        if (action != null)
        {
            action(result.isSuccess);
        }
    }
}
