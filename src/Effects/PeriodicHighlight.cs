/*
 * Pulses a CanvasGroup's alpha along an animation curve for highlightDuration seconds, then holds
 * for pauseDuration seconds and repeats. startTime marks the start of whichever phase is running.
 */
using UnityEngine;

namespace MELROREN.Effects {
    public class PeriodicHighlight : MonoBehaviour {
        [SerializeField]
        AnimationCurve highlightCurve;

        [SerializeField]
        float highlightDuration;

        [SerializeField]
        float pauseDuration;

        [SerializeField]
        CanvasGroup highlight;
        /// <summary>
        /// Starts at 0, so the first cycle is timed from Time.time zero.
        /// </summary>
        float startTime;
        bool animating = true;

        protected void OnDisable() {
            highlight.alpha = 0;
        }

        protected void Update() {
            if (animating) {
                float dt = Time.time - startTime;
                // The curve is sampled on a 0-to-1 scale: with a 2-second duration, 1 second in
                // reads the curve at 0.5.
                highlight.alpha = highlightCurve.Evaluate(dt / highlightDuration);
                if (dt >= highlightDuration) {
                    StartPausing();
                }
            } else {
                if (Time.time - startTime >= pauseDuration) {
                    StartAnimating();
                }
            }
        }

        void StartAnimating() {
            animating = true;
            startTime = Time.time;
        }

        void StartPausing() {
            animating = false;
            startTime = Time.time;
        }
    }
}
