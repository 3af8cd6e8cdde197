// Stand-in for the Unity engine: UI ScrollRect (moves its content to the normalized positions set; nothing drags it; draws nothing).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        // Positions set while the content is missing or fits the view, where there is nothing to scroll.
        private Vector2 _heldPosition;

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        private RectTransform viewRect
        {
            get { return viewport != null ? viewport : (RectTransform)transform; }
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set
            {
                Vector2 before = normalizedPosition;
                SetNormalized(value.x, 0);
                SetNormalized(value.y, 1);
                Changed(before);
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return GetNormalized(0); }
            set { SetNormalizedPosition(value, 0); }
        }

        public float verticalNormalizedPosition
        {
            get { return GetNormalized(1); }
            set { SetNormalizedPosition(value, 1); }
        }

        // Nothing moves the content but the positions set, so there is no movement to stop.
        public void StopMovement()
        {
        }

        private void SetNormalizedPosition(float value, int axis)
        {
            Vector2 before = normalizedPosition;
            SetNormalized(value, axis);
            Changed(before);
        }

        private Vector2 ContentParentDelta(Vector3 worldDelta)
        {
            Transform parent = content.parent;
            return parent == null ? (Vector2)worldDelta : (Vector2)parent.InverseTransformVector(worldDelta);
        }

        private float GetNormalized(int axis)
        {
            float contentMin, contentSize, viewMin, viewSize;
            if (Bounds(axis, out contentMin, out contentSize, out viewMin, out viewSize))
                return (viewMin - contentMin) / (contentSize - viewSize);
            // When nothing scrolls, this stub returns the value last set on that axis. Unity's
            // ScrollRect instead returns 0 or 1 by where the view's edge lies against the
            // content's.
            return _heldPosition[axis];
        }

        private void SetNormalized(float value, int axis)
        {
            _heldPosition[axis] = value;
            float contentMin, contentSize, viewMin, viewSize;
            if (!Bounds(axis, out contentMin, out contentSize, out viewMin, out viewSize))
                return;
            float offset = viewMin - value * (contentSize - viewSize) - contentMin;
            Vector2 viewDelta = Vector2.zero;
            viewDelta[axis] = offset;
            Vector2 position = content.anchoredPosition;
            position += ContentParentDelta(viewRect.TransformVector(viewDelta));
            content.anchoredPosition = position;
        }

        private void Changed(Vector2 before)
        {
            Vector2 after = normalizedPosition;
            // Listeners run at once inside the setter. Unity's ScrollRect raises onValueChanged
            // later, in its LateUpdate, when it sees the position or bounds change.
            if (!after.Equals(before))
                onValueChanged.Invoke(after);
        }

        // The content's extent along an axis in the view's space; false when there is nothing to scroll.
        private bool Bounds(int axis, out float contentMin, out float contentSize, out float viewMin, out float viewSize)
        {
            contentMin = contentSize = viewMin = viewSize = 0;
            if (content == null)
                return false;
            RectTransform view = viewRect;
            Rect viewBounds = view.rect;
            viewMin = viewBounds.min[axis];
            viewSize = viewBounds.size[axis];
            Vector3[] corners = new Vector3[4];
            content.GetWorldCorners(corners);
            float min = float.MaxValue, max = float.MinValue;
            foreach (Vector3 corner in corners)
            {
                Vector2 local = view.InverseTransformPoint(corner);
                min = Mathf.Min(min, local[axis]);
                max = Mathf.Max(max, local[axis]);
            }
            contentMin = min;
            contentSize = max - min;
            return contentSize - viewSize > 0.001f;
        }
    }
}
