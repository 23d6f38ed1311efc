/*
 * Keeps a single menu controller alive across scene loads. Each time the scene named MainMenuScene
 * loads, it finds that scene's MainMenuUI, initializes it and starts the menu music. The UI comes
 * from MainMenuSceneContext when that object has set its Instance, and from a scene-wide search
 * otherwise. The reference is cleared whenever any other scene loads. The start methods set the
 * player count before asking NavigationService to load GameScene. The remaining public methods
 * pass straight through to the held MainMenuUI and do nothing while none is held.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems; // Added for EventSystem
using TMPro;
using Arkanoid; // For accessing NavigationService
using System; // Needed for Action

// Main controller for the main menu scene, handling UI updates and scene navigation.
public class MainMenuManager : MonoBehaviour
{
    public static MainMenuManager Instance { get; private set; }
    private MainMenuUI _mainMenuUI;

    /// <summary>
    /// Starts at -1 until a caller assigns it; nothing in this class reads or changes it.
    /// </summary>
    public int SelectedLevelIndex { get; set; } = -1;

    private void Awake()
    {
        // Only the first instance subscribes to sceneLoaded, so OnSceneLoaded runs once per load;
        // later copies are destroyed before they can subscribe.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject); // Persist across scenes
            SceneManager.sceneLoaded += OnSceneLoaded;
        }
        else
        {
            Destroy(gameObject);
        }
    }
    
    public void Initialize()
    {
        Debug.Log("MainMenuManager Initialized.");
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "MainMenuScene")
        {
            Debug.Log("MainMenuScene loaded. Initializing scene references...");
            
            if (MainMenuSceneContext.Instance != null)
            {
                _mainMenuUI = MainMenuSceneContext.Instance.mainMenuUI;
                if (_mainMenuUI != null)
                {
                    _mainMenuUI.InitializeUI();
                }
                else
                {
                    Debug.LogError("MainMenuUI not assigned in MainMenuSceneContext!");
                }
            }
            else
            {
                Debug.LogWarning("MainMenuSceneContext not found in MainMenuScene. Falling back to Find (not recommended).");
                _mainMenuUI = FindAnyObjectByType<MainMenuUI>();
                _mainMenuUI?.InitializeUI();
            }
            AudioManager.Instance?.PlayMainMenuMusic();
        }
        else
        {
            // Clearing the reference here makes the forwarding methods below do nothing outside
            // the menu scene.
            _mainMenuUI = null;
        }
    }

    private void OnDestroy()
    {
        // Copies destroyed in Awake never subscribed, and removing a handler that was never added
        // has no effect.
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    public void StartSinglePlayerGame()
    {
        PlayerService.Instance?.SetPlayerCount(1);
        NavigationService.Instance?.LoadScene("GameScene", null);
    }

    public void StartMultiplayerGame()
    {
        PlayerService.Instance?.SetPlayerCount(2);
        NavigationService.Instance?.LoadScene("GameScene", null);
    }

    // Delegate methods to MainMenuUI
    public void OpenStartGameSubMenu() => _mainMenuUI?.OpenStartGameSubMenu();
    public void CloseStartGameSubMenu() => _mainMenuUI?.CloseStartGameSubMenu();
    public void OpenSettings() => _mainMenuUI?.OpenSettings();
    public void CloseSettings() => _mainMenuUI?.CloseSettings();
    public void OpenHighScores() => _mainMenuUI?.OpenHighScores();
    public void CloseHighScores() => _mainMenuUI?.CloseHighScores();
    public void ToggleHighScoreDisplayMode() => _mainMenuUI?.ToggleHighScoreDisplayMode();
    public void QuitGame() => _mainMenuUI?.QuitGame();
}
