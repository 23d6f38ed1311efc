using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// One start of the host, driven by the console's typed commands. Each start loads the game in a
    /// load context of its own, so it begins from fresh statics as a new process would.
    /// </summary>
    public sealed class GameSession : IDisposable
    {
        private static readonly string[] GameAssemblies = { "Host", "Game", "EngineStandIn", "Newtonsoft.Json" };

        private class Context : AssemblyLoadContext
        {
            public Context() : base(isCollectible: true) { }

            protected override Assembly Load(AssemblyName name) =>
                GameAssemblies.Contains(name.Name) ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
        }

        private readonly Context _context = new Context();
        private readonly object _session;
        private readonly MethodInfo _run;

        public string DataPath { get; }
        public string Screen { get; private set; }

        public static string NewDataPath() => Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

        public GameSession(string dataPath = null, int seed = 1)
        {
            DataPath = dataPath ?? NewDataPath();
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
            Console.SetError(TextWriter.Null);
            Type type = _context.LoadFromAssemblyName(new AssemblyName("Host")).GetType("Host.Session");
            _session = Activator.CreateInstance(type, (int?)seed);
            _run = type.GetMethod("Run");
            Screen = (string)type.GetMethod("Start").Invoke(_session, null);
        }

        public bool Ended => (bool)_session.GetType().GetProperty("Ended").GetValue(_session);

        /// <summary>Runs the commands in order and returns what they printed.</summary>
        public string Do(params string[] commands) => string.Concat(commands.Select(c => (string)_run.Invoke(_session, new object[] { c })));

        public string Show() => Screen = Do("show");

        /// <summary>Reads the first number the pattern's group captures on the screen, or NaN.</summary>
        public static float Number(string screen, string pattern)
        {
            Match match = Regex.Match(screen, pattern);
            return match.Success ? float.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) : float.NaN;
        }

        /// <summary>Lets time pass in steps until the screen shows the text or the time runs out.</summary>
        public bool WaitFor(string text, float seconds, float step = 0.1f)
        {
            for (float t = 0f; t < seconds && !Show().Contains(text); t += step) Do("wait " + step.ToString(CultureInfo.InvariantCulture));
            return Screen.Contains(text);
        }

        /// <summary>
        /// Plays as a player would: keeps paddle 1 under the ball (or under a falling drop, when
        /// chasing drops) until the screen shows what is awaited or the time runs out.
        /// </summary>
        public bool PlayUntil(Func<string, bool> done, float seconds, bool chaseDrops = false)
        {
            int held = 0;
            for (float t = 0f; t < seconds; t += 0.05f)
            {
                if (done(Show())) break;
                float target = chaseDrops ? Number(Screen, @"drop \w+ at \((-?[\d.]+), (-?[\d.]+)\)") : float.NaN;
                if (float.IsNaN(target)) target = Number(Screen, @"ball at \((-?[\d.]+),");
                float paddle = Number(Screen, @"paddle 1 at \((-?[\d.]+),");
                int wanted = target > paddle + 0.3f ? 1 : target < paddle - 0.3f ? -1 : 0;
                if (wanted != held) Do("press move1 " + wanted);
                held = wanted;
                Do("wait 0.05");
            }
            if (held != 0) Do("press move1 0");
            return done(Show());
        }

        public void Dispose()
        {
            if (!Ended) Do("quit");
            _context.Unload();
        }
    }
}
