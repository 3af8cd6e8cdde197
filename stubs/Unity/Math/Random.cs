// Stand-in for the Unity engine: Random (static seedable generator backed by System.Random).
namespace UnityEngine
{
    public static class Random
    {
        static readonly object s_Lock = new object();
        static System.Random s_Rng = new System.Random();

        public static void InitState(int seed)
        {
            lock (s_Lock) { s_Rng = new System.Random(seed); }
        }

        // A float in [0, 1], both ends inclusive.
        private static float value
        {
            get { lock (s_Lock) { return s_Rng.Next(0, 16777217) / 16777216f; } }
        }

        // A float in [min, max], both ends inclusive (the order of the bounds does not matter).
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return minInclusive + (maxInclusive - minInclusive) * t;
        }

        // An int in [min, max): the maximum is excluded. Returns min when they are equal;
        // when min > max the result lies in (max, min], as in Unity.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            lock (s_Lock)
            {
                if (minInclusive < maxExclusive) return s_Rng.Next(minInclusive, maxExclusive);
                return s_Rng.Next(maxExclusive, minInclusive) + 1;
            }
        }
    }
}
