/*
 * Checks ScoreManager: how AddScore applies the combo bonus, the theme and difficulty multipliers
 * and rounding, and how the per-mode high-score tables are sorted, trimmed, qualified and saved
 * through a NexusSaveService registered in the ServiceLocator.
 */
using System.Linq;
using NexusContentSystem.Core;
using Xunit;

namespace Tests
{
    /// <summary>Brick scores with the combo bonus and multipliers, and the high-score tables.</summary>
    public class ScoreRulesTests
    {
        [Fact]
        public void AddScore_AppliesThemeAndDifficultyAfterTheComboBonusAndRoundsHalfToEven()
        {
            using var stage = new Stage();
            Assert.Equal(1f, stage.Config.GetThemeScoreMultiplier(0));
            Assert.Equal(1.5f, stage.Config.GetThemeScoreMultiplier(3));

            var settings = stage.Make<SettingsManager>(("config", stage.Config));
            var scores = stage.Make<ScoreManager>(("config", stage.Config));
            settings.Difficulty = Difficulty.UltraEasy;
            // With UltraEasy, 101 gives 50 and 103 gives 52. These match 50.5 and 51.5 rounded
            // half to even, and they add up to 102 for player 1.
            Assert.Equal(50, scores.AddScore(1, 101));
            Assert.Equal(52, scores.AddScore(1, 103));
            Assert.Equal(102, scores.GetScore(1));

            // Loading level 50 changes the current theme whose multiplier AddScore applies.
            stage.Make<LevelManager>(("config", stage.Config)).LoadLevel(50);
            settings.Difficulty = Difficulty.Hard;
            // The third argument is part of the 225 result, which combines it with the theme and
            // Hard multipliers.
            Assert.Equal(225, scores.AddScore(2, 100, 20));
            // Player 3 never scored, so their score reads 0.
            Assert.Equal(0, scores.GetScore(3));
        }

        /// <summary>
        /// The solo table is placed in the profile and the service is registered before Initialize,
        /// so Initialize loads that table.
        /// </summary>
        private static ScoreManager ScoresWithSave(Stage stage, string soloTable = "")
        {
            var save = new NexusSaveService();
            save.Profile.soloHighScoresJson = soloTable;
            ServiceLocator.Register<INexusSaveService>(save);
            var scores = stage.Make<ScoreManager>(("config", stage.Config));
            scores.Initialize();
            return scores;
        }

        [Fact]
        public void HighScores_StaySortedWithOlderTiesFirstAndTrimmedToTen()
        {
            using var stage = new Stage();
            ScoreManager scores = ScoresWithSave(stage);
            Assert.True(scores.DoesScoreQualifyForHighScore(ScoreManager.GameMode.Solo, 0));
            // Ten entries scored 10 to 100 fill the table. A later tie at 50 goes after the older
            // P5, and P1 at 10 is pushed out.
            for (int i = 1; i <= 10; i++) scores.AddHighScore(ScoreManager.GameMode.Solo, "P" + i, i * 10, "1", "1");
            scores.AddHighScore(ScoreManager.GameMode.Solo, "TIE", 50, "1", "1");

            var table = scores.GetHighScores(ScoreManager.GameMode.Solo);
            Assert.Equal(new[] { "P10", "P9", "P8", "P7", "P6", "P5", "TIE", "P4", "P3", "P2" }, table.Select(e => e.playerName));
            // On a full table the lowest score is 20, so a score must beat it: 20 fails and 21
            // qualifies. On an empty table even 0 qualifies.
            Assert.False(scores.DoesScoreQualifyForHighScore(ScoreManager.GameMode.Solo, 20));
            Assert.True(scores.DoesScoreQualifyForHighScore(ScoreManager.GameMode.Solo, 21));
            Assert.Empty(scores.GetHighScores(ScoreManager.GameMode.Coop));
            Assert.Contains("\"playerName\":\"TIE\"", ServiceLocator.Resolve<INexusSaveService>().Profile.soloHighScoresJson);
        }

        [Fact]
        public void HighScores_LoadedFromTheSaveAreSortedAndTrimmed()
        {
            using var stage = new Stage();
            // Twelve entries scored 1 to 12, in ascending order.
            string entries = string.Join(",", Enumerable.Range(1, 12).Select(i => $"{{\"playerName\":\"P{i}\",\"score\":{i},\"theme\":\"1\",\"level\":\"1\"}}"));
            ScoreManager scores = ScoresWithSave(stage, "{\"highScores\":[" + entries + "]}");

            var table = scores.GetHighScores(ScoreManager.GameMode.Solo);
            Assert.Equal(10, table.Count);
            Assert.Equal("P12", table[0].playerName);
            // Sorting descending and keeping ten leaves P12 first and score 3 last.
            Assert.Equal(3, table[9].score);
        }
    }
}
