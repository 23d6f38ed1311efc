using UnityEngine;
using TMPro;

/// <summary>
/// Every instance needs a TextMeshProUGUI on the same object, because Awake caches it and
/// UpdateText writes the translated value there.
/// </summary>
[RequireComponent(typeof(TextMeshProUGUI))]
public class LocalizedText : MonoBehaviour
{
    public string localizationKey;

    private TextMeshProUGUI textComponent;

    void Awake()
    {
        textComponent = GetComponent<TextMeshProUGUI>();
    }

    private void OnEnable()
    {
        // Subscribe to the event so we can update when the language changes
        LocalizationManager.OnLanguageChanged += UpdateText;

        // Wait for app initialization (safe)
        if (GameInitializer.AreManagersInitialized)
        {
            UpdateText();
        }
        else
        {
            // If the managers are not ready yet, the first refresh is deferred until they report
            // that they are initialized. OnDisable removes this handler too, even when it was
            // never added.
            GameInitializer.OnManagersInitialized += UpdateText;
        }
    }

    private void OnDisable()
    {
        // Unsubscribe to prevent memory leaks
        LocalizationManager.OnLanguageChanged -= UpdateText;
        GameInitializer.OnManagersInitialized -= UpdateText;
    }

    public void UpdateText()
    {
        // This guard skips the refresh when LocalizationManager has no instance, so the label
        // keeps whatever text it already had.
        if (textComponent != null && LocalizationManager.Instance != null)
        {
            string translatedValue = LocalizationManager.Instance.GetLocalizedValue(localizationKey);
            textComponent.text = translatedValue;
        }
    }
}
