/*
 * Builds the contents of each named scene in code when that scene loads. The constructor registers
 * one builder per scene name and sets the layer collision rules once. Bootstrap creates the
 * persistent managers and keeps AudioManager's two sources for Session. MainMenu and Game each
 * make their own camera and canvas before their other objects. Components get their inspector
 * references through Build.Add or Engine.Set, both by field name, so each name string must match a
 * field on that component. In the main menu, every panel but MainMenuPanel starts inactive, so
 * only that panel is on screen at first.
 */
using System.Collections.Generic;
using Arkanoid;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Host.Build;

namespace Host
{
    /// <summary>
    /// The three scenes the code names, each with the objects and inspector references its scripts use.
    /// </summary>
    public class Scenes
    {
        private readonly GameAssets _assets;
        /// <summary>
        /// Read through _assets each time, so every scene uses the one GameConfig the assets built.
        /// </summary>
        private GameConfig Config => _assets.Config;

        /// <summary>AudioManager's sources, kept for the screen's music and sound lines.</summary>
        public AudioSource Music { get; private set; }
        public AudioSource Sfx { get; private set; }

        public Scenes(GameAssets assets)
        {
            _assets = assets;
            // Session.Start loads Bootstrap by this name, then waits until MainMenuScene becomes
            // the active scene.
            SceneManager.RegisterScene("Bootstrap", Bootstrap);
            SceneManager.RegisterScene("MainMenuScene", MainMenu);
            SceneManager.RegisterScene("GameScene", Game);
            // With the layers from GameAssets, balls pass through each other, through drops and
            // through the drop Floor, so a missed ball falls on to the Ground below; drops pass
            // through each other and through layer 0, which holds walls, Top and Ground, so the
            // Floor and paddles are what stop them.
            Physics2D.IgnoreLayerCollision(GameAssets.BallLayer, GameAssets.BallLayer);
            Physics2D.IgnoreLayerCollision(GameAssets.BallLayer, GameAssets.DropLayer);
            Physics2D.IgnoreLayerCollision(GameAssets.BallLayer, GameAssets.DropFloorLayer);
            Physics2D.IgnoreLayerCollision(GameAssets.DropLayer, GameAssets.DropLayer);
            Physics2D.IgnoreLayerCollision(GameAssets.DropLayer, 0);
        }

        /// <summary>Every persistent manager with its references, GameInitializer last.</summary>
        private void Bootstrap()
        {
            GameObject audio = Obj("AudioManager");
            // Both sources sit on one object and are told apart only by the field each is passed
            // into; the properties keep them for Session's music and sounds lines.
            Music = audio.AddComponent<AudioSource>();
            Sfx = audio.AddComponent<AudioSource>();
            audio.Add<AudioManager>(("musicSource", Music), ("sfxSource", Sfx), ("config", Config));
            Obj("LocalizationManager").AddComponent<LocalizationManager>();
            Obj("SettingsManager").Add<SettingsManager>(("config", Config));

            GameObject controls = Obj("ControlsManager");
            // Each binding routes an action from GameAssets.Actions to a ControlsManager callback;
            // cancel is left out here and reaches the menus as an InputActionReference instead.
            var input = controls.AddComponent<PlayerInput>();
            var manager = controls.AddComponent<ControlsManager>();
            Dictionary<string, InputAction> actions = _assets.Actions;
            input.Bind(actions["move1"], manager.OnMovePlayer1);
            input.Bind(actions["jump1"], manager.OnJumpPlayer1);
            input.Bind(actions["move2"], manager.OnMovePlayer2);
            input.Bind(actions["jump2"], manager.OnJumpPlayer2);
            input.Bind(actions["mousex"], manager.OnMouseX);
            input.Bind(actions["mousejump"], manager.OnMouseJump);
            input.Bind(actions["pause"], manager.OnPaused);

            Obj("ScoreManager").Add<ScoreManager>(("scoreTextPrefab", _assets.ScorePopup), ("config", Config));
            Obj("LevelManager").Add<LevelManager>(("config", Config));
            Obj("MainMenuManager").AddComponent<MainMenuManager>();
            Obj("PoolService").AddComponent<PoolService>();
            Obj("PlayerService").Add<PlayerService>(("config", Config));
            Obj("BallService").Add<BallService>(("config", Config));
            Obj("BonusDropManager").Add<BonusDropManager>(("config", Config));
            Obj("EnvironmentService").Add<EnvironmentService>(("config", Config));
            Obj("CameraEffectsService").Add<CameraEffectsService>(("config", Config));
            Obj("WholeScreenEffectsManager").Add<WholeScreenEffectsManager>(("fadingComponentPrefab", _assets.FadingComponent));
            Obj("GameManager").Add<GameManager>(("config", Config));
            Obj("NavigationService").AddComponent<NavigationService>();
            Obj("SteamManager").AddComponent<SteamManager>();
            // Bootstrap gets its own camera, event system and canvas, just as each later scene
            // does.
            CameraAndCanvas();
            Obj("GameInitializer").AddComponent<GameInitializer>();
        }

