using System;
using Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace MELROREN.UI
{
	/// <summary>
	/// Drives a Filled Image's fillAmount, with normalized padding that applies only to partial
	/// progress.
	/// </summary>
	public class ProgressBarImageFill : UIBehaviour
	{
		[Serializable]
		/// <summary>
		/// Holds start and end of the padding.
		/// The values are normalized and should be between 0 and 1;
		/// </summary>
		public class Padding
		{
			public float Start;

			public float End;
		}

		/// <summary>
		/// The image
		/// </summary>
		[SerializeField]
		private Image fillImage;

		[Range(0f, 1f)]
		[SerializeField]
		private float progress;

		[Space(8f)]
		// Holds padding values.
		[SerializeField]
		private Padding progressPadding;

		public float Progress
		{
			get { return progress; }
			set
			{
				progress = Mathf.Clamp01(value);
				UpdateView();
			}
		}

		protected Image FillImage
		{
			get { return fillImage; }
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			UpdateView();
		}

		protected override void OnDisable()
		{
			base.OnDisable();
		}

		protected virtual void UpdateView()
		{
			// Check whether we have the fill.
			if (fillImage == null)
			{
				return;
			}

			// First warn.
			WarnIfNecessary();

			// Exactly 0 and exactly 1 skip the padding, so an empty bar shows nothing and a full
			// bar fills completely.
			if (progress == 1)
			{
				fillImage.fillAmount = 1;
			}
			else if (progress == 0)
			{
				fillImage.fillAmount = 0;
			}
			else
			{
				// Partial progress is mapped into [Start, 1 - End], e.g. Start 0.1, End 0.1 and
				// progress 0.5 give 0.5.
				float progressWithoutEnd = 1f - progressPadding.End;
				fillImage.fillAmount = progressPadding.Start + progress*(progressWithoutEnd - progressPadding.Start);
			}
		}

		/// <summary>
		/// Warns the developers if the type of the image is not Filled.
		/// </summary>
		private void WarnIfNecessary()
		{
			// Check whether we have the fill.
			if (fillImage == null)
			{
				return;
			}

			if (fillImage.type != Image.Type.Filled)
			{
				Debug.LogWarningFormat("The type of fill image is {0}. It should be {1} for the progress bar to work.", fillImage.type, Image.Type.Filled);
			}
		}
	}
}
