/*
 * Keeps one ball manager alive across scene loads that spawns balls at rotating spawn points,
 * counts balls per player index and reacts when a ball is lost. A lost ball gets an explosion, is
 * taken off its owner's count, deactivated and pooled or destroyed. If no tagged ball then remains
 * and no level transition is running, the service raises the last-ball event, schedules a delayed
 * respawn and asks LevelManager for a new brick row. Every delayed respawn runs through the single
 * stored coroutine, so scheduling a new one stops the old one, and CancelPendingRespawns stops it
 * and hides both spawn hints. SetSpawnPoints must run before SpawnBall, which otherwise logs an
 * error and spawns nothing.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BallService : MonoBehaviour
{
    /// <summary>
    /// Set only by the first instance to run Awake; any later copy destroys its own GameObject.
    /// </summary>
    public static BallService Instance { get; private set; }
    [SerializeField] private GameConfig config;
    public GameConfig Config => config;

    /// <summary>
    /// Set by SetSpawnPoints and nulled by ClearSpawnPoints; SpawnBall walks through it in order
    /// using _currentSpawnPointIndex.
    /// </summary>
    private Transform[] _ballSpawnPoints;
    private int _currentSpawnPointIndex = 0;
    /// <summary>
    /// Counts punishments since the last ResetDestructionCount and is passed to SpawnNewBrickRow,
    /// so the first punishment passes 1.
    /// </summary>
    private int _ballDestructionCount = 0;
    /// <summary>
    /// Keyed by player index with 0, 1 and 2 preset to zero; other keys are added by
    /// UpdateBallOwnership and SpawnNewBall, and decrements never go below zero.
    /// </summary>
    private Dictionary<int, int> _playerBallCounts = new Dictionary<int, int>();
    
    // A coroutine reference to manage potential pending respawns
    private Coroutine _respawnCoroutine = null;

    private void Awake()
    {
        if (config == null)
        {
            Debug.LogWarning("The script BallService is missing a reference to config");
        }
        if (Instance == null)
        {
            Instance = this;
            transform.SetParent(null); // Detach from level hierarchy to avoid being cleaned up
            // DontDestroyOnLoad only works on a root object, so the detach on the line above must
            // come first.
            DontDestroyOnLoad(gameObject);
            InitializeBallCounts();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void InitializeBallCounts()
    {
        _playerBallCounts.Clear();
        _playerBallCounts[0] = 0; // Left player
        _playerBallCounts[1] = 0; // Right player
        _playerBallCounts[2] = 0; // AI player
    }

    public int GetBallCountForPlayer(int playerIndex)
    {
        // An unknown index returns 0 without adding a key.
        return _playerBallCounts.TryGetValue(playerIndex, out int count) ? count : 0;
    }

    /// <summary>
    /// Moves one ball's count from the old owner to the new one; for example {0:1, 1:0} with (0, 1)
    /// becomes {0:0, 1:1}. Equal indices return early and raise no event.
    /// </summary>
    public void UpdateBallOwnership(int oldPlayerIndex, int newPlayerIndex)
    {
        if (oldPlayerIndex == newPlayerIndex) return;

        if (_playerBallCounts.ContainsKey(oldPlayerIndex))
        {
            _playerBallCounts[oldPlayerIndex] = Mathf.Max(0, _playerBallCounts[oldPlayerIndex] - 1);
        }

        if (!_playerBallCounts.ContainsKey(newPlayerIndex))
        {
            _playerBallCounts[newPlayerIndex] = 0;
        }
        _playerBallCounts[newPlayerIndex]++;

        GameEvents.OnBallCountChanged?.Invoke();
    }

    public void Initialize()
    {
        Debug.Log("BallService Initialized.");
    }

    public void SetSpawnPoints(Transform[] spawnPoints)
    {
        // The array is kept as given, and rotation restarts at its first point.
        _ballSpawnPoints = spawnPoints;
        _currentSpawnPointIndex = 0;
    }

    public void ClearSpawnPoints()
    {
        _ballSpawnPoints = null;
        // Stops any queued respawn, which would otherwise reach SpawnBall with no spawn points and
        // only log an error.
        CancelPendingRespawns();
    }

    /// <summary>
    /// The hints are switched off as well, because the delayed spawn turns one on and only
    /// SpawnBall turns it off again; stopping the coroutine early would leave it showing.
    /// </summary>
    public void CancelPendingRespawns()
    {
        if (_respawnCoroutine != null)
        {
            StopCoroutine(_respawnCoroutine);
            _respawnCoroutine = null;
        }

        // Also ensure hints are not lingering
        if (GameSceneContext.Instance != null)
        {
            if (GameSceneContext.Instance.leftBallSpawnHint != null)
                GameSceneContext.Instance.leftBallSpawnHint.SetActive(false);
                
            if (GameSceneContext.Instance.rightBallSpawnHint != null)
                GameSceneContext.Instance.rightBallSpawnHint.SetActive(false);
        }
    }

    public void ResetDestructionCount()
    {
        _ballDestructionCount = 0;
        // Also zeroes the per-player counts, so listeners get one change event for both resets.
        InitializeBallCounts();
        GameEvents.OnBallCountChanged?.Invoke();
    }

    public void SpawnInitialBall()
    {
        // Delay is config.ballRespawnDelay plus the difficulty bonus, or a flat 2 seconds without
        // config; a 2 second delay with a bonus of 1 waits 3 seconds.
        float delay = config != null ? config.ballRespawnDelay : 2f;
        if (config != null && SettingsManager.Instance != null)
        {
            delay += config.GetBallSpawnDelayBonus(SettingsManager.Instance.Difficulty);
        }
        
        // Stopping the old coroutine keeps only one respawn pending, so two calls in a row spawn
        // one ball, not two.
        if (_respawnCoroutine != null)
        {
            StopCoroutine(_respawnCoroutine);
        }
        _respawnCoroutine = StartCoroutine(SpawnBallWithDelay(delay));
    }

    /// <summary>
    /// The order matters: the ball is deactivated before the tag search, so the search counts only
    /// balls still in play.
    /// </summary>
    public void OnBallLost(GameObject lostBall)
    {
        HandleExplosion(lostBall);
        var ballController = lostBall.GetComponent<BallController>();
        if (ballController != null)
        {
            int index = ballController.playerIndex;
            // Uses the lost ball's own playerIndex; an unknown index leaves the counts untouched.
            if (_playerBallCounts.ContainsKey(index))
            {
                _playerBallCounts[index] = Mathf.Max(0, _playerBallCounts[index] - 1);
            }
        }

        // Deactivated first, as a release does, because Destroy takes effect only at the end of the
        // frame and the tag search below would still find the ball.
        lostBall.SetActive(false);
        // Return to pool or destroy
        if (PoolService.Instance != null && config != null)
        {
            PoolService.Instance.Release(config.ballPrefab, lostBall);
        }
        else
        {
            Destroy(lostBall);
        }

        GameEvents.OnBallLost?.Invoke(lostBall);
        GameEvents.OnBallCountChanged?.Invoke();

        // The tag search runs after the lost ball was deactivated, so it finds only the balls still
        // in play.
        var remainingBalls = GameObject.FindGameObjectsWithTag("Ball");
        
        if (remainingBalls.Length == 0)
        {
            // If last ball is lost, initiate full punishment
            if (GameManager.Instance != null && GameManager.Instance.IsLevelTransitioning)
            {
                Debug.Log("Last ball lost during level transition. Ignoring punishment.");
                return;
            }

            Debug.Log("Last ball lost! Triggering punishment (new bricks + ball respawn).");
            GameEvents.OnLastBallLost?.Invoke();

            float delay = config != null ? config.ballRespawnDelay : 2f;
            if (config != null && SettingsManager.Instance != null)
            {
                delay += config.GetBallSpawnDelayBonus(SettingsManager.Instance.Difficulty);
            }
            
            if (_respawnCoroutine != null)
            {
                StopCoroutine(_respawnCoroutine);
            }
            _respawnCoroutine = StartCoroutine(SpawnBallWithDelay(delay));
            // Incremented after the respawn is scheduled and before the brick row, so
            // SpawnNewBrickRow gets the count including this loss.
            _ballDestructionCount++;
            
            if (LevelManager.Instance != null)
            {
                LevelManager.Instance.SpawnNewBrickRow(_ballDestructionCount);
            }
        }
        else
        {
            Debug.Log($"Ball lost, but {remainingBalls.Length} balls still active.");
        }
    }

    /// <summary>
    /// Spawns the ball's explosion prefab at the ball's position; nothing happens when no prefab is
    /// set. Pooled copies go to Poolable.Release(5f), and others are destroyed after 5 seconds.
    /// </summary>
    private void HandleExplosion(GameObject ball)
    {
        var ballController = ball.GetComponent<BallController>();
        if (ballController != null && ballController.BallExplosionPrefab != null)
        {
            var prefab = ballController.BallExplosionPrefab;
            GameObject explosion = PoolService.Instance != null 
                ? PoolService.Instance.Get(prefab, ball.transform.position, Quaternion.identity) 
                : Instantiate(prefab, ball.transform.position, Quaternion.identity);

            if (PoolService.Instance != null)
            {
                var poolable = explosion.GetComponent<Poolable>();
                // A pooled explosion without a Poolable component is not released here.
                if (poolable != null) poolable.Release(5f);
            }
            else
            {
                Destroy(explosion, 5f);
            }
        }
    }

    /// <summary>
    /// Waits the given delay while showing the spawn hint for the side of the next spawn point,
    /// then calls SpawnBall.
    /// </summary>
    private IEnumerator SpawnBallWithDelay(float delay)
    {
        // A delay of zero or less skips both the wait and the hint and spawns at once; the hint
        // also needs a scene context and spawn points.
        if (delay > 0 && GameSceneContext.Instance != null && _ballSpawnPoints != null && _ballSpawnPoints.Length > 0)
        {
            var spawnPoint = _ballSpawnPoints[_currentSpawnPointIndex];
            if (spawnPoint != null)
            {
                // The side comes from the sign of x: negative x uses the left hint, zero or
                // positive the right.
                var hintObj = (spawnPoint.position.x < 0) ? GameSceneContext.Instance.leftBallSpawnHint : GameSceneContext.Instance.rightBallSpawnHint;
                if (hintObj != null)
                {
                    hintObj.SetActive(true);
                    
                    var ps = hintObj.GetComponent<ParticleSystem>();
                    if (ps != null)
                    {
                        var emission = ps.emission;
                        // The starting rate is kept so the ramp can be undone after the wait.
                        float originalRate = emission.rateOverTime.constant;
                        ps.Play();
                        // Advances by frame time, so the wait lasts about delay seconds; the rate
                        // grows by 3 per elapsed second, so a base of 10 reaches 16 after 2
                        // seconds.
                        for (float elapsed = 0; elapsed < delay; elapsed += Time.deltaTime)
                        {
                            emission.rateOverTime = originalRate + (elapsed * 3f); 
                            // Fires the burst on the frame whose current deltaTime would carry
                            // elapsed past delay, which is meant to be the last frame of the loop.
                            if (elapsed + Time.deltaTime >= delay)
                            {
                                ps.Emit(10); // Final burst
                            }
                            yield return null;
                        }
                        // Restores the base rate so the next hint starts from it; the hint stays
                        // active until SpawnBall hides it.
                        emission.rateOverTime = originalRate;
                    }
                    else
                    {
                        yield return new WaitForSeconds(delay);
                    }
                }
                else
                {
                    yield return new WaitForSeconds(delay);
                }
            }
            else
            {
                yield return new WaitForSeconds(delay);
            }
        }
        else if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }
        
        SpawnBall();
    }

    /// <summary>
    /// Always spawns for player 0 moving down, and counts it for player 0 even when the prefab
    /// lacks a BallController.
    /// </summary>
    public void SpawnBall()
    {
        if (config == null || config.ballPrefab == null)
        {
            Debug.LogError("BallService: Ball prefab not assigned in GameConfig!");
            return;
        }

        if (_ballSpawnPoints == null || _ballSpawnPoints.Length == 0)
        {
            Debug.LogError("Ball spawn points not assigned in BallService!");
            return;
        }

        // The index is still the one the delayed spawn used for its hint, since it only advances
        // below.
        var spawnPoint = _ballSpawnPoints[_currentSpawnPointIndex];
        if (spawnPoint == null)
        {
            Debug.LogError("BallService: Spawn point has been destroyed! Aborting spawn.");
            return;
        }

        GameObject ballObj = PoolService.Instance != null 
            ? PoolService.Instance.Get(config.ballPrefab, spawnPoint.position, Quaternion.identity) 
            : Instantiate(config.ballPrefab, spawnPoint.position, Quaternion.identity);

        var ball = ballObj.GetComponent<BallController>();
        if (ball != null)
        {
            ball.SetInitialVelocity(Vector2.down);
            ball.SetPlayerIndex(0); // Initial ball goes to Left Player
        }
        _playerBallCounts[0]++;
        GameEvents.OnBallCountChanged?.Invoke();

        // Round robin: with 3 points, index 2 wraps to 0.
        _currentSpawnPointIndex = (_currentSpawnPointIndex + 1) % _ballSpawnPoints.Length;

        // Ensure hints are disabled after spawning the ball
        if (GameSceneContext.Instance != null)
        {
            if (GameSceneContext.Instance.leftBallSpawnHint != null)
                GameSceneContext.Instance.leftBallSpawnHint.SetActive(false);
                
            if (GameSceneContext.Instance.rightBallSpawnHint != null)
                GameSceneContext.Instance.rightBallSpawnHint.SetActive(false);
        }

        GameEvents.OnBallSpawned?.Invoke(spawnPoint.position);
    }
    
    /// <summary>
    /// Unlike SpawnBall, this uses no spawn point or hints, and counts the ball only when it has a
    /// BallController.
    /// </summary>
    public void SpawnNewBall(Vector3 position, Vector2 direction, int playerIndex)
    {
        if (config == null || config.ballPrefab == null)
        {
            Debug.LogError("BallService: Ball prefab not assigned in GameConfig!");
            return;
        }
    
        GameObject ballObj = PoolService.Instance != null 
            ? PoolService.Instance.Get(config.ballPrefab, position, Quaternion.identity) 
            : Instantiate(config.ballPrefab, position, Quaternion.identity);
                                  
        var ball = ballObj.GetComponent<BallController>();
        if (ball != null)
        {
            ball.SetInitialVelocity(direction);
            ball.SetPlayerIndex(playerIndex); // Set the player index for the new ball
            if (!_playerBallCounts.ContainsKey(playerIndex)) _playerBallCounts[playerIndex] = 0;
            _playerBallCounts[playerIndex]++;
            GameEvents.OnBallCountChanged?.Invoke();
        }

        GameEvents.OnBallSpawned?.Invoke(position);
    }

    /// <summary>
    /// Clears every tagged ball without explosions, OnBallLost events or respawns, then resets the
    /// counts and raises one change event.
    /// </summary>
    public void DestroyAllBalls()
    {
        var allBalls = GameObject.FindGameObjectsWithTag("Ball");
        foreach (var ball in allBalls)
        {
            if (PoolService.Instance != null && config != null)
            {
                PoolService.Instance.Release(config.ballPrefab, ball);
            }
            else
            {
                Destroy(ball);
            }
        }
        InitializeBallCounts();
        GameEvents.OnBallCountChanged?.Invoke();
    }
}
