/*
 * Checks persistence and shipped data. Profile and system defaults are saved and then read back by
 * a second NexusSaveService. Achievements are unlocked by id through the ServiceLocator, every
 * level in the level JSON is loaded, and the localization file is checked to cover every key the
 * sources ask for. The Stage points GAME_DATA_PATH at a new folder for each test, so the first
 * save service starts with no files.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NexusContentSystem.Core;
using NexusContentSystem.Modules.Achievements;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The save files, achievements by id, and the data the game ships.</summary>
    public class SaveAndDataTests
    {
        [Fact]
        public void SaveFiles_StartAtTheSettingsDefaultsAndRoundTrip()
        {
            using var stage = new Stage();
            var first = new NexusSaveService();
            first.Initialize();
            NexusProfile profile = first.Profile;
            // Profile defaults: no unlocked level above 0, volumes and sensitivity at 0.7, clutter
            // 1, English, mouse control on player 1 and Normal difficulty.
            Assert.Equal((0, 0.7f, 0.7f, 0.7f, 1f, "en", 1, (int)Difficulty.Normal), (profile.highestUnlockedLevel, profile.musicVolume,
                profile.sfxVolume, profile.mouseSensitivity, profile.clutterIntensity, profile.language, profile.mouseControlPlayer, profile.difficulty));
            Assert.Equal((int)WindowMode.Fullscreen, first.System.windowMode);

            profile.highestUnlockedLevel = 3;
            profile.language = "de";
            first.System.windowMode = (int)WindowMode.Windowed;
            // Both saves are needed, because the window mode lives in System while the other
            // values live in Profile.
            first.SaveProfile();
            first.SaveSystem();
            var second = new NexusSaveService();
            second.Initialize();
            Assert.Equal((3, "de", (int)WindowMode.Windowed), (second.Profile.highestUnlockedLevel, second.Profile.language, second.System.windowMode));
        }

        [Fact]
        public void Achievements_UnlockByIdAndIgnoreUnknownIds()
        {
            using var stage = new Stage();
            ServiceLocator.Register<INexusContentService>(new NexusContentService());
            ServiceLocator.Register<IAchievementService>(new AchievementService());
            var achievements = new NexusAchievementService();
            AchievementNexusSO[] all = ServiceLocator.Resolve<INexusContentService>().GetAllContent<AchievementNexusSO>("Achievements");
            AchievementNexusSO combo = all.Single(a => a.Id == "ACH_COMBO_20");

            // An unknown id must leave every achievement locked, not throw an exception or unlock
            // something else.
            achievements.UnlockAchievement("ACH_NO_SUCH_THING");
            Assert.DoesNotContain(all, achievements.IsUnlocked);
            achievements.UnlockAchievement("ACH_COMBO_20");
            // Exactly one achievement, the combo one, ends up unlocked.
            Assert.Equal(new[] { combo }, all.Where(achievements.IsUnlocked));
        }

        [Fact]
        public void ShippedLevels_EachLoadItsBricksAndAThemeTheConfigHolds()
        {
            using var stage = new Stage();
            var levels = stage.Make<LevelManager>(("config", stage.Config));
            levels.Initialize();
            // The level JSON is parsed directly, so brick counts can be compared with what the
            // manager spawns.
            LevelData data = JsonUtility.FromJson<LevelData>(stage.Config.levelDataJson.text);
            Assert.Equal(100, levels.TotalLevels);
            // The shipped levels use exactly two distinct visual IDs.
            Assert.Equal(2, data.levels.Select(l => l.visualID).Distinct().Count());
            for (int i = 0; i < levels.TotalLevels; i++)
            {
                levels.LoadLevel(i);
                Stage.Run(1.5f);
                // The count must equal this level's entries, so bricks left over from the previous
                // level would fail the test.
                Assert.Equal(data.levels[i].bricks.Count, GameObject.FindGameObjectsWithTag("Brick").Length);
                Assert.Contains(stage.Config.themes, t => t.themeID == levels.CurrentThemeID);
            }
        }

        [Fact]
        public void Localization_HoldsEveryKeyTheCodeAndTheScenesAskForInEachLanguage()
        {
            // The repository root is four directories above the test binaries.
            string root = Path.GetFullPath(Path.Combine(System.AppContext.BaseDirectory, "../../../.."));
            // Keys come from two places. One is the literal argument of each
            // GetLocalizedValue("...") call in the top-level src .cs files, since GetFiles without
            // a SearchOption does not recurse. The other is every lowercase snake_case literal in
            // host/Scenes.cs, such as "menu_back", which matches while "Empty" does not.
            var keys = Directory.GetFiles(Path.Combine(root, "src"), "*.cs")
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"GetLocalizedValue\(""(\w+)""\)").Select(m => m.Groups[1].Value))
                .Concat(Regex.Matches(File.ReadAllText(Path.Combine(root, "host", "Scenes.cs")), @"""([a-z]+_[a-z0-9_]+)""").Select(m => m.Groups[1].Value))
                .Distinct().ToList();
            // These two checks fail if the regexes stop finding known keys.
            Assert.Contains("difficulty_ultra_easy", keys);
            Assert.Contains("menu_back", keys);

            var data = JsonUtility.FromJson<LocalizationData>(File.ReadAllText(Path.Combine(root, "src", "Resources", "localization.json")));
            Assert.Equal(2, data.languages.Count);
            foreach (LanguageEntry language in data.languages)
            {
                // Except leaves the keys this language is missing, so an empty result means full
                // coverage.
                Assert.Empty(keys.Except(language.entries.Select(e => e.key)));
            }
        }
    }
}
