/*
 * Loads every level from the JSON asset in GameConfig, spawns each level's bricks from the pool
 * (or with Instantiate), animates them falling into a grid, and keeps the list and count of live
 * bricks. A grid cell maps to world space as offset.x + x * spacing.x and offset.y - y *
 * spacing.y, so a larger gridY sits lower on screen. SpawnNewBrickRow pushes the occupied columns
 * down one row, checks for game over, then drops a ten-brick row at gridY 0. RemoveBrick keeps the
 * count in step and raises level clear at zero. The alarm objects turn on while any brick is at
 * row 8 or below.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Root object for JsonUtility: the JSON needs a "levels" array whose items use LevelEntry's field
/// names.
/// </summary>
[System.Serializable]
public class LevelData
{
    public List<LevelEntry> levels = new List<LevelEntry>();
}

/// <summary>
/// visualID is passed on as the theme ID to ApplyTheme and to OnLevelDisplayUpdated; levelID is the
/// number shown to the player.
/// </summary>
[System.Serializable]
public class LevelEntry
{
    public int levelID;
    public int visualID;
    public List<BrickData> bricks = new List<BrickData>();
}

public class LevelManager : MonoBehaviour
{
    public static LevelManager Instance { get; private set; }

    [SerializeField] private GameConfig config;
    [SerializeField] private List<GameObject> alarmGameObjects;
    [SerializeField] private Transform bricksContainer;

    /// <summary>
    /// Bricks are added when spawned and taken out through RemoveBrick or ClearActiveBricks; an
    /// entry can be null if the prefab has no Brick component.
    /// </summary>
    private List<Brick> activeBricks = new List<Brick>();
    private int maxGridY = 0; // Max grid Y of any alive brick
    /// <summary>
    /// Counts only spawned objects that had a Brick component; level clear fires when RemoveBrick
    /// brings it to zero.
    /// </summary>
    private int _activeBrickCount = 0;
    /// <summary>
    /// Rows 8 and beyond turn the alarm on, one row before the game-over row of 9.
    /// </summary>
    private const int AlarmYThreshold = 8; // Grid Y value that triggers alarm

    private LevelData _allLevelData;

    public GameConfig Config => config;

    // Game Over condition constants
    public int GameOverYThreshold => 9; // Assuming 9 is the Y where bricks reach Game Over

    public int ActiveBrickCount => _activeBrickCount;

    public int CurrentThemeID { get; private set; } = 1;

    /// <summary>
    /// Reports 0 until the level data has been parsed.
    /// </summary>
    public int TotalLevels => _allLevelData != null ? _allLevelData.levels.Count : 0;

    /// <summary>
    /// When the data is not loaded or the index is out of range, returns levelIndex + 1, so index 4
    /// gives 5.
    /// </summary>
    public int GetLevelID(int levelIndex)
    {
        if (_allLevelData == null || levelIndex < 0 || levelIndex >= _allLevelData.levels.Count)
            return levelIndex + 1;
        return _allLevelData.levels[levelIndex].levelID;
    }

    /// <summary>
    /// Uses the same range checks, but falls back to theme 1.
    /// </summary>
    public int GetThemeID(int levelIndex)
    {
        if (_allLevelData == null || levelIndex < 0 || levelIndex >= _allLevelData.levels.Count)
            return 1;
        return _allLevelData.levels[levelIndex].visualID;
    }

    private void Awake()
    {
        if (config == null)
            Debug.LogWarning("The script " + GetType().Name + " is missing a reference to config");
        
        // The first instance becomes the singleton and is detached from its parent, because
        // DontDestroyOnLoad works only on root objects; any later copy destroys its own
        // GameObject.
        if (Instance == null)
        {
            Instance = this;
            transform.SetParent(null);
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }


    public void Initialize()
    {
        Debug.Log("Test");
        // Load level data
        LoadAllLevelData();

        // Update alarm state initially (will be fully updated after level loads)
        UpdateAlarmState();
    }

    private void Start()
    {
    }

    /// <summary>
    /// Loads the entire levels.json file.
    /// </summary>
    private void LoadAllLevelData()
    {
        // On a missing asset, _allLevelData keeps its previous value, so TotalLevels stays 0 if
        // nothing was ever loaded.
        if (config == null || config.levelDataJson == null)
        {
            Debug.LogError("LevelManager: LevelData JSON not assigned in GameConfig!");
            return;
        }

        _allLevelData = JsonUtility.FromJson<LevelData>(config.levelDataJson.text);
        Debug.Log($"Loaded {TotalLevels} levels from {config.levelDataJson.name}");
    }

    /// <summary>
    /// Loads and starts a level by its index (0-based).
    /// </summary>
    /// <param name="levelIndex">Index of the level to load.</param>
    public void LoadLevel(int levelIndex)
    {
        Debug.Log($"LevelManager: Attempting to load level {levelIndex}");
        
        // Loads the data here if Initialize was never called or if it produced no levels.
        if (_allLevelData == null || _allLevelData.levels.Count == 0)
        {
            LoadAllLevelData();
        }

        // Clear existing bricks
        ClearActiveBricks();
        // The board is cleared and the counters reset before the index check, so an invalid index
        // leaves an empty board.
        maxGridY = 0;
        _activeBrickCount = 0;

        if (_allLevelData == null || levelIndex < 0 || levelIndex >= _allLevelData.levels.Count)
        {
            Debug.LogError($"Invalid level index: {levelIndex}. Total levels: {TotalLevels}");
            return;
        }

        LevelEntry currentLevelEntry = _allLevelData.levels[levelIndex];
        CurrentThemeID = currentLevelEntry.visualID;

        // Apply Theme
        if (EnvironmentService.Instance != null)
        {
            EnvironmentService.Instance.ApplyTheme(currentLevelEntry.visualID);
        }

        // Notify UI about the new level and theme
        GameEvents.OnLevelDisplayUpdated?.Invoke(currentLevelEntry.visualID, currentLevelEntry.levelID);

        // Spawn new bricks with animation
        Debug.Log($"LevelManager: Starting coroutine to spawn bricks for level {levelIndex}");
        // Spawning runs as a coroutine, so OnLevelStarted below fires while the bricks are still
        // falling.
        StartCoroutine(SpawnBricksWithAnimation(currentLevelEntry.bricks));

        GameEvents.OnLevelStarted?.Invoke(levelIndex);
    }

    public void ResetLevelState()
    {
        Debug.Log("LevelManager: Resetting level state.");
        // Stops any spawn or shift coroutine in flight, along with the MoveTo coroutines started
        // on this component, before the bricks are released.
        StopAllCoroutines();
        ClearActiveBricks();
        maxGridY = 0;
        _activeBrickCount = 0;

        // The alarm list is emptied, so UpdateAlarmState has nothing to toggle until
        // FindAlarmGameObjectsInScene refills it.
        alarmGameObjects.Clear();
        UpdateAlarmState();
    }

    public void FindAlarmGameObjectsInScene()
    {
        alarmGameObjects.Clear(); // Clear previous finds
        if (GameSceneContext.Instance != null && GameSceneContext.Instance.alarmObjects != null)
        {
            foreach (GameObject alarmObj in GameSceneContext.Instance.alarmObjects)
            {
                if (alarmObj != null)
                {
                    alarmGameObjects.Add(alarmObj);
                }
            }
            Debug.Log($"Found {alarmGameObjects.Count} Alarm GameObjects via GameSceneContext.");
        }
        else
        {
            Debug.LogWarning("GameSceneContext not found or alarms not assigned. Falling back to Find (not recommended).");
            FindAlarmsFallback();
        }
    }

    private void FindAlarmsFallback()
    {
        // Looks up scene objects by name, then takes the child named "AlarmGameObject" under each;
        // any object not found is skipped.
        GameObject alarmLeftObj = GameObject.Find("AlarmLeft");
        if (alarmLeftObj != null)
        {
            Transform alarmGameObject = alarmLeftObj.transform.Find("AlarmGameObject");
            if (alarmGameObject != null) alarmGameObjects.Add(alarmGameObject.gameObject);
        }

        GameObject alarmRightObj = GameObject.Find("AlarmRight");
        if (alarmRightObj != null)
        {
            Transform alarmGameObject = alarmRightObj.transform.Find("AlarmGameObject");
            if (alarmGameObject != null) alarmGameObjects.Add(alarmGameObject.gameObject);
        }
    }

    public void FindBricksContainerInScene()
    {
        // The name lookup runs only when GameSceneContext is absent; a context whose container is
        // null leaves bricksContainer null.
        if (GameSceneContext.Instance != null)
        {
            bricksContainer = GameSceneContext.Instance.bricksContainer;
            if (bricksContainer != null)
            {
                Debug.Log("Found BricksContainer via GameSceneContext.");
                return;
            }
        }
        else
        {
            GameObject bricksContainerObj = GameObject.Find("BricksContainer");
            bricksContainer = bricksContainerObj?.transform;
        }
    }

    /// <summary>
    /// Pooled bricks go back under the brickPrefab key when both the pool and the config exist, and
    /// are destroyed otherwise. _activeBrickCount is not touched here, so callers reset it
    /// themselves.
    /// </summary>
    private void ClearActiveBricks()
    {
        foreach (var brick in activeBricks)
        {
            if (brick != null && brick.gameObject != null)
            {
                if (PoolService.Instance != null && config != null)
                    PoolService.Instance.Release(config.brickPrefab, brick.gameObject);
                else
                    Destroy(brick.gameObject);
            }
        }
        activeBricks.Clear();
    }

    private IEnumerator SpawnBricksWithAnimation(List<BrickData> bricksToSpawn)
    {
        if (config == null || config.brickPrefab == null)
        {
            Debug.LogError("LevelManager: Brick prefab not assigned in GameConfig!");
            yield break;
        }

        GameEvents.OnBricksShifted?.Invoke();
        
        // Play bricks fall SFX
        if (config.bricksFallSFX != null && config.bricksFallSFX.Length > 0 && AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayRandomSFX(config.bricksFallSFX);
        }

        List<Coroutine> moveCoroutines = new List<Coroutine>();
        // Worked example with offset (-4.5, 4) and spacing (1, 0.5): a brick at x 2, y 3 targets
        // (-2.5, 2.5) and starts at (-2.5, 12.5).
        for (int i = 0; i < bricksToSpawn.Count; i++)
        {
            BrickData data = bricksToSpawn[i];

            // Calculate target and initial spawn positions
            Vector3 targetPosition = new Vector3(
                config.brickGridOffset.x + (data.x * config.brickSpacing.x),
                config.brickGridOffset.y - (data.y * config.brickSpacing.y),
                0
            );

            // Calculate starting position (above target)
            Vector3 spawnOffset = Vector3.up * 10f; // Start 10 units above target
            Vector3 spawnPosition = targetPosition + spawnOffset;

            // Spawn at initial position
            GameObject brickGO = PoolService.Instance != null 
                ? PoolService.Instance.Get(config.brickPrefab, spawnPosition, Quaternion.identity, bricksContainer) 
                : Instantiate(config.brickPrefab, spawnPosition, Quaternion.identity, bricksContainer);
            Brick brick = brickGO.GetComponent<Brick>();
            // The brick is listed before the null check, and only a non-null brick adds to the
            // count and gets its grid values.
            activeBricks.Add(brick);
            if (brick != null)
            {
                brick.gridX = data.x;
                brick.gridY = data.y;
                brick.SetInitialStage(data.initialStage);
                if (brick.gridY > maxGridY) maxGridY = brick.gridY;
                _activeBrickCount++;
            }

            // Start animation for this brick
            moveCoroutines.Add(StartCoroutine(brick.MoveTo(targetPosition, config.brickSlideDuration)));
        }

        // Wait for all bricks to reach their positions
        foreach (var coroutine in moveCoroutines)
        {
            // All the moves were started together, so waiting on each in turn takes about as long
            // as the slowest one.
            yield return coroutine;
        }

        GameEvents.OnBricksImpacted?.Invoke();
        
        // Play bricks impact SFX
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayBricksImpactSFX();
        }

        // The alarm is updated only after landing, so it reflects the final rows.
        UpdateAlarmState(); // Update alarm after bricks are in place
    }

    public void SpawnNewBrickRow(int ballDestructionCount) // New method to handle single brick spawning
    {
        StartCoroutine(SpawnNewBrickRowRoutine(ballDestructionCount));
    }

    private IEnumerator SpawnNewBrickRowRoutine(int ballDestructionCount)
    {
        List<Coroutine> moveCoroutines = new List<Coroutine>();
        List<Brick> bricksToMove = new List<Brick>();

        // Define the column range for new brick row
        int newBrickColumnCount = 10; // e.g., 0 to 9
        int newBrickStartColumn = 0;

        // Shift existing bricks down by one unit
        for (int x = newBrickStartColumn; x < newBrickStartColumn + newBrickColumnCount; x++)
        {
            // Each of columns 0 to 9 is shifted only if it holds a brick at gridY 0 or more, so
            // bricks in other columns never move.
            List<Brick> bricksInColumn = activeBricks.FindAll(b => b.gridX == x).OrderBy(b => b.gridY).ToList();
            if (bricksInColumn.Any(b => b.gridY >= 0))
            {
                foreach (var brick in bricksInColumn)
                {
                    bricksToMove.Add(brick);
                }
            }
        }

        GameEvents.OnBricksShifted?.Invoke();

        // Play bricks fall SFX
        if (config != null && config.bricksFallSFX != null && config.bricksFallSFX.Length > 0 && AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayRandomSFX(config.bricksFallSFX);
        }

        // Remove duplicate bricks and sort by Y-coordinate in descending order
        IEnumerable<Brick> sortedBricks = bricksToMove.Distinct().OrderByDescending(b => b.gridY);

        // Each brick's new row depends only on its own gridY, so the descending order does not
        // change where any brick ends up.
        foreach (var brick in sortedBricks)
        {
            brick.gridY += 1; // Move Y-coordinate down by 1 grid unit
            Vector3 targetMovePosition = new Vector3(
                config.brickGridOffset.x + (brick.gridX * config.brickSpacing.x),
                config.brickGridOffset.y - (brick.gridY * config.brickSpacing.y),
                0
            );
            moveCoroutines.Add(StartCoroutine(brick.MoveTo(targetMovePosition, config.brickSlideDuration)));
        }

        // Wait for all moving bricks to finish
        foreach (var coroutine in moveCoroutines)
        {
            yield return coroutine;
        }
        moveCoroutines.Clear();
        // Game over is checked after the shift and before the new row; a brick pushed to row 9
        // raises OnGameOverTriggered, but this routine still goes on to spawn the row.
        CheckGameOverCondition();
        UpdateAlarmState();

        int initialStage;
        // A count of 1 maps to stage 0 and 2 maps to stage 1; every other value, including 0 or a
        // negative, maps to stage 2.
        if (ballDestructionCount == 1) { initialStage = 0; }
        else if (ballDestructionCount == 2) { initialStage = 1; }
        else { initialStage = 2; }

        // Spawn new bricks at top (Y = 0) with fall animation
        for (int x = newBrickStartColumn; x < newBrickStartColumn + newBrickColumnCount; x++)
        {
            BrickData newBrickData = new BrickData
            {
                x = x,
                y = 0, // New bricks always spawn at Y = 0
                initialStage = initialStage
            };

            Vector3 targetPosition = new Vector3(
                config.brickGridOffset.x + (newBrickData.x * config.brickSpacing.x),
                config.brickGridOffset.y - (newBrickData.y * config.brickSpacing.y),
                0
            );

            // Calculate starting position (above target)
            Vector3 spawnOffset = Vector3.up * 10f;
            Vector3 spawnPosition = targetPosition + spawnOffset;

            // Spawn at initial position
            GameObject brickGO = PoolService.Instance != null 
                ? PoolService.Instance.Get(config.brickPrefab, spawnPosition, Quaternion.identity, bricksContainer) 
                : Instantiate(config.brickPrefab, spawnPosition, Quaternion.identity, bricksContainer);
            Brick brick = brickGO.GetComponent<Brick>();
            activeBricks.Add(brick);
            if (brick != null)
            {
                brick.gridX = newBrickData.x;
                brick.gridY = newBrickData.y;
                brick.SetInitialStage(newBrickData.initialStage);
                // Unlike the level spawn, this path does not raise maxGridY.
                _activeBrickCount++;
            }

            // Start animation to target position
            moveCoroutines.Add(StartCoroutine(brick.MoveTo(targetPosition, config.brickSlideDuration)));
        }

        // Wait for new bricks to finish animating
        foreach (var coroutine in moveCoroutines)
        {
            yield return coroutine;
        }

        GameEvents.OnBricksImpacted?.Invoke();

        // Play bricks impact SFX
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayBricksImpactSFX();
        }
    }

    /// <summary>
    /// The Contains check means a second removal of the same brick leaves the count unchanged.
    /// Level clear is checked before the alarm is refreshed.
    /// </summary>
    public void RemoveBrick(Brick brick)
    {
        if (activeBricks.Contains(brick))
        {
            activeBricks.Remove(brick);
            _activeBrickCount--;
            CheckLevelClear();
            UpdateAlarmState(); // Update alarm when bricks are removed
        }
    }

    /// <summary>
    /// Scans the live list on each call and returns -1 when no bricks remain.
    /// </summary>
    public int GetMaxGridY()
    {
        int currentMax = -1; // Initialize to a value that's lower than any possible grid Y
        foreach (var brick in activeBricks)
        {
            if (brick.gridY > currentMax)
            {
                currentMax = brick.gridY;
            }
        }
        return currentMax;
    }


    private void CheckLevelClear()
    {
        if (_activeBrickCount <= 0)
        {
            Debug.Log("Level Cleared!");
            GameEvents.OnLevelCleared?.Invoke();
            
            // Play level cleared SFX
            if (config != null && config.levelClearedSFX != null && config.levelClearedSFX.Length > 0 && AudioManager.Instance != null)
            {
                AudioManager.Instance.PlayRandomSFX(config.levelClearedSFX);
            }
        }
    }

    /// <summary>
    /// For example, a brick at gridY 8 turns every alarm on; once no brick is at 8 or more, the
    /// next call turns them all off.
    /// </summary>
    private void UpdateAlarmState()
    {
        bool shouldAlarmBeOn = false;
        // Check if any alive brick has reached or passed the alarm threshold
        foreach (var brick in activeBricks)
        {
            if (brick.gridY >= AlarmYThreshold)
            {
                shouldAlarmBeOn = true;
                break; // No need to check further if one triggers the alarm
            }
        }

        // Loop through all alarm GameObjects and set their active state
        foreach (var alarmGO in alarmGameObjects)
        {
            if (alarmGO != null)
            {
                alarmGO.SetActive(shouldAlarmBeOn);
            }
        }
    }

    /// <summary>
    /// The break raises the event at most once per call, but every later call can raise it again.
    /// </summary>
    private void CheckGameOverCondition()
    {
        foreach (var brick in activeBricks)
        {
            if (brick.gridY >= GameOverYThreshold)
            {
                Debug.Log("Game Over! Brick reached Y-threshold: " + brick.gridY);
                GameEvents.OnGameOverTriggered?.Invoke();
                break;
            }
        }
    }
}
