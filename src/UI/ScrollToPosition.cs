using System;
using System.Collections;

using MELROREN.ExtensionMethods;

using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
	/// <summary>
	/// Moves the ScrollRect on its GameObject to a normalized position over game time along its
	/// curve, then raises ScrollAnimationFinishedEvent. While CancelOnUserScroll is on, a move of
	/// the list by the player cancels the scroll, and a cancelled scroll raises nothing. Axes the
	/// ScrollRect does not scroll keep their position.
	/// </summary>
	[RequireComponent(typeof(ScrollRect))]
	public class ScrollToPosition : MonoBehaviour
	{
		public event Action ScrollAnimationFinishedEvent;

		[SerializeField]
		private float defaultDuration = 0.4f;

		[SerializeField]
		private AnimationCurve curve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

		[SerializeField]
		private bool cancelOnUserScroll = true;

		private ScrollRect _scrollRect;

		private IEnumerator _scrollRoutine;

		private bool _isSettingPosition;

		public bool CancelOnUserScroll
		{
			get { return cancelOnUserScroll; }
			set { cancelOnUserScroll = value; }
		}

		private ScrollRect ScrollRect
		{
			get
			{
				if (_scrollRect == null)
				{
					_scrollRect = GetComponent<ScrollRect>();
					_scrollRect.onValueChanged.AddListener(OnScrollRectMoved);
				}
				return _scrollRect;
			}
		}

		private RectTransform ViewRect
		{
			get { return ScrollRect.viewport != null ? ScrollRect.viewport : (RectTransform)ScrollRect.transform; }
		}

		protected void Awake()
		{
			// Listens from the start, so a drag before the first scroll is seen too.
			_scrollRect = ScrollRect;
		}

		/// <summary>
		/// A negative duration means defaultDuration; 0 jumps there and raises the event at once, as
		/// does a scroll while the GameObject is inactive.
		/// </summary>
		public void ScrollTo(Vector2 normalizedTarget, float duration = -1f)
		{
			CancelScrollRoutine();
			ScrollRect.StopMovement();

			Vector2 start = ScrollRect.normalizedPosition;
			Vector2 target = Clamp(normalizedTarget);
			if (!ScrollRect.horizontal) { target.x = start.x; }
			if (!ScrollRect.vertical) { target.y = start.y; }

			if (duration < 0f) { duration = defaultDuration; }

			if (duration <= 0f || !isActiveAndEnabled)
			{
				SetPosition(target);
				FireScrollAnimationFinished();
				return;
			}

			StartCoroutine(_scrollRoutine = CoScroll(start, target, duration));
		}

		/// <summary>
		/// Scrolls the least needed to bring the child fully into view.
		/// </summary>
		public void ScrollTo(RectTransform child)
		{
			ScrollToRect(child.GetWorldRect());
		}

		public void ScrollToRect(Rect worldRect)
		{
			ScrollTo(Clamp(GetTarget(worldRect, false)));
		}

		public void ScrollToCenterRect(Rect worldRect)
		{
			ScrollTo(Clamp(GetTarget(worldRect, true)));
		}

		public void ScrollToCenter(RectTransform child)
		{
			ScrollTo(Clamp(GetCenterTarget(child)));
		}

		/// <summary>
		/// Stops a running scroll where it is, without the finished event.
		/// </summary>
		public void CancelScrollRoutine()
		{
			if (_scrollRoutine != null)
			{
				StopCoroutine(_scrollRoutine);
				_scrollRoutine = null;
			}
		}

		public Vector2 Clamp(Vector2 normalizedPosition)
		{
			return new Vector2(Mathf.Clamp01(normalizedPosition.x), Mathf.Clamp01(normalizedPosition.y));
		}

		/// <summary>
		/// The normalized position that puts the child's center at the view's center; it lies
		/// outside 0..1 for a child too near an end of the list.
		/// </summary>
		public Vector2 GetCenterTarget(RectTransform child)
		{
			return GetTarget(child.GetWorldRect(), true);
		}

		private IEnumerator CoScroll(Vector2 start, Vector2 target, float duration)
		{
			float time = 0f;
			float progress = 0f;
			while (progress < 1f)
			{
				yield return null;

				time += Time.deltaTime;
				progress = Mathf.Clamp01(time / duration);
				SetPosition(Vector2.LerpUnclamped(start, target, curve.Evaluate(progress)));
			}

			_scrollRoutine = null;
			FireScrollAnimationFinished();
		}

		/// <summary>
		/// Moving the content by d in view space lowers the normalized position by d over the
		/// content's hidden length, so the shift that brings the rect in place gives the target.
		/// </summary>
		private Vector2 GetTarget(Rect worldRect, bool center)
		{
			RectTransform view = ViewRect;
			Rect viewBounds = view.rect;
			Vector2 cornerA = view.InverseTransformPoint(new Vector3(worldRect.xMin, worldRect.yMin, 0f));
			Vector2 cornerB = view.InverseTransformPoint(new Vector3(worldRect.xMax, worldRect.yMax, 0f));

			Vector2 target = ScrollRect.normalizedPosition;
			for (int axis = 0; axis < 2; axis += 1)
			{
				float hidden = GetHiddenLength(axis);
				if (hidden <= 0.001f) { continue; }

				float rectMin = Mathf.Min(cornerA[axis], cornerB[axis]);
				float rectMax = Mathf.Max(cornerA[axis], cornerB[axis]);
				float viewMin = viewBounds.min[axis];
				float viewMax = viewBounds.max[axis];

				float shift = 0f;
				if (center || rectMax - rectMin > viewMax - viewMin)
				{
					shift = (viewMin + viewMax) / 2f - (rectMin + rectMax) / 2f;
				}
				else if (rectMin < viewMin)
				{
					shift = viewMin - rectMin;
				}
				else if (rectMax > viewMax)
				{
					shift = viewMax - rectMax;
				}

				target[axis] -= shift / hidden;
			}

			return target;
		}

		/// <summary>
		/// How much longer the content is than the view along the axis, in view space.
		/// </summary>
		private float GetHiddenLength(int axis)
		{
			RectTransform content = ScrollRect.content;
			if (content == null) { return 0f; }

			RectTransform view = ViewRect;
			Vector3[] corners = new Vector3[4];
			content.GetWorldCorners(corners);

			float min = float.MaxValue;
			float max = float.MinValue;
			foreach (Vector3 corner in corners)
			{
				Vector2 local = view.InverseTransformPoint(corner);
				min = Mathf.Min(min, local[axis]);
				max = Mathf.Max(max, local[axis]);
			}

			return (max - min) - view.rect.size[axis];
		}

		private void SetPosition(Vector2 normalizedPosition)
		{
			_isSettingPosition = true;
			ScrollRect.normalizedPosition = normalizedPosition;
			_isSettingPosition = false;
		}

		private void OnScrollRectMoved(Vector2 normalizedPosition)
		{
			if (!_isSettingPosition && cancelOnUserScroll)
			{
				CancelScrollRoutine();
			}
		}

		private void FireScrollAnimationFinished()
		{
			if (ScrollAnimationFinishedEvent != null) { ScrollAnimationFinishedEvent(); }
		}
	}
}
