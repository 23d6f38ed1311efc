/*
 * Builds scene objects in code, each helper starting from Obj, which names a GameObject, parents
 * it, places it and sets it active or inactive. Add attaches a component and passes each (field,
 * value) pair to Engine.Set, which is how the other builders fill inspector references by field
 * name. The UI helpers pair a control with a text that can carry a localization key. The physics
 * and effect helpers set tag, layer, size and playback. Placeholders and Clips give named blank
 * sprites and silent clips, so every asset can be told apart by its name.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Small helpers that make objects the way the editor would: named, parented, with their inspector fields set.
    /// </summary>
    internal static class Build
    {
        public static GameObject Obj(string name, Transform parent = null, bool active = true, Vector3 position = default)
        {
            var go = new GameObject(name);
            // SetParent with false keeps the new object's local values, so the position set next
            // is relative to the parent; with no parent it is simply the world position.
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.localPosition = position;
            go.SetActive(active);
            return go;
        }

        public static GameObject Child(this GameObject parent, string name, bool active = true) => Obj(name, parent.transform, active);

        /// <summary>Adds a component and sets its serialized fields by name.</summary>
        public static T Add<T>(this GameObject go, params (string field, object value)[] fields) where T : Component
        {
            T component = go.AddComponent<T>();
            foreach ((string field, object value) in fields) Engine.Set(component, field, value);
            return component;
        }

        public static TextMeshProUGUI Text(Transform parent, string name, string key = null)
        {
            var text = Obj(name, parent).AddComponent<TextMeshProUGUI>();
            // A key adds LocalizedText holding that key; without a key the text stays empty for
            // other code to fill.
            if (key != null) text.gameObject.AddComponent<LocalizedText>().localizationKey = key;
            return text;
        }

        public static Button Button(Transform parent, string name, string key, UnityAction onClick = null, Sprite[] sprites = null)
        {
            GameObject go = Obj(name, parent);
            go.AddComponent<Image>();
            var button = go.AddComponent<Button>();
            // Only buttons given sprites get a ButtonSpriteRandomizer; every button gets a child
            // text named Label, which is what Session reads as the button's label.
            if (sprites != null) go.Add<ButtonSpriteRandomizer>(("possibleSprites", sprites));
            Text(go.transform, "Label", key);
            if (onClick != null) button.onClick.AddListener(onClick);
            return button;
        }

        public static Slider Slider(Transform parent, string name, string key, float min = 0f, float max = 1f)
        {
            // The label is created as a sibling just before the control, so in hierarchy order the
            // printed screen shows the label text above the control's own line.
            Text(parent, name + "Label", key);
            var slider = Obj(name, parent).AddComponent<Slider>();
            slider.minValue = min;
            slider.maxValue = max;
            return slider;
        }

        public static TMP_Dropdown Dropdown(Transform parent, string name, string key)
        {
            Text(parent, name + "Label", key);
            return Obj(name, parent).AddComponent<TMP_Dropdown>();
        }

        public static BoxCollider2D Box(string name, Vector3 position, Vector2 size, Transform parent = null, string tag = "Untagged", int layer = 0)
        {
            GameObject go = Obj(name, parent, true, position);
            go.tag = tag;
            go.layer = layer;
            var box = go.AddComponent<BoxCollider2D>();
            box.size = size;
            return box;
        }

        public static ParticleSystem Particles(string name, Transform parent, bool loop, float duration, bool clutter = false, string tag = "Untagged")
        {
            GameObject go = Obj(name, parent);
            go.tag = tag;
            var particles = go.AddComponent<ParticleSystem>();
            particles.loop = loop;
            particles.duration = duration;
            particles.maxParticles = 50;
            // playOnAwake follows loop: looping systems start by themselves, while one-shot
            // systems wait until something plays them.
            particles.playOnAwake = loop;
            if (clutter) go.AddComponent<ClutterObserver>();
            return particles;
        }

        public static SpriteRenderer Art(Transform parent, string name, Sprite sprite = null, bool active = true)
        {
            var renderer = Obj(name, parent, active).AddComponent<SpriteRenderer>();
            // Without a sprite the renderer gets a blank one named after the object, so
            // placeholder art stays identifiable by name on the printed screen.
            renderer.sprite = sprite ?? new Sprite(name);
            return renderer;
        }

        public static Sprite[] Placeholders(params string[] names) => names.Select(n => new Sprite(n)).ToArray();

        /// <summary>
        /// Each clip is mono with seconds × 1000 samples at 1000 Hz, so its length equals seconds;
        /// names count from 1, e.g. Clips("ball_bounce", 2) gives ball_bounce_1 and ball_bounce_2,
        /// each 200 samples long.
        /// </summary>
        public static AudioClip[] Clips(string name, int count = 1, float seconds = 0.2f) =>
            Enumerable.Range(1, count).Select(i => AudioClip.Create($"{name}_{i}", (int)(seconds * 1000), 1, 1000, false)).ToArray();
    }
}
