/*
 * Holds the user settings in one persistent singleton, applies them to audio, screen mode,
 * localization and controls, and copies them to and from the save service's profile and system
 * data. Each property setter ignores unchanged values, then raises its own event plus
 * OnSettingsChanged; some also push the change straight to a subsystem. LoadSettings writes the
 * backing fields directly, bypassing the setters. It applies everything and raises only
 * OnSettingsChanged. Changes are stored only when SaveSettings runs, which also grants the
 * settings-based achievements.
 */
using System;
using NexusContentSystem.Core;
using NexusContentSystem.Modules.Achievements;
using UnityEngine;

public class SettingsManager : MonoBehaviour
{
    [SerializeField] private GameConfig config;
    /// <summary>
    /// Set by the first instance to run Awake; every later instance destroys itself.
    /// </summary>
    public static SettingsManager Instance { get; private set; }
    
    // Events
    public event Action OnSettingsChanged;
    public event Action<float> OnMusicVolumeChanged;
    public event Action<float> OnSfxVolumeChanged;
    public event Action<float> OnMouseSensitivityChanged;
    public event Action<string> OnLanguageChanged;
    public event Action<int> OnMouseControlPlayerChanged;
    public event Action<Difficulty> OnDifficultyChanged;
    public event Action<float> OnClutterIntensityChanged;
    public event Action<WindowMode> OnWindowModeChanged;
    public float MusicVolume
    {
        get => _musicVolume; set
        {
            // This is an exact float comparison. A slider reporting the same value does nothing,
            // but any differing value fires both events and re-applies audio.
            if (_musicVolume == value) return;
            _musicVolume = value;
            OnMusicVolumeChanged?.Invoke(_musicVolume);
            OnSettingsChanged?.Invoke();
            ApplyAudioSettings();
        }
    }
    public float SfxVolume
    {
        get => _sfxVolume;
        set
        {
            if (_sfxVolume == value) return;
            _sfxVolume = value;
            OnSfxVolumeChanged?.Invoke(_sfxVolume);
            OnSettingsChanged?.Invoke();
            ApplyAudioSettings();
        }
    }
    
    public float MouseSensitivity 
    {
        get => _mouseSensitivity;
        set
        {
            if (_mouseSensitivity == value) return;
            _mouseSensitivity = value;
            OnMouseSensitivityChanged?.Invoke(_mouseSensitivity);
            OnSettingsChanged?.Invoke();
        }
    }

    public string Language
    {
        get => _language;
        set
        {
            if (_language == value) return;
            _language = value;
            // Localization switches before the events fire, so listeners already see the new
            // language active.
            LocalizationManager.Instance?.SetLanguage(_language);
            OnLanguageChanged?.Invoke(_language);
            OnSettingsChanged?.Invoke();
        }
    }

    public int MouseControlPlayer
    {
        get => _mouseControlPlayer;
        set
        {
            if (_mouseControlPlayer == value) return;
            _mouseControlPlayer = value;
            OnMouseControlPlayerChanged?.Invoke(_mouseControlPlayer);
            OnSettingsChanged?.Invoke();
            // The controls manager is told only after the events, unlike Language, so listeners
            // run before the new pad is applied there.
            ControlsManager.Instance?.UpdateMouseControlPlayer(_mouseControlPlayer);
        }
    }

    public Difficulty Difficulty
    {
        get => _difficulty;
        set
        {
            if(_difficulty == value) return;
            _difficulty = value;
            OnDifficultyChanged?.Invoke(_difficulty);
            OnSettingsChanged?.Invoke();
        }
    }

    public float ClutterIntensity
    {
        get => _clutterIntensity;
        set
        {
            // Clamping comes before the comparison. Setting 1.5 while the value is already 1
            // changes nothing and fires no events. A real change is also broadcast on the global
            // GameEvents channel.
            float clampedValue = Mathf.Clamp01(value);
            if (_clutterIntensity == clampedValue) return;
            _clutterIntensity = clampedValue;
            OnClutterIntensityChanged?.Invoke(_clutterIntensity);
            GameEvents.OnClutterSettingsChanged?.Invoke(_clutterIntensity);
            OnSettingsChanged?.Invoke();
        }
    }

    public WindowMode CurrentWindowMode
    {
        get => _windowMode;
        set
        {
            if (_windowMode == value) return;
            _windowMode = value;
            OnWindowModeChanged?.Invoke(_windowMode);
            OnSettingsChanged?.Invoke();
            // The screen mode changes only after the listeners have run.
            ApplyGraphicsSettings();
        }
    }

    // Audio
    private float _musicVolume = 0.7f; // Default music volume
    /// <summary>
    /// These defaults stay in effect when no save service resolves.
    /// </summary>
    private float _sfxVolume = 0.7f; // Default SFX volume
    // Input
    private float _mouseSensitivity = 0.7f; // Default mouse sensitivity from 0 to 1.
    // Gameplay
    private float _clutterIntensity = 1.0f; // Default intensity from 0 (off) to 1 (chaos)
    // Localization
    private string _language = "en"; // Default language is English
    private int _mouseControlPlayer = 1; // Default mouse control player pad 1 or pad 2
    private Difficulty _difficulty = Difficulty.Normal;
    // Graphics
    private WindowMode _windowMode = WindowMode.Fullscreen; // Default window mode
    
