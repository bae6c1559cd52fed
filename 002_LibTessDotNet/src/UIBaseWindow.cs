/*
 * Base for UI windows whose visibility is the GameObject's active state. Show stores its
 * parameters and runs the UpdateData hook only when the window was hidden. Hide deactivates the
 * window and then hides each nested window in turn.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIBaseWindow : MonoBehaviour
{
	[SerializeField]
	protected WindowType windowType;

	[SerializeField]
	protected List<UIBaseWindow> nestedWindows;

	private Animator animator;

	protected Dictionary<string, object> cachedParameters = new Dictionary<string, object>();

	public Animator Animator
	{
		get
		{
			if (animator == null)
			{
				animator = GetComponent<Animator>();
			}
			return animator;
		}
	}

	public bool IsShown
	{
		get
		{
			return base.gameObject.activeSelf;
		}
		set
		{
			base.gameObject.SetActive(value);
		}
	}

	public WindowType WindowType
	{
		get
		{
			return windowType;
		}
		set
		{
			windowType = value;
		}
	}

	public virtual void Show()
	{
		// Reuses the last stored parameters, so a parameterless Show redraws with whatever the
		// previous Show received.
		Show(cachedParameters);
	}

	public virtual void Show(Dictionary<string, object> parameters)
	{
		// Showing an already visible window does nothing, and its parameters are not replaced.
		if (!IsShown)
		{
			cachedParameters = parameters;
			IsShown = true;
			UpdateData();
		}
	}

	public virtual void Hide()
	{
		if (IsShown)
		{
			IsShown = false;
			HideNestedWindows();
		}
	}

	protected void HideNestedWindows()
	{
		foreach (UIBaseWindow nestedWindow in nestedWindows)
		{
			nestedWindow.Hide();
		}
	}

	public virtual void UpdateData()
	{
	}
}
