/*
 * Colours the image-fill progress bar after the base class sets the fill: one colour when exactly
 * full, another otherwise.
 */
using UnityEngine;

namespace MELROREN.UI
{
	public class ProgressBarImageFillWithColor : ProgressBarImageFill
	{
		[SerializeField]
		private Color normalColor;

		[SerializeField]
		private Color colorWhenFull;

		protected override void UpdateView()
		{
			base.UpdateView();

			if (FillImage == null)
				return;

			// The Progress setter clamps values, so anything at 1 or above counts as full.
			if (Progress == 1f)
			{
				FillImage.color = colorWhenFull;
			}
			else
			{
				FillImage.color = normalColor;
			}
		}
	}
}
