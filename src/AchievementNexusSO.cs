using UnityEngine;

namespace NexusContentSystem.Modules.Achievements
{
    /// <summary>
    /// An achievement asset under Resources/ScriptableObjects/Achievements: an AchievementDefinition
    /// served by the content system.
    /// </summary>
    [CreateAssetMenu(fileName = "NewAchievement", menuName = "Nexus/Achievement")]
    public class AchievementNexusSO : AchievementDefinition
    {
    }
}
