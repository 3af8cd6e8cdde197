// Stand-in for the Unity engine: Screen, Input and SystemInfo with the fixed values of a headless phone (no sensors, no touches).
using System;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; private set; } = 1080;
        public static int height { get; private set; } = 1920;
        public static float dpi { get { return 326; } }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public sealed class Gyroscope
    {
        internal Gyroscope() { }

        public bool enabled { get; set; }
        public Vector3 rotationRate { get { return Vector3.zero; } }
        public Quaternion attitude { get { return Quaternion.identity; } }
    }

    public static class Input
    {
        private static readonly Gyroscope s_Gyro = new Gyroscope();

        public static Vector3 acceleration { get { return Vector3.zero; } }
        public static Gyroscope gyro { get { return s_Gyro; } }
    }

    public static class SystemInfo
    {
        private static readonly string s_DeviceUniqueIdentifier = Guid.NewGuid().ToString("N");

        public static string deviceModel { get { return "Headless"; } }
        public static string deviceUniqueIdentifier { get { return s_DeviceUniqueIdentifier; } }
        public static string operatingSystem { get { return "Headless"; } }
    }
}
