/*
 * Serialized asset of tuning values read by the rest of the game: prefabs and skin offsets, level
 * and localization data, themes, achievements, ball, camera shake, brick, paddle, drop and buff
 * numbers, audio clips, and per-difficulty multipliers. Instances are created as assets from the
 * editor's Create menu, and GameManager exposes one through its Config property. The four
 * difficulty getters each map a Difficulty value to one of the matching fields with a switch, and
 * fall back to a neutral value for any value they do not list. The theme getter derives a score
 * factor from a theme number and a single step field.
 */
using UnityEngine;
using System.Collections.Generic;
using NexusContentSystem.Modules.Achievements;

/// <summary>
/// Holds all configurable gameplay variables. Create via Assets/Create/Arkanoid/GameConfig.
/// </summary>
[CreateAssetMenu(fileName = "GameConfig", menuName = "Arkanoid/GameConfig")]
public class GameConfig : ScriptableObject
{
    [Header("Prefabs")]
    public GameObject soloPlayerPrefab;
    public GameObject multiPlayerPrefab;
    public GameObject soloPlayerSkinPrefab;
    /// <summary>
    /// Each skin prefab has its own offset, and every offset defaults to zero.
    /// </summary>
    public Vector3 soloPlayerSkinOffset = Vector3.zero;
    public GameObject player1SkinPrefab;
    public Vector3 player1SkinOffset = Vector3.zero;
    public GameObject player2SkinPrefab;
    public Vector3 player2SkinOffset = Vector3.zero;
    public GameObject ballPrefab;
    public GameObject brickPrefab;
    public GameObject[] bonusDropPrefabs;

    /// <summary>
    /// The JSON assets are stored as raw TextAsset references, so this class does no parsing of
    /// them.
    /// </summary>
    [Header("Level Data")]
    public TextAsset levelDataJson;
    public TextAsset localizationJson;
    public List<EnvironmentTheme> themes;
    public List<AchievementNexusSO> achievements;

    [Header("Ball Settings")]
    public float ballRespawnDelay = 2.0f;
    public float ballInitialSpeed = 8f;
    public float maxBounceAngle = 45f;
    public float neutralZoneWidth = 0.15f;
    public float midZoneWidthRatio = 0.1f;
    public float minVerticalVelocity = 0.5f;
    public float minHorizontalVelocity = 0.2f;

    public Color neutralBallColor = Color.white;
    public Color player1BallColor = Color.red;
    public Color player2BallColor = Color.blue;
    public Color soloPlayerBallColor = Color.yellow;

    public float brickImpactShakeDelay;
    /// <summary>
    /// The Normal spawn delay bonus sits under the ball settings header, away from the other
    /// difficulty fields, but GetBallSpawnDelayBonus reads it for Difficulty.Normal exactly like
    /// the Easy, UltraEasy and Hard bonus fields.
    /// </summary>
    public float normalBallSpawnDelayBonus = 0f;
    public GameObject ballSparksPrefab;
    public GameObject ballBlockHitPrefab;
    public GameObject ballExplosionPrefab;

    [Header("Camera Shake Settings")]
    public float brickSlideShakeDuration = 0.3f;
    public float brickSlideShakeMagnitude = 0.15f;
    public float brickSlideShakeDelay = 0.1f;
    public float brickImpactShakeDuration = 0.4f;
    public float brickImpactShakeMagnitude = 0.25f;

    [Header("Difficulty Settings")]
    public Difficulty defaultDifficulty = Difficulty.Normal;
    /// <summary>
    /// Each difficulty has a speed, paddle width and score multiplier, and only UltraEasy, Easy and
    /// Hard have a spawn delay bonus field in this group; the getters below are the path that reads
    /// them.
    /// </summary>
    public float ultraEasyBallSpeedMultiplier = 0.6f;
    public float ultraEasyPaddleWidthMultiplier = 1.5f;
    public float ultraEasyScoreMultiplier = 0.5f;
    public float ultraEasyBallSpawnDelayBonus = 2.0f;
    public float easyBallSpeedMultiplier = 0.8f;
    public float easyPaddleWidthMultiplier = 1.2f;
    public float easyScoreMultiplier = 1.0f;
    public float easyBallSpawnDelayBonus = 1.0f;
    public float normalBallSpeedMultiplier = 1.0f;
    public float normalPaddleWidthMultiplier = 1.0f;
    public float normalScoreMultiplier = 1.0f;
    public float hardBallSpeedMultiplier = 1.2f;
    public float hardPaddleWidthMultiplier = 0.8f;
    public float hardScoreMultiplier = 1.5f;
    /// <summary>
    /// A negative bonus, as Hard's default of -0.5, shortens the wait before the first ball instead
    /// of lengthening it.
    /// </summary>
    public float hardBallSpawnDelayBonus = -0.5f;

    [Header("Score Settings")]
    [Tooltip("Multiplier added per theme (visualID) above the first. Theme 1 is always x1; each theme above adds this step. 0.25 => T1 x1, T2 x1.25, T3 x1.5, T4 x1.75, T5 x2.")]
    public float scoreMultiplierPerTheme = 0.25f;

    public float jumpLandingSFXDelay = 0.1f;

    [Header("UI Settings")]
    public Sprite[] splashArtSprites;

    [Header("Music Settings")]
    public float musicStartDelay = 2f;

