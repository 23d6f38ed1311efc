using NexusContentSystem.Modules.Achievements;
using NexusContentSystem.Modules.Analytics;
using UnityEngine;

/// <summary>
/// Drives one ball. It keeps a constant, difficulty-scaled speed, sets paddle bounce angles,
/// handles jump shots, tracks the combo and owner, and releases the ball once when it is lost.
/// </summary>
public class BallController : MonoBehaviour
{
    [SerializeField]
    private GameConfig config;

    [SerializeField]
    private SpriteRenderer ballGraphics;

    [SerializeField]
    private TrailRenderer powerTrail;

    private bool _isReleased = false;
    private bool _isDirectRedirection = false;

    private Rigidbody2D rb;

    /// <summary>
    /// The serialized config wins. Otherwise it falls back to the shared service config, and it may
    /// return null, so every caller supplies its own defaults.
    /// </summary>
    private GameConfig GetConfig()
    {
        if (config != null) return config;
        if (BallService.Instance != null) return BallService.Instance.Config;
        return null;
    }

    public int playerIndex { get; private set; }
    public int currentScoreMultiplier { get; private set; } = 0;
    public int currentCombo { get; private set; } = 0;

    public GameObject BallExplosionPrefab => GetConfig() != null ? GetConfig().ballExplosionPrefab : null;

    /// <summary>
    /// The multiplier grows in steps of 10. For example, three successive calls give 30. It resets
    /// to 0 on paddle hits, launches and loss.
    /// </summary>
    public void IncrementScoreMultiplier()
    {
        // Combo multiplies by 10 cumulative
        currentScoreMultiplier += 10;
        currentCombo++;

        CheckComboAchievements();
    }

    /// <summary>
    /// Only the highest threshold reached is unlocked per call. The combo rises by one each time,
    /// so each of 10, 20, 30 and 40 is seen on its way up. Every later call at 40 or more repeats
    /// the 40 unlock.
    /// </summary>
    private void CheckComboAchievements()
    {
        var achievements = ServiceLocator.Resolve<INexusAchievementService>();
        if (achievements == null) return;

        if (currentCombo >= 40) achievements.UnlockAchievement("ACH_COMBO_40");
        else if (currentCombo >= 30) achievements.UnlockAchievement("ACH_COMBO_30");
        else if (currentCombo >= 20) achievements.UnlockAchievement("ACH_COMBO_20");
        else if (currentCombo >= 10) achievements.UnlockAchievement("ACH_COMBO_10");
    }

    /// <summary>
    /// Particles face the travel direction and sit at z = -1. They are pooled when a pool exists,
    /// otherwise instantiated, and freed after 5 seconds either way. Clear drops old particles left
    /// on a reused pooled instance.
    /// </summary>
    private void InstantiateParticleEffect(GameObject prefab, Vector2 position, Vector2 direction)
    {
        if (prefab == null) return;

        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        Quaternion rotation = Quaternion.Euler(0, 0, angle);
        Vector3 spawnPosition = new Vector3(position.x, position.y, -1f);

        GameObject effect = PoolService.Instance != null ? PoolService.Instance.Get(prefab, spawnPosition, rotation) : Instantiate(prefab, spawnPosition, rotation);
        var ps = effect.GetComponent<ParticleSystem>();
        if (ps != null)
        {
            ps.Clear();
            ps.Play();
        }

        if (PoolService.Instance != null)
        {
            var poolable = effect.GetComponent<Poolable>();
            if (poolable != null) poolable.Release(5f);
        }
        else
        {
            Destroy(effect, 5f);
        }
    }

    private void Awake()
    {
        if (config == null)
        {
            Debug.LogWarning("The script BallController is missing a reference to config");
        }

        if (powerTrail == null)
        {
            Debug.LogWarning("The script BallController is missing a reference to powerTrail");
        }

        rb = GetComponent<Rigidbody2D>();
        // Continuous detection keeps a fast ball from passing through thin bricks or paddles
        // between physics steps.
        rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;

        if (ballGraphics == null)
        {
            ballGraphics = GetComponentInChildren<SpriteRenderer>();
        }
    }

    private void OnEnable()
    {
        // Resetting the release flag lets a pooled ball be lost again after reuse.
        _isReleased = false;
        if (rb == null) rb = GetComponent<Rigidbody2D>();

        // Ensure Rigidbody is always in Dynamic mode so physics and collisions work properly
        rb.bodyType = RigidbodyType2D.Dynamic;
        rb.simulated = true;

        UpdateBallColor();
        SetTrailActive(false);
    }

