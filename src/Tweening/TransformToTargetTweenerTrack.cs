using UnityEngine;

namespace Tweening
{
	/// <summary>
	/// Moves a transform in world space from where it was when its tweener started to the
	/// position of a target transform, following the target if it moves meanwhile.
	/// </summary>
	public class TransformToTargetTweenerTrack : TweenerTrackBase
	{
		/// <summary>
		/// The moved transform; this track's own when left empty.
		/// </summary>
		[SerializeField]
		private Transform target;

		[SerializeField]
		private Transform toValue;

		private Vector3 _from;

		private bool _hasFrom;

		private Transform Target { get { return target != null ? target : transform; } }

		public void SetToValue(Transform to)
		{
			toValue = to;
		}

		public override void Begin()
		{
			_from = Target.position;
			_hasFrom = true;
		}

		protected override void Apply(float value)
		{
			if (!_hasFrom) { Begin(); }
			if (toValue == null) { return; }

			Target.position = Vector3.LerpUnclamped(_from, toValue.position, value);
		}
	}
}
