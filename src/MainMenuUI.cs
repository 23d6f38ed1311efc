using UnityEngine;
using UnityEngine.UI;

#nullable enable
using TMPro;
using System.Linq;
using Arkanoid;
using NexusContentSystem.Core; // For INexusSaveService

/// <summary>
/// Manages the UI elements and interactions within the main menu.
/// Handles navigation between different menu panels (main, settings, high scores, level selection)
/// and updates UI text based on the current language.
/// </summary>
public class MainMenuUI : MonoBehaviour
{
    /// <summary>
    /// Cancel input that backs out of the open submenu; the handler is attached in OnEnable and
    /// detached in OnDisable, so it only fires while this component is enabled.
    /// </summary>
    [SerializeField] private UnityEngine.InputSystem.InputActionReference cancelAction;
    [SerializeField] private GameObject mainMenuPanel;
    [SerializeField] private GameObject startGameSubMenuPanel;
    [SerializeField] private GameObject settingsPanel;
    [SerializeField] private GameObject highScorePanel;
    [SerializeField] private GameObject loadLevelPanel;
    [SerializeField] private GameObject creditsPanel;
    [SerializeField] private GameObject achievementsPanel;
    [SerializeField] private GameObject levelButtonPrefab;
    [SerializeField] private GameObject achievementItemPrefab;
    [SerializeField] private Transform levelButtonContainer;
    [SerializeField] private Transform achievementsContainer;
    [SerializeField] private TextMeshProUGUI highScoreListText;
    [SerializeField] private TextMeshProUGUI highScoreTitleText;
    [SerializeField] private TextMeshProUGUI toggleModeButtonText;
    [SerializeField] private TextMeshProUGUI backButtonText;
    [SerializeField] private TextMeshProUGUI creditsTitleText;
    [SerializeField] private TextMeshProUGUI creditsContentText;
    [SerializeField] private TextMeshProUGUI achievementsTitleText;
    [SerializeField] private TextMeshProUGUI loadLevelTitleText;

    // Buttons
    [SerializeField] private UnityEngine.UI.Button startGameButton;
    [SerializeField] private UnityEngine.UI.Button loadGameButton;
    [SerializeField] private UnityEngine.UI.Button settingsButton;
    [SerializeField] private UnityEngine.UI.Button highScoresButton;
    [SerializeField] private UnityEngine.UI.Button achievementsButton;
    [SerializeField] private UnityEngine.UI.Button creditsButton;
    [SerializeField] private UnityEngine.UI.Button quitGameButton;
    [SerializeField] private UnityEngine.UI.Button singlePlayerButton;
    [SerializeField] private UnityEngine.UI.Button multiplayerButton;
    [SerializeField] private UnityEngine.UI.Button startGameSubMenuBackButton;
    [SerializeField] private UnityEngine.UI.Button settingsBackButton;
    [SerializeField] private UnityEngine.UI.Button highScoreToggleModeButton;
    [SerializeField] private UnityEngine.UI.Button highScoreBackButton;
    [SerializeField] private UnityEngine.UI.Button loadLevelPanelBackButton;
    [SerializeField] private UnityEngine.UI.Button achievementsBackButton;
    [SerializeField] private UnityEngine.UI.Button creditsBackButton;

    /// <summary>
    /// Which high score table is shown. OpenHighScores always resets it to Solo, so toggling never
    /// carries over between visits.
    /// </summary>
    private ScoreManager.GameMode currentHighScoreDisplayMode;

    private void OnEnable()
    {
        // Subscribing to performed is paired with the matching unsubscribe in OnDisable. Enable is
        // needed because an action reference does not fire until its action is enabled.
        if (cancelAction != null)
        {
            cancelAction.action.performed += OnCancelPerformed;
            cancelAction.action.Enable();
        }
    }

    private void OnDisable()
    {
        // Only the handler is removed and the action stays enabled, since other listeners may
        // share the same action asset.
        if (cancelAction != null)
        {
            cancelAction.action.performed -= OnCancelPerformed;
        }
    }

    private void OnCancelPerformed(UnityEngine.InputSystem.InputAction.CallbackContext context)
    {
        HandleEscapeKey();
    }

