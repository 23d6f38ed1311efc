using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Where the ball goes after the paddle, a jump and a wall, at the difficulty's speed.</summary>
    public class BallRulesTests
    {
        private static BallController DropBallOnPaddle(Stage stage, float offset, bool jump = false)
        {
            PaddleController paddle = stage.Make("Paddle", go =>
            {
                go.tag = "Player";
                go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
                go.AddComponent<BoxCollider2D>().size = new Vector2(2f, 0.3f);
                go.AddComponent<PaddleController>();
            }, new Vector3(0f, -4f)).GetComponent<PaddleController>();
            var ball = Object.Instantiate(stage.Config.ballPrefab, new Vector3(offset, -3f), Quaternion.identity).GetComponent<BallController>();
            ball.SetInitialVelocity(Vector2.down);
            if (jump)
            {
                var press = new UnityEngine.InputSystem.InputAction("jump");
                press.performed += paddle.OnJump;
                press.Enable();
                press.Perform(1f);
            }
            for (int i = 0; i < 60 && ball.GetComponent<Rigidbody2D>().linearVelocity.y < 0f; i++) Engine.Step();
            return ball;
        }

        private static void AssertDirection(float x, float y, BallController ball, float speed = 8f)
        {
            Vector2 velocity = ball.GetComponent<Rigidbody2D>().linearVelocity;
            Assert.Equal(speed, velocity.magnitude, 3);
            Assert.Equal(x, velocity.x / speed, 3);
            Assert.Equal(y, velocity.y / speed, 3);
        }

        [Theory]
        [InlineData(0f, 0.196f, 0.981f)]
        [InlineData(0.2f, 0.383f, 0.924f)]
        [InlineData(0.5f, 0.707f, 0.707f)]
        [InlineData(-0.5f, -0.707f, 0.707f)]
        public void PaddleBounce_IsStraightInTheMiddleLerpedInTheMidZoneAndMaxAtTheEdges(float offset, float x, float y)
        {
            using var stage = new Stage();
            AssertDirection(x, y, DropBallOnPaddle(stage, offset));
        }

        [Fact]
        public void JumpingPaddle_SendsTheBallStraightUpAtTheDifficultySpeedThenTheCeilingKicksItDownOnce()
        {
            using var stage = new Stage();
            stage.Make<SettingsManager>(("config", stage.Config)).Difficulty = Difficulty.Hard;
            stage.Make("Ceiling", go => go.AddComponent<BoxCollider2D>().size = new Vector2(10f, 1f), new Vector3(0f, 1f));
            BallController ball = DropBallOnPaddle(stage, 0.5f, jump: true);
            AssertDirection(0f, 1f, ball, 9.6f);
            for (int i = 0; i < 60 && ball.GetComponent<Rigidbody2D>().linearVelocity.y > 0f; i++) Engine.Step();
            Vector2 kicked = ball.GetComponent<Rigidbody2D>().linearVelocity;
            Assert.True(kicked.y < 0f && kicked.x != 0f);
            Assert.Equal(1, ball.currentCombo);
        }

        [Fact]
        public void WallBounce_KeepsAMinimumVerticalComponentAndCountsTheCombo()
        {
            using var stage = new Stage();
            stage.Make("Wall", go => go.AddComponent<BoxCollider2D>().size = new Vector2(1f, 10f), new Vector3(2f, 0f));
            var ball = Object.Instantiate(stage.Config.ballPrefab, Vector3.zero, Quaternion.identity).GetComponent<BallController>();
            ball.GetComponent<Rigidbody2D>().linearVelocity = new Vector2(8f, 0.8f);
            for (int i = 0; i < 60 && ball.GetComponent<Rigidbody2D>().linearVelocity.x > 0f; i++) Engine.Step();
            AssertDirection(-0.894f, 0.449f, ball);
            Assert.Equal(1, ball.currentCombo);
        }

        [Fact]
        public void LastBallLost_WithoutAPool_StillTriggersThePunishment()
        {
            using var stage = new Stage();
            var balls = stage.Make<BallService>();
            GameObject ball = Object.Instantiate(stage.Config.ballPrefab);
            int punished = 0;
            System.Action count = () => punished++;
            GameEvents.OnLastBallLost += count;
            balls.OnBallLost(ball);
            GameEvents.OnLastBallLost -= count;
            Assert.Equal(1, punished);
        }
    }
}
