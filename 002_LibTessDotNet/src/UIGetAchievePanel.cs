/*
 * Shows the achievement text passed under AchieveTextParameterName, then after showingSeconds
 * plays the animation that moves the panel up.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIGetAchievePanel : UIBaseWindow
{
	public const string AchieveTextParameterName = "achieveText";

	[SerializeField]
	private UnityEngine.UI.Text achieveText;
	[SerializeField]
	private float showingSeconds = 3f;

	public override void Show(Dictionary<string, object> parameters)
	{
		base.Show(parameters);

		achieveText.text = parameters[AchieveTextParameterName] as string;
		Invoke("AnimateHide", showingSeconds);
	}

	private void AnimateHide()
	{
		Animator.Play("PanelMoveToUp");
	}
}
