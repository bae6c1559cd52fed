// Stand-in for the Google Play Games sign-in service (sign-in): there is no Google account on this
// machine, so connect() signs in to a local account named by the setting GAME_GOOGLE_ACCOUNT
// (default "player"; an empty value makes every sign-in fail). The answer comes a frame later, as
// the plug-in's does.
using System;
using System.Collections;
using UnityEngine;

public class GooglePlayConnection : SA_Singleton<GooglePlayConnection>
{
	#region Fields
	private static string accountOverride;
	private GPConnectionState currentState = GPConnectionState.STATE_DISCONNECTED;
	#endregion

	#region Properties
	/// <summary>Connection state of the live instance; disconnected when there is none.</summary>
	public static GPConnectionState state
	{
		get { return HasInstance ? instance.currentState : GPConnectionState.STATE_DISCONNECTED; }
	}

	/// <summary>
	/// The local account that sign-in connects to: the setting GAME_GOOGLE_ACCOUNT (default
	/// "player"), unless a host set it here (null goes back to the setting). Empty means no account.
	/// </summary>
	public static string Account
	{
		get { return accountOverride ?? Environment.GetEnvironmentVariable("GAME_GOOGLE_ACCOUNT") ?? "player"; }
		set { accountOverride = value; }
	}
	#endregion

	#region Methods
	public void connect()
	{
		if (currentState == GPConnectionState.STATE_CONNECTED || currentState == GPConnectionState.STATE_CONNECTING)
		{
			return;
		}
		currentState = GPConnectionState.STATE_CONNECTING;
		StartCoroutine(Connecting(Account));
	}

	public void disconnect()
	{
		StopAllCoroutines();
		currentState = GPConnectionState.STATE_DISCONNECTED;
		if (GooglePlayManager.HasInstance)
		{
			GooglePlayManager.instance.SignedOut();
		}
	}

	private IEnumerator Connecting(string account)
	{
		yield return null;
		if (string.IsNullOrEmpty(account))
		{
			Debug.Log("GooglePlayConnection: sign-in failed, no account set");
			currentState = GPConnectionState.STATE_DISCONNECTED;
			yield break;
		}
		GooglePlayManager.instance.SignedIn(account);
		currentState = GPConnectionState.STATE_CONNECTED;
		Debug.Log("GooglePlayConnection: signed in as " + account);
	}
	#endregion
}
