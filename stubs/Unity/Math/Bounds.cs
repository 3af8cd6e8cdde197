// Stand-in for the Unity engine: Bounds (3D axis-aligned box value type with real arithmetic).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Bounds
    {
        private readonly Vector3 _center;
        private readonly Vector3 _extents;

        internal Bounds(Vector3 center, Vector3 size)
        {
            _center = center;
            _extents = size * 0.5f;
        }

        public Vector3 size { get { return _extents * 2f; } }
        public Vector3 min { get { return _center - _extents; } }
        public Vector3 max { get { return _center + _extents; } }

        public override string ToString()
        {
            return "Center: " + _center + ", Extents: " + _extents;
        }
    }
}
