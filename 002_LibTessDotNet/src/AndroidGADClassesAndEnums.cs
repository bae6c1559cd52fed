/*
 * Declares two obsolete enums, banner sizes and in-app resolution results. Each attribute message
 * names the replacement type.
 */
using System;


#pragma warning disable
#region enums

[Obsolete("This enum is now obsolete. Please use GoogleMobileAdEnums for clean enum all-platform enum definitions.")]
public enum GADBannerSize
{
	/// <summary>
	/// BANNER = 1 makes the following members 2 through 5, so no member has value 0 and
	/// default(GADBannerSize) matches none of them.
	/// </summary>
	BANNER = 1,
	SMART_BANNER,
	FULL_BANNER,
	LEADERBOARD,
	MEDIUM_RECTANGLE
}


[Obsolete("This enum is now obsolete. Please use GoogleMobileAdEnums for clean enum all-platform enum definitions.")]
public enum GADInAppResolution
{
	RESOLUTION_SUCCESS,
	RESOLUTION_FAILURE,
	RESOLUTION_INVALID_PRODUCT,
	RESOLUTION_CANCELLED
}

#endregion
