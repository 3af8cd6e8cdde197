using System.Collections.Generic;
using System.Text.RegularExpressions;

using UnityEngine;

namespace IXBERO.AlertSystem.Animation {
    /// <summary>
    /// A UI animation of Duration seconds, named by a dotted Key such as "Alert.Show.Fade". It plays
    /// from the start each time it is enabled, in unscaled time so a paused game still animates its
    /// UI, and fades the optional CanvasGroup along its curve. At the end it disables itself and
    /// raises AnimationCompletedEvent.
    /// </summary>
    public class UIAnimation : MonoBehaviour {
        [SerializeField]
        private string key = string.Empty;

        [SerializeField]
        private float duration = 0.25f;

        [SerializeField]
        private AnimationCurve curve = EaseInOutCurve();

        [Header("Fade (optional)")]
        [SerializeField]
        private CanvasGroup canvasGroup = null;

        [SerializeField]
        private float fromAlpha = 0f;

        [SerializeField]
        private float toAlpha = 1f;

        private float _time;
        private bool _completed;

        public delegate void AnimationEventHandler(UIAnimation animation);

        public event AnimationEventHandler AnimationCompletedEvent;

        public string Key {
            get {
                return key;
            }
        }

        public float Duration {
            get {
                return duration;
            }
        }

        /// <summary>
        /// Starts and ends flat, from 0 at time 0 to 1 at time 1.
        /// </summary>
        public static AnimationCurve EaseInOutCurve() {
            return AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        }

        /// <summary>
        /// The animations on root and below it, inactive ones too, whose key matches the pattern,
        /// where '*' stands for any run of characters ("Alert.*"). A null root has none.
        /// </summary>
        public static UIAnimation[] GetAllAnimations(GameObject root, string keyPattern) {
            if(root == null) {
                return new UIAnimation[0];
            }
            Regex pattern = new Regex("^" + Regex.Escape(keyPattern).Replace("\\*", ".*") + "$");
            List<UIAnimation> found = new List<UIAnimation>();
            foreach(var animation in root.GetComponentsInChildren<UIAnimation>(true)) {
                if(animation.Key != null && pattern.IsMatch(animation.Key)) {
                    found.Add(animation);
                }
            }
            return found.ToArray();
        }

        /// <summary>
        /// Back to the first frame; an enabled animation plays again from there.
        /// </summary>
        public void ResetToBegin() {
            _time = 0f;
            _completed = false;
            Apply(0f);
        }

        protected virtual void OnEnable() {
            ResetToBegin();
        }

        private void Update() {
            if(_completed) {
                return;
            }
            _time += Time.unscaledDeltaTime;
            Apply(duration > 0f ? _time / duration : 1f);
            if(_time >= duration) {
                _completed = true;
                // Disabled before the event, so a handler can enable it again to replay it.
                enabled = false;
                if(AnimationCompletedEvent != null) {
                    AnimationCompletedEvent(this);
                }
            }
        }

        private void Apply(float progress) {
            if(canvasGroup != null) {
                canvasGroup.alpha = Mathf.LerpUnclamped(fromAlpha, toAlpha, curve.Evaluate(Mathf.Clamp01(progress)));
            }
        }
    }
}
