/*
 * Right-hand gameplay panel with bonus toggle buttons. Show without parameters does nothing unless
 * a puzzle is being solved; the button handlers flip bonuses in the bonus manager, and UpdateData
 * repaints each button back with the normal or selected sprite. Hiding plays a slide-out
 * animation, and base.Hide runs only through HideAfterAnimation. ShowAfterAnimation shows a
 * tutorial tip when the cached parameters carry "tutorial" set to true, and any button press hides
 * it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UISingleplayGameplayRightPanel : UIBaseWindow
{
	public const string TUTORIAL_PARAMETER_NAME = "tutorial";

	public Sprite buttonNormSprite;

	public Sprite buttonSelectedSprite;

	public Image showPictureBack;

	public Image showBorderBack;

	public GameObject tip;

	public override void Show()
	{
		if (!IWSingletonMonoBehaviour<PuzzleCreator>.Instance.solvingPuzzle)
		{
			return;
		}
		base.Show();
	}

	public override void Show(Dictionary<string, object> parameters)
	{
		tip.SetActive(false);
		base.Show(parameters);
	}

	/// <summary>
	/// Leaves the window still marked as shown; base.Hide is called from HideAfterAnimation, not
	/// here.
	/// </summary>
	public override void Hide()
	{
		Animator.Play("PanelMoveToRightAndHide");
		tip.SetActive(false);
	}

	protected void HideAfterAnimation()
	{
		base.Hide();
	}

	private void ShowAfterAnimation()
	{
		if (!IWSingletonMonoBehaviour<PuzzleCreator>.Instance.solvingPuzzle)
		{
			return;
		}
		// A missing key counts as false, so the tip stays hidden.
		if (cachedParameters.ContainsKey("tutorial") && (bool)cachedParameters["tutorial"])
		{
			tip.SetActive(true);
		}
	}

	public override void UpdateData()
	{
		base.UpdateData();
		showPictureBack.sprite = ((!IWSingletonMonoBehaviour<BonusesManager>.Instance.BonusIsActivated(BonusType.ShowPicture)) ? buttonNormSprite : buttonSelectedSprite);
		showBorderBack.sprite = ((!IWSingletonMonoBehaviour<BonusesManager>.Instance.BonusIsActivated(BonusType.ShowBorder)) ? buttonNormSprite : buttonSelectedSprite);
	}

	public void OnButtonShowBorders_Clicked(Image image)
	{
		tip.SetActive(false);
		if (IWSingletonMonoBehaviour<BonusesManager>.Instance.BonusIsActivated(BonusType.ShowBorder))
		{
			IWSingletonMonoBehaviour<BonusesManager>.Instance.DeactivateBonus(BonusType.ShowBorder);
		}
		else
		{
			IWSingletonMonoBehaviour<BonusesManager>.Instance.ActivateBonus(BonusType.ShowBorder, false);
		}
		UpdateData();
	}

	public void OnButtonShowImage_Clicked()
	{
		tip.SetActive(false);
		if (IWSingletonMonoBehaviour<BonusesManager>.Instance.BonusIsActivated(BonusType.ShowPicture))
		{
			IWSingletonMonoBehaviour<BonusesManager>.Instance.DeactivateBonus(BonusType.ShowPicture);
		}
		else
		{
			IWSingletonMonoBehaviour<BonusesManager>.Instance.ActivateBonus(BonusType.ShowPicture, false);
		}
		UpdateData();
	}

	public void OnButtonArrange_Clicked()
	{
		tip.SetActive(false);
		// Unlike the other two buttons, Arrange is only activated here, and no sprite refresh
		// follows.
		if (!IWSingletonMonoBehaviour<BonusesManager>.Instance.BonusIsActivated(BonusType.Arrange))
		{
			IWSingletonMonoBehaviour<BonusesManager>.Instance.ActivateBonus(BonusType.Arrange, false);
		}
	}
}
