/*
 * Spawns paddle prefabs for one or two players and prepares each one. SetPlayerCount sets how many
 * players the next SpawnPlayers call creates, and that count also picks the solo or multiplayer
 * prefab, skin, offset and width in SetupPaddleVisuals. Each paddle gets a 1-based playerIndex and
 * is passed to ControlsManager under its 0-based loop index.
 */
using UnityEngine;

/// <summary>
/// Service that handles spawning players (paddles) into the scene.
/// </summary>
public class PlayerService : MonoBehaviour
{
    public static PlayerService Instance { get; private set; }

    [SerializeField] private GameConfig config;
    
    public int playerCount { get; private set; } = 1;

    private void Awake()
    {
        if (config == null)
            Debug.LogWarning("The script PlayerService is missing a reference to config");
        
        // The first instance becomes the shared one and survives scene loads; a later copy
        // destroys its whole GameObject.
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

    public void Initialize()
    {
        Debug.Log("PlayerService Initialized.");
    }

    public void SetPlayerCount(int count)
    {
        // A request of 0 gives 1 player and a request of 3 gives 2.
        playerCount = Mathf.Clamp(count, 1, 2);
        Debug.Log($"Player count set to: {playerCount}");
    }

    public void SpawnPlayers(Transform[] spawnPoints)
    {
        if (config == null)
        {
            Debug.LogError("PlayerService: GameConfig not assigned!");
            return;
        }

        if (spawnPoints == null || spawnPoints.Length == 0)
        {
             Debug.LogError("No player spawn points provided to PlayerService!");
             return;
        }

        // Clean up any existing players first
        foreach (var p in GameObject.FindGameObjectsWithTag("Player"))
        {
            Destroy(p);
        }

        // The loop runs over playerCount, not spawnPoints.Length, so with two players and one
        // spawn point only player 1 spawns and player 2 just logs a warning.
        for (int i = 0; i < playerCount; i++)
        {
            if (i < spawnPoints.Length)
            {
                GameObject prefabToSpawn = (playerCount == 1) ? config.soloPlayerPrefab : config.multiPlayerPrefab;

                if (prefabToSpawn != null)
                {
                    GameObject player = Object.Instantiate(prefabToSpawn, spawnPoints[i].position, Quaternion.identity);
                    PaddleController paddle = player.GetComponent<PaddleController>();
                    if (paddle != null)
                    {
                        // SetupPaddleVisuals reads this 1-based index, so it must be set before
                        // that call; UpdateControlsManager gets the 0-based i instead.
                        paddle.playerIndex = i + 1;
                        SetupPaddleVisuals(paddle, player);
                        UpdateControlsManager(paddle, i);
                    }
                }
            }
            else
            {
                Debug.LogWarning($"Not enough player spawn points for {playerCount} players.");
            }
        }
    }

    private void SetupPaddleVisuals(PaddleController paddle, GameObject player)
    {
        GameObject skinPrefab = null;
        Vector3 skinOffset = Vector3.zero;

        // Solo mode uses the solo skin whatever playerIndex is; in co-op, index 1 gets player 1's
        // skin and any other index gets player 2's.
        if (playerCount == 1)
        {
            skinPrefab = config.soloPlayerSkinPrefab;
            skinOffset = config.soloPlayerSkinOffset;
        }
        else
        {
            if (paddle.playerIndex == 1)
            {
                skinPrefab = config.player1SkinPrefab;
                skinOffset = config.player1SkinOffset;
            }
            else
            {
                skinPrefab = config.player2SkinPrefab;
                skinOffset = config.player2SkinOffset;
            }
        }

        // Apply Skin
        if (config != null && skinPrefab != null && paddle.VisualTransform != null)
        {
            // Resetting the local transform makes the skin sit at the configured offset under
            // VisualTransform and follow the paddle's visual.
            GameObject skin = Object.Instantiate(skinPrefab, paddle.VisualTransform);
            skin.transform.localPosition = skinOffset;
            skin.transform.localRotation = Quaternion.identity;
            skin.transform.localScale = Vector3.one;
        }

        // Apply Base Width from config (with difficulty scaling)
        float targetWidth = 2.5f;
        if (config != null)
        {
            // Example: a co-op player 2 with paddleCoopP2Width 3 and a difficulty multiplier of
            // 1.5 gets width 4.5; without SettingsManager the difficulty factor is skipped.
            targetWidth = (playerCount == 1) ? config.paddleSoloWidth : 
                         (paddle.playerIndex == 1 ? config.paddleCoopP1Width : config.paddleCoopP2Width);

            if (SettingsManager.Instance != null)
            {
                var diff = SettingsManager.Instance.Difficulty;
                targetWidth *= config.GetPaddleWidthMultiplier(diff);
            }
        }
        paddle.SetPaddleWidth(targetWidth);
    }

    private void UpdateControlsManager(PaddleController paddle, int index)
    {
        if (ControlsManager.Instance != null)
        {
            // Index 0 fills player1Paddle and 1 fills player2Paddle; any other index is ignored.
            if (index == 0) ControlsManager.Instance.player1Paddle = paddle;
            else if (index == 1) ControlsManager.Instance.player2Paddle = paddle;
        }
    }
}
