using System;
using System.Collections.Generic;
using System.IO;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Tests
{
    /// <summary>
    /// A bare scene for one rule test: the host's assets, objects made with their inspector fields set
    /// before they wake, a fresh save folder, and everything destroyed at the end.
    /// </summary>
    public sealed class Stage : IDisposable
    {
        private readonly List<GameObject> _made = new List<GameObject>();

        public GameAssets Assets { get; } = new GameAssets();
        public GameConfig Config => Assets.Config;

        public Stage()
        {
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", GameSession.NewDataPath());
            Console.SetError(TextWriter.Null);
            SceneManager.RegisterScene("Empty", () => { });
            Time.timeScale = 1f;
        }

        /// <summary>Makes an object, lets the setup add its parts, then wakes it.</summary>
        public GameObject Make(string name, Action<GameObject> setup, Vector3 position = default)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = position;
            setup(go);
            _made.Add(go);
            go.SetActive(true);
            return go;
        }

        public T Make<T>(params (string field, object value)[] fields) where T : Component
        {
            T component = null;
            Make(typeof(T).Name, go =>
            {
                component = go.AddComponent<T>();
                foreach ((string field, object value) in fields) Engine.Set(component, field, value);
            });
            return component;
        }

        public static void Run(float seconds) => Engine.StepSeconds(seconds);

        public void Dispose()
        {
            foreach (GameObject go in _made) UnityEngine.Object.Destroy(go);
            SceneManager.LoadScene("Empty");
            Engine.Step();
            Time.timeScale = 1f;
        }
    }
}
