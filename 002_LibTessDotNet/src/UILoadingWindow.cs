/*
 * Animates a localized loading label, cycling through zero to three trailing dots every 0.45
 * seconds while the object stays enabled; pointsCount carries over between enables.
 */
using System.Collections;
using UnityEngine;

public class UILoadingWindow : UIBaseWindow
{
	private const float HANDLE_LOADING_TEXT_INTERVAL = 0.45f;

	[SerializeField]
	private UnityEngine.UI.Text loadingText;

	private int pointsCount;

	private void OnEnable()
	{
		StartCoroutine(HandleLoadingText());
	}

	private IEnumerator HandleLoadingText()
	{
		while (true)
		{
			var targetText = LocalizationManager.Instance.GetLocalizedString("lbl_loading");
			pointsCount = (pointsCount + 1) % 4;
			for (int i = 0; i < pointsCount; i++)
			{
				targetText += ".";
			}
			loadingText.text = targetText;
			yield return new WaitForSeconds(HANDLE_LOADING_TEXT_INTERVAL);
		}
	}
}
