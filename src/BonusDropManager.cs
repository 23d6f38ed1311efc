/*
 * Keeps one bonus-drop spawner alive across scene loads that listens for destroyed bricks and
 * places a random bonus item where a brick broke. A destroyed brick counts only when a random roll
 * falls under the drop chance; when the count reaches the cap, an item spawns and the count
 * returns to zero. The spawned item gets its prefab and config.dropDespawnTime through
 * BonusDropItem.Initialize.
 */
using UnityEngine;

public class BonusDropManager : MonoBehaviour
{
    public static BonusDropManager Instance { get; private set; }

    [Header("Drop Settings")]
    [SerializeField] private GameConfig config;

    private int _destroyedBricksSinceLastDrop;

    private void Awake()
    {
        if (config == null)
        {
            Debug.LogWarning("The script BonusDropManager is missing a reference to config");
        }
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            // Only the surviving instance subscribes; OnDestroy removes the handler again.
            GameEvents.OnBrickDestroyed += NotifyBrickDestroyed;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        GameEvents.OnBrickDestroyed -= NotifyBrickDestroyed;
    }

    public void NotifyBrickDestroyed(Vector3 brickPosition)
    {
        float dropChance = config != null ? config.baseDropChancePercentage : 99f;
        
        // A chance of 50 with a cap of 5 gives one drop per about ten destroyed bricks on average.
        if (Random.Range(0f, 100f) < dropChance)
        {
            _destroyedBricksSinceLastDrop++;
        }

        int cap = config != null ? config.brickCountCap : 5;
        // Checked after every brick, but the count only moves when the roll succeeds.
        if (_destroyedBricksSinceLastDrop >= cap)
        {
            SpawnBonusDrop(brickPosition);
            _destroyedBricksSinceLastDrop = 0;
        }
    }

    public void ResetState()
    {
        _destroyedBricksSinceLastDrop = 0;
        Debug.Log("BonusDropManager: State reset for new game.");
    }

    private void SpawnBonusDrop(Vector3 position)
    {
        if (config == null || config.bonusDropPrefabs == null || config.bonusDropPrefabs.Length == 0)
        {
            Debug.LogWarning("BonusDropManager: No bonus drop prefabs assigned in GameConfig!");
            return;
        }

        // The integer overload excludes the upper bound, so every index is valid.
        int randomIndex = Random.Range(0, config.bonusDropPrefabs.Length);
        var prefabToSpawn = config.bonusDropPrefabs[randomIndex];
        
        GameObject bonusDropObj = PoolService.Instance != null 
            ? PoolService.Instance.Get(prefabToSpawn, position, Quaternion.identity) 
            : Instantiate(prefabToSpawn, position, Quaternion.identity);

        var bonusDrop = bonusDropObj.GetComponent<BonusDropItem>();
        if (bonusDrop != null)
        {
            // Uses config.dropDespawnTime directly; config is known to be set, since the check
            // above returned otherwise.
            bonusDrop.Initialize(prefabToSpawn, config.dropDespawnTime);
        }
        else
        {
            Debug.LogWarning($"BonusDropManager: Instantiated prefab {prefabToSpawn.name} does not have a BonusDropItem component.");
        }
    }

    public float DespawnTime { get { return config != null ? config.dropDespawnTime : 5f; } }
}
