/*
 * Declares obsolete enums for log level, collection type, leaderboard time span, achievement state
 * and type, game request type and connection state, each pointing to its GooglePlayEnums
 * replacement. Values are implicit from 0 in declaration order, except the game request type, so
 * reordering members changes the numbers they convert to.
 */
using System;


#pragma warning disable
#region enums

[Obsolete("This enum is now obsolete. Please use GooglePlayEnums.LogLevel instead.")]
public enum GPLogLevel
{
	VERBOSE,
	INFO,
	WARNING,
	ERROR
}


[Obsolete("This enum is now obsolete. Please use GooglePlayEnums.CollectionType instead.")]
public enum GPCollectionType
{
	GLOBAL,
	FRIENDS
}


[Obsolete("This enum is now obsolete. Please use GooglePlayEnums.TimeSpan instead.")]
public enum GPBoardTimeSpan
{
	TODAY,
	WEEK,
	ALL_TIME
}


[Obsolete("This enum is now obsolete. Please use GooglePlayEnums.AchievementState instead.")]
public enum GPAchievementState
{
	STATE_UNLOCKED,
	STATE_REVEALED,
	STATE_HIDDEN
}


[Obsolete("This enum is now obsolete. Please use GooglePlayEnums.AchievementType instead.")]
public enum GPAchievementType
{
	TYPE_STANDARD,
	TYPE_INCREMENTAL
}


[Obsolete("This enum is now obsolete. Please use GooglePlayEnums.GameRequestType instead.")]
public enum GPGameRequestType
{
	/// <summary>
	/// TYPE_GIFT starts at 1, so TYPE_WISH is 2 and zero names no member.
	/// </summary>
	TYPE_GIFT = 1,
	TYPE_WISH
}


[Obsolete("This enum is now obsolete. Please use GooglePlayEnums.ConnectionState instead.")]
public enum GPConnectionState
{
	STATE_UNCONFIGURED,
	STATE_DISCONNECTED,
	STATE_CONNECTING,
	STATE_CONNECTED
}
#endregion
