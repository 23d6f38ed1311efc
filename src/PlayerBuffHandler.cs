using UnityEngine;
using System.Collections;

/// <summary>
/// Manages temporary buffs applied to the player's paddle.
/// </summary>
public class PlayerBuffHandler : MonoBehaviour
{
    [SerializeField] private GameConfig _config; // Assign in Inspector
    [SerializeField] private PaddleController _paddleController; // Reference to the player's paddle controller
    private Coroutine _speedBuffCoroutine;
    private Coroutine _ballMultiplierBuffCoroutine;

    // State for buffs
    private bool _isAnyBuffActive;
    private bool _isBallMultiplierEffectActive;
    private float _lastBallMultiplierTime;
    [SerializeField] private Collider2D _pickupTriggerCollider; // The main trigger collider on the paddle for pickups

    [Header("Buff Visuals")]
    [SerializeField] private GameObject[] _buffVisualIndicators; // A parent or multiple indicators to enable/disable
    [SerializeField] private SpriteRenderer[] _buffSpriteRenderers;
    [Header("Buff Colors")]
    [SerializeField] private Color _speedBuffColor = Color.yellow;
    [SerializeField] private Color _ballMultiplierBuffColor = Color.red;
    [SerializeField] private Color _comboBuffColor = Color.yellow;
    
    [Header("Buff Animation Thresholds")]
    [SerializeField] private float _endingDurationThreshold = 0.9f; // When to switch to warning animation, as the fraction of the buff already elapsed
    [SerializeField] private Animator[] _buffAnimators; // Animators to trigger visuals and warning states

    private void Awake()
    {
        if(_config == null)
            Debug.LogWarning("The script PlayerBuffHandler is missing a reference to _config");
            
        if (_config == null && BallService.Instance != null)
        {
            _config = BallService.Instance.Config;
        }

        if (_paddleController == null)
        {
            _paddleController = GetComponent<PaddleController>();
            if (_paddleController == null)
            {
                Debug.LogError("PlayerBuffHandler: PaddleController not found on this GameObject!", this);
            }
        }

        if (_pickupTriggerCollider == null)
        {
            Debug.LogError("PlayerBuffHandler: Pickup Trigger Collider is not assigned!", this);
        }
    }

    /// <summary>
    /// Applies a specific buff to the player's paddle.
    /// Ignores the bonus if another buff is already active.
    /// </summary>
    public void ApplyBuff(BonusDropItem.BonusType buffType, float duration)
    {
        // One buff at a time. A pickup that arrives while any buff runs is dropped, not queued and
        // not merged into the current one.
        if (_isAnyBuffActive)
        {
            Debug.Log("Player already has an active buff. Ignoring new bonus item.");
            return;
        }

        _isAnyBuffActive = true;
        if (_pickupTriggerCollider != null)
        {
            // Switched off so no further pickups are collected while buffed. CheckIfAllBuffsEnded
            // switches it back on once both buff routines have finished.
            _pickupTriggerCollider.enabled = false;
        }

        // Enable generic visual indicators
        if (_buffVisualIndicators != null)
        {
            foreach (var indicator in _buffVisualIndicators)
            {
                indicator?.SetActive(true);
            }
        }

        // Trigger Buff Animations
        if (_buffAnimators != null)
        {
            foreach (var anim in _buffAnimators)
            {
                // The animators receive the enum's integer value. The reset in
                // CheckIfAllBuffsEnded uses -1 for idle.
                anim?.SetInteger("BuffType", (int)buffType);
            }
        }

        // Play SFX
        if (_config != null && _config.bonusPickupSFX != null && _config.bonusPickupSFX.Length > 0 && AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayRandomSFX(_config.bonusPickupSFX);
        }

        // Change sprite colors based on buff type
        if (_buffSpriteRenderers != null)
        {
            // White is used only for a buff type not listed below.
            Color targetColor = Color.white; // Default or fallback color
            switch (buffType)
            {
                case BonusDropItem.BonusType.SpeedBuff:
                    targetColor = _speedBuffColor;
                    break;
                case BonusDropItem.BonusType.BallMultiplier:
                    targetColor = _ballMultiplierBuffColor;
                    break;
                case BonusDropItem.BonusType.SpeedAndBallMultiplier:
                    targetColor = _comboBuffColor;
                    break;
            }

            foreach (var spriteRenderer in _buffSpriteRenderers)
            {
                if (spriteRenderer != null)
                {
                    spriteRenderer.color = targetColor;
                }
            }
        }

        // The combined type starts both routines with the same duration. Each routine also starts
        // its own BuffVisualsRoutine.
        switch (buffType)
        {
            case BonusDropItem.BonusType.SpeedBuff:
                ApplySpeedBuff(duration);
                break;
            case BonusDropItem.BonusType.BallMultiplier:
                ApplyBallMultiplierBuff(duration);
                break;
            case BonusDropItem.BonusType.SpeedAndBallMultiplier:
                ApplySpeedBuff(duration);
                ApplyBallMultiplierBuff(duration);
                break;
        }
    }

    // --- Speed Buff Logic ---
    private void ApplySpeedBuff(float duration)
    {
        // Stopping a previous run keeps two routines from resetting the same buff at different
        // times.
        if (_speedBuffCoroutine != null)
        {
            StopCoroutine(_speedBuffCoroutine);
        }
        _speedBuffCoroutine = StartCoroutine(SpeedBuffRoutine(duration));
        Debug.Log("Speed Buff Applied!");
    }

