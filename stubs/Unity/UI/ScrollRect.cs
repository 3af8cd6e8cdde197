// Stand-in for the Unity engine: UI ScrollRect (moves its content by drags and normalized positions, with inertia; draws nothing).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private bool m_Inertia = true;
        [SerializeField] private float m_DecelerationRate = 0.135f;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        [NonSerialized] private Vector2 m_Velocity;
        [NonSerialized] private bool m_Dragging;
        // Positions set while the content is missing or fits the view, where Unity has nothing to scroll.
        [NonSerialized] private Vector2 m_HeldPosition;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public bool inertia { get { return m_Inertia; } set { m_Inertia = value; } }
        public float decelerationRate { get { return m_DecelerationRate; } set { m_DecelerationRate = value; } }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

        protected RectTransform viewRect
        {
            get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; }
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

        public virtual void StopMovement()
        {
            m_Velocity = Vector2.zero;
        }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            Vector2 before = normalizedPosition;
            SetNormalized(value, axis);
            Changed(before);
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
                m_Velocity = Vector2.zero;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive())
                return;
            m_Dragging = true;
        }

        // The screen delta is taken through the view's transform, which holds for screen-space overlay canvases.
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null)
                return;
            Vector2 localDelta = viewRect.InverseTransformVector(eventData.delta);
            Vector2 moved = MoveContent(localDelta);
            if (Time.unscaledDeltaTime > 0)
                m_Velocity = Vector2.Lerp(m_Velocity, moved / Time.unscaledDeltaTime, Time.unscaledDeltaTime * 10);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
                m_Dragging = false;
        }

        protected virtual void LateUpdate()
        {
            if (m_Content == null || m_Dragging || m_Velocity == Vector2.zero)
                return;
            float deltaTime = Time.unscaledDeltaTime;
            if (!m_Inertia || deltaTime <= 0)
            {
                m_Velocity = Vector2.zero;
                return;
            }
            Vector2 step = Vector2.zero;
            for (int axis = 0; axis < 2; axis++)
            {
                m_Velocity[axis] *= Mathf.Pow(m_DecelerationRate, deltaTime);
                if (Mathf.Abs(m_Velocity[axis]) < 1)
                    m_Velocity[axis] = 0;
                step[axis] = m_Velocity[axis] * deltaTime;
            }
            Vector2 moved = MoveContent(step);
            for (int axis = 0; axis < 2; axis++)
            {
                if (Mathf.Abs(moved[axis] - step[axis]) > 0.001f)
                    m_Velocity[axis] = 0; // stopped at an edge
            }
        }

        protected override void OnDisable()
        {
            m_Dragging = false;
            m_Velocity = Vector2.zero;
            base.OnDisable();
        }

        // Moves the content by a view-space delta on the enabled axes, kept inside the view; returns the move made.
        private Vector2 MoveContent(Vector2 delta)
        {
            Vector2 before = normalizedPosition;
            Vector2 moved = Vector2.zero;
            for (int axis = 0; axis < 2; axis++)
            {
                float contentMin, contentSize, viewMin, viewSize;
                if (!(axis == 0 ? m_Horizontal : m_Vertical) || !Bounds(axis, out contentMin, out contentSize, out viewMin, out viewSize))
                    continue;
                float hidden = contentSize - viewSize;
                float newMin = Mathf.Clamp(contentMin + delta[axis], viewMin - hidden, viewMin);
                moved[axis] = newMin - contentMin;
            }
            if (moved != Vector2.zero)
            {
                Vector2 position = m_Content.anchoredPosition;
                position += ContentParentDelta(viewRect.TransformVector(moved));
                m_Content.anchoredPosition = position;
            }
            Changed(before);
            return moved;
        }

        private Vector2 ContentParentDelta(Vector3 worldDelta)
        {
            Transform parent = m_Content.parent;
            return parent == null ? (Vector2)worldDelta : (Vector2)parent.InverseTransformVector(worldDelta);
        }

        private float GetNormalized(int axis)
        {
            float contentMin, contentSize, viewMin, viewSize;
            if (Bounds(axis, out contentMin, out contentSize, out viewMin, out viewSize))
                return (viewMin - contentMin) / (contentSize - viewSize);
            return m_HeldPosition[axis];
        }

        private void SetNormalized(float value, int axis)
        {
            m_HeldPosition[axis] = value;
            float contentMin, contentSize, viewMin, viewSize;
            if (!Bounds(axis, out contentMin, out contentSize, out viewMin, out viewSize))
                return;
            float offset = viewMin - value * (contentSize - viewSize) - contentMin;
            Vector2 viewDelta = Vector2.zero;
            viewDelta[axis] = offset;
            Vector2 position = m_Content.anchoredPosition;
            position += ContentParentDelta(viewRect.TransformVector(viewDelta));
            m_Content.anchoredPosition = position;
            m_Velocity[axis] = 0;
        }

        private void Changed(Vector2 before)
        {
            Vector2 after = normalizedPosition;
            if (after != before)
                m_OnValueChanged.Invoke(after);
        }

        // The content's extent along an axis in the view's space; false when there is nothing to scroll.
        private bool Bounds(int axis, out float contentMin, out float contentSize, out float viewMin, out float viewSize)
        {
            contentMin = contentSize = viewMin = viewSize = 0;
            if (m_Content == null)
                return false;
            RectTransform view = viewRect;
            Rect viewBounds = view.rect;
            viewMin = viewBounds.min[axis];
            viewSize = viewBounds.size[axis];
            Vector3[] corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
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
