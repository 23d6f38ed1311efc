namespace NexusContentSystem.Modules.Achievements
{
    /// <summary>
    /// The game's local achievement store, keyed by each definition's id.
    /// </summary>
    public interface IAchievementService : IService
    {
        void UnlockAchievement(AchievementDefinition achievement);
        bool IsUnlocked(AchievementDefinition achievement);
        void ClearAchievement(AchievementDefinition achievement);
        void ResetAllAchievements();
    }
}
