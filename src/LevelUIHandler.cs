/*
 * Shows the current level as "theme-level" text, such as "2-5" for theme 2, level 5, whenever
 * OnLevelDisplayUpdated is raised. It writes to GameSceneContext's text when that exists and falls
 * back to a text component on the same object; updates raised while it is disabled are missed.
 */
using TMPro;
using UnityEngine;

public class LevelUIHandler : MonoBehaviour
{
    private TextMeshProUGUI _levelText;

    private void Awake()
    {
        if (GameSceneContext.Instance != null)
        {
            _levelText = GameSceneContext.Instance.levelText;
        }
        
        if (_levelText == null)
        {
            _levelText = GetComponent<TextMeshProUGUI>();
        }
    }

    private void OnEnable()
    {
        GameEvents.OnLevelDisplayUpdated += UpdateLevelText;
        
        if (LevelManager.Instance != null)
        {
        }
    }

    private void OnDisable()
    {
        GameEvents.OnLevelDisplayUpdated -= UpdateLevelText;
    }

    private void UpdateLevelText(int themeID, int levelID)
    {
        if (_levelText != null)
        {
            _levelText.text = $"{themeID}-{levelID}";
        }
    }
}
