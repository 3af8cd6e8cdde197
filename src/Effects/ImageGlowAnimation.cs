using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.Effects {
    /// <summary>
    /// Pulses the alpha of a glow image between minAlpha and maxAlpha once every period seconds
    /// while enabled; a disabled glow is hidden.
    /// </summary>
    public class ImageGlowAnimation : MonoBehaviour {
        [SerializeField]
        private Image glowImage = null;

        [SerializeField]
        private float period = 1.5f;

        [SerializeField]
        private float minAlpha = 0f;

        [SerializeField]
        private float maxAlpha = 1f;

        private float _startTime;

        protected void OnEnable() {
            _startTime = Time.time;
            SetAlpha(minAlpha);
        }

        protected void OnDisable() {
            SetAlpha(0f);
        }

        protected void Update() {
            // 0 at the start of a period, 1 halfway, 0 again at its end.
            float phase = Mathf.Repeat(Time.time - _startTime, period) / period;
            float pulse = 1f - Mathf.Abs(phase * 2f - 1f);
            SetAlpha(Mathf.Lerp(minAlpha, maxAlpha, pulse));
        }

        private void SetAlpha(float alpha) {
            if (glowImage == null) {
                return;
            }
            Color color = glowImage.color;
            color.a = alpha;
            glowImage.color = color;
        }
    }
}
