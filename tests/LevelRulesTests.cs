/*
 * Checks the level rules by driving a LevelManager and a GameManager inside a Stage: clearing a
 * level, pushing a new row of bricks in after ball losses, and what happens as bricks get close to
 * the bottom. Each test builds its objects through the Stage, loads level 0 with LoadFirstLevel,
 * then advances simulated time with Stage.Run before reading the bricks back by tag. The alarm
 * test subscribes to the static GameEvents.OnGameOverTriggered and removes its handler in a
 * finally block, so its counter cannot leak into later tests.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>Loading levels, pushing rows down after a lost ball, the alarm, the fail line and game over.</summary>
    public class LevelRulesTests
    {
        /// <summary>
        /// Gives the level manager its config, runs its setup, loads level 0 and then waits, so
        /// callers start from a loaded first level.
        /// </summary>
        private static LevelManager LoadFirstLevel(Stage stage)
        {
            var levels = stage.Make<LevelManager>(("config", stage.Config));
            levels.Initialize();
            // The alarm test makes its AlarmLeft object before calling this helper, so that object
            // is already in the scene when this lookup runs.
            levels.FindAlarmGameObjectsInScene();
            levels.LoadLevel(0);
            Stage.Run(1.5f);
            return levels;
        }

        /// <summary>Each brick as (column, row, stage), the stage read from its colour.</summary>
        private static (int x, int y, int stage)[] Bricks(Stage stage) => GameObject.FindGameObjectsWithTag("Brick")
            .Select(g => g.GetComponent<Brick>())
            .Select(b => (b.gridX, b.gridY, Array.IndexOf(stage.Config.brickStageColors, b.spriteRenderer.color)))
            .OrderBy(b => b.gridY).ThenBy(b => b.gridX).ToArray();

        [Fact]
        public void LevelClear_LeftDuringItsDelayDoesNotBlockTheNextGamesClears()
        {
            using var stage = new Stage();
            // GameScene is registered with an empty builder so that it can be loaded.
            SceneManager.RegisterScene("GameScene", () => { });
            SceneManager.LoadScene("GameScene");
            // One step lets the scene load finish before the manager is made.
            Engine.Step();
            var game = stage.Make<GameManager>(("config", stage.Config));
            game.LevelCleared();
            Assert.True(game.IsLevelTransitioning);
            // Leaving for Empty while the clear's delay is still running must reset
            // IsLevelTransitioning, or the next game could not clear a level.
            SceneManager.LoadScene("Empty");
            Engine.Step();
            Assert.False(game.IsLevelTransitioning);
        }

        /// <summary>
        /// Level 0 has 4 bricks. Each new row is 10 bricks at y 0, and every older brick moves down
        /// one row.
        /// </summary>
        [Fact]
        public void NewRow_PushesEveryBrickDownAndTakesItsStageFromTheLossCount()
        {
            using var stage = new Stage();
            LevelManager levels = LoadFirstLevel(stage);
            Assert.Equal(4, levels.ActiveBrickCount);

            // Loss counts map to colour stages: 1 gives stage 0, 2 gives stage 1 and 0 gives stage
            // 2.
            foreach ((int losses, int rowStage) in new[] { (1, 0), (2, 1), (0, 2) })
            {
                levels.SpawnNewBrickRow(losses);
                Stage.Run(2.5f);
                Assert.Equal(Enumerable.Range(0, 10).Select(x => (x, 0, rowStage)), Bricks(stage).Where(b => b.y == 0));
            }
            // Three pushes move the original four bricks from row 0 to row 3, still in columns 3
            // to 6 and at stage 0, so the count is 4 + 3 × 10 = 34.
            Assert.Equal(new[] { (3, 3, 0), (4, 3, 0), (5, 3, 0), (6, 3, 0) }, Bricks(stage).Where(b => b.y == 3));
            Assert.Equal(34, levels.ActiveBrickCount);
        }

        [Fact]
        public void BricksNearingTheEnd_StrengthenTheFailLineSoundTheAlarmAtRowEightAndEndAtRowNine()
        {
            using var stage = new Stage();
            GameObject alarm = new GameObject("AlarmGameObject");
            // The alarm object is a child of AlarmLeft.
            stage.Make("AlarmLeft", go => alarm.transform.SetParent(go.transform));
            SpriteRenderer line = stage.Make("FailLine", go =>
            {
                go.AddComponent<SpriteRenderer>();
                go.AddComponent<FailLine>();
                // The config is set during setup, while the object is still inactive, so FailLine
                // has it before it wakes.
                Engine.Set(go.GetComponent<FailLine>(), "config", stage.Config);
            }).GetComponent<SpriteRenderer>();
            LevelManager levels = LoadFirstLevel(stage);
            int gameOvers = 0;
            Action onGameOver = () => gameOvers++;
            GameEvents.OnGameOverTriggered += onGameOver;
            try
            {
                var seen = Enumerable.Range(1, 9).Select(_ =>
                {
                    levels.SpawnNewBrickRow(1);
                    Stage.Run(2.5f);
                    return (levels.GetMaxGridY(), line.color.a, alarm.activeSelf, gameOvers);
                }).ToArray();

                // Only the fifth to ninth rows are checked. The fail line's alpha rises from 0 at
                // max row 5 to 0.25, 0.5 and then 0.8, the alarm turns on at row 8, and game over
                // fires exactly once at row 9.
                Assert.Equal((5, 0f, false, 0), seen[4]);
                Assert.Equal((6, 0.25f, false, 0), seen[5]);
                Assert.Equal((7, 0.5f, false, 0), seen[6]);
                Assert.Equal((8, 0.8f, true, 0), seen[7]);
                Assert.Equal((9, 0.8f, true, 1), seen[8]);
            }
            finally
            {
                GameEvents.OnGameOverTriggered -= onGameOver;
            }
        }
    }
}
