using Arkanoid;
using UnityEngine;

/// <summary>
/// GameScene's pause menu. Instance lives only as long as the scene, so in the main menu the
/// settings panel closes through MainMenuManager instead.
/// </summary>
public class PauseManager : MonoBehaviour
{
    public static PauseManager Instance { get; private set; }

    [SerializeField] private GameObject pausePanel;
    [SerializeField] private GameObject settingsPanel;

    private bool _isPaused;
    private float _timeScaleBeforePause = 1f;

    private void Awake()
    {
        Instance = this;
        if (pausePanel != null) pausePanel.SetActive(false);
        if (settingsPanel != null) settingsPanel.SetActive(false);
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Pausing freezes play and frees the cursor; pausing again hides the menus, restores the time
    /// scale and locks the cursor as a level start does.
    /// </summary>
    public void TogglePause()
    {
        _isPaused = !_isPaused;
        if (_isPaused)
        {
            _timeScaleBeforePause = Time.timeScale;
            Time.timeScale = 0f;
            if (pausePanel != null) pausePanel.SetActive(true);
            NavigationService.Instance?.SetCursorState(true, CursorLockMode.None);
            Debug.Log("Game paused.");
        }
        else
        {
            if (pausePanel != null) pausePanel.SetActive(false);
            if (settingsPanel != null) settingsPanel.SetActive(false);
            Time.timeScale = _timeScaleBeforePause;
            NavigationService.Instance?.SetCursorState(false, CursorLockMode.Locked);
            Debug.Log("Game resumed.");
        }
    }

    /// <summary>
    /// The settings panel takes the pause panel's place.
    /// </summary>
    public void OpenSettings()
    {
        AudioManager.Instance?.PlayUIButtonClickSFX();
        if (pausePanel != null) pausePanel.SetActive(false);
        if (settingsPanel != null) settingsPanel.SetActive(true);
    }

    /// <summary>
    /// Saves the settings, as the main menu does on close, and returns to the pause panel.
    /// </summary>
    public void CloseSettings()
    {
        if (settingsPanel != null) settingsPanel.SetActive(false);
        if (pausePanel != null) pausePanel.SetActive(true);
        SettingsManager.Instance?.SaveSettings();
    }
}
