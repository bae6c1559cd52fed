/*
 * Right-side bonus panel for online play. Each UIBonus entry links a BonusType to its widgets, and
 * Awake fills in the prices. UpdatingBonusesIcons polls BonusesManager once a second, shows a
 * countdown on any bonus that isn't ready and stops once none is waiting. Show does nothing unless
 * PuzzleCreator.Instance.solvingPuzzle is set, and it shows the tip only when the tutorial
 * parameter is true. Each bonus button hides the tip, activates its bonus if allowed and restarts
 * the polling.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIOnlineGameplayRightPanel : UIBaseWindow
{
	[System.Serializable]
	private class UIBonus
	{
		public BonusType bonusType;
		public GameObject shadow;
		public GameObject spinner;
		public Text spinnerLabel;
		public Text price;
		public GameObject priceGo;
		public GameObject coinsIcon;
	}

	public const string TUTORIAL_PARAMETER_NAME = "tutorial";

	[SerializeField]
	private List<UIBonus> bonuses;

	public GameObject tip;

	private void Awake()
	{
		foreach (var b in bonuses)
		{
			b.price.text = BonusesManager.Instance.GetPrice(b.bonusType).ToString();
		}
	}

	public override void Hide()
	{
		tip.SetActive(false);
		// Only plays the slide-out animation; base.Hide is called from HideAfterAnimation instead.
		Animator.Play("PanelMoveToRightAndHide");
	}

	private void OnEnable()
	{
		StartCoroutine(UpdatingBonusesIcons());
	}

	protected new void HideAfterAnimation()
	{
		base.Hide();
	}

	/// <summary>
	/// Declared empty with new, so a call resolved to this class does nothing.
	/// </summary>
	private new void ShowAfterAnimation()
	{

	}

	public override void Show(Dictionary<string, object> parameters)
	{
		if (!PuzzleCreator.Instance.solvingPuzzle)
		{
			return;
		}
		base.Show(parameters);

		// A missing key and a false value both hide the tip.
		if (parameters.ContainsKey(TUTORIAL_PARAMETER_NAME) && (bool)parameters[TUTORIAL_PARAMETER_NAME])
		{
			tip.SetActive(true);
		}
		else
		{
			tip.SetActive(false);
		}
	}

	public void OnImageBonusButton_Clicked()
	{
		tip.SetActive(false);
		if (BonusesManager.Instance.BonusCanBeActivated(BonusType.ShowPicture))
		{
			BonusesManager.Instance.ActivateBonus(BonusType.ShowPicture, true);
			// Polling restarts after activation so the new wait shows up at once.
			StartCoroutine(UpdatingBonusesIcons());
		}
	}

	public void OnBorderBonusButton_Clicked()
	{
		tip.SetActive(false);
		if (BonusesManager.Instance.BonusCanBeActivated(BonusType.ShowBorder))
		{
			BonusesManager.Instance.ActivateBonus(BonusType.ShowBorder, true);
			StartCoroutine(UpdatingBonusesIcons());
		}
	}

	public void On4TilesBonusButton_Clicked()
	{
		tip.SetActive(false);
		if (BonusesManager.Instance.BonusCanBeActivated(BonusType.Tile4))
		{
			BonusesManager.Instance.ActivateBonus(BonusType.Tile4, true);
			StartCoroutine(UpdatingBonusesIcons());
		}
	}

	public void On8TilesBonusButton_Clicked()
	{
		tip.SetActive(false);
		if (BonusesManager.Instance.BonusCanBeActivated(BonusType.Tile8))
		{
			BonusesManager.Instance.ActivateBonus(BonusType.Tile8, true);
			StartCoroutine(UpdatingBonusesIcons());
		}
	}

	public void OnAddMoneyButton_Clicked()
	{
		UserData.Instance.CoinsCount += 1000;
	}

	private IEnumerator UpdatingBonusesIcons()
	{
		while (true)
		{
			UpdateBonusesIcons();
			// An active shadow marks a bonus that is still waiting, so the loop ends once every
			// bonus is ready.
			if (bonuses.Any(x => x.shadow.activeSelf))
			{
				yield return new WaitForSeconds(1);
			}
			else
			{
				break;
			}
		}
	}

	private void UpdateBonusesIcons()
	{
		foreach (var bonus in bonuses)
		{
			var seconds = BonusesManager.Instance.BonusWillBeReadySeconds(bonus.bonusType);
			// Zero seconds means ready, so the shadow and countdown are hidden and the price is
			// shown; otherwise the remaining seconds are shown, e.g. "12".
			if (seconds.Equals(0))
			{
				bonus.shadow.SetActive(false);
				bonus.spinner.SetActive(false);
				bonus.spinnerLabel.gameObject.SetActive(false);

				bonus.priceGo.SetActive(true);
				bonus.coinsIcon.SetActive(true);
			}
			else
			{
				bonus.shadow.SetActive(true);
				bonus.spinner.SetActive(true);
				bonus.spinnerLabel.gameObject.SetActive(true);
				bonus.spinnerLabel.text = seconds.ToString();

				bonus.priceGo.SetActive(false);
				bonus.coinsIcon.SetActive(false);
			}
		}
	}
}
