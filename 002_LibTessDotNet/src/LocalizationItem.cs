/*
 * Shows the localized string for stringId in the attached Text, registering with
 * LocalizationManager on Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizationItem : MonoBehaviour {

	public string stringId;

    private Text textMesh;
    private Text TextMesh {
        get {
            // Looks up the Text component once and caches it.
            return textMesh ?? (textMesh = GetComponent<Text>());
        }
    }

	void Awake () {
        IWSingletonMonoBehaviourAuto<LocalizationManager>.Instance.RegisterLocalizationItem(this);
        UpdateText();
	}
		
	public void UpdateText () {
        TextMesh.text = IWSingletonMonoBehaviourAuto<LocalizationManager>.Instance.GetLocalizedString(stringId);
	}

}