    private void Awake()
    {
        if (config == null)
        {
            Debug.LogWarning("The script SettingsManager is missing a reference to config");
        }
        // A missing config only logs a warning. A duplicate destroys its whole GameObject,
        // including any other components on it.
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
    
    /// <summary>
    /// Awake does not load settings, so the defaults stay in effect until Initialize or
    /// LoadSettings is called.
    /// </summary>
    public void Initialize()
    {
        LoadSettings();
    }

    public void LoadSettings()
    {
        var saveService = ServiceLocator.Resolve<INexusSaveService>();
        // Without a save service, the current values are kept and nothing is applied or raised.
        if (saveService == null) return;

        var profile = saveService.Profile;
        var system = saveService.System;
            
        // The fields are assigned directly, so clutter is not clamped here. An integer with no
        // matching enum name yields an unnamed Difficulty or WindowMode.
        _musicVolume = profile.musicVolume;
        _sfxVolume = profile.sfxVolume;
        _mouseSensitivity = profile.mouseSensitivity;
        _clutterIntensity = profile.clutterIntensity;
        _language = profile.language;
        _mouseControlPlayer = profile.mouseControlPlayer;
        _difficulty = (Difficulty)profile.difficulty;
        _windowMode = (WindowMode)system.windowMode;

        ApplyAudioSettings();
        ApplyGraphicsSettings();
        // These calls repeat the setters' side effects by hand. The per-setting events such as
        // OnMusicVolumeChanged are not raised, so UI should refresh on OnSettingsChanged.
        GameEvents.OnClutterSettingsChanged?.Invoke(_clutterIntensity);
        LocalizationManager.Instance?.SetLanguage(_language);
        ControlsManager.Instance?.UpdateMouseControlPlayer(_mouseControlPlayer);
        OnSettingsChanged?.Invoke();
        Debug.Log("Settings Loaded.");
    }

    public void SaveSettings()
    {
        var saveService = ServiceLocator.Resolve<INexusSaveService>();
        if (saveService == null) return;

        var profile = saveService.Profile;
            
        profile.musicVolume = _musicVolume;
        profile.sfxVolume = _sfxVolume;
        profile.mouseSensitivity = _mouseSensitivity;
        profile.clutterIntensity = _clutterIntensity;
        profile.language = _language;
        profile.mouseControlPlayer = _mouseControlPlayer;
        profile.difficulty = (int)_difficulty;
            
        var system = saveService.System;
        system.windowMode = (int)_windowMode;
        
        // The profile and the system data are written separately, and the window mode goes only
        // into the system data.
        saveService.SaveProfile();
        saveService.SaveSystem();
        // Achievements are checked only on save, so changing difficulty without saving grants
        // nothing.
        CheckSettingsAchievements();
        Debug.Log("Settings Saved.");
    }

    private void CheckSettingsAchievements()
    {
        var achievementService = ServiceLocator.Resolve<INexusAchievementService>();
        if (achievementService == null) return;
        if (_difficulty == Difficulty.Easy)
        {
            achievementService.UnlockAchievement("ACH_BABY_RAT");
        }
        if (_difficulty == Difficulty.Hard)
        {
            achievementService.UnlockAchievement("ACH_GYM_RAT");
        }
        // The 0.001 tolerance counts near-zero slider positions as off. All four conditions must
        // hold together with Easy difficulty.
        if (_difficulty == Difficulty.Easy && _musicVolume <= 0.001f && _sfxVolume <= 0.001f && _clutterIntensity <= 0.001f && _language != "en")
        {
            achievementService.UnlockAchievement("ACH_NOT_DESIGNED");
        }
    }
    
    private void ApplyAudioSettings()
    {
        AudioManager.Instance?.SetMusicVolume(_musicVolume);
        AudioManager.Instance?.SetSfxVolume(_sfxVolume);
        Debug.Log($"Applying Audio Settings: Music={_musicVolume}, SFX={_sfxVolume}");
    }

    private void ApplyGraphicsSettings()
    {
        // Borderless maps to FullScreenWindow and Fullscreen to ExclusiveFullScreen. A value
        // outside the three cases leaves the screen mode unchanged.
        switch (_windowMode)
        {
            case WindowMode.Windowed:
                Screen.fullScreenMode = FullScreenMode.Windowed;
                break;
            case WindowMode.Borderless:
                Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
                break;
            case WindowMode.Fullscreen:
                Screen.fullScreenMode = FullScreenMode.ExclusiveFullScreen;
                break;
        }
        Debug.Log($"Applying Graphics Settings: WindowMode={_windowMode}");
    }
    
    /// <summary>
    /// Applying already happened in each setter, so this only persists and checks achievements.
    /// </summary>
    public void ApplyAndSaveAllSettings()
    {
        SaveSettings();
    }
}
