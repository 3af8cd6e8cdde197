// Stand-in for the Unity engine: Screen, Input and SystemInfo with the fixed values of a headless phone (no sensors, no touches).
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get { return 1080; } }
        internal static int height { get { return 1920; } }
        public static float dpi { get { return 326; } }
    }

    public sealed class Gyroscope
    {
        internal Gyroscope() { }

        public Vector3 rotationRate { get { return Vector3.zero; } }
    }

    public static class Input
    {
        private static readonly Gyroscope s_Gyro = new Gyroscope();

        public static Vector3 acceleration { get { return Vector3.zero; } }
        public static Gyroscope gyro { get { return s_Gyro; } }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "Headless"; } }
    }
}
