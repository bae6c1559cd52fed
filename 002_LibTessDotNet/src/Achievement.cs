using System;
using UnityEngine;

/// <summary>
/// One trophy of the scene's list in AchievementsManager (one per AchievementType). Type, TargetPoints,
/// RewardPoints and ShowProgress are inspector values; CurrentPoints and Claimed are progress, which
/// AchievementsManager loads from and saves to UserData.
/// </summary>
[Serializable]
public class Achievement
{
    #region Fields
    [SerializeField]
    private AchievementType type;
    [SerializeField]
    private int targetPoints = 1;
    [SerializeField]
    private int rewardPoints;
    [SerializeField]
    private bool showProgress;

    private int currentPoints;
    private bool claimed;
    #endregion

    #region Properties
    public AchievementType Type { get { return type; } }

    public int TargetPoints { get { return targetPoints; } }

    /// <summary>
    /// Points added to the player's score once the trophy is completed and claimed.
    /// </summary>
    public int RewardPoints { get { return rewardPoints; } }

    /// <summary>
    /// Whether the list shows "current/target" while the trophy is not completed.
    /// </summary>
    public bool ShowProgress { get { return showProgress; } }

    public int CurrentPoints { get { return currentPoints; } set { currentPoints = value; } }

    public bool Claimed { get { return claimed; } set { claimed = value; } }

    public bool IsCompleted { get { return currentPoints >= targetPoints; } }
    #endregion
}
