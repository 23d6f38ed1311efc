using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Arkanoid
{
    /// <summary>
    /// Persistent singleton that moves between scenes: the screen fades to black, the scene loads,
    /// and WholeScreenEffectsManager fades it back in on load.
    /// </summary>
    public class NavigationService : MonoBehaviour
    {
        public static NavigationService Instance { get; private set; }

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void Initialize()
        {
            Debug.Log("NavigationService Initialized.");
        }

        /// <summary>
        /// Without a WholeScreenEffectsManager the scene loads at once, unfaded. onLoaded runs once
        /// the new scene is loaded.
        /// </summary>
        public void LoadScene(string sceneName, Action onLoaded)
        {
            Debug.Log($"NavigationService: Loading {sceneName}.");
            if (WholeScreenEffectsManager.Instance != null)
            {
                WholeScreenEffectsManager.Instance.FadeToBlack(() => LoadNow(sceneName, onLoaded));
            }
            else
            {
                LoadNow(sceneName, onLoaded);
            }
        }

        private void LoadNow(string sceneName, Action onLoaded)
        {
            if (onLoaded != null)
            {
                UnityEngine.Events.UnityAction<Scene, LoadSceneMode> handler = null;
                handler = (scene, mode) =>
                {
                    SceneManager.sceneLoaded -= handler;
                    onLoaded();
                };
                SceneManager.sceneLoaded += handler;
            }
            SceneManager.LoadScene(sceneName);
        }

        public void SetCursorState(bool visible, CursorLockMode lockMode)
        {
            Cursor.visible = visible;
            Cursor.lockState = lockMode;
        }
    }
}
