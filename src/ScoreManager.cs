/*
 * Tracks per-player scores for the current game and a saved top-ten high score table per game
 * mode. AddScore scales each award by theme and difficulty multipliers from the resolved config,
 * adds it to the running total, checks score achievements, raises onScoreChanged and can show a
 * floating popup. Initialize loads the tables from the save service's profile JSON, and each
 * AddHighScore writes its mode's table back, so Initialize should run before the tables are read.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using TMPro;
using NexusContentSystem.Core;
using System.Linq;
using NexusContentSystem.Modules.Achievements;

/// <summary>
/// Manages player scores and high scores.
/// </summary>
public class ScoreManager : MonoBehaviour
{
    private static ScoreManager _instance;
    private static bool _isShuttingDown;

    public static ScoreManager Instance
    {
        get
        {
            // After application quit this returns null instead of searching or creating, so calls
            // during teardown do not build a new ScoreManager.
            if (_isShuttingDown) return null;
            
            if (_instance == null)
            {
                _instance = FindAnyObjectByType<ScoreManager>();
                // Outside play mode nothing is created, so the getter can return null there.
                if (_instance == null && Application.isPlaying)
                {
                    _instance = new GameObject(nameof(ScoreManager)).AddComponent<ScoreManager>();
                }
            }
            return _instance;
        }
    }

    private GameConfig GetConfig()
    {
        // Falls back from the assigned config to LevelManager's, then BallService's; a null result
        // makes AddScore use multipliers of 1.
        if (config != null) return config;
        if (LevelManager.Instance != null) return LevelManager.Instance.Config;
        if (BallService.Instance != null) return BallService.Instance.Config;
        return null;
    }

    public delegate void OnScoreChanged(int playerIndex, int newScore);
    public event OnScoreChanged onScoreChanged;

    // --- SERIALIZED FIELDS ---
    [SerializeField] private GameObject scoreTextPrefab;
    [SerializeField] private GameConfig config;

    // --- SCORE & HIGH SCORE TRACKING ---
    private Dictionary<int, int> playerScores = new Dictionary<int, int>();
    private Dictionary<GameMode, List<HighScoreEntry>> allHighScores = new Dictionary<GameMode, List<HighScoreEntry>>();
    [SerializeField] private float scoreTextDespawnDuration = 3f;
    private const string HighScoreKeyPrefix = "HighScores_";
    private const int MaxHighScores = 10;

    private void Awake()
    {
        if(config == null)
            Debug.LogWarning("The script ScoreManager is missing a reference to config");
            
        // A second copy destroys itself and returns before touching _instance, so the first one
        // stays in place.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void OnDestroy()
    {
        // Only the current instance clears the static reference; a destroyed duplicate leaves it
        // alone.
        if (_instance == this)
        {
            _instance = null;
        }
    }

    private void OnApplicationQuit()
    {
        _isShuttingDown = true;
        _instance = null;
    }

    public void Initialize()
    {
        LoadHighScores();
    }

    public void ResetScores()
    {
        playerScores.Clear();
        // Players 1 and 2 are both reported as 0 whatever the player count is.
        onScoreChanged?.Invoke(1, 0);
        onScoreChanged?.Invoke(2, 0);
        Debug.Log("ScoreManager: Scores reset for new game.");
    }
    
    public int AddScore(int playerIndex, int baseScore, int additiveMultiplier = 0, Vector3? position = null)
    {
        if (!playerScores.ContainsKey(playerIndex))
        {
            playerScores.Add(playerIndex, 0);
        }

        float difficultyMultiplier = 1.0f;
        GameConfig cfg = GetConfig();
        if (cfg != null && SettingsManager.Instance != null)
        {
            difficultyMultiplier = cfg.GetScoreMultiplier(SettingsManager.Instance.Difficulty);
        }

        // Apply theme score multiplier
        float themeMultiplier = (cfg != null && LevelManager.Instance != null) 
            ? cfg.GetThemeScoreMultiplier(LevelManager.Instance.CurrentThemeID) 
            : 1.0f;

        // The additive part is added before scaling. Example: base 100, additive 20, theme 1.5 and
        // difficulty 1.2 give 120 × 1.8 = 216. Mathf.RoundToInt rounds halves to the nearest even
        // number, so 2.5 would give 2.
        int actualScore = Mathf.RoundToInt((baseScore + additiveMultiplier) * themeMultiplier * difficultyMultiplier);
        playerScores[playerIndex] += actualScore;

        // --- ACHIEVEMENTS: Score Breakpoints ---
        CheckScoreAchievements(playerScores[playerIndex]);

        // The event carries the new running total, while the method returns only this award.
        onScoreChanged?.Invoke(playerIndex, playerScores[playerIndex]);

        if (position.HasValue && scoreTextPrefab != null)
        {
            Vector3 spawnPosition = position.Value;
            spawnPosition.z = -1f; // Ensure it's in front
            GameObject scorePopUp = Instantiate(scoreTextPrefab, spawnPosition, Quaternion.identity);
            
            // Set the score value using ScoreTextDisplay component
            ScoreTextDisplay scoreDisplay = scorePopUp.GetComponent<ScoreTextDisplay>();
            if (scoreDisplay != null)
            {
                scoreDisplay.SetScoreValue(actualScore);
            }
            
            TextMeshPro textMesh = scorePopUp.GetComponent<TextMeshPro>();
            if (textMesh != null)
            {
                textMesh.text = actualScore.ToString();
            }
            else
            {
                Debug.LogWarning("TextMeshPro component not found on scoreTextPrefab.");
            }

            // The popup is destroyed after scoreTextDespawnDuration seconds, 3 by default, rather
            // than pooled.
            Destroy(scorePopUp, scoreTextDespawnDuration);
        }
        else if (position.HasValue && scoreTextPrefab == null)
        {
             Debug.LogWarning("Score Text Prefab is not assigned in ScoreManager, but position was provided.");
        }
        return actualScore;
    }

    private void CheckScoreAchievements(int currentScore)
    {
        var achievements = ServiceLocator.Resolve<INexusAchievementService>();
        if (achievements == null) return;

        // Only the highest tier reached is unlocked per call: a total of 1,200,000 unlocks the 1M
        // achievement but not 500K or 100K in that call.
        if (currentScore >= 2000000)
            achievements.UnlockAchievement("ACH_SCORE_2M");
        else if (currentScore >= 1000000)
            achievements.UnlockAchievement("ACH_SCORE_1M");
        else if (currentScore >= 500000)
            achievements.UnlockAchievement("ACH_SCORE_500K");
        else if (currentScore >= 100000)
            achievements.UnlockAchievement("ACH_SCORE_100K");
    }

    public int GetScore(int playerIndex)
    {
        return playerScores.ContainsKey(playerIndex) ? playerScores[playerIndex] : 0;
    }
    
    /// <summary>
    /// Serializable so JsonUtility can write and read entries through HighScoreData.
    /// </summary>
    [Serializable]
    public class HighScoreEntry
    {
        public string playerName;
        public int score;
        public string theme;
        public string level;

        public HighScoreEntry(string name, int score, string theme, string level)
        {
            playerName = name;
            this.score = score;
            this.theme = theme;
            this.level = level;
        }
    }

    [Serializable]
    public class HighScoreData
    {
        public List<HighScoreEntry> highScores;
    }

    public enum GameMode
    {
        Solo,
        Coop
    }

    public void AddHighScore(GameMode mode, string playerName, int score, string theme, string level)
    {
        if (!allHighScores.ContainsKey(mode))
        {
            allHighScores[mode] = new List<HighScoreEntry>();
        }

        // The new entry is appended, then the list is sorted by score and cut to ten. The sort is
        // stable, so a new score equal to the lowest of a full table lands after it and is
        // dropped.
        allHighScores[mode].Add(new HighScoreEntry(playerName, score, theme, level));
        allHighScores[mode] = allHighScores[mode]
            .OrderByDescending(s => s.score)
            .Take(MaxHighScores)
            .ToList();

        SaveHighScores(mode);
    }
    
    public List<HighScoreEntry> GetHighScores(GameMode mode)
    {
        // Returns the stored list itself; for a mode with no table a new empty list is returned
        // without being stored.
        return allHighScores.ContainsKey(mode) ? allHighScores[mode] : new List<HighScoreEntry>();
    }
    
    public bool DoesScoreQualifyForHighScore(GameMode mode, int score)
    {
        var currentHighScores = GetHighScores(mode);
        if (currentHighScores.Count < MaxHighScores)
        {
            return true;
        }
        // The table is kept sorted descending, so Last is the lowest score; a full table needs a
        // strictly higher score, which matches ties at the bottom being dropped in AddHighScore.
        return score > currentHighScores.Last().score;
    }
    
    private void LoadHighScores()
    {
        var saveService = ServiceLocator.Resolve<INexusSaveService>();
        if (saveService == null) return;

        foreach (GameMode mode in Enum.GetValues(typeof(GameMode)))
        {
            // Solo reads soloHighScoresJson and every other mode reads coopHighScoresJson.
            string json = (mode == GameMode.Solo) 
                ? saveService.Profile.soloHighScoresJson 
                : saveService.Profile.coopHighScoresJson;
            
            // An empty string becomes "{}" so the parser still gets an object, and the mode ends
            // with an empty list.
            if (string.IsNullOrEmpty(json)) json = "{}";
            HighScoreData data = JsonUtility.FromJson<HighScoreData>(json);
            if (data != null && data.highScores != null)
            {
                // Loaded entries are sorted and trimmed again so the table is ordered and capped
                // even if the stored JSON was not.
                allHighScores[mode] = data.highScores
                    .OrderByDescending(s => s.score)
                    .Take(MaxHighScores)
                    .ToList();
            }
            else
            {
                allHighScores[mode] = new List<HighScoreEntry>();
            }
        }
    }

    private void SaveHighScores(GameMode mode)
    {
        var saveService = ServiceLocator.Resolve<INexusSaveService>();
        if (saveService == null) return;

        // JsonUtility does not serialize a bare list, so the table is wrapped in HighScoreData
        // first.
        HighScoreData data = new HighScoreData { highScores = allHighScores[mode] };
        string json = JsonUtility.ToJson(data);

        if (mode == GameMode.Solo)
            saveService.Profile.soloHighScoresJson = json;
        else
            saveService.Profile.coopHighScoresJson = json;
            
        // Only this mode's JSON is replaced, then the whole profile is saved.
        saveService.SaveProfile();
    }
}
