using UnityEngine;

namespace IXBERO.Core {
    /// <summary>
    /// Counts frames over each interval of unscaled time and draws the rate in the top left
    /// corner with the immediate-mode GUI. Subclasses draw below it with the same _style.
    /// </summary>
    public class FPSCounter : MonoBehaviour {
        [SerializeField]
        private float updateInterval = 0.5f;

        protected GUIStyle _style = new GUIStyle { fontSize = 20 };

        private int _frames;
        private float _elapsed;
        private float _framesPerSecond;

        protected virtual void Update() {
            _frames += 1;
            _elapsed += Time.unscaledDeltaTime;
            // The rate is the average over the whole interval, so one slow frame does not make it
            // jump.
            if (_elapsed >= updateInterval) {
                _framesPerSecond = _frames / _elapsed;
                _frames = 0;
                _elapsed = 0f;
            }
        }

        protected virtual void OnGUI() {
            GUI.Label(Rect.MinMaxRect(10, 10, 260, 40), string.Format("{0:0.0} FPS", _framesPerSecond), _style);
        }
    }
}
