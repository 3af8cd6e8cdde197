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
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public abstract class UnityEventBase
    {
        // Run-time listeners are not serialized, so Instantiate does not copy them (readonly: the copier skips it).
        [NonSerialized] private readonly List<Delegate> m_Calls = new List<Delegate>();

        // Persistent listeners are serialized: a clone calls the method on its own copy of the target.
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        // The argument, if given, is an object the asset passes to the method on every call.
        internal void AddPersistentCall(Delegate call, Object argument = null)
        {
            Object target = call.Target as Object;
            if (target == null)
                throw new ArgumentException("A persistent listener's target must be a UnityEngine.Object: " + call.Method.Name);
            m_PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = call.Method.Name, m_Argument = argument });
        }

        private static UnityAction Bind<T>(UnityAction<T> call, T argument)
        {
            return () => call(argument);
        }

        protected void AddCall(Delegate call)
        {
            if (call != null)
                m_Calls.Add(call);
        }

        // Like Unity, removes every registration of the same target and method.
        protected void RemoveCall(Delegate call)
        {
            if (call != null)
                m_Calls.RemoveAll(c => c.Equals(call));
        }

        public void RemoveAllListeners()
        {
            m_Calls.Clear();
        }

        // The persistent listeners whose target is not destroyed, then those added at run time; a listener
        // added or removed during Invoke takes effect on the next Invoke.
        protected Delegate[] Calls(Type delegateType)
        {
            List<Delegate> calls = new List<Delegate>();
            foreach (PersistentCall call in m_PersistentCalls)
            {
                if (call.m_Target == null)
                    continue;
                if ((object)call.m_Argument == null)
                {
                    calls.Add(Delegate.CreateDelegate(delegateType, call.m_Target, call.m_MethodName));
                    continue;
                }
                Type argumentType = call.m_Argument.GetType();
                Delegate method = Delegate.CreateDelegate(typeof(UnityAction<>).MakeGenericType(argumentType), call.m_Target, call.m_MethodName);
                MethodInfo bind = typeof(UnityEventBase).GetMethod("Bind", BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(argumentType);
                calls.Add((Delegate)bind.Invoke(null, new object[] { method, call.m_Argument }));
            }
            calls.AddRange(m_Calls);
            return calls.ToArray();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }

        public void Invoke()
        {
            foreach (Delegate d in Calls(typeof(UnityAction)))
                ((UnityAction)d)();
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Calls(typeof(UnityAction<T0>)))
                ((UnityAction<T0>)d)(arg0);
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { RemoveCall(call); }

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (Delegate d in Calls(typeof(UnityAction<T0, T1>)))
                ((UnityAction<T0, T1>)d)(arg0, arg1);
        }
    }

    [Serializable]
    internal class PersistentCall
    {
        public Object m_Target;
        public string m_MethodName;
        public Object m_Argument;
    }
}

namespace UnityEditor.Events
{
    // What the editor does when a listener is set in the inspector: the asset keeps it.
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call)
        {
            unityEvent.AddPersistentCall(call);
        }

        public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call)
        {
            unityEvent.AddPersistentCall(call);
        }

        public static void AddObjectPersistentListener<T>(UnityEvent unityEvent, UnityAction<T> call, T argument) where T : UnityEngine.Object
        {
            unityEvent.AddPersistentCall(call, argument);
        }
    }
}
