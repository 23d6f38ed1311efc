// Stand-in for the Unity engine: assets, resources, saved preferences, JSON, sound, renderers and the
// application. No renderer or sound output: sprites, clips and colours are values kept to be read back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Debug
    {
        private static void Write(string level, object message) => Console.Error.WriteLine(level + message);
        /// <summary>
        /// The context argument is ignored and every message goes to standard error, whereas Unity
        /// also uses context to highlight that object in the Editor.
        /// </summary>
        public static void Log(object message, Object context = null) => Write("", message);
        public static void LogWarning(object message, Object context = null) => Write("Warning: ", message);
        public static void LogError(object message, Object context = null) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception);
    }

    public static class Application
    {
        /// <summary>Host-only: the addresses OpenURL was asked to open, in order.</summary>
        public static readonly List<string> openedURLs = new List<string>();
        internal static bool quitting;

        public static bool isPlaying => true;
        /// <summary>
        /// A fixed string here, whereas Unity returns the version set in the Player Settings.
        /// </summary>
        public static string version => "1.0";

        /// <summary>GAME_DATA_PATH points it elsewhere; tests use a fresh folder.</summary>
        public static string persistentDataPath =>
            Environment.GetEnvironmentVariable("GAME_DATA_PATH") is string path && path != ""
                ? path
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BrickBreaker");

        /// <summary>Host-only: true once Quit has run; the host's loop ends then.</summary>
        public static bool hasQuit => quitting;

        /// <summary>
        /// Unlike Unity, where Quit does nothing in the Editor, this always ends the host's loop
        /// and then writes PlayerPrefs.
        /// </summary>
        public static void Quit()
        {
            if (quitting) return;
            quitting = true;
            Engine.Quit();
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Only records the address and opens nothing, unlike Unity, which hands it to the system's
        /// default handler.
        /// </summary>
        public static void OpenURL(string url) => openedURLs.Add(url);
    }

    public enum CursorLockMode { None, Locked, Confined }
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public static class Cursor
    {
        /// <summary>
        /// Plain fields that no real cursor follows, whereas setting them in Unity shows, hides or
        /// locks the system cursor.
        /// </summary>
        public static bool visible = true;
        public static CursorLockMode lockState;
    }

    public static class Screen
    {
        /// <summary>
        /// Setting this changes no window here, whereas Unity switches the display mode.
        /// </summary>
        public static FullScreenMode fullScreenMode = FullScreenMode.ExclusiveFullScreen;
    }

    /// <summary>Key-value store kept in a file under persistentDataPath, written by Save and on quit.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> _values;
        private static string _loadedFrom;

        /// <summary>
        /// The stub keeps prefs in this JSON file, whereas Unity uses the registry on Windows and a
        /// plist on macOS.
        /// </summary>
        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, object> Values
        {
            get
            {
                if (_values != null && _loadedFrom == FilePath) return _values;
                _loadedFrom = FilePath;
                _values = File.Exists(FilePath)
                    ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath))
                    : new Dictionary<string, object>();
                return _values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object v) ? Convert.ToInt32(v) : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out object v) ? Convert.ToSingle(v) : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out object v) ? Convert.ToString(v) : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value;
        public static void DeleteKey(string key) => Values.Remove(key);

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
        }
    }

    /// <summary>The engine's JSON rules: public and [SerializeField] fields, no properties, no object references.</summary>
    public static class JsonUtility
    {
        private class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type)
            {
                var fields = new List<MemberInfo>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(ScriptableObject); t = t.BaseType)
                {
                    fields.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !f.IsDefined(typeof(NonSerializedAttribute)) && !typeof(Object).IsAssignableFrom(f.FieldType) && (f.IsPublic || f.IsDefined(typeof(SerializeField)))));
                }
                return fields;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                if (objectType.GetConstructor(Type.EmptyTypes) == null)
                {
                    contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                }
                return contract;
            }
        }

        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsOnly(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public static string ToJson(object obj, bool prettyPrint = false) =>
            JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings);

        public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonConvert.PopulateObject(json, objectToOverwrite, Settings);
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public class Sprite : Object
    {
        /// <summary>Host-only: a blank placeholder sprite.</summary>
        public Sprite(string name) { this.name = name; }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        /// <summary>
        /// Only the name and length are kept; unlike Unity, no sample buffer is allocated, and the
        /// channel count and stream flag are ignored.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };

        /// <summary>Reads the length of a PCM WAV file from its header.</summary>
        internal static AudioClip FromWav(string name, byte[] wav)
        {
            int channels = BitConverter.ToInt16(wav, 22), rate = BitConverter.ToInt32(wav, 24), bits = BitConverter.ToInt16(wav, 34);
            int dataSize = BitConverter.ToInt32(wav, 40);
            return Create(name, dataSize / (channels * bits / 8), channels, rate, false);
        }
    }

    /// <summary>Loads assets from the Resources folder copied beside the program.</summary>
    public static class Resources
    {
        private static readonly Dictionary<(string, Type), Object> _cache = new Dictionary<(string, Type), Object>();
        private static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object
        {
            string directory = Path.GetDirectoryName(Path.Combine(Root, path));
            if (!Directory.Exists(directory)) return null;
            return Directory.GetFiles(directory).Where(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path))
                .Select(LoadFile<T>).FirstOrDefault(asset => asset != null);
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string directory = Path.Combine(Root, path);
            if (!Directory.Exists(directory)) return new T[0];
            return Directory.GetFiles(directory).OrderBy(f => f, StringComparer.Ordinal).Select(LoadFile<T>).Where(a => a != null).ToArray();
        }

        private static T LoadFile<T>(string file) where T : Object
        {
            if (_cache.TryGetValue((file, typeof(T)), out Object cached)) return (T)cached;
            string name = Path.GetFileNameWithoutExtension(file), extension = Path.GetExtension(file);
            Object asset = null;
            if (typeof(T).IsAssignableFrom(typeof(TextAsset)) && (extension == ".json" || extension == ".txt"))
            {
                asset = new TextAsset(File.ReadAllText(file));
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(typeof(T)) && !typeof(T).IsAbstract && extension == ".json")
            {
                asset = ScriptableObject.CreateInstance(typeof(T));
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), asset);
            }
            else if (typeof(T).IsAssignableFrom(typeof(AudioClip)) && extension == ".wav")
            {
                asset = AudioClip.FromWav(name, File.ReadAllBytes(file));
            }
            if (asset == null) return null;
            asset.name = name;
            _cache[(file, typeof(T))] = asset;
            return (T)asset;
        }
    }

    /// <summary>Keeps volume, clip and loop; a clip plays for its length in real time.</summary>
    public class AudioSource : Behaviour
    {
        public float volume = 1f;
        public AudioClip clip;
        public bool loop;
        [NonSerialized] private bool _playing;
        [NonSerialized] private float _startedAt;
        /// <summary>Host-only: the one-shot clips played, with the volume each played at.</summary>
        [NonSerialized] public readonly List<(AudioClip clip, float volume)> playedOneShots = new List<(AudioClip, float)>();

        public bool isPlaying => _playing && clip != null && (loop || Time.unscaledTime - _startedAt < clip.length);

        public void Play()
        {
            _playing = true;
            _startedAt = Time.unscaledTime;
        }

        public void Stop() => _playing = false;
        /// <summary>
        /// Only records the clip with the current volume; no sound plays, unlike Unity.
        /// </summary>
        public void PlayOneShot(AudioClip oneShot) => playedOneShots.Add((oneShot, volume));
    }

    public class Renderer : Behaviour { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class TrailRenderer : Renderer
    {
        public Gradient colorGradient = new Gradient();
        public void Clear() { }
    }

    public class Animator : Behaviour
    {
        [NonSerialized] private readonly Dictionary<string, int> _integers = new Dictionary<string, int>();
        public void SetInteger(string name, int value) => _integers[name] = value;
        public int GetInteger(string name) => _integers.TryGetValue(name, out int v) ? v : 0;
        /// <summary>
        /// Empty here: no state machine runs, so the stored parameters drive no animation, unlike
        /// Unity.
        /// </summary>
        public void Update(float deltaTime) { }
    }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        /// <summary>Writes through to its system, like the engine's module structs.</summary>
        public struct MainModule
        {
            internal ParticleSystem system;
            public int maxParticles { get => system.maxParticles; set => system.maxParticles = value; }
        }

        public struct EmissionModule
        {
            internal ParticleSystem system;
            public MinMaxCurve rateOverTime { get => system.rateOverTime; set => system.rateOverTime = value; }
        }

        public int maxParticles = 1000;
        public MinMaxCurve rateOverTime = 10f;
        public bool loop = true;
        public float duration = 5f;
        public bool playOnAwake = true;
        [NonSerialized] private bool _playing;
        [NonSerialized] private float _startedAt;
        /// <summary>Host-only: particles emitted by Emit since the system was made.</summary>
        [NonSerialized] public int emitted;

        public MainModule main => new MainModule { system = this };
        public EmissionModule emission => new EmissionModule { system = this };
        public bool isPlaying => _playing && (loop || Time.time - _startedAt < duration);

        public void Play()
        {
            _playing = true;
            _startedAt = Time.time;
        }

        private void Awake()
        {
            if (playOnAwake) Play();
        }

        public void Stop() => _playing = false;
        public void Clear() { }
        /// <summary>
        /// Only adds to the count; unlike Unity, no particles appear.
        /// </summary>
        public void Emit(int count) => emitted += count;
    }

    public class Camera : Behaviour
    {
        public static Camera main => GameObject.FindGameObjectsWithTag("MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null);
    }

    public class Canvas : Behaviour { }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
    }
}
