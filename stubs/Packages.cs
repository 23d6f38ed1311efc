// Stand-in for the Unity engine's scene management, input system, render pipeline volumes and pools.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }

        public GameObject[] GetRootGameObjects() => System.Linq.Enumerable.ToArray(
            System.Linq.Enumerable.Where(Engine.Objects, g => g.transform.parent == null && !g.persistent));
    }

    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> _builders = new Dictionary<string, Action>();
        private static Scene _active;
        private static string _pending;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        /// <summary>Host-only: registers the code that builds a scene's objects.</summary>
        public static void RegisterScene(string name, Action build) => _builders[name] = build;

        public static Scene GetActiveScene() => _active;

        /// <summary>The load happens at the end of the frame, as in the engine.</summary>
        public static void LoadScene(string sceneName) => _pending = sceneName;

        internal static void LoadPending()
        {
            if (_pending == null) return;
            string name = _pending;
            _pending = null;
            Engine.UnloadScene();
            if (_active.name != null) sceneUnloaded?.Invoke(_active);
            _active = new Scene { name = name };
            Engine.LoadScope(_builders[name]);
            sceneLoaded?.Invoke(_active, LoadSceneMode.Single);
        }
    }
}

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public class InputAction
    {
        public struct CallbackContext
        {
            internal object value;
            public InputAction action { get; internal set; }
            public InputActionPhase phase { get; internal set; }
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;
            /// <summary>
            /// A value of another type gives default here; Unity throws when the requested type
            /// does not match the action's control.
            /// </summary>
            public T ReadValue<T>() where T : struct => value is T typed ? typed : default;
        }

        public InputAction(string name = null) { this.name = name; }

        public string name { get; }
        public bool enabled { get; private set; }
        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public void Enable() => enabled = true;

        /// <summary>Host-only: the device performs the action with a value.</summary>
        public void Perform(object value)
        {
            if (!enabled) return;
            started?.Invoke(new CallbackContext { action = this, phase = InputActionPhase.Started, value = value });
            performed?.Invoke(new CallbackContext { action = this, phase = InputActionPhase.Performed, value = value });
        }

        /// <summary>Host-only: the device lets go of a held action.</summary>
        public void Release(object zero)
        {
            if (!enabled) return;
            canceled?.Invoke(new CallbackContext { action = this, phase = InputActionPhase.Canceled, value = zero });
        }
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference.action = action;
            return reference;
        }
    }

    /// <summary>Sends every phase of its actions to the handlers bound to them, like its Unity Events mode.</summary>
    public class PlayerInput : Behaviour
    {
        private readonly List<InputAction> _actions = new List<InputAction>();

        /// <summary>Host-only: binds an action to a handler, as the inspector's event list does.</summary>
        public void Bind(InputAction action, Action<InputAction.CallbackContext> handler)
        {
            action.started += handler;
            action.performed += handler;
            action.canceled += handler;
            _actions.Add(action);
            action.Enable();
        }
    }
}

namespace UnityEngine.Rendering
{
    public class VolumeComponent : ScriptableObject { }

    public class ClampedFloatParameter
    {
        /// <summary>
        /// The value is stored as given and never clamped, unlike Unity's parameter, which clamps
        /// to its minimum and maximum.
        /// </summary>
        public float value;
        public ClampedFloatParameter(float value) { this.value = value; }
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.Find(c => c is T) as T;
            return component != null;
        }
    }

    public class Volume : Behaviour
    {
        public VolumeProfile profile;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class ChromaticAberration : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f);
    }
}

namespace UnityEngine.Pool
{
    public interface IObjectPool<T> where T : class
    {
        T Get();
        void Release(T element);
        void Clear();
    }

    public class ObjectPool<T> : IObjectPool<T> where T : class
    {
        private readonly Stack<T> _inactive = new Stack<T>();
        private readonly Func<T> _create;
        private readonly Action<T> _onGet, _onRelease, _onDestroy;
        private readonly bool _collectionCheck;
        private readonly int _maxSize;

        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null, Action<T> actionOnDestroy = null,
            bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            // A null createFunc or a maxSize of zero or less is accepted here; Unity's pool throws
            // for both.
            _create = createFunc;
            _onGet = actionOnGet;
            _onRelease = actionOnRelease;
            _onDestroy = actionOnDestroy;
            _collectionCheck = collectionCheck;
            _maxSize = maxSize;
        }

        public T Get()
        {
            T element = _inactive.Count > 0 ? _inactive.Pop() : _create();
            _onGet?.Invoke(element);
            return element;
        }

        public void Release(T element)
        {
            if (_collectionCheck && _inactive.Contains(element))
            {
                throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            }
            _onRelease?.Invoke(element);
            if (_inactive.Count < _maxSize) _inactive.Push(element);
            else _onDestroy?.Invoke(element);
        }

        public void Clear()
        {
            foreach (T element in _inactive) _onDestroy?.Invoke(element);
            _inactive.Clear();
        }
    }
}
