/*
 * Moves its object in world space from one point to another over a set time, one Update step at a
 * time. Move stores both endpoints and a rate per second. Update advances a 0-to-1 parameter by
 * that rate and lerps the position. On arrival it snaps to the end, stops and raises
 * OnMoveCompletionEvent.
 */
using UnityEngine;

namespace MELROREN.Effects {
    public class MoveOverTime : MonoBehaviour {
        public delegate void MoveCompletionHandler(Vector3 from, Vector3 to, MoveOverTime movedObject);

        public enum MovementType {
            TargetPosition,
            TargetObject
        }

        [SerializeField]
        MovementType movementType;

        [Range(0, 100)]
        [SerializeField]
        float defaultDuration = 1;

        [SerializeField]
        Vector3 defaultTarget = Vector3.zero;

        [SerializeField]
        GameObject defaultTargetObject;

        bool _isMoving;
        float _tPerSec;
        float _t;
        Vector3 _start;
        Vector3 _end;

		public event MoveCompletionHandler OnMoveCompletionEvent;

        protected void Update() {
            if (_isMoving) {
                _t += Time.deltaTime * _tPerSec;
                if (_t >= 1f) {
                    //Done, we arrived
                    _t = 1;
                    // Stopping before raising the event lets a handler call Move again to chain a
                    // further move.
                    _isMoving = false;
                    transform.position = _end;
                    if (OnMoveCompletionEvent != null) {
                        OnMoveCompletionEvent(_start, _end, this);
                    }
                } else {
                    //Calculate
                    transform.position = Vector3.Lerp(_start, _end, _t);
                }
            }
        }

        /// <summary>
        /// If the script is attached to a game object, this callback draws a sphere on the target position.
        /// </summary>
        protected void OnDrawGizmosSelected() {
            // Draws at defaultTarget as a world position with radius 10, whichever movementType is
            // set.
            Gizmos.DrawSphere(defaultTarget, 10);
        }

        public void Move(Vector3 to, float duration = -1) {
            Move(transform.position, to, duration);
        }

        public void Move(Vector3 from, Vector3 to, float duration = -1) {
            // A negative duration, which is the default, falls back to defaultDuration.
            if (duration < 0) {
                duration = defaultDuration;
            }
            _start = from;
            _end = to;
            // Example: a duration of 0.5 gives 2 per second, so _t reaches 1 after half a second.
            // A duration of 0 gives infinity, and the move ends on the next Update.
            _tPerSec = 1f / duration;
            _t = 0f;
            _isMoving = true;
        }

        public void MoveToDefaultTarget(float duration = -1) {
            if (movementType == MovementType.TargetPosition) {
                Move(defaultTarget, duration);
            } else if (movementType == MovementType.TargetObject) {
                // The object's position is read once, when this is called, so later moves of that
                // object are not followed.
                Move(defaultTargetObject.transform.position, duration);
            }
        }
    }
}
