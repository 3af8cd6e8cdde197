using System;
using IXBERO.Localization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELROREN.UI
{
	/// <summary>
	/// Resizes a stretched, left-pivoted fill child to show progress, with padding in pixels kept
	/// at both ends.
	/// </summary>
	[ExecuteInEditMode]
	[RequireComponent(typeof (RectTransform))]
	public class ProgressBar : UIBehaviour
	{
		[Serializable]
		/// <summary>
		/// Padding struct.
		/// </summary>
		public class Padding
		{
			public float start;
			public float end;

			public float Total
			{
				get { return start + end; }
			}
		}

		[SerializeField] private Text text;

		[SerializeField] private RectTransform fill;

		[SerializeField] private Padding padding;

		[Space(8f)] [Range(0f, 1f)] [SerializeField] private float progress;

		public float Progress
		{
			get { return progress; }
			set
			{
				progress = value;
				UpdateFill();
			}
		}

		private RectTransform _fill;
		private RectTransform _rectTransform;
		private DrivenRectTransformTracker _drivenTracker;

		protected override void OnEnable()
		{
			base.OnEnable();
			UpdateFill();
		}

		public void SetProgress(int current, int max)
		{
			// A zero or negative max would divide by zero. It falls back to current, or to 1, so
			// the bar shows full or empty.
			if (max <= 0)
			{
				Debug.LogWarningFormat("Setting invalid maximum progress {0}", max);
				max = current > 0 ? current : 1;
			}

			SetText("progress".Key().Format(current.Integer(), max.Integer()));
			Progress = Mathf.Clamp01((float) current / max);
		}

		public void SetText(Localization.RawString text)
		{
			if (this.text != null)
			{
				this.text.SetOriginalText(text, true, true);
			}
		}

		private void UpdateFill()
		{
			// Check whether we have a different fill reference.
			if (_fill != fill)
			{
				_fill = fill;

				UpdateAnchors();
				UpdatePivot();
				UpdateDrivenProperties();
			}

			// Ensure that we have a reference. This is the case
			// when the fill was not previously set. However the previous
			// call to the UpdateAnchors might have set the fill.
			if (_fill == null)
			{
				return;
			}

			// Ensure that we have a rect.
			if (_rectTransform == null)
			{
				_rectTransform = transform as RectTransform;
			}

			// Normalize the padding
			float paddingStartProgressNormalized = padding.start / _rectTransform.rect.width;
			float paddingEndProgressNormalized = padding.end / _rectTransform.rect.width;

			// Maps progress into the unpadded span, e.g. width 200 with padding 10 and 10 turns
			// 0.5 into 0.05 + 0.5 × 0.9 = 0.5.
			float progress = Progress*(1 - (paddingStartProgressNormalized + paddingEndProgressNormalized)) + paddingStartProgressNormalized;

			// The fill stretches to the full width, so a negative sizeDelta trims it from the
			// right. Progress 1 gives 0, the full width.
			float progressFromRight = -(1 - progress);
			_fill.sizeDelta = new Vector2(_rectTransform.rect.width*progressFromRight, 0);
		}

		private void UpdateAnchors()
		{
			// Check whether we have a different fill reference.
			if (_fill != fill)
			{
				_fill = fill;
				UpdateDrivenProperties();
			}

			// Ensure that we have a reference.
			if (_fill == null)
			{
				return;
			}

			// In this case we want to stretch the anchor.
			_fill.anchorMin = Vector2.zero;
			_fill.anchorMax = Vector2.one;
			_fill.anchoredPosition = Vector2.zero;
		}

		private void UpdatePivot()
		{
			// Check whether we have a different fill reference.
			if (_fill != fill)
			{
				_fill = fill;
				UpdateDrivenProperties();
			}

			// Ensure that we have a reference.
			if (_fill == null)
			{
				return;
			}

			// Set the pivot to stub at the left.
			_fill.pivot = new Vector2(0, 0.5f);
		}

		/// <summary>
		/// Marks the fill's anchors, position, pivot and size as driven by this component, so edits
		/// made to them in the Inspector are overwritten.
		/// </summary>
		private void UpdateDrivenProperties()
		{
			// Clears the tracker so we don't have previous tracked
			// references.
			_drivenTracker.Clear();

			// Check whether we have a reference.
			if (_fill != null)
			{
				_drivenTracker.Add(this, _fill, DrivenTransformProperties.Anchors |
				                                DrivenTransformProperties.AnchoredPosition |
				                                DrivenTransformProperties.Pivot |
				                                DrivenTransformProperties.SizeDelta);
			}
		}
	}
}
