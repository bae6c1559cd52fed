/*
 * Scriptable singleton that holds app-wide constants, a transparent white, an opaque white, and
 * the current device.
 */
using UnityEngine;

public class GlobalVariables : IWSingletonScriptable<GlobalVariables> {
	#region Current device
	public const string APP_VERSION = "1.0";
	public const string GOOGLE_PLAY_GAME_PAGE = "market://details?id=com.solderex.jigsawpuzzlesonline";
	public static readonly Color transparentColor = new Color(1, 1, 1, 0);
	public static readonly Color notTransparentColor = new Color(1, 1, 1, 1);
	private Device currentDevice;
	public Device CurrentDevice{	
		get{ 
			return currentDevice;		
		}
	}

	/// <summary>
	/// The device is always set to Android, and this happens each time the object is enabled.
	/// </summary>
	void OnEnable(){
		currentDevice = Device.android; 
	}
	#endregion 
}
