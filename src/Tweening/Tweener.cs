using UnityEngine;

namespace Tweening
{
	/// <summary>
	/// Plays its tracks together over game time, forwards or backwards, and raises FinishedPlaying
	/// once each time a play reaches its end. It lasts until its latest track ends. Play runs only
	/// while the component is enabled; Stop keeps the tracks where they are.
	/// </summary>
	public class Tweener : MonoBehaviour
	{
		public delegate void FinishedPlayingEventHandler(Tweener tweener);

		public event FinishedPlayingEventHandler FinishedPlaying;

		/// <summary>
		/// The tracks played; the tracks on this GameObject when left empty.
		/// </summary>
		[SerializeField]
		private TweenerTrackBase[] tracks;

		private float _time;

		private float _speed = 1f;

		private bool _reverse;

		private bool _isPlaying;

		public bool IsPlaying { get { return _isPlaying; } }

		private TweenerTrackBase[] Tracks
		{
			get
			{
				if (tracks == null || tracks.Length == 0) { tracks = GetComponents<TweenerTrackBase>(); }
				return tracks;
			}
		}

		private float Duration
		{
			get
			{
				float duration = 0f;
				foreach (TweenerTrackBase track in Tracks)
				{
					duration = Mathf.Max(duration, track.Delay + track.Duration);
				}
				return duration;
			}
		}

		public void Play()
		{
			Play(false, 1f);
		}

		public void Play(bool reverse)
		{
			Play(reverse, 1f);
		}

		/// <summary>
		/// Plays on from where the tracks are; a tweener already at the end it plays towards starts
		/// over from the other end. Speed 2 plays twice as fast.
		/// </summary>
		public void Play(bool reverse, float speed)
		{
			_reverse = reverse;
			_speed = speed;

			float duration = Duration;
			bool atEnd = reverse ? _time <= 0f : _time >= duration;
			if (atEnd) { _time = reverse ? duration : 0f; }

			if (!reverse && _time <= 0f)
			{
				EvaluateTracks();
				foreach (TweenerTrackBase track in Tracks) { track.Begin(); }
			}
			else if (atEnd)
			{
				EvaluateTracks();
			}

			_isPlaying = true;
		}

		public void PlayIfNeeded()
		{
			if (!_isPlaying) { Play(); }
		}

		public void Stop()
		{
			_isPlaying = false;
		}

		public void StopIfNeeded()
		{
			if (_isPlaying) { Stop(); }
		}

		/// <summary>
		/// Sets the tracks to the start, or to the end when toEnd is true. A playing tweener goes
		/// on playing from there.
		/// </summary>
		public void Reset(bool toEnd)
		{
			_time = toEnd ? Duration : 0f;
			EvaluateTracks();
		}

		public void StopAndReset(bool toEnd)
		{
			Stop();
			Reset(toEnd);
		}

		private void Update()
		{
			if (!_isPlaying) { return; }

			float duration = Duration;
			float step = Time.deltaTime * _speed;
			_time = _reverse ? Mathf.Max(0f, _time - step) : Mathf.Min(duration, _time + step);
			EvaluateTracks();

			bool finished = _reverse ? _time <= 0f : _time >= duration;
			if (finished)
			{
				// Cleared before the event, so a handler may play it again.
				_isPlaying = false;
				if (FinishedPlaying != null) { FinishedPlaying(this); }
			}
		}

		private void EvaluateTracks()
		{
			foreach (TweenerTrackBase track in Tracks)
			{
				track.Evaluate(_time);
			}
		}
	}
}
