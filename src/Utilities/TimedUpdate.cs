using UnityEngine;

namespace MELROREN.Utilities
{
    /// <summary>
    /// Calls OnTimedUpdate on the first frame and then once per interval. The interval counts
    /// unscaled time, so a paused or sped-up game (Time.timeScale) does not change it.
    /// </summary>
    public abstract class TimedUpdate : MonoBehaviour
    {
        [SerializeField]
        private float updateInterval = 1f;

        private float _nextUpdateTime = float.NegativeInfinity;

        protected abstract void OnTimedUpdate();

        protected virtual void Update()
        {
            if (Time.unscaledTime < _nextUpdateTime)
                return;

            // The next tick is timed from this one, so a long frame delays the following ticks
            // rather than firing several at once.
            _nextUpdateTime = Time.unscaledTime + updateInterval;
            OnTimedUpdate();
        }
    }
}