    private void SetTrailActive(bool active)
    {
        if (powerTrail == null) return;

        // Only the component is toggled, so the trail object stays active.
        powerTrail.enabled = active;

        // NOTE: Do NOT call SetActive(false) on the trail GameObject here.
        // We handle visibility by disabling the TrailRenderer component itself.
        if (active)
        {
            GameConfig config = GetConfig();
            if (config != null)
            {
                Color target = Color.white;
                if (PlayerService.Instance != null && PlayerService.Instance.playerCount == 1) target = config.soloPlayerBallColor;
                else if (playerIndex == 0) target = config.neutralBallColor;
                else target = playerIndex == 1 ? config.player1BallColor : config.player2BallColor;

                // The trail uses the ball's owner color and fades from fully opaque at the head to
                // transparent at the tail.
                Gradient gradient = new Gradient();
                gradient.SetKeys(
                    new GradientColorKey[] { new GradientColorKey(target, 0.0f), new GradientColorKey(target, 1.0f) },
                    new GradientAlphaKey[] { new GradientAlphaKey(1.0f, 0.0f), new GradientAlphaKey(0.0f, 1.0f) }
                );
                powerTrail.colorGradient = gradient;
            }
        }
        else
        {
            powerTrail.Clear();
        }
    }

    private void Update()
    {
        CheckOutOfBounds();
    }

    private void CheckOutOfBounds()
    {
        Vector3 pos = transform.position;
        // Arkanoid-4 world is roughly 24x14 units
        if (pos.x < -12f || pos.x > 12f || pos.y < -7f || pos.y > 7f)
        {
            Debug.LogWarning($"Ball {gameObject.name} went out of bounds at {pos}. Despawning safely.");
            HandleBallLost();
        }
    }

    private void FixedUpdate()
    {
        // POST-PHYSICS VELOCITY CLAMP:
        // Restore velocity to exactly the current ball speed after physics resolution.
        // Because this runs every physics step, the ball's speed never drifts from its
        // configured level, overriding any frictionless bounces against multiple bricks.
        if (rb != null && rb.bodyType == RigidbodyType2D.Dynamic)
        {
            // A zero velocity is left alone, since normalizing it would give no direction.
            if (rb.linearVelocity.sqrMagnitude > 0f)
            {
                float currentSpeed = GetCurrentSpeed();
                rb.linearVelocity = rb.linearVelocity.normalized * currentSpeed;
            }
        }
    }

    private void Start()
    {
        // Fallback launch if not already moving (useful in editor testing)
        if (rb.linearVelocity == Vector2.zero)
        {
            Launch();
        }
    }

    private void Launch()
    {
        Vector2 initialDirection = new(0f, -1f);
        SetInitialVelocity(initialDirection.normalized);
    }

    /// <summary>
    /// Launching clears ownership to neutral (0) and the multiplier. Vertical directions are
    /// allowed here, so the straight-down default launch is kept.
    /// </summary>
    public void SetInitialVelocity(Vector2 direction)
    {
        float currentSpeed = GetCurrentSpeed();
        rb.linearVelocity = TweakDirection(direction.normalized, allowVertical: true) * currentSpeed;
        // Reset score multiplier when ball is actively launched by the player.
        currentScoreMultiplier = 0;
        // A freshly launched ball belongs to no player
        playerIndex = 0;
        UpdateBallColor();
    }

    public void SetPlayerIndex(int newPlayerIndex)
    {
        playerIndex = newPlayerIndex;
        UpdateBallColor();
    }

    private void UpdateBallColor()
    {
        GameConfig config = GetConfig();
        if (ballGraphics != null && config != null)
        {
            if (PlayerService.Instance != null && PlayerService.Instance.playerCount == 1)
            {
                ballGraphics.color = config.soloPlayerBallColor;
            }
            else if (playerIndex == 0)
            {
                ballGraphics.color = config.neutralBallColor;
            }
            else
            {
                ballGraphics.color = playerIndex == 1 ? config.player1BallColor : config.player2BallColor;
            }
        }
    }

