using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Strings in English ("en") and Russian ("ru") from Resources/Localization, a JSON object of
/// key -> {"en": ..., "ru": ...}. The chosen locale is kept in PlayerPrefs; "en" by default.
/// </summary>
public class LocalizationManager : IWSingletonMonoBehaviourAuto<LocalizationManager>
{
    #region Fields
    private const string STRINGS_RESOURCE_PATH = "Localization";
    private const string LOCALE_PREFS_KEY = "locale";
    private const string DEFAULT_LOCALE = "en";
    private static readonly string[] locales = { "en", "ru" };

    private Hashtable strings;
    private string locale;
    private readonly List<LocalizationItem> localizationItems = new List<LocalizationItem>();
    #endregion

    #region Properties
    public string currentLocale
    {
        get
        {
            if (locale == null)
            {
                locale = PlayerPrefs.GetString(LOCALE_PREFS_KEY, DEFAULT_LOCALE);
                if (System.Array.IndexOf(locales, locale) < 0)
                    locale = DEFAULT_LOCALE;
            }
            return locale;
        }
    }

    private Hashtable Strings
    {
        get
        {
            if (strings == null)
            {
                TextAsset asset = Resources.Load<TextAsset>(STRINGS_RESOURCE_PATH);
                strings = asset != null ? IWMiniJSON.jsonDecode(asset.text) as Hashtable : null;
                if (strings == null)
                {
                    Debug.LogError("Cant load localization strings from Resources/" + STRINGS_RESOURCE_PATH);
                    strings = new Hashtable();
                }
            }
            return strings;
        }
    }
    #endregion

    #region Methods
    /// <summary>
    /// The key's text in the current locale, else in English; the key itself when it is unknown.
    /// </summary>
    public string GetLocalizedString(string key)
    {
        if (string.IsNullOrEmpty(key))
            return string.Empty;
        Hashtable texts = Strings[key] as Hashtable;
        if (texts == null)
        {
            Debug.LogError("No localized string for key: " + key);
            return key;
        }
        string text = texts[currentLocale] as string ?? texts[DEFAULT_LOCALE] as string;
        return text ?? key;
    }

    /// <summary>
    /// Switches to the next locale (en -> ru -> en), stores it and re-applies every live item.
    /// </summary>
    public void ChangeLocale()
    {
        locale = locales[(System.Array.IndexOf(locales, currentLocale) + 1) % locales.Length];
        PlayerPrefs.SetString(LOCALE_PREFS_KEY, locale);
        localizationItems.RemoveAll(x => x == null);
        foreach (LocalizationItem item in localizationItems.ToArray())
        {
            item.UpdateText();
        }
    }

    public void RegisterLocalizationItem(LocalizationItem item)
    {
        if (item != null && !localizationItems.Contains(item))
            localizationItems.Add(item);
    }
    #endregion
}
