/*
 * Binds the settings screen's sliders and dropdowns to SettingsManager in both directions. While
 * the screen is enabled, a user edit goes through an On...Changed handler into a SettingsManager
 * property and plays a UI sound. Manager events come back through the Update...UI handlers, which
 * set controls with SetValueWithoutNotify so the two paths never feed each other. LoadSettingsToUI
 * rebuilds every control from the manager's current values and localized labels; it runs on
 * enable, in Start and on each language change. OnDisable undoes the subscriptions made in
 * OnEnable, so each control keeps one listener across repeated openings.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using NexusContentSystem.Modules.Achievements;

public class SettingsUIController : MonoBehaviour
{
    /// <summary>
    /// Each slider has a paired value label, written only through the Update...Text helpers at the
    /// end of the class.
    /// </summary>
    [Header("Volume Settings")]
    [SerializeField] private Slider musicVolumeSlider;
    [SerializeField] private TextMeshProUGUI musicVolumeValueText;
    [SerializeField] private Slider sfxVolumeSlider;
    [SerializeField] private TextMeshProUGUI sfxVolumeValueText;

    [Header("Visual Settings")]
    [SerializeField] private Slider clutterIntensitySlider;
    [SerializeField] private TextMeshProUGUI clutterIntensityValueText;
    /// <summary>
    /// Options are listed as windowed, borderless, fullscreen, and the selected index is cast
    /// directly to and from WindowMode, so this order must match the enum's numbering.
    /// </summary>
    [SerializeField] private TMP_Dropdown windowModeDropdown;

    [Header("Input Settings")]
    [SerializeField] private Slider mouseSensitivitySlider;
    [SerializeField] private TextMeshProUGUI mouseSensitivityValueText;
    /// <summary>
    /// Option indexes 0 and 1 stand for player numbers 1 and 2.
    /// </summary>
    [SerializeField] private TMP_Dropdown mouseControlPlayerDropdown;

    [Header("Language Settings")]
    [SerializeField] private TMP_Dropdown languageDropdown;

    [Header("Difficulty Settings")]
    [SerializeField] private TMP_Dropdown difficultyDropdown;

    [Header("Buttons")]
    [SerializeField] private Button settingsBackButton;

    // --- Internal State ---
    private List<string> cachedLanguageCodes = new List<string>();

    /// <summary>
    /// Runs once, after the first OnEnable. LoadSettingsToUI returns at once if SettingsManager
    /// still has no instance, leaving the controls at their scene values.
    /// </summary>
    private void Start()
    {
        LoadSettingsToUI();
    }

    private void OnEnable()
    {
        // The unlock request is sent on every enable; the null-conditional skips it when the
        // resolve returns null.
        ServiceLocator.Resolve<INexusAchievementService>()?.UnlockAchievement("ACH_OPEN_SETTINGS");

        // Add Listeners
        musicVolumeSlider?.onValueChanged.AddListener(OnMusicVolumeChanged);
        sfxVolumeSlider?.onValueChanged.AddListener(OnSfxVolumeChanged);
        clutterIntensitySlider?.onValueChanged.AddListener(OnClutterIntensityChanged);
        mouseSensitivitySlider?.onValueChanged.AddListener(OnMouseSensitivityChanged);
        mouseControlPlayerDropdown?.onValueChanged.AddListener(OnMouseControlPlayerChanged);
        languageDropdown?.onValueChanged.AddListener(OnLanguageChanged);
        difficultyDropdown?.onValueChanged.AddListener(OnDifficultyChanged);
        windowModeDropdown?.onValueChanged.AddListener(OnWindowModeChanged);
        settingsBackButton?.onClick.AddListener(OnSettingsBackButtonClicked);

        // The listeners above are added first, so edits reach the manager once Start has loaded
        // the values of a manager that was not ready yet.
        if (SettingsManager.Instance == null)
        {
            // Returning here leaves the manager and language events unsubscribed, so outside
            // changes won't reach these controls until the screen is enabled again.
            Debug.LogError("SettingsManager.Instance is null. Cannot initialize SettingsUIController.");
            return;
        }

        // Load values first
        LoadSettingsToUI();

        // Subscribe to manager changes
        SettingsManager.Instance.OnMusicVolumeChanged += UpdateMusicVolumeUI;
        SettingsManager.Instance.OnSfxVolumeChanged += UpdateSfxVolumeUI;
        SettingsManager.Instance.OnClutterIntensityChanged += UpdateClutterIntensityUI;
        SettingsManager.Instance.OnMouseSensitivityChanged += UpdateMouseSensitivityUI;
        // A language switch runs a full LoadSettingsToUI, so every localized dropdown label is
        // rebuilt in the new language.
        LocalizationManager.OnLanguageChanged += UpdateLanguageUI;
        SettingsManager.Instance.OnMouseControlPlayerChanged += UpdateMouseControlPlayerUI;
        SettingsManager.Instance.OnDifficultyChanged += UpdateDifficultyUI;
        SettingsManager.Instance.OnWindowModeChanged += UpdateWindowModeUI;

        // Focus starts on the music slider; with no slider assigned, nothing is selected.
        if (musicVolumeSlider != null)
        {
            // Select the first interactive element cleanly
            Arkanoid.UINavigationService.Instance?.SelectGameObject(musicVolumeSlider.gameObject);
        }
    }

    /// <summary>
    /// Removes exactly what OnEnable added. Without this, a UnityEvent that gets the same listener
    /// again would call it twice after a reopen.
    /// </summary>
    private void OnDisable()
    {
        // --- Remove Listeners from UI elements ---
        musicVolumeSlider?.onValueChanged.RemoveListener(OnMusicVolumeChanged);
        sfxVolumeSlider?.onValueChanged.RemoveListener(OnSfxVolumeChanged);
        clutterIntensitySlider?.onValueChanged.RemoveListener(OnClutterIntensityChanged);
        mouseSensitivitySlider?.onValueChanged.RemoveListener(OnMouseSensitivityChanged);
        mouseControlPlayerDropdown?.onValueChanged.RemoveListener(OnMouseControlPlayerChanged);
        languageDropdown?.onValueChanged.RemoveListener(OnLanguageChanged);
        difficultyDropdown?.onValueChanged.RemoveListener(OnDifficultyChanged);
        windowModeDropdown?.onValueChanged.RemoveListener(OnWindowModeChanged);
        settingsBackButton?.onClick.RemoveListener(OnSettingsBackButtonClicked);
        // This static event is unsubscribed even when SettingsManager.Instance is already gone.
        LocalizationManager.OnLanguageChanged -= UpdateLanguageUI;

        // Unsubscribe from manager changes
        if (SettingsManager.Instance != null)
        {
            SettingsManager.Instance.OnMusicVolumeChanged -= UpdateMusicVolumeUI;
            SettingsManager.Instance.OnSfxVolumeChanged -= UpdateSfxVolumeUI;
            SettingsManager.Instance.OnClutterIntensityChanged -= UpdateClutterIntensityUI;
            SettingsManager.Instance.OnMouseSensitivityChanged -= UpdateMouseSensitivityUI;
            SettingsManager.Instance.OnMouseControlPlayerChanged -= UpdateMouseControlPlayerUI;
            SettingsManager.Instance.OnDifficultyChanged -= UpdateDifficultyUI;
            SettingsManager.Instance.OnWindowModeChanged -= UpdateWindowModeUI;
        }
    }

    /// <summary>
    /// Writes every control from SettingsManager without firing onValueChanged, so loading neither
    /// writes values back nor plays the slider tick. Dropdown options are cleared and re-added on
    /// each call, so repeated calls replace labels instead of appending them. A dropdown is skipped
    /// when LocalizationManager has no instance, since its labels come from it.
    /// </summary>
    private void LoadSettingsToUI()
    {
        if (SettingsManager.Instance == null) return;

        // Update Sliders without triggering events
        if (musicVolumeSlider != null) musicVolumeSlider.SetValueWithoutNotify(SettingsManager.Instance.MusicVolume);
        if (sfxVolumeSlider != null) sfxVolumeSlider.SetValueWithoutNotify(SettingsManager.Instance.SfxVolume);
        if (clutterIntensitySlider != null) clutterIntensitySlider.SetValueWithoutNotify(SettingsManager.Instance.ClutterIntensity);
        
        // Update Window Mode Dropdown
        if (windowModeDropdown != null && LocalizationManager.Instance != null)
        {
            windowModeDropdown.ClearOptions();
            windowModeDropdown.AddOptions(new List<string> {
                LocalizationManager.Instance.GetLocalizedValue("window_mode_windowed"),
                LocalizationManager.Instance.GetLocalizedValue("window_mode_borderless"),
                LocalizationManager.Instance.GetLocalizedValue("window_mode_fullscreen")
            });
            windowModeDropdown.SetValueWithoutNotify((int)SettingsManager.Instance.CurrentWindowMode);
            windowModeDropdown.RefreshShownValue();
        }

        if (mouseSensitivitySlider != null) mouseSensitivitySlider.SetValueWithoutNotify(SettingsManager.Instance.MouseSensitivity);

        // Update Label Texts
        UpdateMusicVolumeText(SettingsManager.Instance.MusicVolume);
        UpdateSfxVolumeText(SettingsManager.Instance.SfxVolume);
        UpdateClutterIntensityText(SettingsManager.Instance.ClutterIntensity);
        UpdateMouseSensitivityText(SettingsManager.Instance.MouseSensitivity);

        // Update Mouse Control Player Dropdown
        if (mouseControlPlayerDropdown != null && LocalizationManager.Instance != null)
        {
            mouseControlPlayerDropdown.ClearOptions();
            mouseControlPlayerDropdown.AddOptions(new List<string> {
                LocalizationManager.Instance.GetLocalizedValue("ui_player_1"),
                LocalizationManager.Instance.GetLocalizedValue("ui_player_2")
            });
            // A stored player number of 1 or 2 becomes index 0 or 1; for example, player 2 selects
            // the second option.
            mouseControlPlayerDropdown.SetValueWithoutNotify(SettingsManager.Instance.MouseControlPlayer - 1);
            mouseControlPlayerDropdown.RefreshShownValue();
        }

        // Update Language Dropdown
        if (languageDropdown != null && LocalizationManager.Instance != null)
        {
            languageDropdown.ClearOptions();
            
            // Each entry's key goes into cachedLanguageCodes and its value into the shown options
            // in the same loop, so dropdown option i maps to cachedLanguageCodes[i].
            var langs = LocalizationManager.Instance.GetAvailableLanguagesWithNames();
            cachedLanguageCodes.Clear();
            
            List<string> displayOptions = new List<string>();
            foreach (var kvp in langs)
            {
                cachedLanguageCodes.Add(kvp.Key);
                displayOptions.Add(kvp.Value);
            }
            
            languageDropdown.AddOptions(displayOptions);
            
            // If the stored code is not among the available languages, the first option is shown
            // while SettingsManager.Language keeps its old code until the user picks one. For
            // example, with codes en and fr and a stored de, IndexOf gives -1 and option 0 is
            // shown.
            int currentLangIndex = cachedLanguageCodes.IndexOf(SettingsManager.Instance.Language);
            if (currentLangIndex == -1) currentLangIndex = 0; // Default fallback
            
            languageDropdown.SetValueWithoutNotify(currentLangIndex);
            languageDropdown.RefreshShownValue();
        }

        // Update Difficulty Dropdown
        if (difficultyDropdown != null && LocalizationManager.Instance != null)
        {
            difficultyDropdown.ClearOptions();
            difficultyDropdown.AddOptions(new List<string> {
                LocalizationManager.Instance.GetLocalizedValue("difficulty_ultra_easy"),
                LocalizationManager.Instance.GetLocalizedValue("difficulty_easy"),
                LocalizationManager.Instance.GetLocalizedValue("difficulty_normal"),
                LocalizationManager.Instance.GetLocalizedValue("difficulty_hard")
            });
            // The four labels must follow Difficulty's numbering for this cast; a Difficulty value
            // of 2 shows the third label.
            difficultyDropdown.SetValueWithoutNotify((int)SettingsManager.Instance.Difficulty);
            difficultyDropdown.RefreshShownValue();
        }
    }

    // --- Event Handlers: Triggered when user changes a control ---
    private void OnMusicVolumeChanged(float value)
    {
        // The label is updated directly and the tick plays on every value change, which includes
        // each step of a drag.
        SettingsManager.Instance.MusicVolume = value;
        UpdateMusicVolumeText(value);
        AudioManager.Instance?.PlayUISliderTickSFX();
    }

    private void OnSfxVolumeChanged(float value)
    {
        SettingsManager.Instance.SfxVolume = value;
        UpdateSfxVolumeText(value);
        AudioManager.Instance?.PlayUISliderTickSFX();
    }

    private void OnClutterIntensityChanged(float value)
    {
        SettingsManager.Instance.ClutterIntensity = value;
        UpdateClutterIntensityText(value);
        AudioManager.Instance?.PlayUISliderTickSFX();
    }

    private void OnMouseSensitivityChanged(float value)
    {
        SettingsManager.Instance.MouseSensitivity = value;
        UpdateMouseSensitivityText(value);
        AudioManager.Instance?.PlayUISliderTickSFX();
    }

    private void OnMouseControlPlayerChanged(int index)
    {
        // Dropdown is zero-indexed (0, 1) but our Player ID is 1-indexed (1, 2)
        SettingsManager.Instance.MouseControlPlayer = index + 1;
        AudioManager.Instance?.PlayUIButtonClickSFX();
    }

    private void OnLanguageChanged(int index)
    {
        // An index outside cachedLanguageCodes, such as -1, changes nothing and plays no sound.
        if (LocalizationManager.Instance != null && index >= 0 && index < cachedLanguageCodes.Count)
        {
            SettingsManager.Instance.Language = cachedLanguageCodes[index];
            AudioManager.Instance?.PlayUIButtonClickSFX();
        }
    }

    private void OnDifficultyChanged(int index)
    {
        // The option index is cast straight to Difficulty, so options 0 to 3 become the enum
        // values 0 to 3.
        SettingsManager.Instance.Difficulty = (Difficulty)index;
        AudioManager.Instance?.PlayUIButtonClickSFX();
    }

    private void OnWindowModeChanged(int index)
    {
        SettingsManager.Instance.CurrentWindowMode = (WindowMode)index;
        AudioManager.Instance?.PlayUIButtonClickSFX();
    }

    private void OnSettingsBackButtonClicked()
    {
        AudioManager.Instance?.PlayUIButtonClickSFX();

        // PauseManager is checked first, so when both managers are active in the hierarchy, the
        // pause menu closes settings. When neither is active, the panel deactivates itself, which
        // runs OnDisable and removes all listeners.
        if (PauseManager.Instance != null && PauseManager.Instance.gameObject.activeInHierarchy)
        {
            PauseManager.Instance.CloseSettings();
        }
        else if (MainMenuManager.Instance != null && MainMenuManager.Instance.gameObject.activeInHierarchy)
        {
            MainMenuManager.Instance.CloseSettings();
        }
        else
        {
            Debug.LogWarning("Settings back button clicked, but neither PauseManager nor MainMenuManager is active.");
            gameObject.SetActive(false);
        }
    }

    // --- Event Handlers: Triggered when SettingsManager changes data from outside ---
    private void UpdateMusicVolumeUI(float value)
    {
        // Setting without notify keeps this event-driven update from re-entering
        // OnMusicVolumeChanged and writing the value back to the manager.
        if (musicVolumeSlider != null) musicVolumeSlider.SetValueWithoutNotify(value);
        UpdateMusicVolumeText(value);
    }

    private void UpdateSfxVolumeUI(float value)
    {
        // Same pattern as UpdateMusicVolumeUI: the slider is set silently and the label is updated
        // directly.
        if (sfxVolumeSlider != null) sfxVolumeSlider.SetValueWithoutNotify(value);
        UpdateSfxVolumeText(value);
    }

    private void UpdateClutterIntensityUI(float value)
    {
        if (clutterIntensitySlider != null) clutterIntensitySlider.SetValueWithoutNotify(value);
        UpdateClutterIntensityText(value);
    }

    private void UpdateMouseSensitivityUI(float value)
    {
        if (mouseSensitivitySlider != null) mouseSensitivitySlider.SetValueWithoutNotify(value);
        UpdateMouseSensitivityText(value);
    }

    private void UpdateLanguageUI()
    {
        // Rebuilds every control rather than just the language dropdown, because the window mode,
        // player and difficulty labels are localized too.
        LoadSettingsToUI();
    }

    private void UpdateMouseControlPlayerUI(int playerIndex)
    {
        // Update dropdown without triggering recursive event logic
        if (mouseControlPlayerDropdown != null)
        {
            // The player number 1 or 2 arrives here and is shifted to dropdown index 0 or 1.
            mouseControlPlayerDropdown.SetValueWithoutNotify(playerIndex - 1);
            mouseControlPlayerDropdown.RefreshShownValue();
        }
    }

    private void UpdateDifficultyUI(Difficulty difficulty)
    {
        if (difficultyDropdown != null)
        {
            // Same cast as in LoadSettingsToUI, so it depends on the option order matching
            // Difficulty's values.
            difficultyDropdown.SetValueWithoutNotify((int)difficulty);
            difficultyDropdown.RefreshShownValue();
        }
    }

    private void UpdateWindowModeUI(WindowMode windowMode)
    {
        if (windowModeDropdown != null)
        {
            // The index matches the windowed, borderless, fullscreen option order built in
            // LoadSettingsToUI.
            windowModeDropdown.SetValueWithoutNotify((int)windowMode);
            windowModeDropdown.RefreshShownValue();
        }
    }

    // --- Internal Text Rendering Helpers ---
    private void UpdateMusicVolumeText(float value)
    {
        // Shows a 0–1 value as a percentage: 0.756 becomes 75.6, which rounds to 76.
        if (musicVolumeValueText != null) musicVolumeValueText.text = Mathf.RoundToInt(value * 100f).ToString();
    }

    private void UpdateSfxVolumeText(float value)
    {
        if (sfxVolumeValueText != null) sfxVolumeValueText.text = Mathf.RoundToInt(value * 100f).ToString();
    }

    private void UpdateClutterIntensityText(float value)
    {
        if (clutterIntensityValueText != null) clutterIntensityValueText.text = Mathf.RoundToInt(value * 100f).ToString();
    }

    private void UpdateMouseSensitivityText(float value)
    {
        // Unlike the percentage labels, sensitivity shows its raw value to one decimal place; for
        // example, 1.34 shows as 1.3.
        if (mouseSensitivityValueText != null) mouseSensitivityValueText.text = value.ToString("F1");
    }
}
