// Stand-in for the Unity engine: Keyframe (one key of an AnimationCurve: time, value, tangents).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        private float _time;
        private float _value;
        private float _inTangent;
        private float _outTangent;

        /// <summary>
        /// These constructors and the tangent properties are internal here, but public in Unity.
        /// </summary>
        internal Keyframe(float time, float value)
        {
            _time = time; _value = value; _inTangent = 0f; _outTangent = 0f;
        }
        internal Keyframe(float time, float value, float inTangent, float outTangent)
        {
            _time = time; _value = value; _inTangent = inTangent; _outTangent = outTangent;
        }

        public float time { get { return _time; } set { _time = value; } }
        public float value { get { return _value; } set { _value = value; } }
        internal float inTangent { get { return _inTangent; } set { _inTangent = value; } }
        internal float outTangent { get { return _outTangent; } set { _outTangent = value; } }
    }
}
