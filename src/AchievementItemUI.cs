/*
 * Fills one achievement entry from its definition, showing the icon and texts at full color once
 * unlocked and dimmed while locked.
 */
using NexusContentSystem.Modules.Achievements;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AchievementItemUI : MonoBehaviour
{
    [SerializeField] private Image iconImage;
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private TextMeshProUGUI descriptionText;
    [SerializeField] private Color lockedColor = new Color(0.3f, 0.3f, 0.3f, 0.5f);
    [SerializeField] private Color unlockedColor = Color.white;
    
    public void Setup(AchievementNexusSO definition, bool isUnlocked)
    {
        // Each widget reference is optional and an unassigned one is skipped. The icon takes the
        // two serialized tint colors, while both texts use fixed white or gray.
        if (iconImage != null)
        {
            iconImage.sprite = definition.Icon;
            iconImage.color = isUnlocked ? unlockedColor : lockedColor;
        }
        if (titleText != null)
        {
            titleText.text = definition.DisplayName;
            titleText.color = isUnlocked ? Color.white : Color.gray;
        }
        if (descriptionText != null)
        {
            descriptionText.text = definition.Description;
            descriptionText.color = isUnlocked ? Color.white : Color.gray;
        }
    }
}
