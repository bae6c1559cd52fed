/*
 * Error notice whose header and body come from the parameters, with an optional action that runs
 * on OK.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIErrorWindow : UIBaseWindow
{
    public const string HEADER_TEXT_PARAMETER_NAME = "header";
	public const string BODY_TEXT_PARAMETER_NAME = "body";
    public const string HIDE_ACTION_PARAMETER_NAME = "hide_action";

    public Text headerLabel;
    public Text bodyLabel;
    private Action hideAction;

    public override void Show(Dictionary<string, object> parameters)
    {
        base.Show(parameters);
        
        // Header and body are required keys. ToString lets them be values other than strings.
        headerLabel.text = parameters[HEADER_TEXT_PARAMETER_NAME].ToString();
		bodyLabel.text = parameters[BODY_TEXT_PARAMETER_NAME].ToString();

        if (parameters.ContainsKey(HIDE_ACTION_PARAMETER_NAME))
        {
            hideAction = parameters[HIDE_ACTION_PARAMETER_NAME] as Action;
        }
        else
        {
            hideAction = null;
        }
    }

    public void OnOkButton_Clicked()
    {
        // A given hide action replaces Hide, so the window closes only if that action closes it.
        if (hideAction != null)
        {
            hideAction();
        }
        else
        {
            Hide();
        }
    }
}
