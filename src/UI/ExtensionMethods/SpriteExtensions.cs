using UnityEngine;

namespace MELROREN.UI.ExtensionMethods
{
	/// <summary>
	/// Extracted from the sprite utility
	/// Sprite extension methods.
	/// </summary>
	public static class SpriteExtensions
	{
		/// <summary>
		/// The points per inch count is a fixed 72, the typographic point.
		/// </summary>
		public const float PointsPerInch = 72f;

		/// <summary>
		/// Gets the size of the sprite in points.
		/// </summary>
		/// <returns>The size in points.</returns>
		/// <param name="sprite">A sprite.</param>
		public static Vector2 GetSizeInPoints(this Sprite sprite)
		{
			Bounds spriteBounds = sprite.bounds;
			// Sprite bounds are in world units, and each unit is treated as one inch, so a bounds
			// width of 2 gives 144 points.
			return new Vector2(spriteBounds.size.x * PointsPerInch, spriteBounds.size.y * PointsPerInch);
		}
	}
}
