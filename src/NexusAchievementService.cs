using System.Linq;
using NexusContentSystem.Core;
using UnityEngine;

namespace NexusContentSystem.Modules.Achievements
{
    public interface INexusAchievementService : IService
    {
        void UnlockAchievement(string id);
        bool IsUnlocked(AchievementNexusSO achievement);
    }

    /// <summary>
    /// Finds achievements by id among the content assets and hands unlocks and queries on to the
    /// game's local store, the IAchievementService.
    /// </summary>
    public class NexusAchievementService : INexusAchievementService
    {
        private const string AchievementsCategory = "Achievements";

        public void Initialize()
        {
            Debug.Log("[NexusAchievementService] Initialized.");
        }

        /// <summary>
        /// An id that no asset carries is logged and ignored.
        /// </summary>
        public void UnlockAchievement(string id)
        {
            AchievementNexusSO achievement = ServiceLocator.Resolve<INexusContentService>()?
                .GetAllContent<AchievementNexusSO>(AchievementsCategory)
                .FirstOrDefault(a => a.Id == id);
            if (achievement == null)
            {
                Debug.LogWarning($"[NexusAchievementService] Unknown achievement id: {id}");
                return;
            }
            ServiceLocator.Resolve<IAchievementService>()?.UnlockAchievement(achievement);
        }

        public bool IsUnlocked(AchievementNexusSO achievement)
        {
            var store = ServiceLocator.Resolve<IAchievementService>();
            return store != null && store.IsUnlocked(achievement);
        }
    }
}
