using System;
using System.IO;
using UnityEngine;

namespace NexusContentSystem.Core
{
    /// <summary>
    /// Per-player data: progress, both high-score tables and the settings. A first run starts at
    /// SettingsManager's defaults, because LoadSettings copies these values in.
    /// </summary>
    [Serializable]
    public class NexusProfile
    {
        public int highestUnlockedLevel = 0;
        public string soloHighScoresJson = "";
        public string coopHighScoresJson = "";
        public float musicVolume = 0.7f;
        public float sfxVolume = 0.7f;
        public float mouseSensitivity = 0.7f;
        public float clutterIntensity = 1.0f;
        public string language = "en";
        public int mouseControlPlayer = 1;
        public int difficulty = (int)Difficulty.Normal;
    }

    /// <summary>
    /// Machine-wide settings, kept apart from the player's profile.
    /// </summary>
    [Serializable]
    public class NexusSystemSettings
    {
        public int windowMode = (int)WindowMode.Fullscreen;
    }

    public interface INexusSaveService : IService
    {
        NexusProfile Profile { get; }
        NexusSystemSettings System { get; }
        void SaveProfile();
        void SaveSystem();
    }

    /// <summary>
    /// Keeps the profile and the system settings as JSON files under Application.persistentDataPath.
    /// </summary>
    public class NexusSaveService : INexusSaveService
    {
        private const string ProfileFileName = "profile.json";
        private const string SystemFileName = "system.json";

        public NexusProfile Profile { get; private set; } = new NexusProfile();
        public NexusSystemSettings System { get; private set; } = new NexusSystemSettings();

        /// <summary>
        /// Reads both files back; a missing file leaves the first-run defaults.
        /// </summary>
        public void Initialize()
        {
            Profile = Load<NexusProfile>(ProfileFileName) ?? new NexusProfile();
            System = Load<NexusSystemSettings>(SystemFileName) ?? new NexusSystemSettings();
            Debug.Log($"[NexusSaveService] Loaded save data from {Application.persistentDataPath}.");
        }

        public void SaveProfile()
        {
            Save(ProfileFileName, Profile);
        }

        public void SaveSystem()
        {
            Save(SystemFileName, System);
        }

        private static T Load<T>(string fileName) where T : class
        {
            string path = Path.Combine(Application.persistentDataPath, fileName);
            return File.Exists(path) ? JsonUtility.FromJson<T>(File.ReadAllText(path)) : null;
        }

        private static void Save(string fileName, object data)
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(Path.Combine(Application.persistentDataPath, fileName), JsonUtility.ToJson(data, true));
        }
    }
}
