/*
 * Triggers targetButton's click handling from code by passing it a new pointer event.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIButtonClickedEmulator : MonoBehaviour
{
	public Button targetButton;

	public void EmulateClick()
	{
		targetButton.OnPointerClick(new PointerEventData(EventSystem.current));
	}
}
