/*
 * Two-button confirm dialog. Show reads the header, the body, two button labels and two actions
 * from the parameters, and each button hides the dialog and then runs its own action once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIConfirmDialog : UIBaseWindow
{
	public const string HEADER_PARAMETER_NAME = "header";
	public const string BODY_PARAMETER_NAME = "body";
	public const string OK_BUTTON_ACTION_PARAMETER_NAME = "okAction";
	public const string OK_BUTTON_LABEL_PARAMETER_NAME = "okButtonLabel";
	public const string CANCEL_BUTTON_ACTION_PARAMETER_NAME = "cancelAction";
	public const string CANCEL_BUTTON_LABEL_PARAMETER_NAME = "cancelButtonLabel";

	[SerializeField]
	private Text headerText;
	[SerializeField]
	private Text bodyText;
	[SerializeField]
	private Text okButtonText;
	[SerializeField]
	private Text cancelButtonText;

	private Action okAction;
	private Action cancelAction;

	public override void Show(Dictionary<string, object> parameters)
	{
		base.Show(parameters);
		
		// All six keys must be present, or the dictionary lookup throws. A value that is not an
		// Action becomes null, so that button only hides the dialog.
		headerText.text = (string)parameters[HEADER_PARAMETER_NAME];
		bodyText.text = (string)parameters[BODY_PARAMETER_NAME];
		okAction = parameters[OK_BUTTON_ACTION_PARAMETER_NAME] as Action;
		okButtonText.text = (string)parameters[OK_BUTTON_LABEL_PARAMETER_NAME];
		cancelAction = parameters[CANCEL_BUTTON_ACTION_PARAMETER_NAME] as Action;
		cancelButtonText.text = (string)parameters[CANCEL_BUTTON_LABEL_PARAMETER_NAME];
	}

	public void OnOkButton_Clicked()
	{
		// Hides first, so the action runs after the dialog is closed. Clearing the action
		// afterwards means it runs at most once per Show.
		Hide();

		if (okAction != null)
		{
			okAction();
			okAction = null;
		}
	}

	public void OnCancelButton_Clicked()
	{
		Hide();

		if (cancelAction != null)
		{
			cancelAction();
			cancelAction = null;
		}
	}
}
