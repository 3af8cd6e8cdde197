// Stand-in for the Unity engine: MonoBehaviour (messages by name, coroutines), run by EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        internal bool awoken;

        internal bool started;

        private bool _onEnableSent;

        private bool _destroySent;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
                throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogErrorFormat("Coroutine couldn't be started because the the game object '{0}' is inactive!", name);
                return null;
            }
            Coroutine coroutine = new Coroutine(this, routine);
            coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.routine == routine)
                    c.Stop();
            }
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
                routine.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
                c.Stop();
        }

        /// <summary>Awake once, then OnEnable when enabled; called when the object becomes active.</summary>
        internal void Activate()
        {
            if (SceneManager.SuspendActivation)
                return;
            if (!awoken)
            {
                awoken = true;
                EngineLoop.Send(this, "Awake");
            }
            if (enabledSelf && !_onEnableSent && !destroyed && gameObject.activeInHierarchy)
            {
                _onEnableSent = true;
                EngineLoop.Send(this, "OnEnable");
            }
        }

        internal void Deactivate()
        {
            if (!gameObject.activeInHierarchy || destroyed)
                StopAllCoroutines();
            if (_onEnableSent)
            {
                _onEnableSent = false;
                EngineLoop.Send(this, "OnDisable");
            }
        }

        internal void SendDestroy()
        {
            StopAllCoroutines();
            if (awoken && !_destroySent)
            {
                _destroySent = true;
                EngineLoop.Send(this, "OnDestroy");
            }
            EngineLoop.Unregister(this);
        }
    }
}
