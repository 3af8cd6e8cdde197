// Stand-in for the Unity engine: UnityEvent and UnityAction (listeners added at run time, really called by Invoke).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        // Run-time listeners are not serialized, so Instantiate does not copy them (readonly: the copier skips it).
        [NonSerialized] private readonly List<Delegate> _listeners = new List<Delegate>();

        public void RemoveAllListeners()
        {
            _listeners.Clear();
        }

        internal void Add(Delegate call)
        {
            if (call != null)
                _listeners.Add(call);
        }

        // Removes every registration of the same target and method.
        internal void Remove(Delegate call)
        {
            _listeners.RemoveAll(c => c.Equals(call));
        }

        // A listener added or removed during Invoke takes effect on the next Invoke.
        internal Delegate[] Listeners()
        {
            return _listeners.ToArray();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }

        public void Invoke()
        {
            foreach (UnityAction call in Listeners())
                call();
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Listeners())
                call(arg0);
        }
    }
}