    /// <summary>
    /// Closes the currently open submenu panel (Settings, High Scores, or Level Selection)
    /// and returns to the main menu, or closes the Start Game submenu if it's open.
    /// </summary>
    private void HandleEscapeKey()
    {
        // Panels are checked in a fixed order and only the first open one is closed. Any other
        // overlay panels are tested before the Start Game submenu, because OnLevelSelected opens
        // that submenu from the level panel. If the main menu is the only panel showing, cancel
        // does nothing.
        if (settingsPanel != null && settingsPanel.activeSelf)
        {
            CloseSettings();
        }
        else if (highScorePanel != null && highScorePanel.activeSelf)
        {
            CloseHighScores();
        }
        else if (loadLevelPanel != null && loadLevelPanel.activeSelf)
        {
            CloseLoadLevelMenu();
        }
        else if (creditsPanel != null && creditsPanel.activeSelf)
        {
            CloseCredits();
        }
        else if (achievementsPanel != null && achievementsPanel.activeSelf)
        {
            CloseAchievements();
        }
        else if (startGameSubMenuPanel != null && startGameSubMenuPanel.activeSelf)
        {
            CloseStartGameSubMenu();
        }
    }

    /// <summary>
    /// Initializes the main menu UI, including setting up button listeners
    /// and ensuring the main menu panel is visible and submenu panels are hidden.
    /// </summary>
    public void InitializeUI()
    {
        // Basic null checks for essential UI elements
        if (cancelAction == null) Debug.LogWarning(string.Format("The script {0} is missing a reference to {1}", nameof(MainMenuUI), nameof(cancelAction)));
        // Missing references are only logged. Every later use is null-guarded, so a missing panel
        // disables that feature instead of throwing.
        if (mainMenuPanel == null) Debug.LogWarning(string.Format("The script {0} is missing a reference to {1}", nameof(MainMenuUI), nameof(mainMenuPanel)));
        if (startGameSubMenuPanel == null) Debug.LogWarning(string.Format("The script {0} is missing a reference to {1}", nameof(MainMenuUI), nameof(startGameSubMenuPanel)));
        if (settingsPanel == null) Debug.LogWarning(string.Format("The script {0} is missing a reference to {1}", nameof(MainMenuUI), nameof(settingsPanel)));
        if (highScorePanel == null) Debug.LogWarning(string.Format("The script {0} is missing a reference to {1}", nameof(MainMenuUI), nameof(highScorePanel)));
        if (loadLevelPanel == null) Debug.LogWarning(string.Format("The script {0} is missing a reference to {1}", nameof(MainMenuUI), nameof(loadLevelPanel)));
        if (creditsPanel == null) Debug.LogWarning(string.Format("The script {0} is missing a reference to {1}", nameof(MainMenuUI), nameof(creditsPanel)));
        if (achievementsPanel == null) Debug.LogWarning(string.Format("The script {0} is missing a reference to {1}", nameof(MainMenuUI), nameof(achievementsPanel)));
        if (levelButtonPrefab == null) Debug.LogWarning(string.Format("The script {0} is missing a reference to {1}", nameof(MainMenuUI), nameof(levelButtonPrefab)));
        if (achievementItemPrefab == null) Debug.LogWarning(string.Format("The script {0} is missing a reference to {1}", nameof(MainMenuUI), nameof(achievementItemPrefab)));
        if (levelButtonContainer == null) Debug.LogWarning(string.Format("The script {0} is missing a reference to {1}", nameof(MainMenuUI), nameof(levelButtonContainer)));
        if (achievementsContainer == null) Debug.LogWarning(string.Format("The script {0} is missing a reference to {1}", nameof(MainMenuUI), nameof(achievementsContainer)));
        if (highScoreListText == null) Debug.LogWarning(string.Format("The script {0} is missing a reference to {1}", nameof(MainMenuUI), nameof(highScoreListText)));
        if (highScoreTitleText == null) Debug.LogWarning(string.Format("The script {0} is missing a reference to {1}", nameof(MainMenuUI), nameof(highScoreTitleText)));
        if (toggleModeButtonText == null) Debug.LogWarning(string.Format("The script {0} is missing a reference to {1}", nameof(MainMenuUI), nameof(toggleModeButtonText)));
        if (backButtonText == null) Debug.LogWarning(string.Format("The script {0} is missing a reference to {1}", nameof(MainMenuUI), nameof(backButtonText)));
        if (creditsTitleText == null) Debug.LogWarning(string.Format("The script {0} is missing a reference to {1}", nameof(MainMenuUI), nameof(creditsTitleText)));
        if (creditsContentText == null) Debug.LogWarning(string.Format("The script {0} is missing a reference to {1}", nameof(MainMenuUI), nameof(creditsContentText)));
        if (achievementsTitleText == null) Debug.LogWarning(string.Format("The script {0} is missing a reference to {1}", nameof(MainMenuUI), nameof(achievementsTitleText)));
        if (loadLevelTitleText == null) Debug.LogWarning(string.Format("The script {0} is missing a reference to {1}", nameof(MainMenuUI), nameof(loadLevelTitleText)));

        // A scene context, when it exists, overrides the serialized container, so buttons are
        // placed in the scene's level selection content. The override is skipped when that content
        // is null, which keeps the serialized value.
        if (MainMenuSceneContext.Instance != null && MainMenuSceneContext.Instance.levelSelectionContent != null)
        {
            levelButtonContainer = MainMenuSceneContext.Instance.levelSelectionContent;
        }

        // Unlike the container above, these fields are assigned unconditionally from the context,
        // even when its values are null. The warnings above were logged for the serialized values,
        // so a null here goes unreported.
        if (MainMenuSceneContext.Instance != null)
        {
            creditsPanel = MainMenuSceneContext.Instance.creditsPanel;
            creditsTitleText = MainMenuSceneContext.Instance.creditsTitleText;
            creditsContentText = MainMenuSceneContext.Instance.creditsContentText;
            achievementsPanel = MainMenuSceneContext.Instance.achievementsPanel;
            achievementsContainer = MainMenuSceneContext.Instance.achievementsContent;
            achievementsTitleText = MainMenuSceneContext.Instance.achievementsTitleText;
            achievementsBackButton = MainMenuSceneContext.Instance.achievementsBackButton;
            loadLevelTitleText = MainMenuSceneContext.Instance.loadLevelTitleText;
        }

        // The menu needs a free, visible pointer, since gameplay may have hidden or locked it.
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;

        // Only these three panels are reset here. The other panels keep whatever active state the
        // scene gives them.
        if (settingsPanel != null) settingsPanel.SetActive(false);
        if (mainMenuPanel != null) mainMenuPanel.SetActive(true);
        if (startGameSubMenuPanel != null) startGameSubMenuPanel.SetActive(false);

        // Listeners are added without being removed first. Calling InitializeUI more than once
        // would register each handler again, so one click would run it several times.
        startGameButton?.onClick.AddListener(OpenStartGameSubMenu);
        loadGameButton?.onClick.AddListener(LoadGame);
        settingsButton?.onClick.AddListener(OpenSettings);
        highScoresButton?.onClick.AddListener(OpenHighScores);
        achievementsButton?.onClick.AddListener(OpenAchievements);
        creditsButton?.onClick.AddListener(OpenCredits);
        quitGameButton?.onClick.AddListener(QuitGame);

        singlePlayerButton?.onClick.AddListener(StartSinglePlayerGame);
        multiplayerButton?.onClick.AddListener(StartMultiplayerGame);
        startGameSubMenuBackButton?.onClick.AddListener(CloseStartGameSubMenu);

        settingsBackButton?.onClick.AddListener(CloseSettings);

        highScoreToggleModeButton?.onClick.AddListener(ToggleHighScoreDisplayMode);
        highScoreBackButton?.onClick.AddListener(CloseHighScores);

        loadLevelPanelBackButton?.onClick.AddListener(CloseLoadLevelMenu);
        
        achievementsBackButton?.onClick.AddListener(CloseAchievements);
        
        creditsBackButton?.onClick.AddListener(CloseCredits);

        // Sets the initial keyboard or gamepad focus. This uses Select rather than Push, so it
        // forms the base that later PopSelection calls return to.
        if (startGameButton != null)
        {
            UINavigationService.Instance?.SelectGameObject(startGameButton.gameObject);
        }
    }

