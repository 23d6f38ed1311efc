/*
 * A brick with several stages that loses one stage per ball hit, scores each hit for the ball's
 * player, tints itself by stage and, after its last stage, reports its destruction and leaves
 * play. currentStage indexes both brickStageColors and brickStageScores. Awake starts it at the
 * highest colour index, unless SetInitialStage overrides it. MoveTo is a coroutine the caller runs
 * to slide the brick, moving it through its Rigidbody2D when one exists.
 */
using System.Collections;
using UnityEngine;

public class Brick : MonoBehaviour
{
    [SerializeField] private GameConfig config;
    /// <summary>
    /// Counts down by one per hit; below zero means the brick is destroyed.
    /// </summary>
    private int currentStage;
    public SpriteRenderer spriteRenderer;
    public int gridX;
    public int gridY;
    private bool _isReleased = false;
    private Rigidbody2D rb;

    private void OnEnable()
    {
        // A pooled brick is enabled again on reuse, so the release flag is cleared and the sprite
        // picked again here; the stage is not reset.
        _isReleased = false;
        RandomizeSprite();
    }

    void Awake()
    {
        if (config == null)
        {
            Debug.LogWarning("The script Brick is missing a reference to config");
        }
        rb = GetComponent<Rigidbody2D>();
        if (rb == null)
        {
            // The added body is kinematic with continuous detection, so balls still collide while
            // MovePosition moves the brick.
            rb = gameObject.AddComponent<Rigidbody2D>();
            rb.bodyType = RigidbodyType2D.Kinematic;
            rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
        }
        spriteRenderer = GetComponentInChildren<SpriteRenderer>(true);
        RandomizeSprite();
        if (config != null && config.brickStageColors != null && config.brickStageColors.Length > 0)
        {
            // With 3 colours the brick starts at stage 2 and breaks on the third hit.
            currentStage = config.brickStageColors.Length - 1; // Default to highest stage (most hits remaining)
        }
        UpdateColor();
    }

    private void RandomizeSprite()
    {
        if (config != null && config.brickSprites != null && config.brickSprites.Length > 0 && spriteRenderer != null)
        {
            spriteRenderer.sprite = config.brickSprites[Random.Range(0, config.brickSprites.Length)];
        }
    }

    public void SetInitialStage(int stage)
    {
        currentStage = stage;
        UpdateColor();
    }

    public IEnumerator MoveTo(Vector3 targetPosition, float duration)
    {
        // Unity makes this compare true once the component has been destroyed, which ends the
        // routine quietly.
        if (this == null) yield break;

        Vector3 startPosition = transform.position;
        float elapsedTime = 0;

        while (elapsedTime < duration)
        {
            if (this == null || !gameObject.activeInHierarchy) yield break;
            // The fraction runs from 0 toward 1; a duration of 0 skips the loop and jumps straight
            // to the target.
            Vector3 nextPosition = Vector3.Lerp(startPosition, targetPosition, elapsedTime / duration);
            if (rb != null)
            {
                rb.MovePosition(nextPosition);
            }
            else
            {
                transform.position = nextPosition;
            }
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // The loop stops short of the end, so the final step places the brick exactly on the
        // target.
        if (this == null || !gameObject.activeInHierarchy) yield break;
        if (rb != null)
        {
            rb.MovePosition(targetPosition);
        }
        else
        {
            transform.position = targetPosition;
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.CompareTag("Ball"))
        {
            var ball = collision.gameObject.GetComponent<BallController>();
            if (ball != null)
            {
                // Scores with the ball's current multiplier before raising it, so each later hit
                // by the same ball scores with a larger multiplier.
                Hit(ball.playerIndex, ball.currentScoreMultiplier);
                ball.IncrementScoreMultiplier();
            }
        }
    }

    private void Hit(int playerIndex, int additiveMultiplier)
    {
        if (_isReleased) return; // Jangan proses jika sudah dalam proses pelepasan

        PlayHitAnimation();
        
        // Add score for destroying the current stage of the brick
        if (config != null && config.brickStageScores != null && 
            currentStage >= 0 && currentStage < config.brickStageScores.Length)
        {
            ScoreManager.Instance.AddScore(
                playerIndex, 
                config.brickStageScores[currentStage], 
                additiveMultiplier,
                transform.position
            );
        }
        else
        {
            Debug.LogWarning($"Brick hit with invalid currentStage: {currentStage}. Awarding default score.");
            // Fallback score if stage is invalid
            ScoreManager.Instance.AddScore(
                playerIndex, 
                0, 
                additiveMultiplier,
                transform.position
            );
        }

        // A hit at stage 0 scores brickStageScores[0], leaves -1 and releases the brick.
        currentStage--;

        // The event fires before removal and release, while the brick is still active at its
        // position.
        if (currentStage < 0) // If it was the last stage and got hit
        {
            // Fire event before resetting state
            GameEvents.OnBrickDestroyed?.Invoke(transform.position);

            // Remove from LevelManager's tracking list
            if (LevelManager.Instance != null)
            {
                LevelManager.Instance.RemoveBrick(this);
            }
            
            // Set before release so contacts arriving after this hit are ignored.
            _isReleased = true;
            if (PoolService.Instance != null && config != null)
            {
                PoolService.Instance.Release(config.brickPrefab, gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }
        else
        {
            UpdateColor();
        }
    }

    private void UpdateColor()
    {
        // An out-of-range stage keeps the previous colour.
        if (spriteRenderer != null && config != null && config.brickStageColors != null && currentStage >= 0 && currentStage < config.brickStageColors.Length)
        {
            spriteRenderer.color = config.brickStageColors[currentStage];
        }
    }

    private void PlayHitAnimation()
    {
        Debug.Log("Brick hit animation played!");
    }
}
