using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.Effects {
    /// <summary>
    /// Dissolves an image away: SetDissolveMaterial swaps in the dissolve material, whose amount
    /// then runs from 0 to 1 over duration seconds.
    /// </summary>
    public class DissolveAnimator : MonoBehaviour {
        private static readonly int DissolveAmountId = Shader.PropertyToID("_DissolveAmount");

        [SerializeField]
        private Image image = null;

        [SerializeField]
        private Material dissolveMaterial = null;

        [SerializeField]
        private float duration = 1f;

        private Material _material;
        private float _startTime;

        /// <summary>
        /// Works on a copy of the material, so other images using it are left alone.
        /// </summary>
        public void SetDissolveMaterial() {
            _material = new Material(dissolveMaterial);
            _material.SetFloat(DissolveAmountId, 0f);
            image.material = _material;
            _startTime = Time.time;
        }

        protected void Update() {
            if (_material == null) {
                return;
            }

            float amount = duration <= 0f ? 1f : Mathf.Clamp01((Time.time - _startTime) / duration);
            _material.SetFloat(DissolveAmountId, amount);
        }
    }
}