    /// <summary>
    /// Opens the Credits panel and hides the main menu.
    /// Plays a UI button click sound.
    /// </summary>
    public void OpenCredits()
    {
        AudioManager.Instance?.PlayUIButtonClickSFX();
        if (mainMenuPanel != null) mainMenuPanel.SetActive(false);
        if (creditsPanel != null)
        {
            creditsPanel.SetActive(true);
            if (creditsTitleText != null)
            {
                // Texts are localized each time the panel opens, so a language change made in
                // Settings shows without a rebuild.
                creditsTitleText.text = LocalizationManager.Instance.GetLocalizedValue("credits_title");
            }
            if (creditsContentText != null)
            {
                creditsContentText.text = LocalizationManager.Instance.GetLocalizedValue("credits_content");
            }
            if (creditsBackButton != null)
            {
                // Each Open that pushes a selection is paired with a PopSelection in the matching
                // Close.
                UINavigationService.Instance?.PushSelection(creditsBackButton.gameObject);
            }
        }
    }

    /// <summary>
    /// Closes the Credits panel and returns to the main menu.
    /// Plays a UI button click sound.
    /// </summary>
    public void CloseCredits()
    {
        AudioManager.Instance?.PlayUIButtonClickSFX();
        if (creditsPanel != null) creditsPanel.SetActive(false);
        if (mainMenuPanel != null) mainMenuPanel.SetActive(true);

        // The Pop is not guarded by whether a push happened. Open pushes only when its panel and
        // focus target exist, so with a missing reference Close can pop an entry it never pushed.
        UINavigationService.Instance?.PopSelection();
    }

