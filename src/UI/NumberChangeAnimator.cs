/*
 * Shows an amount moving from one number to another. A progress value from 0 to 1 scales a delta
 * that is subtracted from a count-down start and added to a count-up start. Each frame, Update
 * compares progress with the last refreshed value; on a change, it reformats both texts and
 * switches a looping sound on or off. Call SetNumberChange or SetNumber first, then drive Progress
 * directly or with the Animate coroutine.
 */
using System.Collections;
using IXBERO.Localization;
using System;
using UnityEngine;
using MELROREN.Audio;

namespace MELROREN.UI
{
	public class NumberChangeAnimator : MonoBehaviour
	{
		public enum ValueType
		{
			Integer,
			Float,
			TimeSpan
		};

		/// <summary>
		/// Tolerance for treating progress as being at an end and a value as zero.
		/// </summary>
		private const float Epsilon = 0.000001f;

		[SerializeField]
		[RangedTooltip("The count progress: 0 means the count down and count up value are at their start values, 1 means the entire amount is subtracted from the count down value and added to the count up value.", 0f, 1f)]
		private float progress;

		[SerializeField]
		[Tooltip("Whether or not the count down text must be cleared if the respective value is zero.")]
		private bool removeCountDownOnZero = true;

		[SerializeField]
		[Tooltip("The text field where the count down value must be displayed. Set to null to ignore the count down value.")]
		private GameObject countDownField;

		[SerializeField]
		[Tooltip("The text field where the count up value must be displayed. Set to null to ignore the count up value.")]
		private GameObject countUpField;

		[SerializeField]
		[Tooltip("The l10n key used for formatting the count down value. Leave empty to only show the count down value.")]
		[Delayed]
		private string countDownTranslationKey;

		[SerializeField]
		[Tooltip("The l10n key used for formatting the count up value. Leave empty to only show the count up value.")]
		[Delayed]
		private string countUpTranslationKey;

		[SerializeField]
		[Tooltip("Whether or not the count up text must be cleared if the respective value is zero.")]
		private bool removeCountUpOnZero;

		[SerializeField]
		[Tooltip("Whether or not to play a sound")]
		private bool playSound;

		[SerializeField]
		[Tooltip("The sound that will loop while progressing between 0 and 1")]
		private AudioPlayer.Clip clip = AudioPlayer.Clip.NumberChangePling;

		[SerializeField]
		[Tooltip("How to represent the count down and up values.")]
		private ValueType type;

		/// <summary>
		/// Clamped into [0, 1]; texts and sound follow on the next TriggerProgressUpdate, which
		/// Update calls each frame.
		/// </summary>
		public float Progress
		{
			get
			{
				return progress;
			}
			set
			{
				progress = Mathf.Clamp01(value);
			}
		}

		public ValueType Type
		{
			get
			{
				return type;
			}
			set
			{
				if (type != value)
				{
					type = value;

					UpdateTexts();
				}
			}
		}

		/// <summary>
		/// Decimals used for Float formatting, clamped to 0..10; a change reformats the texts at
		/// once.
		/// </summary>
		public int FloatDecimals
		{
			get
			{
				return _floatDecimals;
			}
			set
			{
				if (_floatDecimals != value)
				{
					_floatDecimals = Mathf.Clamp(value, 0, 10);

					UpdateTexts();
				}
			}
		}

		public GameObject CountUpField { get { return countUpField; } }

		public GameObject CountDownField { get { return countDownField; } }

		/// <summary>
		/// The full amount moved between the two values at progress 1.
		/// </summary>
		private float _delta;

		private int _floatDecimals = 2;

		private float _countDownStartValue;

		private float _countUpStartValue;

		/// <summary>
		/// Progress when the texts were last refreshed. NaN compares unequal to every float, so
		/// storing NaN here forces the next refresh.
		/// </summary>
		private float _prevProgress;

		private bool _isPlayingAudio;

		private void Awake()
		{
			_prevProgress = float.NaN;
		}

		private void Update()
		{
			TriggerProgressUpdate();
		}

		private void OnDisable()
		{
			PlayAudio(false);
		}

		private void OnDestroy()
		{
			PlayAudio(false);
		}

		/// <summary>
		/// Counts the amount itself down to zero while adding it to addTo.
		/// </summary>
		public void SetNumberChange(float amount, float addTo)
		{
			SetNumberChange(amount, amount, addTo);
		}