    [Header("Audio Settings")]
    public AudioClip[] bricksFallSFX;
    public AudioClip[] bricksImpactSFX;
    public AudioClip[] ballCollisionSFX;
    public AudioClip[] ballBrickCollisionSFX;
    public AudioClip[] ballDestroyedSFX;
    public AudioClip[] playerJumpSFX;
    public AudioClip[] jumpLandingSFX;
    public AudioClip[] bonusPickupSFX;
    public AudioClip[] levelClearedSFX;
    public AudioClip[] uiButtonClickSFX;
    public AudioClip[] uiSliderTickSFX;
    public AudioClip gameMusicStart;
    public AudioClip gameMusicLoop;
    public AudioClip gameMusicWin;
    public AudioClip gameMusicLoss;

    // --- Brick layout & visuals ---
    public Vector2 brickGridOffset = new Vector2(-5f, 3f);
    public Vector2 brickSpacing = new Vector2(1.1f, 0.55f);
    public float brickSlideDuration = 1f;

    [Header("Brick Settings")]
    public Sprite[] brickSprites;
    /// <summary>
    /// brickStageColors and brickStageScores are separate arrays, so nothing here keeps their
    /// lengths equal to each other or to brickSprites.
    /// </summary>
    public Color[] brickStageColors;
    public int[] brickStageScores;

    [Header("Game Over Threshold Visuals")]
    public float thresholdAlphaDistance3 = 0.25f;
    public float thresholdAlphaDistance2 = 0.5f;
    public float thresholdAlphaDistance1 = 0.8f;
    public Color thresholdLineColor = Color.red;

    [Header("Paddle Settings")]
    public float paddleSoloWidth = 2.5f;
    public float paddleCoopP1Width = 2.0f;
    public float paddleCoopP2Width = 2.0f;

    [Header("Drop Settings")]
    public float baseDropChancePercentage = 99f;
    public int brickCountCap = 5;
    public float dropDespawnTime = 5f;

    [Header("Buff Settings")]
    public float speedBuffMultiplier = 2f;
    public float buffDuration = 10f;
    public float ballMultiplierCooldown = 0.25f;
    public int ballSpawnCount = 1;

    /// <summary>
    /// Returns the ball speed multiplier for a given difficulty level.
    /// </summary>
    public float GetBallSpeedMultiplier(Difficulty difficulty)
    {
        // Any Difficulty value without a case, such as one added to the enum later, returns 1,
        // which leaves ball speed unchanged.
        switch (difficulty)
        {
            case Difficulty.UltraEasy: return ultraEasyBallSpeedMultiplier;
            case Difficulty.Easy: return easyBallSpeedMultiplier;
            case Difficulty.Normal: return normalBallSpeedMultiplier;
            case Difficulty.Hard: return hardBallSpeedMultiplier;
            default: return 1f;
        }
    }

    /// <summary>
    /// Returns the paddle width multiplier for a given difficulty level.
    /// </summary>
    public float GetPaddleWidthMultiplier(Difficulty difficulty)
    {
        // As with speed, an unlisted difficulty gets 1, so the paddle keeps its configured width.
        switch (difficulty)
        {
            case Difficulty.UltraEasy: return ultraEasyPaddleWidthMultiplier;
            case Difficulty.Easy: return easyPaddleWidthMultiplier;
            case Difficulty.Normal: return normalPaddleWidthMultiplier;
            case Difficulty.Hard: return hardPaddleWidthMultiplier;
            default: return 1f;
        }
    }

    /// <summary>
    /// Returns the score multiplier for a given difficulty level.
    /// </summary>
    public float GetScoreMultiplier(Difficulty difficulty)
    {
        // An unlisted difficulty scores at x1; UltraEasy's default 0.5 halves points and Hard's
        // default 1.5 adds half again.
        switch (difficulty)
        {
            case Difficulty.UltraEasy: return ultraEasyScoreMultiplier;
            case Difficulty.Easy: return easyScoreMultiplier;
            case Difficulty.Normal: return normalScoreMultiplier;
            case Difficulty.Hard: return hardScoreMultiplier;
            default: return 1f;
        }
    }

    /// <summary>
    /// Theme 1 = x1; each subsequent theme (visualID) adds scoreMultiplierPerTheme (T2 x1.25, T3 x1.5, …).
    /// </summary>
    public float GetThemeScoreMultiplier(int themeID)
    {
        // With the default step 0.25, themeID 3 gives 1 + 2 * 0.25 = 1.5. Mathf.Max floors the
        // result at 1, so themeID 0 or a negative ID gives 1 + (-1 * 0.25) = 0.75 raised to 1, and
        // a negative step also never drops a score below x1.
        return Mathf.Max(1f, 1f + (themeID - 1) * scoreMultiplierPerTheme);
    }

    /// <summary>
    /// Returns the additional seconds to wait before spawning the very first ball for a given difficulty level.
    /// </summary>
    public float GetBallSpawnDelayBonus(Difficulty difficulty)
    {
        // The fallback here is 0, not 1, because this value is an extra number of seconds added to
        // the delay rather than a factor applied to it.
        switch (difficulty)
        {
            case Difficulty.UltraEasy: return ultraEasyBallSpawnDelayBonus;
            case Difficulty.Easy: return easyBallSpawnDelayBonus;
            case Difficulty.Normal: return normalBallSpawnDelayBonus;
            case Difficulty.Hard: return hardBallSpawnDelayBonus;
            default: return 0f;
        }
    }
}