        /// <summary>A camera, an event system and a canvas holding the fade container.</summary>
        private static Transform CameraAndCanvas()
        {
            // Session.Effects reports shake whenever the camera's local position differs from
            // exactly (0, 0, -10), so this starting position and that check must stay in step.
            GameObject camera = Obj("Main Camera", null, true, new Vector3(0f, 0f, -10f));
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            Obj("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            GameObject canvas = Obj("Canvas");
            canvas.AddComponent<Canvas>();
            Obj("FadeContainer", canvas.transform);
            return canvas.transform;
        }

        private void MainMenu()
        {
            // The canvas returned here becomes the parent of every main-menu panel.
            Transform canvas = CameraAndCanvas();
            Obj("Background", canvas).Add<MenuDynamicBackground>(("itemSprites", Placeholders("BackgroundItemA", "BackgroundItemB")));
            var ui = Obj("MainMenuUI").AddComponent<MainMenuUI>();
            var links = Obj("Links").AddComponent<OpenDiscord>();
            Sprite[] sprites = _assets.ButtonSprites;

            // Only this panel is created active; Describe and All skip inactive objects, so the
            // other panels print nothing until something shows them.
            Transform main = Obj("MainMenuPanel", canvas).transform;
            Engine.Set(ui, "mainMenuPanel", main.gameObject);
            // Field names go to Engine.Set as strings and must match MainMenuUI's serialized
            // fields; the label strings are localization keys for LocalizedText.
            Engine.Set(ui, "startGameButton", Button(main, "StartGameButton", "menu_start", null, sprites));
            Engine.Set(ui, "loadGameButton", Button(main, "LoadGameButton", "menu_load_level", null, sprites));
            Engine.Set(ui, "settingsButton", Button(main, "SettingsButton", "menu_settings", null, sprites));
            Engine.Set(ui, "highScoresButton", Button(main, "HighScoresButton", "menu_high_scores", null, sprites));
            Engine.Set(ui, "achievementsButton", Button(main, "AchievementsButton", "menu_achievements", null, sprites));
            Engine.Set(ui, "creditsButton", Button(main, "CreditsButton", "menu_credits", null, sprites));
            Engine.Set(ui, "quitGameButton", Button(main, "QuitGameButton", "menu_quit", null, sprites));
            // These two buttons are wired straight to the links component's methods and are not
            // handed to MainMenuUI.
            Button(main, "CommunityButton", "menu_community", links.JoinDiscord, sprites);
            Button(main, "FullGameButton", "menu_full_game", links.GetFullGame, sprites);

            Transform start = Obj("StartGameSubMenuPanel", canvas, false).transform;
            Engine.Set(ui, "startGameSubMenuPanel", start.gameObject);
            // Without sprites, the sub-menu buttons get no ButtonSpriteRandomizer.
            Engine.Set(ui, "singlePlayerButton", Button(start, "SinglePlayerButton", "menu_single_player"));
            Engine.Set(ui, "multiplayerButton", Button(start, "MultiplayerButton", "menu_coop"));
            Engine.Set(ui, "startGameSubMenuBackButton", Button(start, "StartGameSubMenuBackButton", "menu_back"));

            Engine.Set(ui, "settingsPanel", SettingsPanel(canvas, "SettingsPanel"));

            Transform scores = Obj("HighScorePanel", canvas, false).transform;
            Engine.Set(ui, "highScorePanel", scores.gameObject);
            Engine.Set(ui, "highScoreTitleText", Text(scores, "HighScoreTitleText"));
            Engine.Set(ui, "highScoreListText", Text(scores, "HighScoreListText"));
            // A null key leaves this label without LocalizedText; MainMenuUI is handed the label
            // itself as toggleModeButtonText.
            Button toggle = Button(scores, "HighScoreToggleModeButton", null);
            Engine.Set(ui, "highScoreToggleModeButton", toggle);
            // includeInactive must be true because HighScorePanel was created inactive, and a
            // search limited to active objects would find no label.
            Engine.Set(ui, "toggleModeButtonText", toggle.GetComponentInChildren<TextMeshProUGUI>(true));
            Button back = Button(scores, "HighScoreBackButton", "menu_back");
            Engine.Set(ui, "highScoreBackButton", back);
            Engine.Set(ui, "backButtonText", back.GetComponentInChildren<TextMeshProUGUI>(true));

            Transform levels = Obj("LoadLevelPanel", canvas, false).transform;
            Engine.Set(ui, "loadLevelPanel", levels.gameObject);
            TextMeshProUGUI levelsTitle = Text(levels, "LoadLevelTitleText");
            Transform levelContent = Obj("LevelSelectionContent", levels).transform;
            Engine.Set(ui, "loadLevelPanelBackButton", Button(levels, "LoadLevelPanelBackButton", "menu_back"));
            // MainMenuUI gets the LevelButton prefab here; levelContent is handed over below as
            // levelButtonContainer.
            Engine.Set(ui, "levelButtonPrefab", _assets.LevelButton);

            Transform credits = Obj("CreditsPanel", canvas, false).transform;
            TextMeshProUGUI creditsTitle = Text(credits, "CreditsTitleText"), creditsContent = Text(credits, "CreditsContentText");
            Engine.Set(ui, "creditsBackButton", Button(credits, "CreditsBackButton", "menu_back"));

            Transform achievements = Obj("AchievementsPanel", canvas, false).transform;
            TextMeshProUGUI achievementsTitle = Text(achievements, "AchievementsTitleText");
            Transform achievementsContent = Obj("AchievementsContent", achievements).transform;
            Button achievementsBack = Button(achievements, "AchievementsBackButton", "menu_back");
            Engine.Set(ui, "achievementItemPrefab", _assets.AchievementRow);
            Engine.Set(ui, "cancelAction", _assets.Cancel);
            (string, object)[] shared = { ("levelButtonContainer", levelContent), ("loadLevelTitleText", levelsTitle),
                ("creditsPanel", credits.gameObject), ("creditsTitleText", creditsTitle), ("creditsContentText", creditsContent),
                ("achievementsPanel", achievements.gameObject), ("achievementsContainer", achievementsContent),
                ("achievementsTitleText", achievementsTitle), ("achievementsBackButton", achievementsBack) };
            // The same objects go to MainMenuUI here and to MainMenuSceneContext below, so both
            // hold references to one credits panel, one achievements panel and one level
            // container.
            foreach ((string field, object value) in shared) Engine.Set(ui, field, value);

            Obj("MainMenuSceneContext").Add<MainMenuSceneContext>(("mainMenuUI", ui), ("levelSelectionContent", levelContent),
                ("creditsPanel", credits.gameObject), ("creditsTitleText", creditsTitle), ("creditsContentText", creditsContent),
                ("achievementsPanel", achievements.gameObject), ("achievementsContent", achievementsContent),
                ("achievementsTitleText", achievementsTitle), ("achievementsBackButton", achievementsBack), ("loadLevelTitleText", levelsTitle));
        }

        /// <summary>The settings panel, shared by the main menu and the pause menu; hidden until opened.</summary>
        private static GameObject SettingsPanel(Transform parent, string name)
        {
            // Created inactive; it is called twice, once for the main menu and once under the
            // pause menu as PauseSettingsPanel, so each scene has its own copy.
            GameObject panel = Obj(name, parent, false);
            Transform p = panel.transform;
            Text(p, "SettingsTitle", "settings_title");
            // Each Slider and Dropdown call first adds a label text as a sibling, so the panel
            // lists label, control and value text in that order; the four sliders keep the default
            // 0 to 1 range, and Session's set command finds them by these names.
            panel.Add<SettingsUIController>(
                ("musicVolumeSlider", Slider(p, "MusicVolumeSlider", "settings_music")), ("musicVolumeValueText", Text(p, "MusicVolumeValue")),
                ("sfxVolumeSlider", Slider(p, "SfxVolumeSlider", "settings_sfx")), ("sfxVolumeValueText", Text(p, "SfxVolumeValue")),
                ("clutterIntensitySlider", Slider(p, "ClutterIntensitySlider", "settings_clutter")), ("clutterIntensityValueText", Text(p, "ClutterIntensityValue")),
                ("windowModeDropdown", Dropdown(p, "WindowModeDropdown", "settings_window_mode")),
                ("mouseSensitivitySlider", Slider(p, "MouseSensitivitySlider", "settings_mouse_sensitivity")), ("mouseSensitivityValueText", Text(p, "MouseSensitivityValue")),
                ("mouseControlPlayerDropdown", Dropdown(p, "MouseControlPlayerDropdown", "settings_mouse_player")),
                ("languageDropdown", Dropdown(p, "LanguageDropdown", "settings_language")),
                ("difficultyDropdown", Dropdown(p, "DifficultyDropdown", "settings_difficulty")),
                ("settingsBackButton", Button(p, "SettingsBackButton", "menu_back")));
            return panel;
        }

        /// <summary>
        /// The playfield: walls and top, the Ground that loses balls, the Floor that stops drops, spawn
        /// points, bricks container, alarms, fail line, effects, the end-of-run and pause menus.
        /// </summary>
        private void Game()
        {
            // The context object is made first and filled field by field as the rest of the
            // playfield is built.
            var context = Obj("GameSceneContext").AddComponent<GameSceneContext>();
            Transform canvas = CameraAndCanvas();
            // The walls sit at x ±6.5 and are 1 wide, leaving an inner span from -6 to 6; Top sits
            // at y 4.5 and is 1 high, closing that span at y 4.
            Box("LeftWall", new Vector3(-6.5f, 0f), new Vector2(1f, 12f));
            Box("RightWall", new Vector3(6.5f, 0f), new Vector2(1f, 12f));
            Box("Top", new Vector3(0f, 4.5f), new Vector2(14f, 1f));
            // Ground sits at y -6 with tag Ground on layer 0; the Floor at y -4.9 spans the same
            // 12 units but is on DropFloorLayer, which balls ignore and drops do not.
            Box("Ground", new Vector3(0f, -6f), new Vector2(14f, 1f), null, "Ground");
            BoxCollider2D floor = Box("Floor", new Vector3(0f, -4.9f), new Vector2(12f, 0.2f), null, "Floor", GameAssets.DropFloorLayer);

            // Spawn points come left then right: players at x ±2.5 and y -4, balls 1.5 higher at y
            // -2.5.
            context.playerSpawnPoints = new[] { Obj("PlayerSpawn1", null, true, new Vector3(-2.5f, -4f)).transform, Obj("PlayerSpawn2", null, true, new Vector3(2.5f, -4f)).transform };
            context.ballSpawnPoints = new[] { Obj("BallSpawnLeft", null, true, new Vector3(-2.5f, -2.5f)).transform, Obj("BallSpawnRight", null, true, new Vector3(2.5f, -2.5f)).transform };
            // The hints are looping particle systems placed under each ball spawn; they are
            // deactivated right away, so they stay hidden until something enables them.
            context.leftBallSpawnHint = Particles("LeftBallSpawnHint", context.ballSpawnPoints[0], true, 1f).gameObject;
            context.rightBallSpawnHint = Particles("RightBallSpawnHint", context.ballSpawnPoints[1], true, 1f).gameObject;
            context.leftBallSpawnHint.SetActive(false);
            context.rightBallSpawnHint.SetActive(false);
            context.bricksContainer = Obj("BricksContainer").transform;
            // Each alarm is an inactive sprite named AlarmGameObject under its own parent;
            // Session.Effects prints alarm once either one is active.
            context.alarmObjects = new[] { Art(Obj("AlarmLeft").transform, "AlarmGameObject", null, false).gameObject, Art(Obj("AlarmRight").transform, "AlarmGameObject", null, false).gameObject };
            // FailLine's SpriteRenderer also serves as its lineRenderer; Session.Effects prints
            // fail-line with its alpha whenever that alpha is above 0.
            SpriteRenderer failLine = Art(null, "FailLine");
            failLine.transform.localPosition = new Vector3(0f, -2.2f);
            failLine.gameObject.Add<FailLine>(("lineRenderer", failLine), ("config", Config));

            // The two confetti systems are one-shot and tagged; all three systems carry
            // ClutterObserver, and only AmbientDust loops and so plays on awake.
            Particles("ConfettiExplosion", null, false, 1.5f, true, "Confetti_Explosion");
            Particles("ConfettiRain", null, false, 3f, true, "Confetti_Rain");
            Particles("AmbientDust", null, true, 5f, true);
            // A fresh profile holding ChromaticAberration; Session.Effects reads its intensity and
            // prints it when it is above 0.
            var volume = Obj("GlobalVolume").AddComponent<Volume>();
            volume.profile = ScriptableObject.CreateInstance<VolumeProfile>();
            volume.profile.components.Add(ScriptableObject.CreateInstance<ChromaticAberration>());

            Transform environment = Obj("Environment").transform;
            context.backgroundRenderer = Art(environment, "Background");
            // The floor art goes on the Floor collider's own object, so it sits exactly where
            // drops land.
            context.floorRenderer = floor.gameObject.AddComponent<SpriteRenderer>();
            context.rearLeftBlockerRenderer = Art(environment, "RearLeftBlocker");
            context.rearRightBlockerRenderer = Art(environment, "RearRightBlocker");
            context.frontLeftBlockerRenderer = Art(environment, "FrontLeftBlocker");
            context.frontRightBlockerRenderer = Art(environment, "FrontRightBlocker");
            context.groundBlockerRenderer = Art(environment, "GroundBlocker");
            context.groundAccentRenderer = Art(environment, "GroundAccent");
            // groundAccent is the same object that carries groundAccentRenderer.
            context.groundAccent = context.groundAccentRenderer.gameObject;
            context.lightHighlight = Art(environment, "LightHighlight").gameObject;
            Transform shadows = Obj("BlockerShadows", environment).transform;
            context.blockerShadows = new[] { Art(shadows, "ShadowLeft").gameObject, Art(shadows, "ShadowRight").gameObject };

            context.levelText = Text(canvas, "LevelText");
            context.levelText.gameObject.AddComponent<LevelUIHandler>();
            // The two score texts are siblings of ScoreUI on the canvas, not its children.
            Obj("ScoreUI", canvas).Add<UIManager>(("player1ScoreText", Text(canvas, "Player1ScoreText")), ("player2ScoreText", Text(canvas, "Player2ScoreText")));

            GameObject handler = Obj("HighScoreUI", canvas);
            Transform panel = Obj("HighScorePanel", handler.transform).transform;
            context.winScreenGroup = Text(panel, "WinScreenGroup", "game_win").gameObject;
            context.loseScreenGroup = Text(panel, "LoseScreenGroup", "game_lose").gameObject;
            TextMeshProUGUI list = Text(panel, "HighScoreListText"), current = Text(panel, "CurrentScoreText");
            Transform entry = Obj("NewHighScoreInputContainer", panel).transform;
            Text(entry, "NamePrompt", "high_score_name");
            // This is the only input field the playfield builds; Session's type command writes
            // into the first active one.
            var nameField = Obj("PlayerNameInputField", entry).AddComponent<TMP_InputField>();
            context.highScoreUIHandler = handler.Add<HighScoreUIHandler>(("cancelAction", _assets.Cancel), ("highScorePanel", panel.gameObject),
                ("highScoreListText", list), ("currentScoreText", current), ("newHighScoreInputContainer", entry.gameObject),
                ("playerNameInputField", nameField), ("submitScoreButton", Button(entry, "SubmitScoreButton", "high_score_submit")),
                ("returnToMenuButton", Button(panel, "ReturnToMenuButton", "return_to_menu")));

            GameObject pauseMenu = Obj("PauseMenu", canvas);
            var pause = pauseMenu.AddComponent<PauseManager>();
            Transform pausePanel = Obj("PausePanel", pauseMenu.transform).transform;
            Text(pausePanel, "PauseTitle", "pause_title");
            // Resume and settings are wired to PauseManager's methods directly; only the two
            // panels are set as its fields.
            Button(pausePanel, "ResumeButton", "pause_resume", pause.TogglePause);
            Button(pausePanel, "PauseSettingsButton", "pause_settings", pause.OpenSettings);
            Engine.Set(pause, "pausePanel", pausePanel.gameObject);
            // A second settings panel, separate from the main menu's; its controls reuse the same
            // names, so set NAME finds whichever one is active first.
            Engine.Set(pause, "settingsPanel", SettingsPanel(pauseMenu.transform, "PauseSettingsPanel"));
        }
    }
}
