/*
 * Loads every asset of a requested type from the Resources folder ScriptableObjects/<category>,
 * behind an interface that callers such as NexusAchievementService resolve as a service.
 */
using UnityEngine;

namespace NexusContentSystem.Core
{
    public interface INexusContentService : IService
    {
        T[] GetAllContent<T>(string category) where T : Object;
    }

    /// <summary>
    /// Serves the content assets kept under Resources/ScriptableObjects, one folder a category.
    /// </summary>
    public class NexusContentService : INexusContentService
    {
        private const string ContentRoot = "ScriptableObjects/";

        public void Initialize()
        {
            Debug.Log("[NexusContentService] Initialized.");
        }

        public T[] GetAllContent<T>(string category) where T : Object
        {
            // With category "Achievements" the path is ScriptableObjects/Achievements, and
            // Resources.LoadAll returns an empty array when no asset matches.
            return Resources.LoadAll<T>(ContentRoot + category);
        }
    }
}
