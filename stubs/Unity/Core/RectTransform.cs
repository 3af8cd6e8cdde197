// Stand-in for the Unity engine: RectTransform (anchors, pivot and size give its rect).
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 sizeDelta { get; set; } = new Vector2(100.0f, 100.0f);

        /// <summary>
        /// In this stub anchoredPosition is just localPosition's x and y. In Unity it is measured
        /// from the anchor reference point, so it differs from localPosition unless the anchors sit
        /// at the parent's pivot.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Rect rect
        {
            get
            {
                Vector2 size = AnchorSpan() + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 span = AnchorSpan();
            Vector2 delta = sizeDelta;
            if (axis == Axis.Horizontal)
                delta.x = size - span.x;
            else
                delta.y = size - span.y;
            sizeDelta = delta;
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0.0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0.0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0.0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0.0f));
        }

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            RectTransform rt = other as RectTransform;
            if (rt == null)
                return;
            anchorMin = rt.anchorMin;
            anchorMax = rt.anchorMax;
            pivot = rt.pivot;
            sizeDelta = rt.sizeDelta;
        }

        private Vector2 AnchorSpan()
        {
            RectTransform parentRect = parent as RectTransform;
            if (parentRect == null)
                return Vector2.zero;
            Vector2 parentSize = parentRect.rect.size;
            return new Vector2(parentSize.x * (anchorMax.x - anchorMin.x), parentSize.y * (anchorMax.y - anchorMin.y));
        }
    }
}
