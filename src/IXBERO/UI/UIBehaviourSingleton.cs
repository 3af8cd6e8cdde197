using System;
using UnityEngine.EventSystems;

namespace IXBERO.UI {
    /// <summary>
    /// A UIBehaviour of which one instance is reached through Instance; the instance registers in
    /// Awake and clears itself in OnDestroy.
    /// </summary>
    public abstract class UIBehaviourSingleton<T> : UIBehaviour where T : UIBehaviourSingleton<T>
    {
        public static T Instance { get; private set; }

        public static bool IsAvailable {
            get { return Instance != null; }
        }

        /// <summary>
        /// Runs the action with the instance, or the otherwise action when there is none.
        /// </summary>
        public static void DoWith(Action<T> action, Action otherwise = null) {
            if(IsAvailable) {
                action(Instance);
            } else if(otherwise != null) {
                otherwise();
            }
        }

        protected override void Awake() {
            base.Awake();
            Instance = (T)this;
        }

        protected override void OnDestroy() {
            base.OnDestroy();
            if(Instance == this) {
                Instance = null;
            }
        }
    }
}
