/*
 * DistributeLayoutGroup
 * 
 * Layout group based on the implementation of the vertical layout group
 * 
 * Distributes the children equally on the available space (Vertical) or from left to 
 * right one by one according to their minimum size (Horizontnal).
 */
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
    /// <summary>
    /// Layout group that distributes it's children equally along one of its axis.
    /// Horizontal: Used for normal Layout Group
    /// Vertical: Used for name tags - dropdown list
    /// </summary>

    public class DistributeLayoutGroup : LayoutGroup
    {
        /// <summary>
        /// Picks the axis along which children are spread; on the other axis each child is only
        /// sized and aligned.
        /// </summary>
        public enum Orientation
        {
            Horizontal,
            Vertical
        }

        /// <summary>
        /// Axis indices as used for rect size, padding and LayoutUtility lookups.
        /// </summary>
        private const int XAxis = 0;
        private const int YAxis = 1;
        [SerializeField] protected Orientation m_Orientation; 
		/// <summary>
		/// Share of free space given to each gap between children, relative to the single share
		/// before the first and after the last child; 1 makes all gaps equal.
		/// </summary>
		[SerializeField] protected float m_BetweenWeight = 1f;

        public Orientation orientation { get { return m_Orientation; } set { SetProperty(ref m_Orientation, value); } }
		public float betweenWeight { get { return m_BetweenWeight; } set { SetProperty(ref m_BetweenWeight, value); } }

        public override void CalculateLayoutInputHorizontal()
        {
            // The base call collects rectChildren, so the later calculation and set passes all
            // read the list gathered here.
            base.CalculateLayoutInputHorizontal();
			CalcAlongAxis(XAxis, orientation);
        }

        public override void CalculateLayoutInputVertical()
        {
            CalcAlongAxis(YAxis, orientation);
        }

        public override void SetLayoutHorizontal()
        {

			SetChildrenAlongAxis(XAxis, orientation);
        }

        public override void SetLayoutVertical()
        {

			SetChildrenAlongAxis(YAxis, orientation);
        }

		/// <summary>
		/// Along the distribution axis child sizes are summed on top of padding; across it the
		/// largest child plus padding wins. Example: min sizes 10 and 20 with padding 4 give 34
		/// along the axis and 24 across it.
		/// </summary>
		protected void CalcAlongAxis(int axis, Orientation orientation)
        {
			bool isVertical = orientation == Orientation.Vertical;
            float combinedPadding = (axis == XAxis ? padding.horizontal : padding.vertical);
			float cumMinSize = combinedPadding;
			float cumPreferredSize = combinedPadding;
            float totalFlexibleSize = 0;
            // True when this axis is the cross axis: Y for Horizontal orientation, X for Vertical.
            bool alongOtherAxis = (isVertical ^ (axis == YAxis));
            for (int i = 0; i < rectChildren.Count; i++)
            {
                RectTransform child = rectChildren[i];

                float minSize = LayoutUtility.GetMinSize(child, axis);
				float preferredSize = LayoutUtility.GetPreferredSize(child, axis);
                float flexibleSize = LayoutUtility.GetFlexibleSize(child, axis);

                if (alongOtherAxis)
                {
					cumMinSize = Mathf.Max(minSize + combinedPadding, cumMinSize);
					cumPreferredSize = Mathf.Max(preferredSize + combinedPadding, cumPreferredSize);
                    totalFlexibleSize = Mathf.Max(flexibleSize, totalFlexibleSize);
                }
                else
                {
                    cumMinSize += minSize;
					cumPreferredSize += preferredSize;
                    totalFlexibleSize += flexibleSize;
                }
            }

			// Keeps the preferred size from dropping below the minimum.
			cumPreferredSize = Mathf.Max(cumMinSize, cumPreferredSize);
			SetLayoutInputForAxis(cumMinSize, cumPreferredSize, totalFlexibleSize, axis);
        }

		protected void SetChildrenAlongAxis(int axis, Orientation orientation)
        {
            bool isVertical = orientation == Orientation.Vertical;
            float size = rectTransform.rect.size[axis];
            bool alongOtherAxis = (isVertical ^ (axis == YAxis));
            if (alongOtherAxis)
            {
                float innerSize = size - (axis == XAxis ? padding.horizontal : padding.vertical);
                for (int i = 0; i < rectChildren.Count; i++)
                {
                    RectTransform child = rectChildren[i];
                    float minSize = LayoutUtility.GetMinSize(child, axis);
                    float preferredSize = LayoutUtility.GetPreferredSize(child, axis);
                    float flexibleSize = LayoutUtility.GetFlexibleSize(child, axis);
                    // Flexible children may fill the whole rect; others grow to at most their
                    // preferred size, but never below their minimum.
                    float requiredSpace = Mathf.Clamp(innerSize, minSize, flexibleSize > 0 ? size : preferredSize);
					float startOffset = GetStartOffset(axis, requiredSpace);
                    SetChildAlongAxis(child, axis, startOffset, requiredSpace);
                }
            }
            else
            {
				float pos = (axis == XAxis ? padding.left : padding.top);
				// The total preferred size includes padding, so a negative value means the
				// children overflow.
				float freeSpace = size - GetTotalPreferredSize(axis);
				int totalWidthCount = rectChildren.Count;
				// With spare room there are gaps before, between and after the children; on
				// overflow only the gaps between children take the negative space, so they overlap
				// evenly. Example: 3 children and freeSpace -30 give 2 gaps of -15.
				int gapCount = (freeSpace > 0f) ? totalWidthCount + 1 : totalWidthCount - 1;

				// One child with no spare room gives 0 gaps, so the division is skipped.
				float distribution = gapCount == 0 ? 0f : freeSpace / gapCount;

				if (freeSpace > 0f)
				{
					// Example: 3 children, freeSpace 60, weight 1 give totalWeight 4, so 15
					// before, 15 between each pair and 15 after; weight 2 gives 10, 20, 20, 10.
					float totalWeight = 2f + ((rectChildren.Count - 1) * betweenWeight);
					distribution = freeSpace / totalWeight * betweenWeight;
					pos += freeSpace / totalWeight;
				}

				for (int i = 0; i < totalWidthCount; i++)
				{
					RectTransform child = rectChildren [i];
					// Children are always placed at their preferred size here; flexible sizes are
					// not applied on this axis.
					float childWidth = LayoutUtility.GetPreferredSize (child, axis);
					SetChildAlongAxis (child, axis, pos, childWidth);
					pos += childWidth + distribution;
				}
            }
        }

    }
}
