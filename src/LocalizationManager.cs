/*
 * Loads a JSON translation table from Resources into a per-language dictionary and answers key
 * lookups for the selected language. Initialize builds the table, raises OnInitialized, then
 * restores the language saved in PlayerPrefs (default "en"). SetLanguage needs that table built
 * first. GetLocalizedValue handles the "RAW:" prefix and the "AppVersion" key before using the
 * table, and returns the key itself when no translation exists. The native-name helpers reload and
 * reparse the file on every call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The JSON holds a list of languages, each with a code, a native name and key/value entries.
/// </summary>
[Serializable]
public class LocalizationData
{
    public List<LanguageEntry> languages = new List<LanguageEntry>();
}

[Serializable]
public class LanguageEntry
{
    public string languageCode;
    public string nativeName;
    public List<LocalizedTextEntry> entries = new List<LocalizedTextEntry>();
}

[Serializable]
public class LocalizedTextEntry
{
    public string key;
    public string value;
}

public class LocalizationManager : MonoBehaviour
{
    public static LocalizationManager Instance { get; private set; }
    
    /// <summary>
    /// Maps a language code to that language's key-to-text table.
    /// </summary>
    private Dictionary<string, Dictionary<string, string>> localizedText;
    public string currentLanguage = "en";

    public static event Action OnLanguageChanged;
    public static event Action OnInitialized;
    public bool IsInitialized { get; private set; } = false;

    /// <summary>
    /// Returns a fresh copy of the language codes, or an empty list before loading.
    /// </summary>
    public List<string> AvailableLanguages
    {
        get
        {
            if (localizedText == null) return new List<string>();
            return new List<string>(localizedText.Keys);
        }
    }

    /// <summary>
    /// Dictionary.Add throws if the file lists the same language code twice; an empty native name
    /// falls back to the code.
    /// </summary>
    public Dictionary<string, string> GetAvailableLanguagesWithNames()
    {
        var namesMap = new Dictionary<string, string>();
        TextAsset jsonFile = Resources.Load<TextAsset>("localization");
        if (jsonFile != null)
        {
            var data = JsonUtility.FromJson<LocalizationData>(jsonFile.text);
            foreach (var lang in data.languages)
            {
                namesMap.Add(lang.languageCode, !string.IsNullOrEmpty(lang.nativeName) ? lang.nativeName : lang.languageCode);
            }
        }
        return namesMap;
    }

    /// <summary>
    /// Returns the code itself when the file is missing, the language is absent or its native name
    /// is empty.
    /// </summary>
    public string GetNativeName(string languageCode)
    {
        TextAsset jsonFile = Resources.Load<TextAsset>("localization");
        if (jsonFile != null)
        {
            var data = JsonUtility.FromJson<LocalizationData>(jsonFile.text);
            var lang = data.languages.Find(l => l.languageCode == languageCode);
            if (lang != null && !string.IsNullOrEmpty(lang.nativeName))
                return lang.nativeName;
        }
        return languageCode;
    }

    private void Awake()
    {
        // The first instance becomes the singleton and survives scene loads; any later copy
        // destroys its own GameObject.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void Initialize()
    {
        LoadLocalizedText("localization");
        
        // Load saved language from PlayerPrefs
        string savedLang = PlayerPrefs.GetString(LANGUAGE_KEY, "en");
        SetLanguage(savedLang);
    }

    /// <summary>
    /// Loads the localization data from Resources and parses it into the dictionary.
    /// </summary>
    /// <param name="fileName">Name of the JSON file in Resources (without extension).</param>
    public void LoadLocalizedText(string fileName)
    {
        // The table is replaced before loading, so a missing file leaves it empty and
        // IsInitialized unchanged.
        localizedText = new Dictionary<string, Dictionary<string, string>>();
        TextAsset jsonFile = Resources.Load<TextAsset>(fileName);

        if (jsonFile != null)
        {
            var data = JsonUtility.FromJson<LocalizationData>(jsonFile.text);
            foreach (var lang in data.languages)
            {
                var langDict = new Dictionary<string, string>();
                foreach (var entry in lang.entries)
                {
                    // Dictionary.Add throws on a key repeated within one language.
                    langDict.Add(entry.key, entry.value);
                }
                localizedText.Add(lang.languageCode, langDict);
            }
            IsInitialized = true;
            OnInitialized?.Invoke();
        }
        else
        {
            Debug.LogError("Cannot find localization file in Resources: " + fileName + ".json");
        }
    }

    private const string RAW_TEXT_PREFIX = "RAW:";
    private const string LANGUAGE_KEY = "SelectedLanguage";

    /// <summary>
    /// Returns the translated string for a specific key.
    /// </summary>
    /// <param name="key">Translation key.</param>
    /// <returns>Translated value or the key itself if not found.</returns>
    public string GetLocalizedValue(string key)
    {
        // For example, "RAW:Score" returns "Score", even before the table has loaded.
        if (key.StartsWith(RAW_TEXT_PREFIX))
        {
            return key.Substring(RAW_TEXT_PREFIX.Length);
        }

        if (key == "AppVersion")
        {
            return Application.version;
        }

        if (!IsInitialized)
        {
            Debug.LogWarning("LocalizationManager is not initialized. Cannot get localized value for key: " + key);
            return key;
        }

        if (localizedText.ContainsKey(currentLanguage) && localizedText[currentLanguage].ContainsKey(key))
        {
            return localizedText[currentLanguage][key];
        }

        Debug.LogWarning($"Localized text for key '{key}' not found in language '{currentLanguage}'.");
        return key;
    }

    /// <summary>
    /// Changes the active language and notifies all translatable components.
    /// </summary>
    /// <param name="languageCode">Language code (e.g. "en", "tr").</param>
    public void SetLanguage(string languageCode)
    {
        // An unknown code leaves the current language and the saved preference as they were, and
        // no event is raised.
        if (localizedText.ContainsKey(languageCode))
        {
            currentLanguage = languageCode;
            PlayerPrefs.SetString(LANGUAGE_KEY, languageCode);
            PlayerPrefs.Save();
            OnLanguageChanged?.Invoke();
        }
        else
        {
            Debug.LogWarning("Language '" + languageCode + "' not found in localization data."); 
        }
    }
}