    private IEnumerator SpeedBuffRoutine(float duration)
    {
        // Use GameConfig value or fallback to 2x
        float speedBuffMultiplier = _config != null ? _config.speedBuffMultiplier : 2.0f;

        // Apply speed buff to paddle
        _paddleController.ApplySpeedMultiplier(speedBuffMultiplier);
        StartCoroutine(BuffVisualsRoutine(duration));
        // WaitForSeconds runs on scaled time, so pausing through timeScale also pauses the buff.
        yield return new WaitForSeconds(duration);

        // Remove speed buff after duration
        _paddleController.ApplySpeedMultiplier(1.0f);
        Debug.Log("Speed Buff Removed!");
        _speedBuffCoroutine = null;
        // Called from both routines. Only the call that finds both handles null does the reset, so
        // a combined buff resets once, after its second routine ends.
        CheckIfAllBuffsEnded();
    }

    // --- Ball Multiplier Buff Logic ---
    private void ApplyBallMultiplierBuff(float duration)
    {
        if (_ballMultiplierBuffCoroutine != null)
        {
            StopCoroutine(_ballMultiplierBuffCoroutine);
        }
        _ballMultiplierBuffCoroutine = StartCoroutine(BallMultiplierBuffRoutine(duration));
        Debug.Log("Ball Multiplier Buff Applied!");
    }

    private IEnumerator BallMultiplierBuffRoutine(float duration)
    {
        _isBallMultiplierEffectActive = true;
        StartCoroutine(BuffVisualsRoutine(duration));
        yield return new WaitForSeconds(duration);

        _isBallMultiplierEffectActive = false;
        Debug.Log("Ball Multiplier Buff Removed!");
        _ballMultiplierBuffCoroutine = null;
        CheckIfAllBuffsEnded();
    }

    /// <summary>
    /// Handles visual feedback and duration warning states.
    /// </summary>
    private IEnumerator BuffVisualsRoutine(float duration)
    {
        float elapsed = 0f;
        int warningLevel = 0;

        // Set initial state
        if (_buffAnimators != null)
        {
            foreach (var anim in _buffAnimators)
            {
                anim?.SetInteger("BuffWarning", warningLevel);
            }
        }

        // With a duration of zero or less, the loop never runs, so the division below never sees a
        // zero duration.
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // This is the fraction of the buff still left. With a 10 s buff and a threshold of
            // 0.9, the warning starts when 0.1 is left, about 1 s before the end.
            float remainingFraction = (duration - elapsed) / duration;

            // Switch to ending animation when a threshold is reached
            if (warningLevel == 0 && remainingFraction <= 1f - _endingDurationThreshold)
            {
                // Latching to 1 makes the warning parameter and log fire once per run, not every
                // frame.
                warningLevel = 1;
                if (_buffAnimators != null)
                {
                    foreach (var anim in _buffAnimators)
                    {
                        anim?.SetInteger("BuffWarning", warningLevel);
                    }
                }
                Debug.Log($"Buff: Ending duration warning! WarningLevel set to {warningLevel}");
            }

            yield return null;
        }

        // Reset to normal at end
        if (_buffAnimators != null)
        {
            foreach (var anim in _buffAnimators)
            {
                anim?.SetInteger("BuffWarning", 0);
            }
        }
    }

    private void CheckIfAllBuffsEnded()
    {
        // Both handles are set to null only at the end of their routines, so this is true only
        // after every started buff has expired.
        if (_speedBuffCoroutine == null && _ballMultiplierBuffCoroutine == null)
        {
            _isAnyBuffActive = false;
            if (_pickupTriggerCollider != null)
            {
                _pickupTriggerCollider.enabled = true;
            }

            // Reset animators to default/idle
            if (_buffAnimators != null)
            {
                foreach (var anim in _buffAnimators)
                {
                    if (anim != null)
                    {
                        anim.SetInteger("BuffType", -1); // Reset Type
                        anim.SetInteger("BuffWarning", 0); // Reset Warning
                    }
                }
            }

            // Disable generic visual indicators
            if (_buffVisualIndicators != null)
            {
                foreach (var indicator in _buffVisualIndicators)
                {
                    indicator?.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Called by the ball when it hits this player's paddle.
    /// Spawns a new ball if the multiplier buff is active and off cooldown.
    /// </summary>
    public void OnBallHitPlayer(Vector3 hitPosition, Vector2 hitDirection)
    {
        float cooldown = _config != null ? _config.ballMultiplierCooldown : 0.25f;
        int spawnCount = _config != null ? _config.ballSpawnCount : 1;

        // The cooldown throttles spawning. With 0.25 s, any number of paddle hits within a quarter
        // second spawn only one batch.
        if (_isBallMultiplierEffectActive && Time.time >= _lastBallMultiplierTime + cooldown)
        {
            _lastBallMultiplierTime = Time.time;

            // Every ball in a batch gets the same mirrored direction from the same hit point.
            for (int i = 0; i < spawnCount; i++)
            {
                // Calculate mirrored direction by flipping the X component
                Vector2 newDirection = new Vector2(-hitDirection.x, hitDirection.y).normalized;
                // The paddle's playerIndex is passed along, so extra balls belong to the player
                // who hit them.
                BallService.Instance?.SpawnNewBall(hitPosition, newDirection, _paddleController.playerIndex);
            }
        }
    }
}
