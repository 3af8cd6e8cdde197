/*
 * Rocks its object back and forth about one axis, up to degrees either side of the rotation it had
 * when enabled, and restores that rotation on disable.
 */
using UnityEngine;

namespace MELROREN.Effects {
    public class WiggleElement : MonoBehaviour {

        public float degrees = 30;
        public float speed   = 1;

        public AnimationCurve curve;

        [SerializeField]
        Vector3 axis = Vector3.forward;

        Vector3 _originalRotation;
        Vector3 _leftBound;
        Vector3 _rightBound;
        
        float _timeOffset;

        void OnEnable () {
            _originalRotation = gameObject.transform.localEulerAngles;
            _leftBound = _originalRotation + axis * degrees;
            _rightBound = _originalRotation - axis * degrees;
            _timeOffset = Random.Range(0.0f, 1.0f);
        }

        void OnDisable() {
            transform.localEulerAngles = _originalRotation;
        }

        void Update () {
            // A curve value of 0 gives +degrees, 1 gives -degrees and 0.5 the original angle. The
            // random offset from OnEnable keeps several wigglers out of step.
            transform.localEulerAngles = Vector3.Lerp(_leftBound, _rightBound, curve.Evaluate(Time.time * speed + _timeOffset));
        }
    }
}
