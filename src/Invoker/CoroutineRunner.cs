/*
 * Runs a coroutine on its own freshly created GameObject, named with a GUID, so the routine isn't
 * tied to any caller's object. When the routine finishes, the component is destroyed without
 * firing anything. If the component is disabled or destroyed first, the optional interrupted
 * action fires.
 */
using System;
using System.Collections;

using UnityEngine;

using MELROREN.Utilities;
using MELROREN.SceneLoading;

namespace Invoker {
    public class CoroutineRunner : MonoBehaviour {
        private bool _isFinished;
        private Action _onInterruptedAction;

        public static void Run(IEnumerator enumerator, Action interruptedAction = null) {
            GameObject coroutineRunnerObject = new GameObject();
            CoroutineRunner coroutineRunner = coroutineRunnerObject.AddComponent<CoroutineRunner>();
            coroutineRunnerObject.AddComponent<DontDestroyOnLoad>();

            coroutineRunner._onInterruptedAction = interruptedAction;
            coroutineRunner.Execute(enumerator);
        }

        private void Awake() {
            name = typeof(CoroutineRunner).Name + "-" + Guid.NewGuid().ToString();
        }

        private void OnDisable() {
            Destroy(gameObject);
        }

        private void OnDestroy() {
            CheckForPrematureDestroy();
        }

        private void Execute(IEnumerator enumerator) {
            StartCoroutine(ExecuteRoutine(enumerator));
        }

        private IEnumerator ExecuteRoutine(IEnumerator enumerator) {
            yield return enumerator;
            _isFinished = true;
            // Destroying the component also triggers OnDisable, which then destroys the
            // GameObject.
            Destroy(this);
        }

        private void CheckForPrematureDestroy() {
            if(!_isFinished) {
                EventTools.Fire(_onInterruptedAction);
            }
        }
    }
}