    /// <summary>
    /// Opens the Achievements panel and populates it with achievement items.
    /// </summary>
    public void OpenAchievements()
    {
        AudioManager.Instance?.PlayUIButtonClickSFX();
        if (mainMenuPanel != null) mainMenuPanel.SetActive(false);
        if (achievementsPanel != null)
        {
            achievementsPanel.SetActive(true);
            if (achievementsTitleText != null)
            {
                achievementsTitleText.text = LocalizationManager.Instance.GetLocalizedValue("achievements_title");
            }
            // This rebuilds the list on every open, so unlock states are current each time the
            // panel is shown.
            PopulateAchievements();

            if (achievementsBackButton != null)
            {
                UINavigationService.Instance?.PushSelection(achievementsBackButton.gameObject);
            }
        }
    }

    /// <summary>
    /// Closes the Achievements panel and returns to the main menu.
    /// </summary>
    public void CloseAchievements()
    {
        AudioManager.Instance?.PlayUIButtonClickSFX();
        if (achievementsPanel != null) achievementsPanel.SetActive(false);
        if (mainMenuPanel != null) mainMenuPanel.SetActive(true);

        UINavigationService.Instance?.PopSelection();
    }

    private void PopulateAchievements()
    {
        // This requires GameManager even though it is not used below; without it the list stays
        // unbuilt.
        if (achievementsContainer == null || achievementItemPrefab == null || GameManager.Instance == null)
        {
            Debug.LogWarning($"[MainMenuUI] Cannot populate achievements: Container={achievementsContainer != null}, Prefab={achievementItemPrefab != null}, GameManager={GameManager.Instance != null}");
            return;
        }

        foreach (Transform child in achievementsContainer)
        {
            // Destroy is deferred until the end of the frame, so old children still exist while
            // new items are added. Layout may briefly count both sets.
            Destroy(child.gameObject);
        }

        var service = ServiceLocator.Resolve<NexusContentSystem.Modules.Achievements.INexusAchievementService>();
        if (service == null)
        {
            Debug.LogError("[MainMenuUI] AchievementService not found!");
            return;
        }

        var contentService = ServiceLocator.Resolve<NexusContentSystem.Core.INexusContentService>();
        if (contentService == null)
        {
            Debug.LogError("[MainMenuUI] NexusContentService not found!");
            return;
        }

        // Achievements are listed in the order the content service returns them. A null entry is
        // skipped, so it produces no row.
        var allAchievements = contentService.GetAllContent<NexusContentSystem.Modules.Achievements.AchievementNexusSO>("Achievements").ToList();
        if (allAchievements.Count == 0)
        {
            Debug.LogWarning("[MainMenuUI] No achievements found in Resources/ScriptableObjects/Achievements!");
            return;
        }

        Debug.Log($"[MainMenuUI] Populating {allAchievements.Count} achievements.");

        foreach (var achievement in allAchievements)
        {
            if (achievement == null) continue;

            GameObject itemInstance = Instantiate(achievementItemPrefab, achievementsContainer);
            // If the prefab lacks AchievementItemUI, an empty instance stays in the list.
            AchievementItemUI itemUI = itemInstance.GetComponent<AchievementItemUI>();

            if (itemUI != null)
            {
                bool isUnlocked = service.IsUnlocked(achievement);
                itemUI.Setup(achievement, isUnlocked);
            }
        }
    }

