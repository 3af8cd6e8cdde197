// Stand-in for the Unity engine: Vector4 (a value the game passes to a material).
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Vector4
    {
        private readonly float _x;
        private readonly float _y;
        private readonly float _z;
        private readonly float _w;

        public Vector4(float x, float y, float z, float w) { _x = x; _y = y; _z = z; _w = w; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2}, {3:F2})", _x, _y, _z, _w);
        }
    }
}
