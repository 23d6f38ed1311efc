/*
 * A falling pickup that applies a timed buff to the first player collider it touches, and
 * otherwise disappears after its lifetime. The spawner calls Initialize with the prefab key and
 * lifetime, which resets physics and the animator warning level and restarts a timer coroutine.
 * The timer raises the warning level at half the lifetime and at four fifths, then despawns.
 * Pickup and despawn both end in ReleaseToPool, whose _isReleased flag makes removal happen once
 * per spawn.
 */
using System.Collections;
using UnityEngine;

public class BonusDropItem : MonoBehaviour
{
    public enum BonusType
    {
        SpeedBuff,
        BallMultiplier,
        SpeedAndBallMultiplier
    }

    [SerializeField] private GameConfig _config;
    [SerializeField] private BonusType _bonusType;
    private float _despawnTimer;
    private Rigidbody2D _rb;
    private Animator _animator;
    /// <summary>
    /// Pool key used on release; if Initialize never ran it stays null and the item is destroyed
    /// instead.
    /// </summary>
    private GameObject _prefab;
    private bool _isReleased;
    private Coroutine _timerCoroutine;

    /// <summary>
    /// Overwritten by Initialize and the timer, so any inspector value only lasts until the first
    /// Initialize.
    /// </summary>
    [SerializeField] private int _warningLevel = 0; // 0: None, 1: HalfTime, 2: FourFifths

    void Awake()
    {
        if (_config == null)
        {
            Debug.LogWarning("The script BonusDropItem is missing a reference to _config");
        }
        // Falls back to BallService's config, but only when that service already exists at this
        // Awake.
        if (_config == null && BallService.Instance != null)
            _config = BallService.Instance.Config;

        _rb = GetComponent<Rigidbody2D>();
        if (_rb == null)
        {
            Debug.LogWarning("BonusDropItem: Rigidbody2D not found. Adding one.", this);
            _rb = gameObject.AddComponent<Rigidbody2D>();
        }
        // Dynamic with gravity so the item drops; OnCollisionEnter2D freezes it on the floor.
        _rb.gravityScale = 1; // Ensure it falls
        _rb.bodyType = RigidbodyType2D.Dynamic;

        _animator = GetComponent<Animator>();
        if (_animator == null)
        {
            Debug.LogWarning("BonusDropItem: Animator component not found!", this);
        }
    }

    public void Initialize(GameObject prefab, float despawnTime)
    {
        _prefab = prefab;
        _despawnTimer = despawnTime;
        _isReleased = false;
        _warningLevel = 0;
        
        // Reset animator state to base level without warning
        if (_animator != null)
        {
            _animator.SetInteger("WarningLevel", 0);
            // Updating with zero time applies the reset parameter at once, so a reused item does
            // not keep showing the previous warning state.
            _animator.Update(0f);
        }

        if (_rb != null)
        {
            // Restores a dynamic body, since an earlier floor contact may have left this pooled
            // item kinematic.
            _rb.bodyType = RigidbodyType2D.Dynamic;
            _rb.linearVelocity = Vector2.zero;
        }
        
        // Stopping the old timer keeps a reused or re-timed item from running two countdowns.
        if (_timerCoroutine != null) StopCoroutine(_timerCoroutine);
        _timerCoroutine = StartCoroutine(DespawnTimerRoutine(_despawnTimer));
    }

    /// <summary>
    /// With a duration of 10 seconds, the warning level becomes 1 at 5 seconds, 2 at 8 seconds, and
    /// the item despawns at 10.
    /// </summary>
    private IEnumerator DespawnTimerRoutine(float duration)
    {
        Debug.Log($"[BonusDropItem] {_bonusType} timer started. Duration: {duration}s. Object: {name}");

        // Wait for half time
        yield return new WaitForSeconds(duration * 0.5f);
        TriggerHalfTimeWarning();

        // Wait for another 30% to reach 80% of total duration
        yield return new WaitForSeconds(duration * 0.3f);
        TriggerFourFifthsTimeWarning();

        // Wait for the final 20%
        yield return new WaitForSeconds(duration * 0.2f);
        Despawn();
    }

    public void SetDespawnTime(float time)
    {
        // Restarts the whole countdown with the new time, keeping the stored prefab and resetting
        // the warning level to 0.
        Initialize(_prefab, time);
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Ignores triggers after release, so the buff is applied once even if several contacts
        // arrive.
        if (_isReleased) return;

        if (other.CompareTag("Player"))
        {
            // Searched in the parents, so the tagged collider may sit on a child; without a
            // handler the item stays in play.
            PlayerBuffHandler playerBuffHandler = other.GetComponentInParent<PlayerBuffHandler>();
            if (playerBuffHandler != null)
            {
                float duration = _config != null ? _config.buffDuration : 10f;
                playerBuffHandler.ApplyBuff(_bonusType, duration);
                
                Debug.Log($"Bonus collected: {_bonusType}");
                
                // Return to pool instead of simply destroying for better performance
                ReleaseToPool();
            }
        }
    }

    private void ReleaseToPool()
    {
        if (_isReleased) return;
        _isReleased = true;
        
        if (_timerCoroutine != null)
        {
            // Stops the countdown so it cannot reach Despawn after this release.
            StopCoroutine(_timerCoroutine);
            _timerCoroutine = null;
        }

        if (PoolService.Instance != null && _prefab != null)
        {
            PoolService.Instance.Release(_prefab, gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Floor contact makes the body kinematic with zero velocity so the item rests in place;
        // the despawn timer keeps running.
        if (collision.gameObject.CompareTag("Floor"))
        {
            // Stop the item from moving once it hits the floor
            _rb.bodyType = RigidbodyType2D.Kinematic;
            _rb.linearVelocity = Vector2.zero;
            Debug.Log("Bonus item hit floor, waiting for despawn.");
        }
    }

    private void Despawn()
    {
        Debug.Log($"Bonus item {_bonusType} despawned.");
        ReleaseToPool();
    }

    private void TriggerHalfTimeWarning()
    {
        _warningLevel = 1;
        if (_animator != null)
        {
            _animator.SetInteger("WarningLevel", _warningLevel);
        }
        Debug.Log($"Bonus item {_bonusType}: Half time warning! WarningLevel set to {_warningLevel}");
    }

    private void TriggerFourFifthsTimeWarning()
    {
        _warningLevel = 2;
        if (_animator != null)
        {
            _animator.SetInteger("WarningLevel", _warningLevel);
        }
        Debug.Log($"Bonus item {_bonusType}: Four-fifths time warning! WarningLevel set to {_warningLevel}");
    }

    public BonusType GetBonusType()
    {
        return _bonusType;
    }

    public float GetBuffDuration()
    {
        // Same 10 second fallback that pickup uses when no config is set.
        return _config != null ? _config.buffDuration : 10f;
    }
}