    /// <summary>
    /// Opens the Start Game submenu and hides the main menu.
    /// Plays a UI button click sound.
    /// </summary>
    public void OpenStartGameSubMenu()
    {
        AudioManager.Instance?.PlayUIButtonClickSFX();
        if (mainMenuPanel != null) mainMenuPanel.SetActive(false);
        if (startGameSubMenuPanel != null)
        {
            startGameSubMenuPanel.SetActive(true);

            if (singlePlayerButton != null)
            {
                UINavigationService.Instance?.PushSelection(singlePlayerButton.gameObject);
            }
        }
    }

    /// <summary>
    /// Closes the Start Game submenu and returns to the main menu.
    /// Plays a UI button click sound.
    /// </summary>
    public void CloseStartGameSubMenu()
    {
        AudioManager.Instance?.PlayUIButtonClickSFX();
        if (mainMenuPanel != null) mainMenuPanel.SetActive(true);
        if (startGameSubMenuPanel != null) startGameSubMenuPanel.SetActive(false);

        UINavigationService.Instance?.PopSelection();
    }

    /// <summary>
    /// Opens the Start Game submenu.
    /// Plays a UI button click sound.
    /// </summary>
    public void StartGame()
    {
        AudioManager.Instance?.PlayUIButtonClickSFX();
        // This plays the click sound twice, because OpenStartGameSubMenu plays it too.
        OpenStartGameSubMenu();
    }

    /// <summary>
    /// Opens the level selection panel and hides the main menu.
    /// Plays a UI button click sound.
    /// </summary>
    public void LoadGame()
    {
        // OpenLoadLevelMenu plays the click.
        OpenLoadLevelMenu();
    }

    /// <summary>
    /// Opens the Settings panel and hides the main menu.
    /// Plays a UI button click sound.
    /// </summary>
    public void OpenSettings()
    {
        AudioManager.Instance?.PlayUIButtonClickSFX();
        if (mainMenuPanel != null) mainMenuPanel.SetActive(false);
        // Pushed before the panel opens and focuses its first control, so CloseSettings pops back
        // to the main menu's focus.
        if (settingsButton != null) UINavigationService.Instance?.PushSelection(settingsButton.gameObject);
        if (settingsPanel != null) settingsPanel.SetActive(true);
    }

    /// <summary>
    /// Selects a level from the level selection menu and opens the Start Game submenu
    /// to configure game options before starting.
    /// Plays a UI button click sound.
    /// </summary>
    /// <param name="levelIndex">The 0-based index of the selected level.</param>
    public void OnLevelSelected(int levelIndex)
    {
        AudioManager.Instance?.PlayUIButtonClickSFX();
        if (MainMenuManager.Instance != null)
        {
            // The index is stored on the manager because the level is only started later, by the
            // single-player or multiplayer button in the submenu.
            MainMenuManager.Instance.SelectedLevelIndex = levelIndex;



            // The level panel is hidden before the submenu opens, so that the submenu and not the
            // level list handles cancel. The level list's pushed selection is popped with it, so
            // backing out of the submenu returns to the main menu's focus.
            if (loadLevelPanel != null) loadLevelPanel.SetActive(false);
            UINavigationService.Instance?.PopSelection();


            OpenStartGameSubMenu();
        }
        else
        {
            Debug.LogError("MainMenuManager.Instance is null. Cannot select level.");
        }
    }

    /// <summary>
    /// Closes the Settings panel and returns to the main menu.
    /// Plays a UI button click sound and saves settings.
    /// </summary>
    public void CloseSettings()
    {
        AudioManager.Instance?.PlayUIButtonClickSFX();
        if (settingsPanel != null) settingsPanel.SetActive(false);
        if (mainMenuPanel != null) mainMenuPanel.SetActive(true);
        // Settings are saved only when the panel is closed through this method, which the back
        // button and the cancel input both call.
        SettingsManager.Instance?.SaveSettings();
        UINavigationService.Instance?.PopSelection();
    }

