// Stand-in for Google Analytics on Android (device): nothing is sent anywhere; every hit the game
// sends is recorded in SentHits, in order, for the host to read.
using System.Collections.Generic;
using UnityEngine;

public class AndroidGoogleAnalytics : SA_Singleton<AndroidGoogleAnalytics>
{
	#region Fields
	/// <summary>The hits sent, e.g. "event|Purchases|Currency|Coins|100" or "timing|Online game duration|5000".</summary>
	public readonly List<string> SentHits = new List<string>();
	#endregion

	#region Methods
	public void StartTracking()
	{
	}

	public void SendEvent(string category, string action, string label, long value = 0)
	{
		Record("event|" + category + "|" + action + "|" + label + "|" + value);
	}

	public void SendTiming(string category, long intervalMilliseconds)
	{
		Record("timing|" + category + "|" + intervalMilliseconds);
	}

	private void Record(string hit)
	{
		SentHits.Add(hit);
		Debug.Log("Analytics: " + hit);
	}
	#endregion
}
