using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Base of the bonuses that BonusesManager holds, one instance per BonusType. Alone a bonus is a free
/// toggle: it stays on until deactivated (pressed again, puzzle completed, or its own end). Online the
/// manager has already taken CoinsPrice; activation then starts the cooldown (UseTime) and the bonus
/// ends by itself after duration seconds (the next frame when duration is 0, as for the tile bonuses).
/// </summary>
public abstract class Bonus
{
    #region Fields
    /// <summary>
    /// Seconds an online activation lasts; 0 ends it on the next frame.
    /// </summary>
    public float duration;

    private int activationNumber;
    #endregion

    #region Properties
    public bool Activated { get; private set; }

    /// <summary>
    /// Seconds after an online activation before the bonus can be bought again.
    /// </summary>
    public int Cooldown { get; set; }

    public int CoinsPrice { get; set; }

    /// <summary>
    /// When the bonus was last activated online; DateTime.MinValue (never) means no cooldown.
    /// </summary>
    public DateTime UseTime { get; set; }
    #endregion

    #region Methods
    public virtual void Activate(bool onlineMode = false)
    {
        Activated = true;
        activationNumber++;

        if (onlineMode)
        {
            UseTime = DateTime.Now;
            BonusesManager manager = IWSingletonMonoBehaviour<BonusesManager>.Instance;
            if (manager != null)
            {
                manager.StartCoroutine(EndAfterDuration(activationNumber));
            }
        }
    }

    public virtual void Deacivate()
    {
        Activated = false;
    }

    /// <summary>
    /// Ends this online activation after duration seconds, unless it already ended (or a later one
    /// began).
    /// </summary>
    private IEnumerator EndAfterDuration(int activation)
    {
        if (duration > 0)
        {
            yield return new WaitForSeconds(duration);
        }
        else
        {
            yield return null;
        }

        if (Activated && activationNumber == activation)
        {
            Deacivate();
        }
    }
    #endregion
}
