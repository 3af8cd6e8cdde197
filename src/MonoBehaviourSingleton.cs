using System;
using UnityEngine;

namespace MELROREN
{
    /// <summary>
    /// A MonoBehaviour of which one instance is reached through Instance; the instance registers in
    /// Awake and clears itself in OnDestroy.
    /// </summary>
    public abstract class MonoBehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviourSingleton<T>
    {
        public static T Instance { get; private set; }

        public static bool IsAvailable
        {
            get { return Instance != null; }
        }

        /// <summary>
        /// Runs the action with the instance, or the otherwise action when there is none.
        /// </summary>
        public static void DoWith(Action<T> action, Action otherwise = null)
        {
            if (IsAvailable)
                action(Instance);
            else if (otherwise != null)
                otherwise();
        }

        protected virtual void Awake()
        {
            Instance = (T)this;
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }
    }
}
