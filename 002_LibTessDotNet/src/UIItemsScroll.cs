/*
 * Keeps a pool of scroll items, clones the last item when more are needed, and activates as many
 * as are requested.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIItemsScroll : MonoBehaviour
{
	[SerializeField]
	private List<UIScrollItem> scrollItems;

	public void HideElements()
	{
		foreach (UIScrollItem scrollItem in scrollItems)
		{
			scrollItem.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Grows the pool as needed, puts the first count items into their downloading state and shows
	/// them, then hides the rest.
	/// </summary>
	public void InitCount(int count)
	{
		while (scrollItems.Count < count)
		{
			CreateAdditionalItem();
		}
		for (int i = 0; i < count; i++)
		{
			scrollItems[i].InitDownloading();
			scrollItems[i].gameObject.SetActive(true);
		}
		for (int j = count; j < scrollItems.Count; j++)
		{
			scrollItems[j].gameObject.SetActive(false);
		}
	}

	public virtual void Init<T>(List<T> itemsDescriptions)
	{
		while (scrollItems.Count < itemsDescriptions.Count)
		{
			CreateAdditionalItem();
		}
		for (int i = 0; i < itemsDescriptions.Count; i++)
		{
			scrollItems[i].Init(itemsDescriptions[i]);
			scrollItems[i].gameObject.SetActive(true);
		}
		// The loop starts at 1 or higher, so with an empty list the first item keeps whatever
		// active state it had.
		for (int j = Mathf.Max(itemsDescriptions.Count, 1); j < scrollItems.Count; j++)
		{
			scrollItems[j].gameObject.SetActive(false);
		}
	}

	private void CreateAdditionalItem()
	{
		// Clones the last pool item under the same parent and at the same scale, then strips
		// "(Clone)" from its name; the pool must hold at least one item beforehand.
		GameObject gameObject = Object.Instantiate(scrollItems[scrollItems.Count - 1].gameObject) as GameObject;
		gameObject.transform.SetParent(scrollItems[scrollItems.Count - 1].transform.parent);
		gameObject.name = gameObject.name.Replace("(Clone)", string.Empty);
		gameObject.transform.localScale = scrollItems[scrollItems.Count - 1].transform.localScale;
		scrollItems.Add(gameObject.GetComponent<UIScrollItem>());
	}
}
