/*
 * One-button notice. Show reads the header, body, OK label and OK action from the parameters. OK
 * runs the action once and then hides the window, while close hides it without running the action.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIConfirmWindow : UIBaseWindow
{
	public const string HEADER_PARAMETER_NAME = "header";
	public const string BODY_PARAMETER_NAME = "body";
	public const string OK_BUTTON_ACTION_PARAMETER_NAME = "okAction";
	public const string OK_BUTTON_LABEL_PARAMETER_NAME = "okButtonLabel";

	[SerializeField]
	private Text headerText;
	[SerializeField]
	private Text bodyText;
	[SerializeField]
	private Text okButtonText;

	private Action okAction;

	public override void Show(Dictionary<string, object> parameters)
	{
		base.Show(parameters);

		headerText.text = (string)parameters[HEADER_PARAMETER_NAME];
		bodyText.text = (string)parameters[BODY_PARAMETER_NAME];
		okAction = parameters[OK_BUTTON_ACTION_PARAMETER_NAME] as Action;
		okButtonText.text = (string)parameters[OK_BUTTON_LABEL_PARAMETER_NAME];
	}

	public void OnOkButton_Clicked()
	{
		// Unlike UIConfirmDialog, this window runs the action before Hide.
		if (okAction != null)
		{
			okAction();
			okAction = null;
		}

		Hide();
	}

	public void OnCloseButton_Clicked()
	{
		Hide();
	}
}
