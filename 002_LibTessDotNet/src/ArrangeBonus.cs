/*
 * A bonus with no cooldown, duration or price: activating it runs the puzzle creator's
 * tile-arranging coroutine on the bonuses manager, and the bonus deactivates itself when that
 * coroutine finishes.
 */
using System.Collections;

public class ArrangeBonus : Bonus
{

    public ArrangeBonus()
    {
        this.Cooldown = 0;
        this.duration = 0;
        this.CoinsPrice = 0;
    }

    public override void Activate(bool onlineMode = false)
    {
        base.Activate(onlineMode);
        IWSingletonMonoBehaviour<BonusesManager>.Instance.StartCoroutine(Arranging());
    }

    IEnumerator Arranging()
    {
        yield return IWSingletonMonoBehaviour<BonusesManager>.Instance.StartCoroutine(IWSingletonMonoBehaviour<PuzzleCreator>.Instance.ArrangeTilesCoroutine());
        Deacivate();
    }

}
