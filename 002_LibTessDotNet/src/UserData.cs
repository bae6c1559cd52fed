/*
 * Holds the player's settings, progress and currency as a singleton component, loading them from
 * PlayerPrefs on Awake and writing them back on pause and destroy. While a Parse user is logged
 * in, chips, coins, experience, games and wins are also pushed through ParseManager, and chips,
 * coins and experience raise change callbacks. InitDataFromParse overwrites the account fields
 * from the current Parse user without those pushes or callbacks, then half a second later starts
 * an achievement sync. Per-type achievement points and claim flags are refreshed from
 * AchievementsManager by UpdateAchievements.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Parse;
using UnityEngine;

public class UserData : IWSingletonMonoBehaviourAuto<UserData>
{
    private int musicVolume;
    private int soundVolume;
    private int backgroundIndex;
    private bool firstLaunch;
    private Dictionary<AchievementType, int> achievementPoints = new Dictionary<AchievementType, int>();
    private int catalogVersion;
    private DateTime checkVersionDate;
    private int lastTilesCountValue;
    private float lastDistortionValue;
    private bool useNotifications;
    private string selectedBackgroundName;
    private bool singleplayBonusTutorialCompleted;
    private bool multiplayerBonusTutorialCompleted;
    private string nickName;
    private string id;
    private int chipsCount;
    private int coinsCount;
    private int expAmount;
    private int winsAmount;
    private int gamesAmount;
    private DateTime gotFreeChipsLastTime;
    private bool showExitConfirm;
    private int onlineWinsInRow;
    private int aiPlayerNameIndex;
    private bool choosePackHintShowed;
    /// <summary>
    /// Plain public delegate fields, unlike expChangedEvent below: assigning with = replaces every
    /// earlier subscriber.
    /// </summary>
    public Action chipsCountChangedEvent;
    public Action coinCountChangedEvent;
    public event Action expChangedEvent;

    public UserData()
    {
    }

    void Awake()
    {
        base.Awake();
        // Load runs after the base Awake, and because it assigns chips, coins, games, wins and
        // experience through their setters, a logged-in Parse user gets those values re-sent on
        // every wake.
        Load(); 
    }

    public bool IsMuteMusic
    {
        get
        {
            // Volume 0 is the mute state; there is no separate flag, so unmuting means setting a
            // nonzero volume.
            return this.musicVolume == 0;
        }
    }

    public int MusicVolume
    {
        get
        {
            return this.musicVolume;
        }
        set
        {
            this.musicVolume = value;
            // Clamps to 0..100, so 130 stores 100 and -5 stores 0; AudioManager is told after
            // clamping and sees the stored value.
            if (this.musicVolume < 0)
                this.musicVolume = 0;
            if (this.musicVolume > 100)
                this.musicVolume = 100;
            AudioManager.Instance.UpdateMusic();
        }
    }

    public bool IsMuteSound
    {
        get
        {
            return this.soundVolume == 0;
        }
    }

    public int SoundVolume
    {
        get
        {
            return this.soundVolume;
        }
        set
        {
            // Same 0..100 clamp as MusicVolume, written with an early return; no audio manager
            // call is made for sound.
            this.soundVolume = value;
            if (this.soundVolume < 0)
                this.soundVolume = 0;
            if (this.soundVolume <= 100)
                return;
            this.soundVolume = 100;
        }
    }

    public bool FirstLaunch
    {
        get
        {
            return this.firstLaunch;
        }
        set
        {
            this.firstLaunch = value;
        }
    }

    public Dictionary<AchievementType, int> AchievementPoints
    {
        get
        {
            return achievementPoints;
        }
    }

    public bool Vip
    {
        get
        {
            // True as soon as at least one bought pack is recorded.
            return BoughtPacksManager.Count() != 0;
        }
    }

    private BoughtPacksManager boughtPacksManager = new BoughtPacksManager();

    public BoughtPacksManager BoughtPacksManager
    {
        get
        {
            return boughtPacksManager;
        }
        set
        {
            boughtPacksManager = value;
        }
    }

    public int CatalogVersion
    {
        get
        {
            return this.catalogVersion;
        }
        set
        {
            catalogVersion = value;
        }
    }

    public DateTime CheckVersionDate
    {
        get
        {
            return this.checkVersionDate;
        }
        set
        {
            checkVersionDate = value;
        }
    }

    public int LastTilesCountValue
    {
        get
        {
            return this.lastTilesCountValue;
        }
        set
        {
            lastTilesCountValue = value;
        }
    }

    public float LastDistortionValue
    {
        get
        {
            return this.lastDistortionValue;
        }
        set
        {
            lastDistortionValue = value;
        }
    }

    public bool UseNotifications
    {
        get
        {
            return this.useNotifications;
        }
        set
        {
            this.useNotifications = value;
        }
    }

    public string SelectedBackgroundName
    {
        get
        {
            return this.selectedBackgroundName;
        }
        set
        {
            this.selectedBackgroundName = value;
        }
    }

    public bool SingleplayBonusTutorialCompleted
    {
        get
        {
            return this.singleplayBonusTutorialCompleted;
        }
        set
        {
            this.singleplayBonusTutorialCompleted = value;
        }
    }

    public string NickName
    {
        get
        {
            return this.nickName;
        }
        set
        {
            nickName = value;
        }
    }

    public string Id
    {
        get
        {
            return this.id;
        }
        set
        {
            id = value;
        }
    }

    public int ChipsCount
    {
        get
        {
            return this.chipsCount;
        }
        set
        {
            // Change is tested before storing, so the callback fires only for a new value, while
            // Parse is updated even when the value is unchanged.
            bool changed = !ChipsCount.Equals(value);
            chipsCount = value;
            if(ParseUser.CurrentUser != null)
                ParseManager.Instance.UpdateParameter("chips", value);
            if (changed && chipsCountChangedEvent != null)
                chipsCountChangedEvent();
        }
    }

    public int CoinsCount
    {
        get
        {
            return this.coinsCount;
        }
        set
        {
            // Same pattern as ChipsCount, under the Parse key coins.
            bool changed = !CoinsCount.Equals(value);
            coinsCount = value;
            if (ParseUser.CurrentUser != null)
                ParseManager.Instance.UpdateParameter("coins", value);
            if(changed && coinCountChangedEvent != null)
                coinCountChangedEvent();
        }
    }

    public int ExperienceAmount
    {
        get
        {
            return this.expAmount;
        }
        set
        {
            expAmount = value;
            if (ParseUser.CurrentUser != null)
                ParseManager.Instance.UpdateParameter("experience", value);
            // Unlike chips and coins, this event fires on every set, including the same value.
            if (expChangedEvent != null)
                expChangedEvent();
        }
    }

    public int GamesAmount
    {
        get
        {
            return this.gamesAmount;
        }
        set
        {
            gamesAmount = value;
            // Parse stores this as gamesCount while PlayerPrefs uses gamesAmount;
            // InitDataFromParse reads the Parse name back.
            if (ParseUser.CurrentUser != null)
                ParseManager.Instance.UpdateParameter("gamesCount", value);
        }
    }

    public int WinsAmount
    {
        get
        {
            return this.winsAmount;
        }
        set
        {
            this.winsAmount = value;
            // Parse key winsCount, PlayerPrefs key winsAmount.
            if (ParseUser.CurrentUser != null)
                ParseManager.Instance.UpdateParameter("winsCount", value);
        }
    }

    public DateTime GotFreeChipsLastTime
    {
        get
        {
            return this.gotFreeChipsLastTime;
        }
        set
        {
            this.gotFreeChipsLastTime = value;
        }
    }

    public bool ShowExitConfirm
    {
        get
        {
            return this.showExitConfirm;
        }
        set
        {
            this.showExitConfirm = value;
        }
    }

    public int OnlineWinsInRow
    {
        get
        {
            return this.onlineWinsInRow;
        }
        set
        {
            onlineWinsInRow = value;
        }
    }

    public int AIPlayerNameIndex
    {
        get
        {
            return aiPlayerNameIndex;
        }
        set
        {
            aiPlayerNameIndex = value;
        }
    }

    public bool ChoosePackHintShowed
    {
        get
        {
            return choosePackHintShowed;
        }
        set
        {
            choosePackHintShowed = value;
        }
    }

    public bool MultiplayerBonusTutorialCompleted
    {
        get
        {
            return multiplayerBonusTutorialCompleted;
        }
        set
        {
            multiplayerBonusTutorialCompleted = value;
        }
    }

    private bool connectedToGooglePlay;

    public bool ConnectedToGooglePlay
    {
        get
        {
            return connectedToGooglePlay;
        }
        set
        {
            connectedToGooglePlay = value;
        }
    }

    private Dictionary<AchievementType, bool> achievementClaimed = new Dictionary<AchievementType, bool>();
    public Dictionary<AchievementType, bool> AchievementClaimed
    {
        get
        {
            return achievementClaimed;
        }
    }

    private void Load()
    {
        // The keys isMuteMusic and isMuteSound hold volumes, 100 by default; fields are set
        // directly, so no clamp and no AudioManager update run here.
        this.musicVolume = PlayerPrefs.GetInt("isMuteMusic", 100);
        this.soundVolume = PlayerPrefs.GetInt("isMuteSound", 100);
        this.backgroundIndex = PlayerPrefs.GetInt("backgroundIndex", 0);
        this.firstLaunch = PlayerPrefs.GetInt("firstLaunch", 1) != 0;
        // Cleared before refilling so Refresh can run Load again without Add throwing on existing
        // keys.
        AchievementPoints.Clear();
        AchievementClaimed.Clear();
        // Each index from 0 to the member count minus one is cast to AchievementType; a member
        // named X reads keys X and Xclaimed.
        for (int i = 0; i < Enum.GetValues(typeof(AchievementType)).Length; i++)
        {
            AchievementPoints.Add((AchievementType)i, PlayerPrefs.GetInt(((AchievementType)i).ToString(), 0));
            AchievementClaimed.Add((AchievementType)i, PlayerPrefs.GetInt(((AchievementType)i) + "claimed", 0) != 0);
        }

        // -1 stands for no catalog version stored yet.
        catalogVersion = PlayerPrefs.GetInt("catalogVersion", -1);
        // The date is written with ToString and read with DateTime.Parse, both in the invariant
        // culture, so a change of the device's language between launches reads it the same. A
        // missing key defaults to two days before now.
        checkVersionDate = DateTime.Parse(PlayerPrefs.GetString("checkVersionDate", DateTime.Now.AddDays(-2).ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);

        BoughtPacksManager.Clear();
        // Reads boughtPackId0, boughtPackId1 and so on until the first missing index, so with
        // three stored packs the scan stops at boughtPackId3 and any key after a gap is not read.
        for (int i = 0; PlayerPrefs.HasKey("boughtPackId" + i); i++)
        {
            BoughtPacksManager.Add(PlayerPrefs.GetString("boughtPackId"+i));
        }

        // Defaults to 8 tiles and no distortion when nothing is stored.
        this.lastTilesCountValue = PlayerPrefs.GetInt("lastTilesCountValue", 8);
        this.lastDistortionValue = PlayerPrefs.GetFloat("lastDistortionValue", 0f);
        this.useNotifications = PlayerPrefs.GetInt("useNotifications", 1) != 0;
        // A missing key yields null rather than an empty string.
        if (!PlayerPrefs.HasKey("selectedBackgroundName"))
        {
            this.selectedBackgroundName = null;
        }
        else
        {
            selectedBackgroundName = PlayerPrefs.GetString("selectedBackgroundName");
        }
        this.singleplayBonusTutorialCompleted = PlayerPrefs.GetInt("singleplayBonusTutorialCompleted", 0) != 0;
        this.multiplayerBonusTutorialCompleted = PlayerPrefs.GetInt("multiplayerBonusTutorialCompleted", 0) != 0;

        // Read the same way as checkVersionDate; a missing key defaults to a year before now.
        gotFreeChipsLastTime = DateTime.Parse(PlayerPrefs.GetString("gotFreeChipsLastTime", DateTime.Now.AddYears(-1).ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);

        this.ShowExitConfirm = PlayerPrefs.GetInt("showExitConfirm", 1) != 0;
        this.OnlineWinsInRow = PlayerPrefs.GetInt("onlineWinsInRow", 0);
        // With nothing stored, a random index from 0 to possibleNames.Length - 1 is picked, since
        // the int overload of Random.Range excludes its maximum; it sticks once Save writes it.
        this.AIPlayerNameIndex = PlayerPrefs.GetInt("aiPlayerNameIndex", UnityEngine.Random.Range(0, AIPhotonPlayer.possibleNames.Length));
        this.ChoosePackHintShowed = PlayerPrefs.GetInt("choosePackHintShowed", 0) != 0;
        this.ConnectedToGooglePlay = PlayerPrefs.GetInt("connectedToGooglePlay", 0) != 0;

        NickName = PlayerPrefs.HasKey("nickname") ? PlayerPrefs.GetString("nickname") : null;
        Id = PlayerPrefs.HasKey("id") ? PlayerPrefs.GetString("id") : null;

        // Through the setters: each loaded value is sent to Parse if a user is logged in, chips
        // and coins callbacks fire when the value differs from the field, and expChangedEvent
        // always fires.
        ChipsCount = PlayerPrefs.GetInt("chips", 0);
        CoinsCount = PlayerPrefs.GetInt("coins", 0);
        GamesAmount = PlayerPrefs.GetInt("gamesAmount", 0);
        WinsAmount = PlayerPrefs.GetInt("winsAmount", 0);
        ExperienceAmount = PlayerPrefs.GetInt("expAmount", 0);
    }

    private void Save()
    {
        PlayerPrefs.SetInt("isMuteMusic", musicVolume);
        PlayerPrefs.SetInt("isMuteSound", soundVolume);
        PlayerPrefs.SetInt("backgroundIndex", backgroundIndex);
        PlayerPrefs.SetInt("firstLaunch", firstLaunch ? 1 : 0);
        foreach (KeyValuePair<AchievementType, int> pair in AchievementPoints)
        {
            PlayerPrefs.SetInt(pair.Key.ToString(), pair.Value);
        }
        foreach (KeyValuePair<AchievementType, bool> pair in AchievementClaimed)
        {
            PlayerPrefs.SetInt(pair.Key+"claimed", pair.Value ? 1 : 0);
        }

        PlayerPrefs.SetInt("catalogVersion", catalogVersion);
        PlayerPrefs.SetString("checkVersionDate", checkVersionDate.ToString(CultureInfo.InvariantCulture));

        // Pack ids are stored at consecutive indices from 0, the form Load's scan expects.
        for (int i = 0; i < BoughtPacksManager.Count(); i++)
        {
            PlayerPrefs.SetString("boughtPackId" + i, BoughtPacksManager.GetElement(i));
        }

        PlayerPrefs.SetInt("lastTilesCountValue", lastTilesCountValue);
        PlayerPrefs.SetFloat("lastDistortionValue", lastDistortionValue);
        PlayerPrefs.SetInt("useNotifications", useNotifications ? 1 : 0);
        // As the nickname below: no key for no background, so Load gives null again.
        if (selectedBackgroundName != null)
            PlayerPrefs.SetString("selectedBackgroundName", selectedBackgroundName);
        else if (PlayerPrefs.HasKey("selectedBackgroundName"))
            PlayerPrefs.DeleteKey("selectedBackgroundName");
        PlayerPrefs.SetInt("singleplayBonusTutorialCompleted", singleplayBonusTutorialCompleted ? 1 : 0);
        PlayerPrefs.SetInt("multiplayerBonusTutorialCompleted", multiplayerBonusTutorialCompleted ? 1 : 0);
        PlayerPrefs.SetString("gotFreeChipsLastTime", gotFreeChipsLastTime.ToString(CultureInfo.InvariantCulture));
        PlayerPrefs.SetInt("showExitConfirm", showExitConfirm ? 1 : 0);
        PlayerPrefs.SetInt("onlineWinsInRow", onlineWinsInRow);
        PlayerPrefs.SetInt("aiPlayerNameIndex", aiPlayerNameIndex);
        PlayerPrefs.SetInt("choosePackHintShowed", choosePackHintShowed ? 1 : 0);
        PlayerPrefs.SetInt("connectedToGooglePlay", connectedToGooglePlay ? 1 : 0);
        
        if(NickName != null)
            PlayerPrefs.SetString("nickname", NickName);
        else if(PlayerPrefs.HasKey("nickname"))
            PlayerPrefs.DeleteKey("nickname");
        if(Id != null)
            PlayerPrefs.SetString("id", Id);
        else if(PlayerPrefs.HasKey("id"))
            PlayerPrefs.DeleteKey("id");
        
        PlayerPrefs.SetInt("chips", ChipsCount);
        PlayerPrefs.SetInt("coins", CoinsCount);
        PlayerPrefs.SetInt("gamesAmount", GamesAmount);
        PlayerPrefs.SetInt("winsAmount", WinsAmount);
        PlayerPrefs.SetInt("expAmount", ExperienceAmount);
    }

    public void UpdateAchievements()
    {
        // Every AchievementType value must resolve to an achievement in AchievementsManager; the
        // indexer assigns, so a key missing from the dictionaries is added rather than throwing.
        for (int i = 0; i < Enum.GetValues(typeof(AchievementType)).Length; i++)
        {
            AchievementPoints[(AchievementType)i] = AchievementsManager.Instance.GetAchievementByType((AchievementType)i).CurrentPoints;
            AchievementClaimed[(AchievementType)i] = AchievementsManager.Instance.GetAchievementByType((AchievementType)i).Claimed;
        }
    }

    public void Refresh()
    {
        // Rereads PlayerPrefs, replacing any unsaved in-memory changes.
        Load();
    }

    void OnDestroy()
    {
        // Save runs before the base OnDestroy.
        this.Save();
        base.OnDestroy();
    }

    void OnApplicationPause()
    {
        // Saving on the pause message keeps progress if the app is later closed from the
        // background without OnDestroy.
        Save();
    }

    /// <summary>
    /// Kept in a field because Invoke calls SyncAchivements by name and cannot pass it arguments.
    /// </summary>
    Action<bool> afterInitAction;

    public void InitDataFromParse(Action<bool> afterInitAction = null)
    {
        this.afterInitAction = afterInitAction;
        // Fields are assigned directly, bypassing the setters, so nothing is sent back to Parse
        // and no callbacks fire; the values reach PlayerPrefs only at the next Save. A value that
        // is not an integer makes int.Parse throw.
        id = ParseUser.CurrentUser.Username;
        nickName = ParseUser.CurrentUser["nickname"].ToString();
        chipsCount = int.Parse(ParseUser.CurrentUser["chips"].ToString());
        coinsCount = int.Parse(ParseUser.CurrentUser["coins"].ToString());
        gamesAmount = int.Parse(ParseUser.CurrentUser["gamesCount"].ToString());
        winsAmount = int.Parse(ParseUser.CurrentUser["winsCount"].ToString());
        expAmount = int.Parse(ParseUser.CurrentUser["experience"].ToString());

        // Invoke finds SyncAchivements by its string name after 0.5 s, so renaming the method
        // breaks the call without a compile error.
        Invoke("SyncAchivements", 0.5f);
    }
    void SyncAchivements()
    {
        // Hands the callback stored by InitDataFromParse to AchievementsManager, which passes it a
        // bool.
        AchievementsManager.Instance.SyncAchievementsWithGooglePlus(true, afterInitAction);
    }
}
