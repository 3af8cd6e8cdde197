// Stand-in for the Unity engine: Component and Behaviour (a part of a GameObject; enabled state).
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject != null ? gameObject.name : base.name; }
            set
            {
                if (gameObject != null)
                    gameObject.name = value;
                else
                    base.name = value;
            }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return gameObject.GetComponent(type);
        }

        public T[] GetComponents<T>()
        {
            return gameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        /// <summary>
        /// This is internal here, while Unity's Component.GetComponentInParent is public, so script
        /// code outside this assembly cannot call it.
        /// </summary>
        internal T GetComponentInParent<T>()
        {
            return gameObject.GetComponentInParent<T>();
        }

        internal override void DestroyNow()
        {
            if (destroyed)
                return;
            MonoBehaviour behaviour = this as MonoBehaviour;
            if (behaviour != null)
            {
                behaviour.Deactivate();
                behaviour.SendDestroy();
            }
            if (gameObject != null)
                gameObject.components.Remove(this);
            destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledSelf = true;

        public bool enabled
        {
            get { return enabledSelf; }
            set
            {
                if (enabledSelf == value)
                    return;
                enabledSelf = value;
                MonoBehaviour behaviour = this as MonoBehaviour;
                if (behaviour == null || gameObject == null || !gameObject.activeInHierarchy)
                    return;
                if (value)
                    behaviour.Activate();
                else
                    behaviour.Deactivate();
            }
        }

        public bool isActiveAndEnabled
        {
            get { return enabledSelf && !destroyed && gameObject != null && gameObject.activeInHierarchy; }
        }
    }
}
