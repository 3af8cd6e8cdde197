// Stand-in for the Unity engine: UI auto layout as far as the game uses it (LayoutElement, LayoutGroup, LayoutUtility;
// a layout group lays out its children after each frame's updates), RectOffset, DrivenRectTransformTracker.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>Space kept inside a layout group's edges; the stand-in's groups keep none.</summary>
    public class RectOffset
    {
        public int left { get { return 0; } }
        public int top { get { return 0; } }
        public int horizontal { get { return 0; } }
        public int vertical { get { return 0; } }
    }

    [Flags]
    public enum DrivenTransformProperties
    {
        AnchoredPosition = 1, Anchors = 2, SizeDelta = 4, Pivot = 8
    }

    // Only the editor greys out driven properties; in a player this does nothing, as here.
    public struct DrivenRectTransformTracker
    {
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) { }
        public void Clear() { }
    }
}

namespace UnityEngine.UI
{
    /// <summary>The sizes a layout group gives the child that holds it; 0 where not set.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout { get; set; }
        public float minWidth { get; set; }
        public float preferredWidth { get; set; }
        public float preferredHeight { get; set; }
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        private readonly RectOffset _padding = new RectOffset();
        private readonly List<RectTransform> _rectChildren = new List<RectTransform>();
        private Vector2 _totalPreferredSize;

        protected RectOffset padding { get { return _padding; } }
        protected RectTransform rectTransform { get { return transform as RectTransform; } }
        protected List<RectTransform> rectChildren { get { return _rectChildren; } }

        // Collects the active children that take part in the layout.
        public virtual void CalculateLayoutInputHorizontal()
        {
            _rectChildren.Clear();
            for (int i = 0; i < rectTransform.childCount; i++)
            {
                RectTransform rect = rectTransform.GetChild(i) as RectTransform;
                LayoutElement element = rect == null ? null : rect.GetComponent<LayoutElement>();
                if (rect != null && rect.gameObject.activeInHierarchy && (element == null || !element.ignoreLayout))
                    _rectChildren.Add(rect);
            }
        }

        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        protected float GetTotalPreferredSize(int axis) { return _totalPreferredSize[axis]; }

        // Children start at the upper left, inside the padding (the stand-in's groups align nothing else).
        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            return axis == 0 ? padding.left : padding.top;
        }

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            _totalPreferredSize[axis] = totalPreferred;
        }

        // Places the child at pos from the group's upper left along the axis, with the size given.
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect == null)
                return;
            rect.anchorMin = Vector2.up;
            rect.anchorMax = Vector2.up;
            Vector2 sizeDelta = rect.sizeDelta;
            sizeDelta[axis] = size;
            rect.sizeDelta = sizeDelta;
            Vector2 anchoredPosition = rect.anchoredPosition;
            anchoredPosition[axis] = axis == 0 ? pos + size * rect.pivot[axis] : -pos - size * (1f - rect.pivot[axis]);
            rect.anchoredPosition = anchoredPosition;
        }

        protected void SetProperty<T>(ref T currentValue, T newValue)
        {
            currentValue = newValue;
        }

        // Unity lays out a group when it changes; the stand-in does it after every frame's updates.
        private void LateUpdate()
        {
            CalculateLayoutInputHorizontal();
            SetLayoutHorizontal();
            CalculateLayoutInputVertical();
            SetLayoutVertical();
        }
    }

    // The game only holds one to reach its transform; the children are not placed.
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public override void CalculateLayoutInputVertical() { }

        public override void SetLayoutHorizontal() { }

        public override void SetLayoutVertical() { }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    /// <summary>A child's sizes along an axis (0 width, 1 height), from its LayoutElement.</summary>
    public static class LayoutUtility
    {
        public static float GetMinSize(RectTransform rect, int axis)
        {
            LayoutElement element = Element(rect);
            return element != null && axis == 0 ? element.minWidth : 0;
        }

        public static float GetPreferredSize(RectTransform rect, int axis)
        {
            LayoutElement element = Element(rect);
            if (element == null)
                return 0;
            return axis == 0 ? Mathf.Max(element.minWidth, element.preferredWidth) : element.preferredHeight;
        }

        // No element of the stand-in asks for flexible space.
        public static float GetFlexibleSize(RectTransform rect, int axis)
        {
            return 0;
        }

        private static LayoutElement Element(RectTransform rect)
        {
            LayoutElement element = rect == null ? null : rect.GetComponent<LayoutElement>();
            return element != null && element.isActiveAndEnabled ? element : null;
        }
    }
}
