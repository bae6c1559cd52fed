/*
 * Numbers leaderboard entries 1, 2, 3 and so on in list order by writing a "top" field onto each
 * ParseUser before the base scroll builds the rows.
 */
using Parse;
using System.Collections.Generic;

using UnityEngine;

public class UILeaderboardItemsScroll : UIItemsScroll
{
	public override void Init<T> (List<T> itemsDescriptions)
	{
		int top = 1;
		foreach(T t in itemsDescriptions)
		{
			ParseUser user = t as ParseUser;
			user["top"] = top++;
		}
		base.Init(itemsDescriptions);
	}
}
