/*
 * Tracks achievement unlocks locally in PlayerPrefs, with one integer flag per achievement keyed
 * by its Id. Unlock, query and clear all build the same key through GetLocalKey, and each ignores
 * a null definition.
 */
using UnityEngine;
using NexusContentSystem.Modules.Achievements;

/// <summary>
/// DRM-Free implementation of the achievement service.
/// Achievements are tracked locally via PlayerPrefs without external platform integration.
/// </summary>
public class AchievementService : IAchievementService, IService
{
    public void Initialize()
    {
        Debug.Log("[AchievementService] Initializing...");
        Debug.Log("[AchievementService] DRM-free (Local) mode active.");
    }

    public void UnlockAchievement(AchievementDefinition achievement)
    {
        if (achievement == null) return;

        string key = GetLocalKey(achievement);
        // Writes and saves only when the flag is not yet 1, so a repeated unlock does nothing and
        // does not log again.
        if (PlayerPrefs.GetInt(key, 0) == 0)
        {
            PlayerPrefs.SetInt(key, 1);
            PlayerPrefs.Save();
            Debug.Log($"[AchievementService] Local Achievement Unlocked: {achievement.DisplayName}");
        }
    }

    public bool IsUnlocked(AchievementDefinition achievement)
    {
        if (achievement == null) return false;
        // A missing key reads as 0, so a never-unlocked or cleared achievement reports false.
        return PlayerPrefs.GetInt(GetLocalKey(achievement), 0) == 1;
    }

    public void ClearAchievement(AchievementDefinition achievement)
    {
        if (achievement == null) return;

        PlayerPrefs.DeleteKey(GetLocalKey(achievement));
        PlayerPrefs.Save();
    }

    public void ResetAllAchievements()
    {
        Debug.Log("[AchievementService] Local achievements reset requested (Note: PlayerPrefs.DeleteAll() would be required to clear everything).");
    }

    /// <summary>
    /// Definitions sharing an Id share one flag; for example, Id "ACH_COMBO_10" maps to
    /// "Achievement_ACH_COMBO_10".
    /// </summary>
    private string GetLocalKey(AchievementDefinition achievement)
    {
        return $"Achievement_{achievement.Id}";
    }
}
