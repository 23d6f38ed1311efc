/*
 * Builds, once per session, every asset that the scene builders and scripts refer to. The
 * constructor first creates the named input actions, then the GameConfig with placeholder art and
 * silent clips, then the prefabs. The Ball, Brick, Paddle and Drop builders hand the same Config
 * to their components, so it exists before any of them is made. Scenes uses the layer numbers here
 * to decide which layers collide. Several object names and child orders set here are what Session
 * reads back when it prints the screen.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using static Host.Build;

namespace Host
{
    /// <summary>
    /// The assets the scripts reference, as the editor would hold them: GameConfig with its class
    /// defaults plus what its arrays need, themes, prefabs, blank placeholder art and sound, input actions.
    /// </summary>
    public class GameAssets
    {
        /// <summary>
        /// Layer 0 is left for walls, bricks and everything else; Scenes makes balls ignore balls,
        /// drops and the drop floor, and makes drops ignore drops and layer 0.
        /// </summary>
        public const int BallLayer = 6, DropLayer = 7, DropFloorLayer = 8, PaddleLayer = 9;

        public readonly GameConfig Config;
        public readonly GameObject ScorePopup, LevelButton, AchievementRow, FadingComponent;
        /// <summary>
        /// One shared set of three, handed to the main-menu buttons through ButtonSpriteRandomizer.
        /// </summary>
        public readonly Sprite[] ButtonSprites = Placeholders("button_a", "button_b", "button_c");
        public readonly InputActionReference Cancel;
        /// <summary>The actions the console's press command performs, by name.</summary>
        public readonly Dictionary<string, InputAction> Actions = new Dictionary<string, InputAction>();

        public GameAssets()
        {
            // Eight actions: Scenes.Bootstrap binds every one but cancel to ControlsManager,
            // cancel reaches the menus through Cancel, and Session.Press looks any of them up by
            // these keys.
            foreach (string name in new[] { "move1", "jump1", "move2", "jump2", "mousex", "mousejump", "pause", "cancel" })
            {
                Actions[name] = new InputAction(name);
            }
            Cancel = InputActionReference.Create(Actions["cancel"]);

            Config = ScriptableObject.CreateInstance<GameConfig>();
            Config.name = "GameConfig";
            Config.levelDataJson = Resources.Load<TextAsset>("levels");
            Config.localizationJson = Resources.Load<TextAsset>("localization");
            Config.themes = new List<EnvironmentTheme> { Theme(1, true), Theme(2, false) };
            Config.brickSprites = Placeholders("brick_a", "brick_b");
            // Three stage colors go with three scores; Session.Show prints a brick as the index of
            // its color in this array, so a brick tinted (0.9, 0.8, 0.2) shows as 1, and a color
            // not in the array shows as -1.
            Config.brickStageColors = new[] { new Color(0.3f, 0.8f, 0.3f), new Color(0.9f, 0.8f, 0.2f), new Color(0.9f, 0.3f, 0.2f) };
            Config.brickStageScores = new[] { 100, 200, 300 };
            Config.splashArtSprites = Placeholders("splash");
            Config.bricksFallSFX = Clips("bricks_fall");
            Config.bricksImpactSFX = Clips("bricks_impact");
            Config.ballCollisionSFX = Clips("ball_bounce", 2);
            Config.ballBrickCollisionSFX = Clips("ball_brick", 2);
            Config.ballDestroyedSFX = Clips("ball_destroyed");
            Config.playerJumpSFX = Clips("jump");
            Config.jumpLandingSFX = Clips("landing");
            Config.bonusPickupSFX = Clips("bonus_pickup");
            Config.levelClearedSFX = Clips("level_cleared");
            Config.uiButtonClickSFX = Clips("ui_click");
            Config.uiSliderTickSFX = Clips("ui_tick");
            // Clips returns a single clip here, taken with [0]; its name gets the _1 suffix, so
            // the music line prints game_intro_1, and 4 seconds means 4000 samples.
            Config.gameMusicStart = Clips("game_intro", 1, 4f)[0];
            Config.gameMusicLoop = Clips("game_loop", 1, 16f)[0];
            Config.gameMusicWin = Clips("game_win", 1, 6f)[0];
            Config.gameMusicLoss = Clips("game_loss", 1, 6f)[0];

            Config.ballSparksPrefab = Effect("BallSparks");
            Config.ballBlockHitPrefab = Effect("BallBlockHit");
            Config.ballExplosionPrefab = Effect("BallExplosion");
            Config.ballPrefab = Ball();
            Config.brickPrefab = BrickPrefab();
            Config.soloPlayerPrefab = Paddle("SoloPaddle");
            Config.multiPlayerPrefab = Paddle("CoopPaddle");
            Config.soloPlayerSkinPrefab = Skin("SoloSkin");
            Config.player1SkinPrefab = Skin("Player1Skin");
            Config.player2SkinPrefab = Skin("Player2Skin");
            Config.bonusDropPrefabs = new[]
            {
                Drop("SpeedDrop", BonusDropItem.BonusType.SpeedBuff),
                Drop("MultiBallDrop", BonusDropItem.BonusType.BallMultiplier),
                Drop("ComboDrop", BonusDropItem.BonusType.SpeedAndBallMultiplier),
            };

            // TextMeshPro, the world-space text type, is what Session.Show reports as a popup;
            // each of the four ScoreTextDisplay lists has three entries.
            ScorePopup = Engine.BuildPrefab("ScorePopup", go =>
            {
                go.AddComponent<TextMeshPro>();
                go.Add<ScoreTextDisplay>(("scoreColors", new List<Color> { Color.white, Color.yellow, Color.red }),
                    ("scoreSizes", new List<float> { 0.5f, 0.7f, 0.9f }),
                    ("scoreLifetimes", new List<float> { 1f, 1.5f, 2f }),
                    ("scoreThresholds", new List<int> { 0, 300, 1000 }));
            });
            LevelButton = Engine.BuildPrefab("LevelButton", go =>
            {
                go.AddComponent<Image>();
                go.AddComponent<Button>();
                // The text sits on a child named Label, so Session can match a level button by its
                // label text.
                go.Child("Label").AddComponent<TextMeshProUGUI>();
            });
            // Icon holds no text, so Title and Description are the row's first and second
            // TMP_Text, which is the order Session.Describe relies on.
            AchievementRow = Engine.BuildPrefab("AchievementRow", go => go.Add<AchievementItemUI>(
                ("iconImage", go.Child("Icon").AddComponent<Image>()),
                ("titleText", go.Child("Title").AddComponent<TextMeshProUGUI>()),
                ("descriptionText", go.Child("Description").AddComponent<TextMeshProUGUI>())));
            FadingComponent = Engine.BuildPrefab("FadingComponent", go =>
            {
                go.AddComponent<Image>().color = Color.black;
                var group = go.AddComponent<CanvasGroup>();
                // Alpha starts at 0, so a fade made from this prefab begins transparent;
                // Session.Effects prints the alpha of an object named FadingComponent_Instance.
                group.alpha = 0f;
                go.Add<FadePanelController>(("canvasGroup", group));
            });
        }

        private EnvironmentTheme Theme(int id, bool extras)
        {
            var theme = ScriptableObject.CreateInstance<EnvironmentTheme>();
            theme.name = $"Theme{id}";
            theme.themeID = id;
            // Sprite names carry the theme id, e.g. theme 2's background is t2_background, and the
            // two tuple assignments take them in exactly this order.
            Sprite[] art = Placeholders($"t{id}_background", $"t{id}_floor", $"t{id}_rear_left", $"t{id}_rear_right",
                $"t{id}_front_left", $"t{id}_front_right", $"t{id}_ground_blocker", $"t{id}_ground_accent");
            (theme.background, theme.floor, theme.rearLeftBlocker, theme.rearRightBlocker) = (art[0], art[1], art[2], art[3]);
            (theme.frontLeftBlocker, theme.frontRightBlocker, theme.groundBlocker, theme.groundAccent) = (art[4], art[5], art[6], art[7]);
            // The chained assignment gives all three flags the same value: theme 1 turns on the
            // light highlight, ground accent and blocker shadows, and theme 2 turns all three off.
            theme.showLightHighlight = theme.showGroundAccent = theme.showBlockerShadows = extras;
            return theme;
        }

        private static GameObject Effect(string name) => Engine.BuildPrefab(name, go =>
        {
            var particles = go.AddComponent<ParticleSystem>();
            particles.loop = false;
            particles.duration = 0.5f;
            // Effects are one-shot: they last 0.5 seconds, do not loop, and play nothing until the
            // game plays them.
            particles.playOnAwake = false;
        });

        private GameObject Ball() => Engine.BuildPrefab("Ball", go =>
        {
            go.tag = "Ball";
            go.layer = BallLayer;
            // Zero gravity leaves the ball to its velocity and collisions; BallLayer is what makes
            // the ignore rules in Scenes apply to it.
            go.AddComponent<Rigidbody2D>().gravityScale = 0f;
            go.AddComponent<CircleCollider2D>().radius = 0.15f;
            go.Add<BallController>(("config", Config),
                ("ballGraphics", Art(go.transform, "Graphics")),
                ("powerTrail", go.Child("Trail").AddComponent<TrailRenderer>()));
        });

        private GameObject BrickPrefab() => Engine.BuildPrefab("Brick", go =>
        {
            go.tag = "Brick";
            go.AddComponent<BoxCollider2D>().size = new Vector2(1f, 0.5f);
            Art(go.transform, "Sprite");
            go.Add<Brick>(("config", Config));
        });

        /// <summary>A solid collider for the ball and a taller trigger that catches drops.</summary>
        private GameObject Paddle(string name) => Engine.BuildPrefab(name, go =>
        {
            go.tag = "Player";
            go.layer = PaddleLayer;
            // A kinematic body is moved by code and is not pushed around by the ball.
            go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            go.AddComponent<BoxCollider2D>().size = new Vector2(2.5f, 0.3f);
            // Show reads paddle width from GetComponent<BoxCollider2D>, which returns the solid
            // collider because it was added before this 1-unit-tall pickup trigger.
            var pickup = go.AddComponent<BoxCollider2D>();
            pickup.size = new Vector2(2.5f, 1f);
            pickup.isTrigger = true;
            var paddle = go.Add<PaddleController>(("config", Config), ("visualTransform", go.Child("Visual").transform));
            // BuffIndicator starts hidden; Show finds it by this name and prints buffed while it
            // is active.
            SpriteRenderer indicator = Art(go.transform, "BuffIndicator", null, false);
            // The single Animator added here is also the one Show reads for its BuffWarning
            // integer.
            go.Add<PlayerBuffHandler>(("_config", Config), ("_paddleController", paddle), ("_pickupTriggerCollider", pickup),
                ("_buffVisualIndicators", new[] { indicator.gameObject }), ("_buffSpriteRenderers", new[] { indicator }),
                ("_buffAnimators", new[] { go.AddComponent<Animator>() }));
        });

        /// <summary>
        /// Show prints a skin by its instance name with (Clone) removed, so these prefab names are
        /// what appear on screen.
        /// </summary>
        private static GameObject Skin(string name) => Engine.BuildPrefab(name, go => go.AddComponent<SpriteRenderer>().sprite = new Sprite(name));

        private GameObject Drop(string name, BonusDropItem.BonusType type) => Engine.BuildPrefab(name, go =>
        {
            go.layer = DropLayer;
            // A dynamic body with default gravity, so drops fall; on DropLayer they pass through
            // walls, Top, Ground and bricks, which all stay on layer 0, and they land on the
            // Floor, whose layer they do not ignore.
            go.AddComponent<Rigidbody2D>();
            go.AddComponent<BoxCollider2D>().size = new Vector2(0.4f, 0.4f);
            go.AddComponent<SpriteRenderer>().sprite = new Sprite(name);
            // Show reads this Animator's WarningLevel integer for each drop.
            go.AddComponent<Animator>();
            go.Add<BonusDropItem>(("_config", Config), ("_bonusType", type));
        });
    }
}