    /// <summary>
    /// Opens the High Scores panel, hides the main menu, and displays solo scores by default.
    /// Plays a UI button click sound.
    /// </summary>
    public void OpenHighScores()
    {
        AudioManager.Instance?.PlayUIButtonClickSFX();
        if (mainMenuPanel != null) mainMenuPanel.SetActive(false);
        if (highScorePanel != null)
        {
            highScorePanel.SetActive(true);
            currentHighScoreDisplayMode = ScoreManager.GameMode.Solo;
            UpdateHighScoreDisplay();
            if (toggleModeButtonText != null)
            {
                toggleModeButtonText.text = LocalizationManager.Instance.GetLocalizedValue("toggle_coop_mode");
            }

            if (highScoreToggleModeButton != null)
            {
                UINavigationService.Instance?.PushSelection(highScoreToggleModeButton.gameObject);
            }
        }
    }

    /// <summary>
    /// Closes the High Scores panel and returns to the main menu.
    /// Plays a UI button click sound.
    /// </summary>
    public void CloseHighScores()
    {
        AudioManager.Instance?.PlayUIButtonClickSFX();
        if (highScorePanel != null) highScorePanel.SetActive(false);
        if (mainMenuPanel != null) mainMenuPanel.SetActive(true);

        UINavigationService.Instance?.PopSelection();
    }

    /// <summary>
    /// Opens the load level menu, hides the main menu, and populates it with level buttons.
    /// </summary>
    public void OpenLoadLevelMenu()
    {
        AudioManager.Instance?.PlayUIButtonClickSFX();
        if (mainMenuPanel != null) mainMenuPanel.SetActive(false);
        if (loadLevelPanel != null)
        {
            loadLevelPanel.SetActive(true);
            if (loadLevelTitleText != null)
            {
                loadLevelTitleText.text = LocalizationManager.Instance.GetLocalizedValue("select_level_title");
            }
        }
        // This runs even when loadLevelPanel is null, so buttons may be built into a context
        // container that is not shown.
        PopulateLoadLevelMenu();
    }

    /// <summary>
    /// Closes the load level panel and returns to the main menu.
    /// Plays a UI button click sound.
    /// </summary>
    public void CloseLoadLevelMenu()
    {
        AudioManager.Instance?.PlayUIButtonClickSFX();
        if (mainMenuPanel != null) mainMenuPanel.SetActive(true);
        if (loadLevelPanel != null) loadLevelPanel.SetActive(false);

        UINavigationService.Instance?.PopSelection();
    }

    /// <summary>
    /// Populates the load level menu by creating buttons for each available level.
    /// Buttons show the localized level label and number, and are enabled based on unlock status.
    /// Locked buttons are made non-interactable and the first unlocked button receives the selection.
    /// </summary>
    private void PopulateLoadLevelMenu()
    {
        if (levelButtonContainer == null || levelButtonPrefab == null || LevelManager.Instance == null)
        {
            Debug.LogError("Load Level UI elements not assigned or LevelManager not initialized.");
            return;
        }

        foreach (Transform child in levelButtonContainer)
        {
            Destroy(child.gameObject);
        }

        var saveService = ServiceLocator.Resolve<INexusSaveService>();
        // A missing save service counts as level 0 unlocked, so the first level is always
        // playable. The index is 0-based: a value of 2 unlocks levels 1 to 3.
        int highestUnlockedLevel = saveService?.Profile.highestUnlockedLevel ?? 0;

        GameObject firstButtonGO = null;

        for (int i = 0; i < LevelManager.Instance.TotalLevels; i++)
        {
            GameObject buttonGO = Instantiate(levelButtonPrefab, levelButtonContainer);
            UnityEngine.UI.Button button = buttonGO.GetComponent<UnityEngine.UI.Button>();
            TextMeshProUGUI text = buttonGO.GetComponentInChildren<TextMeshProUGUI>();

            if (button != null && text != null)
            {
                // The loop variable is copied into a local so that each lambda captures its own
                // index rather than a shared one.
                int levelIndex = i;
                // The label is 1-based. For example, index 0 shows as the localized label followed
                // by "1".
                text.text = LocalizationManager.Instance.GetLocalizedValue("level_button_label") + " " + (levelIndex + 1).ToString();

                if (levelIndex <= highestUnlockedLevel)
                {
                    button.interactable = true;
                    button.onClick.AddListener(() => OnLevelSelected(levelIndex));
                    if (firstButtonGO == null)
                    {
                        firstButtonGO = buttonGO;
                    }
                }
                else
                {
                    button.interactable = false;
                    text.color = Color.grey;
                }
            }
            else
            {
                Debug.LogWarning("Level button prefab is missing Button or TextMeshProUGUI component.");
            }
        }

        // Focus goes to the first unlocked button. If no button could be made interactable, it
        // falls back to Back so that gamepad focus is never lost.
        if (firstButtonGO != null)
        {
            UINavigationService.Instance?.PushSelection(firstButtonGO);
        }
        else if (loadLevelPanelBackButton != null)
        {
            UINavigationService.Instance?.PushSelection(loadLevelPanelBackButton.gameObject);
        }
    }

