/*
 * Starts Google Analytics tracking on Start and times online games: InitGameStartedTime records
 * the local time, and SendOnlineGameTime reports the milliseconds since then.
 */
using System;
using UnityEngine;

public class AnalyticsManager : IWSingletonMonoBehaviour<AnalyticsManager>
{
    [SerializeField]
    private string trackingId;

    private DateTime onlineGameStarted;

    private void Start()
    {
        AndroidGoogleAnalytics.instance.StartTracking();
    }

    public void InitGameStartedTime()
    {
        onlineGameStarted = DateTime.Now;
    }

    public void SendOnlineGameTime()
    {
        AndroidGoogleAnalytics.instance.SendTiming("Online game duration", (long)(DateTime.Now - onlineGameStarted).TotalMilliseconds);
    }
}
