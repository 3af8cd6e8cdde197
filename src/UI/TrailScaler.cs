/*
 * Keeps trail renderers and an orthographic camera matched to a canvas scaler's scale. OnEnable
 * records each trail's start and end widths as its base values. Whenever the canvas's x scale
 * changes, Update sets the camera size to half the scaled canvas height and multiplies every base
 * width by that scale.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
    public class TrailScaler : MonoBehaviour
    {
        [SerializeField] private CanvasScaler canvasScaler;
        [SerializeField] private Camera trailCam;

        [SerializeField] private TrailRenderer[] trailRenderers = new TrailRenderer[0];
        /// <summary>
        /// Read with the same indices as trailRenderers, one start/end width pair per renderer.
        /// </summary>
        private Vector2[] _baseWidths = new Vector2[0];

        private RectTransform _transform;
        /// <summary>
        /// Starts at 0, so the first Update with a non-zero canvas scale applies the scaling.
        /// </summary>
        private float _currentScale;

        private void Awake()
        {
            _transform = canvasScaler.GetComponent<RectTransform>();
        }

        private void OnEnable()
        {
            // Base widths are read when the object is first enabled, so any width changes made
            // before then count as the unscaled size; later enables find the widths scaled.
            var length = trailRenderers.Length;
            if (_baseWidths.Length == length)
            {
                return;
            }
            _baseWidths = new Vector2[length];
            for (var i = 0; i < length; i++)
            {
                var r = trailRenderers[i];
                _baseWidths[i] = new Vector2(r.startWidth, r.endWidth);
            }
        }

        private void Update()
        {
            var scale = _transform.localScale.x;
            if (scale != _currentScale)
            {
                _currentScale = scale;
                // For example, a height of 1920 at scale 0.5 gives an orthographic size of 480,
                // which is half of the 960 units the canvas spans.
                trailCam.orthographicSize = _transform.sizeDelta.y * _currentScale / 2;
                for (int i = 0, length = trailRenderers.Length; i < length; i++)
                {
                    var r = trailRenderers[i];
                    var baseWidth = _baseWidths[i];
                    r.startWidth = baseWidth.x * _currentScale;
                    r.endWidth = baseWidth.y * _currentScale;
                }
            }
        }
    }
}
