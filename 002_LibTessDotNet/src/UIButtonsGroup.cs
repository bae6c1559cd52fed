/*
 * A window that highlights one selected button by swapping in a highlight sprite, and restores the
 * saved sprite when the button is deselected. It also shows one nested window at a time.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIButtonsGroup : UIBaseWindow
{
	[SerializeField]
	protected Sprite selectedButtonBackground;

	[SerializeField]
	private Button selectedButton;

	protected Sprite savedBackground;

	protected Button SelectedButton
	{
		get
		{
			return selectedButton;
		}
		set
		{
			selectedButton = value;
		}
	}

	public void MarkButtonAsSelected(Button button)
	{
		// Reselecting the current button does nothing. This stops savedBackground from being
		// overwritten by the highlight sprite, which would otherwise be lost for good.
		if (!(SelectedButton == button))
		{
			if (SelectedButton != null)
			{
				DeselectSelectedButton();
			}
			SelectedButton = button;
			savedBackground = button.image.sprite;
			SelectedButton.image.sprite = selectedButtonBackground;
		}
	}

	public void DeselectSelectedButton()
	{
		if (SelectedButton != null)
		{
			SelectedButton.image.sprite = savedBackground;
			SelectedButton = null;
			savedBackground = null;
		}
	}

	public void ShowNestedWindow(GameObject nestedWindowGo)
	{
		UIBaseWindow component = nestedWindowGo.GetComponent<UIBaseWindow>();
		// A window that is not in nestedWindows is only logged, and no window changes state.
		if (!nestedWindows.Contains(component))
		{
			Debug.LogError(base.gameObject.name + " have no nested window:" + component.name);
			return;
		}
		foreach (UIBaseWindow nestedWindow in nestedWindows)
		{
			if (component == nestedWindow)
			{
				nestedWindow.Show();
			}
			else
			{
				nestedWindow.Hide();
			}
		}
	}

	protected void ShowAfterAnimation()
	{
		if (SelectedButton != null)
		{
			// Replays a click on the selected button so its handlers run again.
			SelectedButton.OnPointerClick(new PointerEventData(EventSystem.current));
		}
	}

	protected void HideAfterAnimation()
	{
		if (IsShown)
		{
			IsShown = false;
		}
	}
}
