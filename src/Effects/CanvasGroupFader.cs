using UnityEngine;

namespace MELROREN.Effects {
    /// <summary>
    /// Fades the CanvasGroup on its GameObject over game time: in along Curve, out along Curve
    /// backwards. A finished fade raises FadeInCompletedEvent or FadeOutCompletedEvent once; a fade
    /// cut short by another raises nothing. A faded-out group stops blocking clicks.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class CanvasGroupFader : MonoBehaviour {
        public delegate void FadeCompletedEventHandler(CanvasGroupFader fader);

        public event FadeCompletedEventHandler FadeInCompletedEvent;
        public event FadeCompletedEventHandler FadeOutCompletedEvent;

        [SerializeField]
        private float duration = 0.3f;

        [SerializeField]
        private AnimationCurve curve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        private CanvasGroup _canvasGroup;
        private bool _isFading;
        private bool _fadingIn;
        private float _fadeDuration;
        private float _time;

        /// <summary>
        /// Alpha against progress for a fade in; edits to its keys apply to the next fade.
        /// </summary>
        public AnimationCurve Curve {
            get { return curve; }
        }

        private CanvasGroup CanvasGroup {
            get {
                if (_canvasGroup == null) {
                    _canvasGroup = GetComponent<CanvasGroup>();
                }
                return _canvasGroup;
            }
        }

        /// <summary>
        /// A negative duration means the serialized one.
        /// </summary>
        public void FadeIn(float duration = -1f) {
            StartFade(true, duration);
        }

        public void FadeOut(float duration = -1f) {
            StartFade(false, duration);
        }

        /// <summary>
        /// Stops any fade and shows or hides the group at once, without an event.
        /// </summary>
        public void SetFadeImmediately(bool visible) {
            _isFading = false;
            CanvasGroup.alpha = visible ? 1f : 0f;
            CanvasGroup.blocksRaycasts = visible;
        }

        protected void Update() {
            if (!_isFading) {
                return;
            }

            _time += Time.deltaTime;
            float progress = _fadeDuration > 0f ? Mathf.Clamp01(_time / _fadeDuration) : 1f;
            CanvasGroup.alpha = curve.Evaluate(_fadingIn ? progress : 1f - progress);

            if (progress >= 1f) {
                _isFading = false;
                if (_fadingIn) {
                    if (FadeInCompletedEvent != null) {
                        FadeInCompletedEvent(this);
                    }
                } else {
                    CanvasGroup.blocksRaycasts = false;
                    if (FadeOutCompletedEvent != null) {
                        FadeOutCompletedEvent(this);
                    }
                }
            }
        }

        /// <summary>
        /// The first step comes with the next frame, so a fade of 0 seconds ends there.
        /// </summary>
        private void StartFade(bool fadeIn, float fadeDuration) {
            _fadingIn = fadeIn;
            _fadeDuration = fadeDuration < 0f ? duration : fadeDuration;
            _time = 0f;
            _isFading = true;
            CanvasGroup.alpha = curve.Evaluate(fadeIn ? 0f : 1f);
            if (fadeIn) {
                CanvasGroup.blocksRaycasts = true;
            }
        }
    }
}
