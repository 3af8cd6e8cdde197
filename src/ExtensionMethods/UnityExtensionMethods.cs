using UnityEngine;

namespace MELROREN.ExtensionMethods
{
    /// <summary>
    /// Helpers for transforms, rects, animators and layers.
    /// </summary>
    public static class UnityExtensionMethods
    {
        /// <summary>
        /// Destroys every child object. Destroy takes effect at the end of the frame, so the
        /// children are still counted until then.
        /// </summary>
        public static void DestroyChildren(this Transform transform)
        {
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                Object.Destroy(transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// The axis-aligned world-space rect around the transform's four corners.
        /// </summary>
        public static Rect GetWorldRect(this RectTransform rectTransform)
        {
            var corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);
            float xMin = corners[0].x, xMax = corners[0].x, yMin = corners[0].y, yMax = corners[0].y;
            for (int i = 1; i < corners.Length; i++)
            {
                xMin = Mathf.Min(xMin, corners[i].x);
                xMax = Mathf.Max(xMax, corners[i].x);
                yMin = Mathf.Min(yMin, corners[i].y);
                yMax = Mathf.Max(yMax, corners[i].y);
            }
            return Rect.MinMaxRect(xMin, yMin, xMax, yMax);
        }

        /// <summary>
        /// Moves the transform the least distance that puts its world rect inside the bounds'
        /// world rect. On an axis where it is larger than the bounds, it is centred on them instead.
        /// </summary>
        public static void ClampRectTransform(this RectTransform rectTransform, RectTransform bounds)
        {
            var rect = rectTransform.GetWorldRect();
            var limits = bounds.GetWorldRect();
            var offset = new Vector3(
                ClampOffset(rect.xMin, rect.xMax, limits.xMin, limits.xMax),
                ClampOffset(rect.yMin, rect.yMax, limits.yMin, limits.yMax),
                0f);
            rectTransform.position += offset;
        }

        /// <summary>
        /// The factor by which rect must be scaled to fit inside target on both axes, keeping its
        /// aspect: above 1 when rect is smaller than target.
        /// </summary>
        public static float ScaleToFit(this Rect rect, Rect target)
        {
            return Mathf.Min(target.width / rect.width, target.height / rect.height);
        }

        /// <summary>
        /// Whether the layer's current state has the short name hash and has played at least
        /// normalizedTimeThreshold of its length (1 = played once through).
        /// </summary>
        public static bool IsInState(this Animator animator, int shortNameHash, float normalizedTimeThreshold = 0f, int layerIndex = 0)
        {
            var state = animator.GetCurrentAnimatorStateInfo(layerIndex);
            return state.shortNameHash == shortNameHash && state.normalizedTime >= normalizedTimeThreshold;
        }

        public static void SetLayer(this GameObject gameObject, int layer, bool recursive = false)
        {
            gameObject.layer = layer;
            if (!recursive)
                return;

            foreach (Transform child in gameObject.transform)
            {
                child.gameObject.SetLayer(layer, true);
            }
        }

        private static float ClampOffset(float min, float max, float limitMin, float limitMax)
        {
            if (max - min > limitMax - limitMin)
                return (limitMin + limitMax) / 2f - (min + max) / 2f;
            if (min < limitMin)
                return limitMin - min;
            if (max > limitMax)
                return limitMax - max;
            return 0f;
        }
    }
}