		/// <summary>
		/// Progress restarts at 0, and the texts are refreshed at once to the start values.
		/// </summary>
		public void SetNumberChange(float amount, float subtractFrom, float addTo)
		{
			ResetProgressTo(0f);

			_delta = amount;
			_countDownStartValue = subtractFrom;
			_countUpStartValue = addTo;

			TriggerProgressUpdate();
		}

		/// <summary>
		/// Shows one value in the count-up field, with no change and progress 1; the count-down
		/// value is zero, so it is blank when removeCountDownOnZero is set.
		/// </summary>
		public void SetNumber(float value)
		{
			SetNumberChange(0f, 0f, value);

			ResetProgressTo(1f);
		}

		/// <summary>
		/// Moves Progress from 0 to 1 over duration seconds of Time.time, shaped by curve (linear
		/// if null); a non-positive duration jumps straight to 1. The final assignment reaches 1
		/// whatever the last sampled frame was.
		/// </summary>
		public IEnumerator Animate(float duration, AnimationCurve curve = null)
		{
			if(duration <= 0f)
			{
				Progress = 1f;
				yield break;
			}

			if(curve == null)
			{
				curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
			}

			float startTime = Time.time;
			float timeDelta = 0f;

			while(timeDelta < duration)
			{
				float lerpTime = curve.Evaluate(timeDelta / duration);
				Progress = Mathf.Lerp(0f, 1f, lerpTime);
				yield return null;

				timeDelta = Time.time - startTime;
			}

			Progress = 1f;
		}

		/// <summary>
		/// Returns true only when progress differed from the last refreshed value and the refresh
		/// ran.
		/// </summary>
		public bool TriggerProgressUpdate()
		{
			if(_prevProgress != progress)
			{
				OnProgressChanged();
				return true;
			}

			return false;
		}

		private void ResetProgressTo(float value)
		{
			_prevProgress = float.NaN;

			Progress = value;
		}

		private void OnProgressChanged()
		{
			if (playSound)
			{
				// The loop plays only while progress is strictly between 0 and 1 and stops at
				// either end.
				PlayAudio(progress > Epsilon && progress < 1f - Epsilon);
			}
			else if (_isPlayingAudio)
			{
				PlayAudio(false);
			}
			_prevProgress = progress;

			UpdateTexts();
		}

		/// <summary>
		/// Acts only on a change of state, so repeated calls neither restart nor re-stop the loop.
		/// </summary>
		private void PlayAudio(bool shouldPlay)
		{
			if (_isPlayingAudio != shouldPlay)
			{
				if (shouldPlay)
				{
					AudioPlayer.DoWith(player => player.StartLooping(clip, -1));
				}
				else
				{
					AudioPlayer.DoWith(player => player.StopLooping(clip));
				}

				_isPlayingAudio = shouldPlay;
			}
		}

		/// <summary>
		/// With _delta 50 and progress 0.4, 20 is taken from a count-down start of 100 (showing 80)
		/// and added to a count-up start of 10 (showing 30).
		/// </summary>
		private void UpdateTexts()
		{
			float delta = _delta * progress;

			float countDownValue = _countDownStartValue - delta;
			float countUpValue = _countUpStartValue + delta;

			SetText(countDownField, countDownTranslationKey, countDownValue, removeCountDownOnZero);
			SetText(countUpField, countUpTranslationKey, countUpValue, removeCountUpOnZero);
		}

		private void SetText(GameObject field, string key, float value, bool removeOnZero)
		{
			if(field != null)
			{
				TextLocalizer.SetOriginalText(field, FormatValue(key, value, removeOnZero));
			}
		}

		/// <summary>
		/// A near-zero value with removeOnZero becomes a single space. Integer rounds to the
		/// nearest whole number, and TimeSpan reads the value as minutes, so 90 gives 1 h 30 min. A
		/// non-empty key formats the number through that localized string.
		/// </summary>
		private Localization.RawString FormatValue(string key, float value, bool removeOnZero)
		{
			if(removeOnZero && Mathf.Abs(value) < Epsilon)
			{
				return Localization.Literal(" ");
			}

			Localization.RawString result = null;

			switch (type)
			{
				case ValueType.Integer:
					result = Localization.Integer(Mathf.RoundToInt(value));
					break;
				case ValueType.Float:
					result = Localization.Float(value, FloatDecimals);
					break;
				case ValueType.TimeSpan:
					result = Localization.TimeSpan(TimeSpan.FromMinutes(value));
					break;
			}

			if(string.IsNullOrEmpty(key)) { return result; }

			return Localization.Format(Localization.Key(key), result);
		}
	}
}
