using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Tests
{
    /// <summary>One buff at a time, the multi-ball cooldown, and pooled objects' delayed release.</summary>
    public class BuffAndPoolRulesTests
    {
        [Fact]
        public void Buffs_ComeOneAtATimeSpeedThePaddleAndThrottleExtraBalls()
        {
            using var stage = new Stage();
            stage.Make<BallService>(("config", stage.Config));
            GameObject paddle = Object.Instantiate(stage.Config.soloPlayerPrefab);
            var buffs = paddle.GetComponent<PlayerBuffHandler>();
            var move = new InputAction("move");
            move.performed += paddle.GetComponent<PaddleController>().OnMove;
            move.canceled += paddle.GetComponent<PaddleController>().OnMove;
            move.Enable();
            float Moved()
            {
                float start = paddle.transform.position.x;
                move.Perform(1f);
                Stage.Run(0.2f);
                move.Release(0f);
                float moved = paddle.transform.position.x - start;
                paddle.transform.position = Vector3.zero;
                return moved;
            }
            int Balls() => GameObject.FindGameObjectsWithTag("Ball").Length;

            Assert.Equal(2f, Moved(), 3);
            buffs.ApplyBuff(BonusDropItem.BonusType.SpeedBuff, 1f);
            buffs.ApplyBuff(BonusDropItem.BonusType.BallMultiplier, 1f);
            Assert.False(paddle.GetComponents<BoxCollider2D>()[1].enabled);
            Assert.Equal(4f, Moved(), 3);
            buffs.OnBallHitPlayer(Vector3.zero, new Vector2(0.6f, 0.8f));
            Assert.Equal(0, Balls());

            Stage.Run(1f);
            Assert.True(paddle.GetComponents<BoxCollider2D>()[1].enabled);
            Assert.Equal(2f, Moved(), 3);
            buffs.ApplyBuff(BonusDropItem.BonusType.BallMultiplier, 1f);
            buffs.OnBallHitPlayer(Vector3.zero, new Vector2(0.6f, 0.8f));
            buffs.OnBallHitPlayer(Vector3.zero, new Vector2(0.6f, 0.8f));
            Assert.Equal(1, Balls());
            Stage.Run(0.3f);
            buffs.OnBallHitPlayer(Vector3.zero, new Vector2(0.6f, 0.8f));
            Assert.Equal(2, Balls());
        }

        [Fact]
        public void Pool_IgnoresADelayedReleaseFromAnEarlierUse()
        {
            using var stage = new Stage();
            var pool = stage.Make<PoolService>();
            GameObject prefab = Engine.BuildPrefab("Effect", go => go.AddComponent<ParticleSystem>());

            GameObject first = pool.Get(prefab, Vector3.zero, Quaternion.identity);
            first.GetComponent<Poolable>().Release(1f);
            pool.Release(prefab, first);
            GameObject reused = pool.Get(prefab, Vector3.zero, Quaternion.identity);
            Assert.Same(first, reused);
            Stage.Run(1.5f);
            Assert.True(reused.activeSelf);

            reused.GetComponent<Poolable>().Release(1f);
            Stage.Run(1.5f);
            Assert.False(reused.activeSelf);
        }
    }
}
