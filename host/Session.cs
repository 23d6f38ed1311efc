/*
 * Drives one game run from text. Construction seeds the random generator if asked and builds the
 * assets and scene builders. Start loads Bootstrap and steps frames until the main menu is shown.
 * Each Run line then prints, waits, quits or acts on the active scene. Acting commands find
 * controls among active objects with All, change or invoke them, step one frame and report newly
 * opened URLs. Show turns the active scene into text and adds lines for paddles, balls, bricks,
 * drops, popups, music, sounds and effects; two counters make each sound and URL appear only once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// One run of the game: starts the engine at Bootstrap, turns typed commands into the input the
    /// game reads, and prints the screen.
    /// </summary>
    public class Session
    {
        private readonly GameAssets _assets;
        private readonly Scenes _scenes;
        /// <summary>
        /// Counts of sounds and opened URLs already printed; those lists keep growing, so only
        /// entries past these counts are new.
        /// </summary>
        private int _soundsShown, _urlsShown;

        public Session(int? seed = null)
        {
            // Seeded before the assets and scenes are made, so every later Random call draws from
            // the seeded sequence.
            if (seed.HasValue) UnityEngine.Random.InitState(seed.Value);
            _assets = new GameAssets();
            _scenes = new Scenes(_assets);
        }

        /// <summary>
        /// True once Application.Quit has run, for example through End.
        /// </summary>
        public bool Ended => Application.hasQuit;

        /// <summary>Loads Bootstrap and steps frames until the main menu is up and faded in.</summary>
        public string Start()
        {
            SceneManager.LoadScene("Bootstrap");
            // At most 600 frames; if MainMenuScene is still not active by then, the run carries on
            // anyway, and one more second lets the fade-in finish.
            for (int i = 0; i < 600 && SceneManager.GetActiveScene().name != "MainMenuScene"; i++) Engine.Step();
            Engine.StepSeconds(1f);
            return Show();
        }

        public void End() => Application.Quit();

        public string Run(string line)
        {
            // Splits into a command and everything after the first space, e.g. "set
            // MusicVolumeSlider 0.5" gives set and "MusicVolumeSlider 0.5"; the command is matched
            // ignoring case, while the argument is kept as typed.
            string[] parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return "";
            string arg = parts.Length > 1 ? parts[1].Trim() : "";
            string error;
            switch (parts[0].ToLowerInvariant())
            {
                // show, wait and quit return at once, without the extra frame that the acting
                // commands get.
                case "show": return Show();
                case "wait": Engine.StepSeconds(Number(arg)); return "";
                case "quit": End(); return "";
                case "click": error = Click(arg); break;
                case "type": error = Type(arg); break;
                case "set": error = Set(arg); break;
                case "press": error = Press(arg); break;
                default: return $"unknown command: {parts[0]}\n";
            }
            // A failed command steps no frame, so the game does not advance.
            if (error != null) return error + "\n";
            // One frame lets the game react to the click, text, value or action before the URL
            // list is read.
            Engine.Step();
            var opened = new StringBuilder();
            for (; _urlsShown < Application.openedURLs.Count; _urlsShown++) opened.AppendLine("opened " + Application.openedURLs[_urlsShown]);
            return opened.ToString();
        }

        /// <summary>
        /// Invariant culture, so 0.5 always uses a dot as the decimal point.
        /// </summary>
        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        /// <summary>
        /// The first TMP_Text on the component's object or below it, inactive ones included; empty
        /// when there is none.
        /// </summary>
        private static string Label(Component c) => c.GetComponentInChildren<TMP_Text>(true)?.text ?? "";

        private string Click(string name)
        {
            List<Button> buttons = All<Button>().ToList();
            // An object name match wins over a label match, and the label match ignores case, e.g.
            // click StartGameButton matches by name, while a button labelled Start matches click
            // start.
            Button button = buttons.FirstOrDefault(b => b.name == name) ??
                buttons.FirstOrDefault(b => string.Equals(Label(b), name, StringComparison.OrdinalIgnoreCase));
            if (button == null) return $"no button {name} on screen";
            if (!button.interactable) return $"{name} is locked";
            button.onClick.Invoke();
            return null;
        }

        private string Type(string text)
        {
            // Only the first active input field in hierarchy order is filled.
            TMP_InputField field = All<TMP_InputField>().FirstOrDefault();
            if (field == null) return "no input field on screen";
            // A positive characterLimit cuts the text, e.g. a limit of 3 turns ABCDE into ABC; a
            // limit of 0 leaves the text whole.
            field.text = field.characterLimit > 0 && text.Length > field.characterLimit ? text.Substring(0, field.characterLimit) : text;
            return null;
        }

        private string Set(string arg)
        {
            // The last space splits name from value, so a name may itself contain spaces.
            int space = arg.LastIndexOf(' ');
            if (space < 0) return "usage: set NAME VALUE";
            string name = arg.Substring(0, space), value = arg.Substring(space + 1);
            Slider slider = All<Slider>().FirstOrDefault(s => s.name == name);
            TMP_Dropdown dropdown = All<TMP_Dropdown>().FirstOrDefault(d => d.name == name);
            // A slider with that name wins over a dropdown with the same name.
            if (slider != null) slider.value = Number(value);
            else if (dropdown == null) return $"no slider or dropdown {name} on screen";
            else if (int.TryParse(value, out int index)) dropdown.value = index;
            else
            {
                // Reached only when the value is not an integer; it is then matched against the
                // option texts, ignoring case.
                index = dropdown.options.FindIndex(o => string.Equals(o.text, value, StringComparison.OrdinalIgnoreCase));
                if (index < 0) return $"{name} has no option {value}";
                dropdown.value = index;
            }
            return null;
        }

        /// <summary>A value of 0 lets go of a held action; no value presses it.</summary>
        private string Press(string arg)
        {
            string[] parts = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // A missing or unknown action name is answered with the list of all action names.
            if (parts.Length == 0 || !_assets.Actions.TryGetValue(parts[0], out var action))
            {
                return "actions: " + string.Join(", ", _assets.Actions.Keys);
            }
            // Without a value the action is performed with 1, and 0 releases it; e.g. press move1
            // -1 performs move1 with -1.
            float value = parts.Length > 1 ? Number(parts[1]) : 1f;
            if (value == 0f) action.Release(0f);
            else action.Perform(value);
            return null;
        }

        /// <summary>Active components of the loaded scene, in hierarchy order.</summary>
        private static IEnumerable<T> All<T>()
        {
            // A preorder walk that stops at any inactive object, so nothing under a hidden panel
            // is returned.
            IEnumerable<GameObject> Walk(GameObject go) =>
                go.activeInHierarchy ? new[] { go }.Concat(go.transform.Cast<Transform>().SelectMany(t => Walk(t.gameObject))) : new GameObject[0];
            return SceneManager.GetActiveScene().GetRootGameObjects().SelectMany(Walk).SelectMany(g => g.GetComponents<T>());
        }

        private static string At(Transform t) => $"({t.position.x:F2}, {t.position.y:F2})";

        /// <summary>What a player would see and hear: menus, playfield, music, sounds and screen effects.</summary>
        public string Show()
        {
            var screen = new StringBuilder();
            GameObject focus = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            // The header adds (frozen) while timeScale is 0.
            screen.AppendLine($"== {SceneManager.GetActiveScene().name}{(Time.timeScale == 0f ? " (frozen)" : "")} ==");
            foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects()) Describe(root, focus, screen);

            // The first active renderer named Background supplies the scenery line.
            SpriteRenderer backdrop = All<SpriteRenderer>().FirstOrDefault(r => r.name == "Background");
            if (backdrop != null) screen.AppendLine("scenery " + backdrop.sprite.name);
            foreach (PaddleController paddle in All<PaddleController>())
            {
                float width = paddle.GetComponent<BoxCollider2D>().size.x;
                bool buffed = paddle.transform.Find("BuffIndicator").gameObject.activeSelf;
                // The skin is the first child of the paddle's visual transform, printed without
                // (Clone), or none when it has no child.
                string skin = paddle.VisualTransform.childCount > 0 ? paddle.VisualTransform.GetChild(0).name.Replace("(Clone)", "") : "none";
                screen.AppendLine($"paddle {paddle.playerIndex} at {At(paddle.transform)} width {width:F2} skin {skin}{(paddle.IsJumping ? " jumping" : "")}{(buffed ? " buffed" : "")}{(paddle.GetComponent<Animator>().GetInteger("BuffWarning") > 0 ? " ending" : "")}");
            }
            foreach (BallController ball in All<BallController>())
            {
                Vector2 velocity = ball.GetComponent<Rigidbody2D>().linearVelocity;
                screen.AppendLine($"ball at {At(ball.transform)} moving {velocity} combo {ball.currentCombo}");
            }
            List<Brick> bricks = All<Brick>().ToList();
            // Rows run from 0 to the highest gridY and columns from 0 to 9; each cell is . when
            // empty, otherwise the brick's index in brickStageColors, e.g. a single stage-2 brick
            // at gridX 1, gridY 0 gives row 0: . 2 . . . . . . . .
            for (int row = 0; bricks.Count > 0 && row <= bricks.Max(b => b.gridY); row++)
            {
                IEnumerable<string> cells = Enumerable.Range(0, 10).Select(column =>
                {
                    Brick brick = bricks.FirstOrDefault(b => b.gridX == column && b.gridY == row);
                    return brick == null ? "." : Array.IndexOf(_assets.Config.brickStageColors, brick.spriteRenderer.color).ToString();
                });
                screen.AppendLine($"row {row}: {string.Join(" ", cells)}");
            }
            foreach (BonusDropItem drop in All<BonusDropItem>())
            {
                screen.AppendLine($"drop {drop.GetBonusType()} at {At(drop.transform)} warning {drop.GetComponent<Animator>().GetInteger("WarningLevel")}");
            }
            // World-space TextMeshPro, the score popup's text type, as opposed to the UI
            // TextMeshProUGUI.
            foreach (TextMeshPro popup in All<TextMeshPro>()) screen.AppendLine($"popup {popup.text} at {At(popup.transform)}");

            screen.AppendLine("music: " + (_scenes.Music.isPlaying ? $"{_scenes.Music.clip.name} ({_scenes.Music.volume:F2})" : "silent"));
            // Only one-shot sounds played since the last Show are listed, after which the count
            // catches up.
            List<(AudioClip clip, float volume)> sounds = _scenes.Sfx.playedOneShots;
            if (_soundsShown < sounds.Count)
            {
                screen.AppendLine("sounds: " + string.Join(", ", sounds.Skip(_soundsShown).Select(s => $"{s.clip.name} ({s.volume:F2})")));
                _soundsShown = sounds.Count;
            }
            screen.AppendLine("effects:" + Effects());
            return screen.ToString();
        }

        private static void Describe(GameObject go, GameObject focus, StringBuilder screen)
        {
            if (!go.activeInHierarchy) return;
            string mark = go == focus ? " <" : "";
            // An achievement row prints its title and description from its first two texts, marked
            // locked when the title is not white, and its children are not walked.
            if (go.GetComponent<AchievementItemUI>() != null)
            {
                TMP_Text[] texts = go.GetComponentsInChildren<TMP_Text>();
                screen.AppendLine($"achievement {texts[0].text}: {texts[1].text}{(texts[0].color == Color.white ? "" : " (locked)")}");
                return;
            }
            // A button prints its name, label, locked state, sprite name and focus mark and stops
            // there, so its label text is not printed a second time.
            if (go.GetComponent<Button>() is Button button && button != null)
            {
                Sprite art = go.GetComponent<Image>().sprite;
                screen.AppendLine($"[{go.name}] {Label(button)}{(button.interactable ? "" : " (locked)")}{(art != null ? " #" + art.name : "")}{mark}");
                return;
            }
            if (go.GetComponent<Slider>() is Slider slider && slider != null)
            {
                screen.AppendLine($"{go.name}: {slider.value.ToString("0.##", CultureInfo.InvariantCulture)}{mark}");
            }
            else if (go.GetComponent<TMP_Dropdown>() is TMP_Dropdown dropdown && dropdown != null)
            {
                // With no options the chosen text is empty, which avoids indexing an empty list.
                string chosen = dropdown.options.Count > 0 ? dropdown.options[dropdown.value].text : "";
                screen.AppendLine($"{go.name}: {chosen} ({string.Join(" | ", dropdown.options.Select(o => o.text))}){mark}");
            }
            else if (go.GetComponent<TMP_InputField>() is TMP_InputField field && field != null)
            {
                screen.AppendLine($"{go.name}: \"{field.text}\"{mark}");
            }
            else if (go.GetComponent<TextMeshProUGUI>() is TextMeshProUGUI text && text != null && text.text != "")
            {
                // Plain texts print only when they are not empty.
                screen.AppendLine(text.text);
            }
            foreach (Transform child in go.transform) Describe(child.gameObject, focus, screen);
        }

        private static string Effects()
        {
            var effects = new StringBuilder();
            GameObject fade = GameObject.Find("FadingComponent_Instance");
            if (fade != null) effects.Append($" fade {fade.GetComponent<CanvasGroup>().alpha:F2}");
            Camera camera = Camera.main;
            // Any local offset from the camera's start at (0, 0, -10) counts as shake.
            if (camera != null && camera.transform.localPosition != new Vector3(0f, 0f, -10f)) effects.Append(" shake");
            // Every playing particle system is listed, with its maxParticles in brackets.
            foreach (ParticleSystem particles in All<ParticleSystem>().Where(p => p.isPlaying)) effects.Append($" {particles.name}({particles.maxParticles})");
            UnityEngine.Rendering.Universal.ChromaticAberration chromatic = null;
            // Only the first Volume found is checked, and chromatic is printed only when its
            // intensity is above 0.
            if (UnityEngine.Object.FindAnyObjectByType<UnityEngine.Rendering.Volume>()?.profile.TryGet(out chromatic) == true && chromatic.intensity.value > 0f)
            {
                effects.Append($" chromatic {chromatic.intensity.value:F2}");
            }
            if (All<SpriteRenderer>().Any(r => r.name == "AlarmGameObject")) effects.Append(" alarm");
            SpriteRenderer failLine = All<FailLine>().FirstOrDefault()?.GetComponent<SpriteRenderer>();
            if (failLine != null && failLine.color.a > 0f) effects.Append($" fail-line {failLine.color.a:F2}");
            // An object named BG_Item, if there is one, is reported with its position.
            GameObject background = GameObject.Find("BG_Item");
            if (background != null) effects.Append($" background {At(background.transform)}");
            return effects.ToString();
        }
    }
}
