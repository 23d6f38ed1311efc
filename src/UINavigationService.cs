using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Arkanoid
{
    /// <summary>
    /// Moves the keyboard and gamepad focus on EventSystem.current. Each submenu pushes its first
    /// control and pops back to the control that had the focus before it.
    /// </summary>
    public class UINavigationService : MonoBehaviour
    {
        public static UINavigationService Instance { get; private set; }

        private readonly Stack<GameObject> _previousSelections = new Stack<GameObject>();

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Sets the focus without remembering the previous one, so it forms the base that later
        /// pops return to.
        /// </summary>
        public void SelectGameObject(GameObject target)
        {
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(target);
            }
        }

        public void PushSelection(GameObject target)
        {
            _previousSelections.Push(EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null);
            SelectGameObject(target);
        }

        /// <summary>
        /// With nothing remembered, the focus stays where it is.
        /// </summary>
        public void PopSelection()
        {
            if (_previousSelections.Count > 0)
            {
                SelectGameObject(_previousSelections.Pop());
            }
        }
    }
}
