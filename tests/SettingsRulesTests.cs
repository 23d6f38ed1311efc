/*
 * Checks SettingsManager change events and clamping, a SettingsUIController that wakes before its
 * manager, the achievements SaveSettings unlocks through services registered in the
 * ServiceLocator, and LocalizationManager's fallbacks for keys and language codes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using NexusContentSystem.Core;
using NexusContentSystem.Modules.Achievements;
using Xunit;

namespace Tests
{
    /// <summary>Settings events, the achievements a save unlocks, and the texts' fallbacks.</summary>
    public class SettingsRulesTests
    {
        [Fact]
        public void Settings_RaiseTheirEventsOnlyOnARealChange()
        {
            using var stage = new Stage();
            var settings = stage.Make<SettingsManager>(("config", stage.Config));
            var raised = new List<string>();
            settings.OnMusicVolumeChanged += v => raised.Add("music " + v);
            settings.OnClutterIntensityChanged += v => raised.Add("clutter " + v);
            settings.OnSettingsChanged += () => raised.Add("any");

            // 0.7 equals the current music volume, and 1.5 clamps to the current clutter of 1, so
            // neither assignment raises an event.
            settings.MusicVolume = 0.7f;
            settings.ClutterIntensity = 1.5f;
            Assert.Empty(raised);
            settings.MusicVolume = 0.2f;
            settings.ClutterIntensity = -1f;
            // -1 clamps to 0. Each specific event fires before OnSettingsChanged.
            Assert.Equal(new[] { "music 0.2", "any", "clutter 0", "any" }, raised);
        }

        [Fact]
        public void SettingsPanel_OpenedBeforeTheManagerPassesEditsOnOnceItIsReady()
        {
            using var stage = new Stage();
            Slider music = null;
            stage.Make("SettingsPanel", go =>
            {
                music = stage.Make("Music", m => m.AddComponent<Slider>()).GetComponent<Slider>();
                // The slider is wired into the controller's field during setup, before the panel
                // wakes.
                Engine.Set(go.AddComponent<SettingsUIController>(), "musicVolumeSlider", music);
            });
            var settings = stage.Make<SettingsManager>(("config", stage.Config));
            // The manager is made after the panel, and one step lets the panel connect to it and
            // show the 0.7 music volume.
            Engine.Step();
            Assert.Equal(0.7f, music.value);
            music.value = 0.3f;
            Assert.Equal(0.3f, settings.MusicVolume);
        }

        [Fact]
        public void SavingSettings_UnlocksTheAchievementsTheirValuesEarn()
        {
            using var stage = new Stage();
            ServiceLocator.Register<INexusSaveService>(new NexusSaveService());
            ServiceLocator.Register<INexusContentService>(new NexusContentService());
            ServiceLocator.Register<INexusAchievementService>(new NexusAchievementService());
            ServiceLocator.Register<IAchievementService>(new AchievementService());
            var achievements = ServiceLocator.Resolve<INexusContentService>().GetAllContent<AchievementNexusSO>("Achievements");
            // Array.Find returns null when the id is not in the content.
            bool Unlocked(string id) => ServiceLocator.Resolve<INexusAchievementService>().IsUnlocked(System.Array.Find(achievements, a => a.Id == id));
            stage.Make<LocalizationManager>().Initialize();
            var settings = stage.Make<SettingsManager>(("config", stage.Config));

            settings.Difficulty = Difficulty.Easy;
            // The chained assignment sets all three values to 0.
            settings.MusicVolume = settings.SfxVolume = settings.ClutterIntensity = 0f;
            settings.SaveSettings();
            // Easy with all three values at 0 unlocks ACH_BABY_RAT. ACH_NOT_DESIGNED stays locked
            // until the language becomes de, and ACH_GYM_RAT stays locked throughout.
            Assert.True(Unlocked("ACH_BABY_RAT"));
            Assert.False(Unlocked("ACH_NOT_DESIGNED"));

            settings.Language = "de";
            settings.SaveSettings();
            Assert.True(Unlocked("ACH_NOT_DESIGNED"));
            Assert.False(Unlocked("ACH_GYM_RAT"));
        }

        [Fact]
        public void Localization_FallsBackToTheKeyAndKeepsTheLanguageForUnknownCodes()
        {
            using var stage = new Stage();
            var texts = stage.Make<LocalizationManager>();
            // Before Initialize, a key comes back as itself, and a RAW: prefix is removed to
            // return the rest of the text.
            Assert.Equal("menu_start", texts.GetLocalizedValue("menu_start"));
            Assert.Equal("OK", texts.GetLocalizedValue("RAW:OK"));

            texts.Initialize();
            Assert.Equal("Settings", texts.GetLocalizedValue("menu_settings"));
            // After Initialize, an unknown key still falls back to itself.
            Assert.Equal("no_such_key", texts.GetLocalizedValue("no_such_key"));
            Assert.Equal("1.0", texts.GetLocalizedValue("AppVersion"));
            // An unknown code keeps the current language instead of switching.
            texts.SetLanguage("xx");
            Assert.Equal("en", texts.currentLanguage);
            texts.SetLanguage("de");
            Assert.Equal("Einstellungen", texts.GetLocalizedValue("menu_settings"));
            // Switching to de also stores the code in PlayerPrefs under SelectedLanguage.
            Assert.Equal("de", UnityEngine.PlayerPrefs.GetString("SelectedLanguage"));
        }
    }
}
