/*
 * Checks whether the app is current by downloading a remote version file and parsing it with
 * IWConfig. The callback gets true only when the clientVersion field equals "1.0". A download
 * error is treated as current and also yields true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AppVersionManager : IWSingletonMonoBehaviourAuto<AppVersionManager>
{
    private const string APP_VERSION_FILE = "https://files.example/JigsawPuzzleOnline/clientVersion";
    private const string VERSION_FIELD_NAME = "clientVersion";

    public void AppHasActualVersion(Action<bool> resultAction)
    {
        StartCoroutine(checkingAppHasActualVersion(resultAction));
    }

    private IEnumerator checkingAppHasActualVersion(Action<bool> resultAction)
    {
        WWW www = new WWW(APP_VERSION_FILE);
        yield return www;

        if (string.IsNullOrEmpty(www.error))
        {
            resultAction(IWConfig.Create(www.text).GetParameterAsString(VERSION_FIELD_NAME).Equals("1.0"));
        }
        else
        {
            resultAction(true);
        }
    }
}