    private float GetCurrentSpeed()
    {
        GameConfig config = GetConfig();
        // Without config the base is 8 units/s. The difficulty multiplier applies only when config
        // and settings both exist.
        float baseSpeed = config != null ? config.ballInitialSpeed : 8f;
        
        // Apply difficulty multiplier
        if (config != null && SettingsManager.Instance != null)
        {
            baseSpeed *= config.GetBallSpeedMultiplier(SettingsManager.Instance.Difficulty);
        }
        
        return baseSpeed;
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.CompareTag("Player"))
        {
            HandlePlayerCollision(collision);
        }
        else if (collision.gameObject.CompareTag("Ground"))
        {
            HandleBallLost();
        }
        else
        {
            HandleEnvironmentCollision(collision);
        }
    }

    private void HandlePlayerCollision(Collision2D collision)
    {
        // Update ball color if hit a player paddle
        var paddle = collision.gameObject.GetComponent<PaddleController>();
        if (paddle != null)
        {
            // The old and new owners are passed together so the ball service can update its
            // per-player counts.
            int oldPlayerIndex = this.playerIndex;
            this.playerIndex = paddle.playerIndex;
            UpdateBallColor();

            if (BallService.Instance != null)
            {
                BallService.Instance.UpdateBallOwnership(oldPlayerIndex, this.playerIndex);
            }
        }

        PlayerBuffHandler buffHandler = collision.gameObject.GetComponent<PlayerBuffHandler>();
        if (buffHandler != null)
        {
            // The paddle collision effects and the buff hook read the incoming velocity before it
            // is replaced below.
            buffHandler.OnBallHitPlayer(collision.contacts[0].point, rb.linearVelocity.normalized);
        }

        GameConfig config = GetConfig();

        if (config != null)
        {
            InstantiateParticleEffect(config.ballSparksPrefab, collision.contacts[0].point, rb.linearVelocity.normalized);
        }

        // 1. Calculate collision detail: Where the ball hit on the paddle
        // Normalized value from -1 (far left corner) to 1 (far right corner)
        float contactX = collision.contacts[0].point.x;
        float paddleX = collision.transform.position.x;
        float paddleWidth = collision.collider.bounds.size.x;
        // Hit position runs from -1 at the left edge to 1 at the right. For example, a 2-unit
        // paddle hit 0.5 right of center gives 0.5.
        float hitRelativePosition = (contactX - paddleX) / (paddleWidth / 2f);

        // 2. Determine New Velocity Direction
        Vector2 finalDir;
        // A jumping paddle sends the ball straight up. The next wall or brick hit then adds a
        // random sideways kick.
        if (paddle != null && paddle.IsJumping)
        {
            // RETRO JUMP: Direct flight forward!
            // We ignore the paddle bouncing angle entirely and fire the ball perfectly vertical upwards.
            finalDir = Vector2.up;

            // The next environment bounce gets a randomized sideways redirection
            _isDirectRedirection = true;
            // Activate power bounce visual trail effect on jump hit
            SetTrailActive(true);
        }
        else
        {
            _isDirectRedirection = false;
            // LINEAR BOUNCE: Straight reflect or hard angles on pad sides.
            Vector2 reflectedDir = Vector2.Reflect(rb.linearVelocity.normalized, collision.contacts[0].normal);

            float targetAngle = 0f;
            float absHit = Mathf.Abs(hitRelativePosition);
            float maxAngle = config != null ? config.maxBounceAngle : 45f;
            float neutralZone = config != null ? config.neutralZoneWidth : 0.15f;
            float midZoneWidth = config != null ? config.midZoneWidthRatio : 0.1f;

            // Strict 2-zone system
            if (absHit >= neutralZone + midZoneWidth)
            {
                // Hard pad side: bounce/reflect at exactly the max angle
                targetAngle = maxAngle;
            }
            else if (absHit >= neutralZone && absHit < neutralZone + midZoneWidth)
            {
                // Middle zone: linear interpolation from straight up (0°) to the max angle
                float t = (absHit - neutralZone) / midZoneWidth; // 0 at near center, 1 at hard pad side
                targetAngle = Mathf.Lerp(0f, maxAngle, t);
            }
            // Neutral zone (absHit < neutralZone): targetAngle = 0f (absolutely straight bounce)

            // Apply the sign of hit position (-1 to 1) to respect directions
            float signedAngle = Mathf.Sign(hitRelativePosition) * targetAngle;

            // Calculate rotated normal linear bounce direction
            finalDir = Quaternion.Euler(0, 0, signedAngle) * reflectedDir;

            // ensure the ball always bounces upwards (don't allow it to bounce back underneath the paddle)
            if (finalDir.y < 0) finalDir.y = -finalDir.y;

            finalDir = finalDir.normalized;
        }

        // Apply speed / velocity constraints
        float finalSpeed = GetCurrentSpeed();
        // Vertical flight is allowed only on a jump shot. Normal bounces are pushed to a minimum
        // sideways component.
        rb.linearVelocity = TweakDirection(finalDir, allowVertical: paddle != null && paddle.IsJumping) * finalSpeed;

        // Reset score multiplier when ball hits a player paddle.
        // Multiplier ONLY increases when hitting bricks successively.
        currentScoreMultiplier = 0;
        // Reset visual combo counter when hitting a paddle
        currentCombo = 0;

        if (config != null && config.ballCollisionSFX != null && config.ballCollisionSFX.Length > 0)
        {
            if (AudioManager.Instance != null)
                AudioManager.Instance.PlayRandomSFX(config.ballCollisionSFX);
        }
    }

    private void HandleEnvironmentCollision(Collision2D collision)
    {
        // Only the first contact is used for the normal and for effect placement.
        ContactPoint2D contact = collision.contacts[0];
        Vector2 direction = rb.linearVelocity;
        GameConfig config = GetConfig();
        float currentSpeed = GetCurrentSpeed();

        if (direction.sqrMagnitude < 0.01f)
        {
            direction = -contact.normal * currentSpeed;
            Debug.LogWarning("Ball had zero velocity on collision. Forcing bounce direction.");
        }

        Vector2 normalized = direction.normalized;
        if (_isDirectRedirection)
        {
            // The physics has already reflected the velocity, so the kick starts from it.
            // The side is chosen at random, and a near-vertical reflection is pushed to x = ±0.5
            // so the kick is visible. The flag and trail are cleared, so this happens once per
            // jump shot.
            float newSign = Random.value > 0.5f ? 1f : -1f;
            normalized.x = newSign * Mathf.Abs(normalized.x);
            if (Mathf.Abs(normalized.x) < 0.1f)
            {
                normalized.x = newSign * 0.5f;
            }
            normalized = normalized.normalized;
            _isDirectRedirection = false;
            SetTrailActive(false);
        }

        // The reflection applied by physics is kept. Only the minimum angles and the speed are
        // enforced here.
        Vector2 finalVelocity = TweakDirection(normalized);
        rb.linearVelocity = finalVelocity * currentSpeed;

        if (collision.gameObject.CompareTag("Brick"))
        {
            if (config != null)
            {
                InstantiateParticleEffect(config.ballBlockHitPrefab, collision.contacts[0].point, rb.linearVelocity.normalized);
                if (config.ballBrickCollisionSFX != null && config.ballBrickCollisionSFX.Length > 0)
                {
                    if (AudioManager.Instance != null)
                        AudioManager.Instance.PlayRandomSFX(config.ballBrickCollisionSFX);
                }
            }
        }
        else
        {
            // The combo grows on wall and border hits, not on bricks.
            currentCombo++;
            CheckComboAchievements();

            // Other non-brick, non-player environment (walls, top border)
            if (config != null)
            {
                InstantiateParticleEffect(config.ballSparksPrefab, collision.contacts[0].point, rb.linearVelocity.normalized);
                if (config.ballCollisionSFX != null && config.ballCollisionSFX.Length > 0)
                {
                    if (AudioManager.Instance != null)
                        AudioManager.Instance.PlayRandomSFX(config.ballCollisionSFX);
                }
            }
        }
    }

    private void HandleBallLost()
    {
        // The ball can be lost from the ground, from out-of-bounds checks, or both in one frame.
        // The flag makes sure the service hears about it only once.
        if (_isReleased) return;
        _isReleased = true;

        SetTrailActive(false);

        // Play ball destroyed sound effect
        GameConfig config = GetConfig();
        if (config != null && config.ballDestroyedSFX != null && config.ballDestroyedSFX.Length > 0)
        {
            if (AudioManager.Instance != null)
                AudioManager.Instance.PlayRandomSFX(config.ballDestroyedSFX);
        }

        if (BallService.Instance != null)
        {
            BallService.Instance.OnBallLost(gameObject);
        }

        currentScoreMultiplier = 0;
        currentCombo = 0;
    }

    /// <summary>
    /// Enforces a minimum vertical and horizontal component, then renormalizes. Renormalizing
    /// shrinks the raised part: with minVert 0.5, (0.95, 0.31) becomes (0.885, 0.466), which is
    /// still slightly under 0.5. A zero component is pushed positive, because Mathf.Sign(0) is 1.
    /// </summary>
    private Vector2 TweakDirection(Vector2 direction, bool allowVertical = false)
    {
        GameConfig config = GetConfig();
        float minVert = config != null ? config.minVerticalVelocity : 0.5f;
        float minHoriz = config != null ? config.minHorizontalVelocity : 0.2f;

        // Ensure velocity is not too horizontal
        if (Mathf.Abs(direction.y) < minVert)
        {
            direction.y = Mathf.Sign(direction.y) * minVert;
        }

        // Ensure velocity is not too vertical
        if (!allowVertical && Mathf.Abs(direction.x) < minHoriz)
        {
            direction.x = Mathf.Sign(direction.x) * minHoriz;
        }

        return direction.normalized;
    }
}
