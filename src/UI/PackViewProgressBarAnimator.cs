/*
 * Counts a progress bar up from a start value toward a target, measured against a maximum.
 * SetProgress resets the range, and then Update advances a 0–1 progress each frame and turns it
 * into an integer count. On each change of the count, Update rewrites the label and fires the
 * animator's pling trigger. At or past the maximum, the bar shows the full colour, the full icon
 * and the highlight.
 */
using UnityEngine;
using UnityEngine.UI;
using MELROREN.Effects;
using IXBERO.Localization;

namespace MELROREN.UI
{
	public class PackViewProgressBarAnimator : MonoBehaviour
	{
		private const string _cardCollectPlingTrigger = "pling";

		[SerializeField] 
		private ProgressBar progressBar;

		[SerializeField] 
		private PeriodicHighlight barHighlight;

		[SerializeField] 
		private Image fillImage;

		[SerializeField] 
		private Image iconImage;

		[Space(8)]
		
		[SerializeField] 
		private Color fillColor;

		[SerializeField] 
		private Color fullFillColor;

		[SerializeField]
		private Sprite icon;

		[SerializeField]
		private Sprite fullIcon;

		[SerializeField] 
		private float speed;

		[Tooltip("The time it takes for the remaining cards to be added when the progress bar is full.")]
		[SerializeField] 
		private float beyondFullDuration;

		[SerializeField] 
		private Animator animator;

		private bool _beyondFullCalculated;

		private int _max = 1;

		private int _current;

		private int _toCurrent;

		private int _fromCurrent;

		private float _progress;

		private float _speed;

		private bool _showMaxInText = true;

		protected void Update()
		{
			// This runs once per SetProgress and stretches the remaining progress over
			// beyondFullDuration seconds; for example, at progress 0.6 with 2 seconds the speed
			// becomes 0.2 per second.
			if (_current >= _max && !_beyondFullCalculated)
			{
				_speed = (1f - _progress)/beyondFullDuration;
				_beyondFullCalculated = true;
			}

			_progress += _speed*Time.deltaTime;
			_progress = Mathf.Clamp01(_progress);

			float exactCurrent = _fromCurrent + _progress*(_toCurrent - _fromCurrent);

			// The cast truncates, so progress 0.5 from 2 to 8 gives exactly 5, while 4.9 would
			// still show 4.
			int newCurrent = (int) exactCurrent;

			if (newCurrent != _current)
			{
				_current = newCurrent;

				SetProgressText();

				animator.SetTrigger(_cardCollectPlingTrigger);
			}

			progressBar.Progress = Mathf.Clamp01((float) _current/_max);

			if (_current >= _max)
			{
				fillImage.color = fullFillColor;

				iconImage.sprite = fullIcon;

				if (!barHighlight.enabled)
				{
					barHighlight.enabled = true;
				}
			}
			else
			{
				fillImage.color = fillColor;

				iconImage.sprite = icon;

				if (barHighlight.enabled)
				{
					barHighlight.enabled = false;
				}
			}
		}

		public void SetProgress(int from, int to, int max, bool showMaxInText)
		{
			if (max <= 0)
			{
				Debug.LogWarningFormat("Setting invalid maximum progress {0}", max);

				// Falls back to the target when it is positive, otherwise 1, so the division by
				// _max in Update stays nonzero.
				max = to > 0 ? to : 1;
			}

			_fromCurrent = from;

			_toCurrent = to;

			_current = from;

			_max = max;

			_progress = 0;

			// Scaled so the bar fills about speed of its length per second: with speed 0.5, max 10
			// and a range of 0 to 5, progress gains 1 per second, which is five counts or half the
			// bar.
			_speed = (speed*_max)/(_toCurrent - _fromCurrent);

			_beyondFullCalculated = false;

			_showMaxInText = showMaxInText;

			progressBar.SetProgress(from, max);
			
			// Update sets the text again each time the count changes.
			SetProgressText();
		}

		private void SetProgressText()
		{
			if (_showMaxInText)
			{
				progressBar.SetText(Localization.Format(Localization.Key("progress"), Localization.Integer(_current), Localization.Integer(_max)));
			}
			else
			{
				progressBar.SetText(Localization.Integer(_current));
			}
		}
	}
}
