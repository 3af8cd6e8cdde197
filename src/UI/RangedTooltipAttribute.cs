using UnityEngine;

namespace MELROREN.UI
{
	/// <summary>
	/// A tooltip for a number field that the inspector also limits to a range.
	/// </summary>
	public sealed class RangedTooltipAttribute : PropertyAttribute
	{
		public readonly string Tooltip;
		public readonly float Min;
		public readonly float Max;

		public RangedTooltipAttribute(string tooltip, float min, float max)
		{
			Tooltip = tooltip;
			Min = min;
			Max = max;
		}
	}
}
