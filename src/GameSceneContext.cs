/*
 * Scene component that holds inspector-assigned references to GameScene objects (spawn points,
 * bricks container, alarms, UI, spawn hints and environment renderers) and exposes them through a
 * static Instance. When GameScene loads, GameManager reads the high score handler and both spawn
 * point arrays from it and passes them to the player and ball services. Awake only logs warnings
 * for missing environment references; nothing is fixed up or disabled, and the spawn point,
 * bricks, alarm and UI fields are not checked at all. OnDestroy clears Instance only when it still
 * points to this component.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// Provides direct inspector references for scene-specific objects in the GameScene.
/// This eliminates the need for runtime GameObject.Find calls.
/// </summary>
public class GameSceneContext : MonoBehaviour
{
    /// <summary>
    /// Awake assigns it without checking for an existing instance, so the last context to wake is
    /// the one exposed.
    /// </summary>
    public static GameSceneContext Instance { get; private set; }

    [Header("Ball Spawning")]
    public Transform[] ballSpawnPoints;

    [Header("Player Spawning")]
    public Transform[] playerSpawnPoints;

    [Header("Bricks")]
    public Transform bricksContainer;
    public GameObject[] alarmObjects;

    [Header("UI")]
    public HighScoreUIHandler highScoreUIHandler;
    public TextMeshProUGUI levelText;
    public GameObject winScreenGroup;
    public GameObject loseScreenGroup;

    [Header("Spawn Hints")]
    public GameObject leftBallSpawnHint;
    public GameObject rightBallSpawnHint;

    [Header("Environment Renderers")]
    public SpriteRenderer backgroundRenderer;
    public SpriteRenderer floorRenderer;
    public SpriteRenderer rearLeftBlockerRenderer;
    public SpriteRenderer rearRightBlockerRenderer;
    public SpriteRenderer frontLeftBlockerRenderer;
    public SpriteRenderer frontRightBlockerRenderer;
    public SpriteRenderer groundBlockerRenderer;
    public SpriteRenderer groundAccentRenderer;
    public GameObject lightHighlight;
    public GameObject groundAccent;
    public GameObject[] blockerShadows;

    private void Awake()
    {
        // Instance is set in Awake so it is ready before GameManager's sceneLoaded handler reads
        // it.
        Instance = this;

        // Each missing reference only logs a warning and Awake carries on, so the scene still runs
        // with the gap.
        if (backgroundRenderer == null) Debug.LogWarning("GameSceneContext: backgroundRenderer is missing!");
        if (floorRenderer == null) Debug.LogWarning("GameSceneContext: floorRenderer is missing!");
        if (rearLeftBlockerRenderer == null) Debug.LogWarning("GameSceneContext: rearLeftBlockerRenderer is missing!");
        if (rearRightBlockerRenderer == null) Debug.LogWarning("GameSceneContext: rearRightBlockerRenderer is missing!");
        if (frontLeftBlockerRenderer == null) Debug.LogWarning("GameSceneContext: frontLeftBlockerRenderer is missing!");
        if (frontRightBlockerRenderer == null) Debug.LogWarning("GameSceneContext: frontRightBlockerRenderer is missing!");
        if (groundBlockerRenderer == null) Debug.LogWarning("GameSceneContext: groundBlockerRenderer is missing!");
        if (groundAccentRenderer == null) Debug.LogWarning("GameSceneContext: groundAccentRenderer is missing!");
        if (lightHighlight == null) Debug.LogWarning("GameSceneContext: lightHighlight is missing!");
        if (groundAccent == null) Debug.LogWarning("GameSceneContext: groundAccent is missing!");
        // A null array and a zero-length array produce the same warning.
        if (blockerShadows == null || blockerShadows.Length == 0) Debug.LogWarning("GameSceneContext: blockerShadows array is empty or null!");
    }

    private void OnDestroy()
    {
        // The check stops a context that is being destroyed from clearing an Instance that now
        // points to a newer context.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