    /// <summary>
    /// Toggles the high score display mode between Solo and Co-op and updates
    /// the displayed scores and the toggle button text.
    /// Plays a UI button click sound.
    /// </summary>
    public void ToggleHighScoreDisplayMode()
    {
        AudioManager.Instance?.PlayUIButtonClickSFX();
        // There are only two states, so the toggle flips between Solo and Coop.
        currentHighScoreDisplayMode = (currentHighScoreDisplayMode == ScoreManager.GameMode.Solo) ? ScoreManager.GameMode.Coop : ScoreManager.GameMode.Solo;
        UpdateHighScoreDisplay();

        if (toggleModeButtonText != null)
        {
            if (currentHighScoreDisplayMode == ScoreManager.GameMode.Solo)
            {
                // The button names the mode you would switch to, not the mode being shown.
                toggleModeButtonText.text = LocalizationManager.Instance.GetLocalizedValue("toggle_coop_mode");
            }
            else
            {
                toggleModeButtonText.text = LocalizationManager.Instance.GetLocalizedValue("toggle_solo_mode");
            }
        }
    }

    /// <summary>
    /// Updates the high score list text based on the currently selected display mode (Solo or Co-op).
    /// Retrieves scores from the ScoreManager and formats them into a human-readable string.
    /// </summary>
    private void UpdateHighScoreDisplay()
    {
        if (highScoreListText == null || highScoreTitleText == null) return;

        string titleKey = (currentHighScoreDisplayMode == ScoreManager.GameMode.Solo) ? "high_scores_solo_title" : "high_scores_coop_title";
        highScoreTitleText.text = LocalizationManager.Instance.GetLocalizedValue(titleKey);

        var scores = ScoreManager.Instance.GetHighScores(currentHighScoreDisplayMode);
        // The text is built by repeated string concatenation, which is fine for a short table. An
        // empty score list leaves the text blank.
        string displayText = "";
        
        for (int i = 0; i < scores.Count; i++)
        {
            // Each row reads "rank. name - score | theme-level". For example, the first entry for
            // Ann with 1200 points on theme 2, level 5 gives "1. Ann - 1200 | 2-5".
            displayText += $"{i + 1}. {scores[i].playerName} - {scores[i].score} | {scores[i].theme}-{scores[i].level}\n";
        }

        highScoreListText.text = displayText;
    }

    /// <summary>
    /// Quits the application.
    /// Plays a UI button click sound.
    /// </summary>
    public void QuitGame()
    {
        AudioManager.Instance?.PlayUIButtonClickSFX();
        // Application.Quit does nothing in the editor, so only the log message shows there.
        Application.Quit();
        Debug.Log("Quitting game...");
    }
    
    /// <summary>
    /// Starts a single-player game with the selected options.
    /// </summary>
    public void StartSinglePlayerGame()
    {
        AudioManager.Instance?.PlayUIButtonClickSFX();
        // A value of -1 means no level was picked, and the game then starts at level 0.
        int levelToLoad = (MainMenuManager.Instance != null && MainMenuManager.Instance.SelectedLevelIndex != -1)
            ? MainMenuManager.Instance.SelectedLevelIndex
            : 0;
        GameManager.Instance.StartGame(1, levelToLoad);
        // The selection is cleared after starting, so the next game from the main menu does not
        // reuse it. If MainMenuManager is missing, this line throws after the game has already
        // started.
        MainMenuManager.Instance.SelectedLevelIndex = -1;
    }

    /// <summary>
    /// Starts a multiplayer game with the selected options.
    /// </summary>
    public void StartMultiplayerGame()
    {
        AudioManager.Instance?.PlayUIButtonClickSFX();
        int levelToLoad = (MainMenuManager.Instance != null && MainMenuManager.Instance.SelectedLevelIndex != -1)
            ? MainMenuManager.Instance.SelectedLevelIndex
            : 0;
        // The first argument is the player count: 2 here, 1 for solo.
        GameManager.Instance.StartGame(2, levelToLoad);
        MainMenuManager.Instance.SelectedLevelIndex = -1;
    }
}
