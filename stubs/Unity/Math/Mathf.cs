// Stand-in for the Unity engine: Mathf (float math helpers with real arithmetic).
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        /// <summary>
        /// Infinity and Deg2Rad are internal here, while both are public in Unity.
        /// </summary>
        internal const float Infinity = float.PositiveInfinity;
        internal const float Deg2Rad = (float)Math.PI * 2f / 360f;
        public const float Rad2Deg = 1f / Deg2Rad;
        // Unity uses the smallest denormal float where flush-to-zero is off (desktop).
        public static readonly float Epsilon = float.Epsilon;

        public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
        public static float Abs(float f) { return Math.Abs(f); }

        public static float Min(float a, float b) { return a < b ? a : b; }
        public static float Min(params float[] values)
        {
            if (values.Length == 0) return 0f;
            float m = values[0];
            for (int i = 1; i < values.Length; i++) if (values[i] < m) m = values[i];
            return m;
        }
        public static int Min(int a, int b) { return a < b ? a : b; }
        public static float Max(float a, float b) { return a > b ? a : b; }
        public static float Max(params float[] values)
        {
            if (values.Length == 0) return 0f;
            float m = values[0];
            for (int i = 1; i < values.Length; i++) if (values[i] > m) m = values[i];
            return m;
        }
        public static int Max(int a, int b) { return a > b ? a : b; }

        // Like Unity: Math.Round, i.e. halves go to the even neighbour (2.5 -> 2, 3.5 -> 4).
        public static int RoundToInt(float f) { return (int)Math.Round(f); }
        public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
        public static int FloorToInt(float f) { return (int)Math.Floor(f); }

        // Unity returns 1 for zero.
        public static float Sign(float f) { return f >= 0f ? 1f : -1f; }

        public static float Clamp(float value, float min, float max)
        {
            if (value < min) value = min;
            else if (value > max) value = max;
            return value;
        }
        public static int Clamp(int value, int min, int max)
        {
            if (value < min) value = min;
            else if (value > max) value = max;
            return value;
        }
        public static float Clamp01(float value)
        {
            if (value < 0f) return 0f;
            if (value > 1f) return 1f;
            return value;
        }

        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
        public static float LerpUnclamped(float a, float b, float t) { return a + (b - a) * t; }

        public static bool Approximately(float a, float b)
        {
            return Math.Abs(b - a) < Max(0.000001f * Max(Math.Abs(a), Math.Abs(b)), Epsilon * 8f);
        }

        public static float Repeat(float t, float length)
        {
            return Clamp(t - (float)Math.Floor(t / length) * length, 0f, length);
        }
    }
}
