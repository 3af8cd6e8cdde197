using System.Collections;
using UnityEngine;

namespace Invoker
{
    /// <summary>
    /// Contains methods that can be used as repeting routines
    /// </summary>
    public static class ActionRoutine
    {
        /// <summary>
        /// Invoke an action after a delay (in seconds)
        /// </summary>
        public static IEnumerator InvokeAction(System.Action method, float time)
        {
            // WaitForSeconds uses scaled time, so a timeScale of 0 delays the call indefinitely.
            yield return new WaitForSeconds(time);
            method();
        }

        /// <summary>
        /// Invoke an action then wait for the next frame
        /// </summary>
        public static IEnumerator InvokeActionNextFrame(System.Action method)
        {
            // Yielding null resumes on the next frame, so the method runs one frame after the
            // coroutine starts.
            yield return null;
            method();
        }

        /// <summary>
        /// Invokes an action repeatly with a given repeat rate
        /// </summary>
        public static IEnumerator InvokeActionRepeating(System.Action method, float repeatRate)
        {
            // The first call happens after one repeatRate, not immediately.
            return InvokeActionRepeating(method, repeatRate, repeatRate);
        }

        /// <summary>
        /// Invokes an action repeatly with a given repeat rate and a delay
        /// </summary>
        public static IEnumerator InvokeActionRepeating(System.Action method, float time, float repeatRate)
        {
            yield return new WaitForSeconds(time);
            // Never ends by itself. It stops only when its coroutine is stopped or its runner is
            // destroyed.
            while (true)
            {
                method();
                yield return new WaitForSeconds(repeatRate);
            }
        }
    }
}
