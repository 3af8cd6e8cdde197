// Stand-in for the Unity engine: Time, advanced by EngineLoop by a fixed step each frame.
namespace UnityEngine
{
    public class Time
    {
        private static double _time;

        private static double _unscaledTime;

        public static float time
        {
            get { return (float)_time; }
        }

        public static float unscaledTime
        {
            get { return (float)_unscaledTime; }
        }

        public static float deltaTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        internal static int frameCount { get; private set; }

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            // There is no time scale in this stub, so deltaTime always equals the step and time
            // keeps pace with unscaledTime.
            deltaTime = step;
            _unscaledTime += step;
            _time += deltaTime;
        }

        internal static void Reset()
        {
            _time = 0.0;
            _unscaledTime = 0.0;
            deltaTime = 0.0f;
            unscaledDeltaTime = 0.0f;
            frameCount = 0;
        }
    }
}
