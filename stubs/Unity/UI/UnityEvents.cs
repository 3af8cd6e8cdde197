// Stand-in for the Unity engine: UnityEvent and UnityAction (listeners added at run time, and the persistent
// listeners an asset holds, which Instantiate copies onto the clone's objects; both really called by Invoke), and
// the editor's UnityEventTools that records a persistent listener in the asset.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        // Run-time listeners are not serialized, so Instantiate does not copy them (readonly: the copier skips it).
        [NonSerialized] private readonly List<Delegate> _listeners = new List<Delegate>();

        // Persistent listeners are serialized: a clone calls the method on its own copy of the target.
        [SerializeField] private List<PersistentCall> _persistentCalls = new List<PersistentCall>();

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

        // The argument, if given, is an object the asset passes to the method on every call.
        internal void AddPersistent(Delegate call, Object argument = null)
        {
            Object target = call.Target as Object;
            if (target == null)
                throw new ArgumentException("A persistent listener's target must be a UnityEngine.Object: " + call.Method.Name);
            _persistentCalls.Add(new PersistentCall { target = target, methodName = call.Method.Name, argument = argument });
        }

        private static UnityAction Bind<T>(UnityAction<T> call, T argument)
        {
            return () => call(argument);
        }

        // The persistent listeners whose target is not destroyed, then those added at run time; a listener
        // added or removed during Invoke takes effect on the next Invoke.
        internal Delegate[] Listeners(Type delegateType)
        {
            List<Delegate> calls = new List<Delegate>();
            foreach (PersistentCall call in _persistentCalls)
            {
                if (call.target == null)
                    continue;
                if ((object)call.argument == null)
                {
                    calls.Add(Delegate.CreateDelegate(delegateType, call.target, call.methodName));
                    continue;
                }
                Type argumentType = call.argument.GetType();
                Delegate method = Delegate.CreateDelegate(typeof(UnityAction<>).MakeGenericType(argumentType), call.target, call.methodName);
                MethodInfo bind = typeof(UnityEventBase).GetMethod("Bind", BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(argumentType);
                calls.Add((Delegate)bind.Invoke(null, new object[] { method, call.argument }));
            }
            calls.AddRange(_listeners);
            return calls.ToArray();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }

        public void Invoke()
        {
            foreach (UnityAction call in Listeners(typeof(UnityAction)))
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
            foreach (UnityAction<T0> call in Listeners(typeof(UnityAction<T0>)))
                call(arg0);
        }
    }

    [Serializable]
    internal class PersistentCall
    {
        public Object target;
        public string methodName;
        public Object argument;
    }
}

namespace UnityEditor.Events
{
    // What the editor does when a listener is set in the inspector: the asset keeps it.
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call)
        {
            unityEvent.AddPersistent(call);
        }

        public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call)
        {
            unityEvent.AddPersistent(call);
        }

        public static void AddObjectPersistentListener<T>(UnityEvent unityEvent, UnityAction<T> call, T argument) where T : UnityEngine.Object
        {
            unityEvent.AddPersistent(call, argument);
        }
    }
}
