/*
 * Tip panel that slides up the first time tiles connect after it is shown; HideEvent removes its
 * own subscription, so each Show arms exactly one hide.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UITipPanel : UIBaseWindow
{
	public override void Show(Dictionary<string, object> parameters)
	{
		base.Show(parameters);
		IWSingletonMonoBehaviourAuto<GameEventsManager>.Instance.AddActionToEvent(GameEventType.TilesConnected, HideEvent);
	}

	private void HideEvent(Dictionary<string, object> parameters)
	{
		IWSingletonMonoBehaviourAuto<GameEventsManager>.Instance.RemoveActionFromEvent(GameEventType.TilesConnected, HideEvent);
		Animator.Play("PanelMoveToUp");
	}
}
