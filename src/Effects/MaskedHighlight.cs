using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace MELROREN.Effects {
    // Moves a rectangle across a mask from start to end position, pauses and starts over,
    // in contrast to Periodic Highlight's animation we don't do any fading out here
    // NOTE: This is NOT a graphic, it passes the mask's rect and texture to the
    // material of the given graphic
    public class MaskedHighlight : UIBehaviour {
        [SerializeField]
        Texture2D mask;

        [SerializeField]
        Material material;

        [SerializeField]
        Graphic graphic;

        [SerializeField]
        RectTransform toMask;
        
        [SerializeField, Space]
        float highlightSpeed;

        [SerializeField]
        float pauseDurationSeconds;

        [SerializeField]
        Vector2 startPos;

        [SerializeField]
        Vector2 endPos;

        bool _pausing;
        float _animationF;
        float _pauseStartTime;
        Material _material;

        // The mask's rect (rect offset by its local position), the material is only
        // updated when this changes
        Rect _viewSpaceRect;

        /// <summary>
        /// The material is copied once so each instance gets its own mask properties, and the copy
        /// is kept across disable/enable so it is not recreated.
        /// </summary>
        protected override void OnEnable() {
            base.OnEnable();

            if (_material == null) {
                _material = new Material(material);
                graphic.material = _material;
            }
            SetMaterialProperties();
        }

        protected override void OnDestroy() {
            base.OnDestroy();
            Destroy(_material);
        }

        // Debug pin like in Unity's Light component, visually represents a position
        protected void OnDrawGizmosSelected() {
            Vector3 s = transform.parent != null ?
                transform.parent.TransformPoint(startPos) : (Vector3)startPos;

            Vector3 e = transform.parent != null ?
                transform.parent.TransformPoint(endPos) : (Vector3)endPos;

            Gizmos.color = Color.green;
            Vector3 scale = transform.lossyScale;
            float size = Mathf.Min(scale.x, scale.y, scale.z);
            Gizmos.DrawSphere(s, 10f * size);

            Gizmos.color = Color.red;
            Gizmos.DrawSphere(e, 10f * size);
        }

        protected void Update() {
            if (_pausing) {
                if (Time.time >= (_pauseStartTime + pauseDurationSeconds)) {
                    StartAnimating();
                }
            } else {
                // _animationF is not clamped, so on the last frame Lerp receives a value past 1;
                // Vector3.Lerp clamps it, so the rectangle stops exactly at endPos.
                _animationF += (Time.deltaTime * highlightSpeed);
                transform.localPosition = Vector3.Lerp(startPos, endPos, _animationF);

                // At highlightSpeed 0.5 the sweep takes 2 seconds, then waits pauseDurationSeconds
                // before jumping back to startPos.
                if (_animationF >= 1f) {
                    StartPausing();
                }
            }

            // This runs every frame because toMask may move or resize. The check inside means the
            // material is only written when the rect changes.
            SetMaterialProperties();
        }

        void SetMaterialProperties() {
            Rect maskRect = new Rect();
            // The rect is shifted by toMask's local position, so it is in the parent's space. For
            // example, a rect from (-50,-50) to (50,50) at local position (200,0) becomes
            // (150,-50) to (250,50).
            maskRect.min = toMask.rect.min + (Vector2)toMask.localPosition;
            maskRect.max = toMask.rect.max + (Vector2)toMask.localPosition;

            // Rect starts as all zeros, so a mask whose shifted rect is exactly zero never sends
            // its texture on the first call.
            if (maskRect != _viewSpaceRect) {
                _viewSpaceRect = maskRect;
                _material.SetVector("_MaskRect", new Vector4(maskRect.x, maskRect.y,
                                                                maskRect.width, maskRect.height));
                _material.SetTexture("_Mask", mask);
            }
        }

        void StartPausing() {
            _pausing = true;
            _pauseStartTime = Time.time;
        }

        void StartAnimating() {
            _pausing = false;
            _animationF = 0f;
        }
    }
}
