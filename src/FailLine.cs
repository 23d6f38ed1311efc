/*
 * Sets a line sprite's alpha from how many grid rows separate LevelManager.GetMaxGridY from the
 * game-over threshold. The alpha is recomputed in Awake and on every brick shift, impact and
 * destruction.
 */
using UnityEngine;

public class FailLine : MonoBehaviour
{
    [SerializeField] private SpriteRenderer lineRenderer;
    [SerializeField] private GameConfig config;
    private void Awake()
    {
        if (lineRenderer == null)
        {
            lineRenderer = GetComponent<SpriteRenderer>();
        }

        // Without an inspector GameConfig, it borrows LevelManager's, then BallService's; if
        // neither exists yet, UpdateAlpha does nothing.
        if (config == null)
        {
            if (LevelManager.Instance != null)
            {
                config = LevelManager.Instance.Config;
            }
            else if (BallService.Instance != null)
            {
                config = BallService.Instance.Config;
            }
        }
        
        if (lineRenderer == null) Debug.LogWarning("FailLine: SpriteRenderer not assigned!");
        if (config == null) Debug.LogWarning("FailLine: GameConfig not assigned!");

        UpdateAlpha();
    }

    private void OnEnable()
    {
        GameEvents.OnBricksShifted += UpdateAlpha;
        GameEvents.OnBricksImpacted += UpdateAlpha;
        GameEvents.OnBrickDestroyed += UpdateAlphaWrapper;
    }

    private void OnDisable()
    {
        GameEvents.OnBricksShifted -= UpdateAlpha;
        GameEvents.OnBricksImpacted -= UpdateAlpha;
        GameEvents.OnBrickDestroyed -= UpdateAlphaWrapper;
    }

    private void UpdateAlphaWrapper(Vector3 pos) => UpdateAlpha();

    private void UpdateAlpha()
    {
        if (lineRenderer == null || config == null || LevelManager.Instance == null) return;

        int maxY = LevelManager.Instance.GetMaxGridY();
        int dist = LevelManager.Instance.GameOverYThreshold - maxY;
        
        float targetAlpha = 0f;
        // With a threshold of 10, a max Y of 7 gives distance 3, 8 gives 2, and 9 or more gives 1
        // or less, each with its own config alpha. More than 3 rows away, or a max Y of -1, hides
        // the line.
        if (dist > 3 || maxY == -1)
        {
            targetAlpha = 0f;
        }
        else if (dist == 3)
        {
            targetAlpha = config.thresholdAlphaDistance3;
        }
        else if (dist == 2)
        {
            targetAlpha = config.thresholdAlphaDistance2;
        }
        else if (dist <= 1)
        {
            targetAlpha = config.thresholdAlphaDistance1;
        }

        // The color comes from config with only its alpha replaced, so the line's tint follows the
        // config.
        Color c = config.thresholdLineColor;
        c.a = targetAlpha;
        lineRenderer.color = c;
    }
}
