using UnityEngine;

namespace Tweening
{
	/// <summary>
	/// One property a Tweener animates: from Delay seconds into the tween it runs for Duration
	/// seconds, its progress shaped by its curve. Before Delay it holds its start value.
	/// </summary>
	public abstract class TweenerTrackBase : MonoBehaviour
	{
		[SerializeField]
		private float delay = 0f;

		[SerializeField]
		private float duration = 1f;

		[SerializeField]
		private AnimationCurve curve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

		public float Delay { get { return delay; } }

		public float Duration { get { return duration; } }

		/// <summary>
		/// Sets the track to where it is at the given seconds into its tweener.
		/// </summary>
		public void Evaluate(float time)
		{
			float progress;
			if (duration > 0f)
			{
				progress = Mathf.Clamp01((time - delay) / duration);
			}
			else
			{
				progress = time >= delay ? 1f : 0f;
			}

			Apply(curve.Evaluate(progress));
		}

		/// <summary>
		/// Called when its tweener starts from the beginning, after the track was set to its start.
		/// </summary>
		public virtual void Begin()
		{
		}

		/// <summary>
		/// Sets the animated property; 0 is the start value and 1 the end value.
		/// </summary>
		protected abstract void Apply(float value);
	}
}
