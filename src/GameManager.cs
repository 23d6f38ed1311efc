/*
 * Persistent singleton that drives a run from start to finish. StartGame stores the chosen level
 * and game mode and loads GameScene; OnSceneLoaded then hands the scene's context references to
 * the player and ball services and loads that level. A level-clear event runs a timed coroutine
 * that records the unlocked level, checks achievements and either loads the next level or ends the
 * run as a win. A game-over event fades to black and ends it as a loss. Both endings freeze time
 * and show high score input, and ReturnToMainMenu restores time before loading the menu. Unloading
 * GameScene stops running coroutines and drops scene references.
 */
using Arkanoid;
using NexusContentSystem.Core;
using NexusContentSystem.Modules.Achievements;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Singleton that controls the high-level game logic, such as starting, level clearing, and game over.
/// </summary>
public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Singleton instance of GameManager.
    /// </summary>
    public static GameManager Instance { get; private set; }


    [SerializeField] private GameConfig config; // Reference to the game configuration
    public GameConfig Config => config;

    /// <summary>
    /// WaitForSeconds uses scaled time, so this delay stretches or stalls if Time.timeScale changes
    /// while a clear is pending.
    /// </summary>
    [SerializeField] private float levelClearDelay = 2f; // Wait before loading next level

    private HighScoreUIHandler highScoreUIHandler;

    /// <summary>
    /// Set for the whole level-clear coroutine so that further clear events during the delay are
    /// ignored instead of starting a second transition.
    /// </summary>
    public bool IsLevelTransitioning { get; private set; } = false;

    /// <summary>
    /// StartGame writes this before GameScene loads; OnSceneLoaded reads it to pick the level and
    /// HandleLevelClear increments it after each clear.
    /// </summary>
    private int currentLevelIndex = 0; // 0-based index for current level
    public int CurrentLevelIndex => currentLevelIndex;

    
    private ScoreManager.GameMode currentGameMode;

    /// <summary>
    /// True only when a run began at index 0, and it decides whether finishing the last level
    /// unlocks ACH_COMPLETIONIST.
    /// </summary>
    private bool isCompletionistRun = false;

    private const string HIGHEST_UNLOCKED_LEVEL_KEY = "HighestUnlockedLevel";

    private void Awake()
    {
        // Only the first instance subscribes to scene and game events, so duplicates created by
        // reloading a scene are destroyed before they can double the handlers.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            SceneManager.sceneLoaded += OnSceneLoaded;
            SceneManager.sceneUnloaded += OnSceneUnloaded;
            GameEvents.OnLevelCleared += LevelCleared;
            GameEvents.OnGameOverTriggered += GameOverTrigger;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Called by UI to start the game based on selected player count and selected level.
    /// </summary>
    /// <param name="selectedPlayerCount">1 for Solo, 2 for Co-op</param>
    /// <param name="startLevel">The level index to start from (0 for 0-bricks level)</param>
    public void StartGame(int selectedPlayerCount, int startLevel)
    {
        // The resets happen before the scene load, and the stored index and mode outlive the load
        // because this object is kept with DontDestroyOnLoad.
        ScoreManager.Instance?.ResetScores();
        BallService.Instance?.ResetDestructionCount();
        BonusDropManager.Instance?.ResetState();

        // Set player count so SpawnPlayers knows how many to spawn based on the selected prefab
        PlayerService.Instance?.SetPlayerCount(selectedPlayerCount);

        currentLevelIndex = startLevel;
        isCompletionistRun = (startLevel == 0);
        // Any player count other than 1 is treated as Co-op.
        currentGameMode = (selectedPlayerCount == 1) ? ScoreManager.GameMode.Solo : ScoreManager.GameMode.Coop;

        NavigationService.Instance?.LoadScene("GameScene", null);
    }

    private void Start()
    {
        // The Bootstrap scene has no content of its own here, so it forwards straight to the main
        // menu.
        if (SceneManager.GetActiveScene().name == "Bootstrap")
        {
            NavigationService.Instance?.LoadScene("MainMenuScene", null);
        }
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // The order matters: players and ball spawn points are set up first, the level state is
        // reset and scene objects are found before LoadLevel, and the first ball is spawned only
        // after the level is loaded.
        if (scene.name == "GameScene")
        {
            Debug.Log("GameScene loaded. Initializing scene references...");
            
            // Without a GameSceneContext no players, balls or level are set up, but the cursor is
            // still locked and game music still starts.
            if (GameSceneContext.Instance != null)
            {
                highScoreUIHandler = GameSceneContext.Instance.highScoreUIHandler;

                PlayerService.Instance?.SpawnPlayers(
                    GameSceneContext.Instance.playerSpawnPoints
                );

                BallService.Instance?.SetSpawnPoints(
                    GameSceneContext.Instance.ballSpawnPoints
                );

                if (LevelManager.Instance != null)
                {
                    EnvironmentService.Instance?.FindRenderersInScene();
                    LevelManager.Instance.ResetLevelState();
                    LevelManager.Instance.FindAlarmGameObjectsInScene();
                    LevelManager.Instance.FindBricksContainerInScene();
                    LevelManager.Instance.LoadLevel(currentLevelIndex);
                    BallService.Instance?.SpawnInitialBall();
                }
            }
            
            NavigationService.Instance?.SetCursorState(false, CursorLockMode.Locked);
            AudioManager.Instance?.PlayGameMusic();
        }
        else if (scene.name == "MainMenuScene")
        {
            NavigationService.Instance?.SetCursorState(true, CursorLockMode.None);
            AudioManager.Instance?.PlayMainMenuMusic();
        }
    }

    public void LevelCleared()
    {
        if (IsLevelTransitioning)
            return;
        
        Debug.Log("GameManager: Level Cleared!");
        StartCoroutine(HandleLevelClear());
    }

    private void CheckLevelAchievements(int levelNumber)
    {
        var achievementService = ServiceLocator.Resolve<INexusAchievementService>();
        if (achievementService == null) return;

        // The else-if chain unlocks only the highest threshold reached in one call; a run that
        // starts past level 20 and first clears level 45 unlocks ACH_LEVEL_40 here and not
        // ACH_LEVEL_20.
        if (levelNumber >= 100)
            achievementService.UnlockAchievement("ACH_LEVEL_100");
        else if (levelNumber >= 80)
            achievementService.UnlockAchievement("ACH_LEVEL_80");
        else if (levelNumber >= 60)
            achievementService.UnlockAchievement("ACH_LEVEL_60");
        else if (levelNumber >= 40)
            achievementService.UnlockAchievement("ACH_LEVEL_40");
        else if (levelNumber >= 20)
            achievementService.UnlockAchievement("ACH_LEVEL_20");
    }

    private IEnumerator HandleLevelClear()
    {
        // Set before the first yield, so a clear event that arrives while the confetti plays is
        // turned away by LevelCleared.
        IsLevelTransitioning = true;
        
        Debug.Log("GameManager: Level Cleared!");

        // Trigger confetti
        if (WholeScreenEffectsManager.Instance != null)
        {
            WholeScreenEffectsManager.Instance.PlayConfettiSequence();
        }

        // Wait before moving on
        yield return new WaitForSeconds(levelClearDelay);

        // Update Unlocked Levels
        // Save the new level as unlocked if it's the highest so far
        var savedata = ServiceLocator.Resolve<INexusSaveService>();
        if (savedata != null)
        {
            int highestUnlocked = savedata.Profile.highestUnlockedLevel;
            // Clearing index 4, the fifth level, stores 5, which is also the index of the level
            // that comes next; the profile is saved only when this beats the stored value.
            if (currentLevelIndex + 1 > highestUnlocked)
            {
                savedata.Profile.highestUnlockedLevel = currentLevelIndex + 1;
                savedata.SaveProfile();
                Debug.Log($"New highest unlocked level: {currentLevelIndex + 1}");
            }
            
            // Sits inside the save-service check, so level achievements are skipped when no save
            // service is registered.
            CheckLevelAchievements(currentLevelIndex + 1);
        }

        // Move to next level index
        currentLevelIndex++;

        // Pending respawns from the finished level are cancelled before the next level loads, so
        // they cannot add balls on top of the one spawned below.
        BallService.Instance?.CancelPendingRespawns();
        BallService.Instance?.ResetDestructionCount();

        // With TotalLevels 10, clearing index 9 raises the index to 10, which fails this test and
        // ends the run as a win.
        if (currentLevelIndex < LevelManager.Instance.TotalLevels)
        {
            LevelManager.Instance.LoadLevel(currentLevelIndex);

            BallService.Instance?.SpawnBall(); // Spawn after level is loaded
            IsLevelTransitioning = false;
        }
        else
        {
            Debug.Log("All levels completed!");
            
            if (isCompletionistRun)
            {
                ServiceLocator.Resolve<INexusAchievementService>()?.UnlockAchievement("ACH_COMPLETIONIST");
            }
            
            BallService.Instance?.DestroyAllBalls();
            CheckGameOver(true);
            // Time is frozen after the win UI is shown; ReturnToMainMenu is where it is set back
            // to 1.
            Time.timeScale = 0f;
            IsLevelTransitioning = false;
        }
    }

    private void CheckGameOver(bool won)
    {
        // Music changes first, even when no high score UI is available.
        if (won) AudioManager.Instance?.PlayGameWinMusic();
        else AudioManager.Instance?.PlayGameLossMusic();

        // The handler is set only while GameScene is loaded with a context, so outside it the
        // game-over step is just the music change.
        if (highScoreUIHandler != null)
        {
            // Unlock cursor so the player can type their initials
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;

            // Determine which scores qualify BEFORE showing the UI
            var qualifyingScores = new System.Collections.Generic.List<(int playerNumber, int score)>();
            
            // Solo checks only player 1; Co-op checks both players separately, so neither, one or
            // both may be offered score entry.
            if (currentGameMode == ScoreManager.GameMode.Solo)
            {
                int score = ScoreManager.Instance.GetScore(1);
                if (ScoreManager.Instance.DoesScoreQualifyForHighScore(currentGameMode, score))
                {
                    qualifyingScores.Add((1, score));
                }
            }
            else if (currentGameMode == ScoreManager.GameMode.Coop)
            {
                int scoreP1 = ScoreManager.Instance.GetScore(1);
                if (ScoreManager.Instance.DoesScoreQualifyForHighScore(currentGameMode, scoreP1))
                {
                    qualifyingScores.Add((1, scoreP1));
                }
                
                int scoreP2 = ScoreManager.Instance.GetScore(2);
                if (ScoreManager.Instance.DoesScoreQualifyForHighScore(currentGameMode, scoreP2))
                {
                    qualifyingScores.Add((2, scoreP2));
                }
            }

            // Retrieve the Theme and Level to identify the leaderboard
            string themeID = "1";
            string levelID = "1";
            if (LevelManager.Instance != null)
            {
                // On a win the index was already advanced, so the level just played is the previous one.
                int playedLevelIndex = won ? currentLevelIndex - 1 : currentLevelIndex;
                
                // Clamp it so we don't go out of bounds
                playedLevelIndex = Mathf.Clamp(playedLevelIndex, 0, LevelManager.Instance.TotalLevels - 1);
                
                // The IDs are passed as strings and stay "1" when there is no LevelManager.
                themeID = LevelManager.Instance.GetThemeID(playedLevelIndex).ToString();
                levelID = LevelManager.Instance.GetLevelID(playedLevelIndex).ToString();
            }

            highScoreUIHandler.ShowHighScoreInput(qualifyingScores, currentGameMode, won, themeID, levelID);
        }
    }

    /// <summary>
    /// Triggers Game Over (called if all balls are gone).
    /// </summary>
    public void GameOverTrigger()
    {
        // Each call starts its own routine; the routine itself destroys the balls, fades and then
        // shows the loss UI.
        StartCoroutine(GameOverRoutine());
    }

    private IEnumerator GameOverRoutine()
    {
        Debug.Log("Game Over Triggered! Processing Game Over...");
        
        BallService.Instance?.DestroyAllBalls();

        // Fade out before showing the UI
        if (WholeScreenEffectsManager.Instance != null)
        {
            // The fade reports completion through a callback, and WaitUntil polls this captured
            // flag every frame, so the routine stays here until the callback runs.
            bool fadeComplete = false;
            WholeScreenEffectsManager.Instance.FadeToBlack(() => {
                fadeComplete = true;
            });
            yield return new WaitUntil(() => fadeComplete);
        }
        
        CheckGameOver(false);
        // Freezing time comes after the UI has been told to show, in the same order as the win
        // path.
        Time.timeScale = 0f;
        yield return null;
    }

    private void OnDestroy()
    {
        // Only the registered instance unsubscribes, matching Awake, where only that instance
        // subscribed.
        if (Instance == this)
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneUnloaded -= OnSceneUnloaded;
            GameEvents.OnLevelCleared -= LevelCleared;
            GameEvents.OnGameOverTriggered -= GameOverTrigger;
            Instance = null;
        }
    }

    private void OnSceneUnloaded(Scene scene)
    {
        if (scene.name == "GameScene")
        {
            Debug.Log("GameScene unloaded. Clearing scene-specific references and stopping coroutines.");
            // This ends any level-clear or game-over coroutine that is still running when the
            // player leaves the game scene.
            StopAllCoroutines();
            // A level clear stopped during its delay would otherwise leave every later clear ignored.
            IsLevelTransitioning = false;
            BallService.Instance?.ClearSpawnPoints();
            PoolService.Instance?.ClearAllPools();

            // Cleared so CheckGameOver does not use a handler that belonged to the unloaded scene.
            highScoreUIHandler = null;
        }
    }

    public void ReturnToMainMenu()
    {
        // Time must be unfrozen before loading, since both endings leave Time.timeScale at 0.
        Time.timeScale = 1f;
        NavigationService.Instance?.LoadScene("MainMenuScene", null);
    }
}
