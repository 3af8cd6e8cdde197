// Stand-in for the Unity engine: AnimationCurve (keyframed curve with cubic Hermite evaluation).
using System;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve
    {
        private Keyframe[] _keys = new Keyframe[0];

        /// <summary>
        /// Both constructors are private here, so curves come only from Linear and EaseInOut. In
        /// Unity both constructors are public.
        /// </summary>
        private AnimationCurve() { }
        private AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        // Copies in both directions, like Unity; keys are kept sorted by time.
        public Keyframe[] keys
        {
            get { return (Keyframe[])_keys.Clone(); }
            set
            {
                Keyframe[] copy = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                // Stable insertion sort by time.
                for (int i = 1; i < copy.Length; i++)
                {
                    Keyframe k = copy[i];
                    int j = i - 1;
                    while (j >= 0 && copy[j].time > k.time) { copy[j + 1] = copy[j]; j--; }
                    copy[j + 1] = k;
                }
                _keys = copy;
            }
        }

        public int length { get { return _keys.Length; } }

        // Outside the keys' time range the curve holds the first/last value (Unity's default clamp).
        public float Evaluate(float time)
        {
            int n = _keys.Length;
            if (n == 0) return 0f;
            if (n == 1 || time <= _keys[0].time) return _keys[0].value;
            if (time >= _keys[n - 1].time) return _keys[n - 1].value;

            int lo = 0, hi = n - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (_keys[mid].time <= time) lo = mid; else hi = mid;
            }
            Keyframe k0 = _keys[lo], k1 = _keys[hi];

            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            float m0 = k0.outTangent * dt;
            float m1 = k1.inTangent * dt;
            // An infinite tangent makes a stepped (constant) segment.
            if (float.IsInfinity(m0) || float.IsInfinity(m1)) return k0.value;

            float s = (time - k0.time) / dt;
            float s2 = s * s, s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            return h00 * k0.value + h10 * m0 + h01 * k1.value + h11 * m1;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }
    }
}
