// Stand-in for the Unity engine: the player loop. Unity runs frames itself; here the host and the
// tests call Frame/RunSeconds. Each frame advances time by a fixed step, so runs repeat exactly.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private const BindingFlags MessageFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();

        private static readonly List<KeyValuePair<float, Object>> PendingDestroys = new List<KeyValuePair<float, Object>>();

        private static readonly List<AsyncOperation> NextFrameOperations = new List<AsyncOperation>();

        private static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> Methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        /// <summary>Seconds of game time in one frame.</summary>
        public static float FrameTime { get; set; } = 1.0f / 30.0f;

        /// <summary>Exceptions thrown by messages and coroutines; Unity logs them and goes on.</summary>
        public static List<Exception> Exceptions { get; } = new List<Exception>();

        /// <summary>Set by Application.Quit; the host ends its loop.</summary>
        public static bool QuitRequested { get; internal set; }

        public static void Frame()
        {
            Time.Advance(FrameTime);
            foreach (AsyncOperation operation in NextFrameOperations.ToArray())
                operation.Finish();
            NextFrameOperations.Clear();
            SceneManager.Tick();

            MonoBehaviour[] behaviours = Behaviours.ToArray();
            foreach (MonoBehaviour b in behaviours)
            {
                if (!b.started && b.awoken && b.isActiveAndEnabled)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            foreach (MonoBehaviour b in behaviours)
            {
                if (b.started && b.isActiveAndEnabled)
                    Send(b, "Update");
            }
            foreach (MonoBehaviour b in behaviours)
            {
                foreach (Coroutine c in b.coroutines.ToArray())
                {
                    if (c.ReadyToResume())
                        c.Step();
                }
            }
            foreach (MonoBehaviour b in behaviours)
            {
                if (b.started && b.isActiveAndEnabled)
                    Send(b, "LateUpdate");
            }

            foreach (KeyValuePair<float, Object> pending in PendingDestroys.ToArray())
            {
                if (pending.Key <= Time.time)
                {
                    PendingDestroys.Remove(pending);
                    Object.DestroyImmediate(pending.Value);
                }
            }
        }

        public static void RunSeconds(float seconds)
        {
            int frames = Mathf.CeilToInt(seconds / FrameTime);
            for (int i = 0; i < frames && !QuitRequested; ++i)
                Frame();
        }

        /// <summary>Runs frames until the condition holds or the time is up; tells which came first.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            float end = Time.time + maxSeconds;
            while (!condition())
            {
                if (Time.time >= end)
                    return false;
                Frame();
            }
            return true;
        }

        /// <summary>The device sends the app to the background (true) or back (false).</summary>
        public static void ApplicationPause(bool paused)
        {
            foreach (MonoBehaviour b in Behaviours.ToArray())
            {
                if (b.isActiveAndEnabled)
                    Send(b, "OnApplicationPause", paused);
            }
        }

        /// <summary>Destroys every object and scene and sets time back to zero, as a new start of the app.</summary>
        public static void Reset()
        {
            SceneManager.Reset();
            Behaviours.Clear();
            PendingDestroys.Clear();
            NextFrameOperations.Clear();
            Exceptions.Clear();
            QuitRequested = false;
            Time.Reset();
            iOS.NotificationServices.Reset();
        }

        internal static void Register(MonoBehaviour behaviour)
        {
            Behaviours.Add(behaviour);
        }

        internal static void Unregister(MonoBehaviour behaviour)
        {
            Behaviours.Remove(behaviour);
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            PendingDestroys.Add(new KeyValuePair<float, Object>(Time.time + delay, obj));
        }

        internal static AsyncOperation CompleteNextFrame()
        {
            AsyncOperation operation = new AsyncOperation();
            NextFrameOperations.Add(operation);
            return operation;
        }

        internal static void Report(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        /// <summary>Calls a message such as Awake by name, as Unity does, if the class has it.</summary>
        internal static void Send(object target, string message, params object[] args)
        {
            MethodInfo method = Find(target.GetType(), message);
            if (method == null || method.GetParameters().Length != args.Length)
                return;
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
            }
        }

        private static MethodInfo Find(Type type, string name)
        {
            KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
            MethodInfo method;
            if (Methods.TryGetValue(key, out method))
                return method;
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(MessageFlags))
                {
                    if (m.Name == name && !m.IsGenericMethod && (method == null || m.GetParameters().Length == 0))
                        method = m;
                }
                if (method != null)
                    break;
            }
            Methods[key] = method;
            return method;
        }
    }
}
