/*
 * Per-player record for one online game: identity, score, connection and quit flags.
 */
using UnityEngine;

public class OnlinePlayerInformation {
	public string Nickname {get;set;}
	public int Score {get;set;}
	public bool Connected {get;set;}
	public bool Quited {get;set;}
	public string Id {get;set;}
}
