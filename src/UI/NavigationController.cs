/*
 * Coordinates which view controller is visible. Views are shown and closed by name, and the views
 * named by the tab bar form a horizontal pager whose float position places each tab view one
 * screen width apart. Show either runs a timed scroll coroutine when moving from one pager tab to
 * another, or opens the target with its open transition and finishes hiding every other view when
 * that transition completes. Each pager position change, from the scroll or from
 * AddToPagerPosition, recomputes every tab view's status and offset and activates only the tabs
 * near the position. Start must run before Show, because it builds the tab name and view lists the
 * rest relies on.
 */
using System.Collections;
using System.Collections.Generic;

using IXBERO;
using IXBERO.AlertSystem.Animation;
using IXBERO.UI;

using MELROREN.Utilities;

using UnityEngine;
using UnityEngine.UI;

using Debug = UnityEngine.Debug;

namespace MELROREN.UI
{
	public sealed class NavigationController : UIBehaviourSingleton<NavigationController>
	{
		public delegate void ViewShowingEventHandler(ViewController view);
		public delegate void ViewShownEventHandler(ViewController view);
		public delegate void ViewHidingEventHandler(ViewController view);
		public delegate void ViewHiddenEventHandler(ViewController view);
		public delegate void PagerPositionChangedEventHandler(float oldPosition, float newPosition);

		public event ViewShowingEventHandler ViewShowingEvent;
		public event ViewShownEventHandler ViewShownEvent;
		public event ViewHidingEventHandler ViewHidingEvent;
		public event ViewHiddenEventHandler ViewHiddenEvent;

		public event PagerPositionChangedEventHandler PagerPositionChangedEvent;

		private void FireViewShowingEvent(ViewController view)
		{
			if (ViewShowingEvent != null) { ViewShowingEvent(view); }
		}

		private void FireViewShownEvent(ViewController view)
		{
			if (ViewShownEvent != null) { ViewShownEvent(view); }
		}

		private void FireViewHidingEvent(ViewController view)
		{
			if (ViewHidingEvent != null) { ViewHidingEvent(view); }
		}

		private void FireViewHiddenEvent(ViewController view)
		{
			if (ViewHiddenEvent != null) { ViewHiddenEvent(view); }
		}

		/// <summary>
		/// Passes the stored current position as the new value; ActivatePagerTab passes -1 as the
		/// old position because the pager had no position before.
		/// </summary>
		private void FirePagerPositionChangedEvent(float oldPosition)
		{
			if (PagerPositionChangedEvent != null) { PagerPositionChangedEvent(oldPosition, _pagerPosition); }
		}

		[SerializeField]
		private TabBarController tabBar;

		[SerializeField]
		private Image background;

		[SerializeField]
		private ViewController[] viewControllers;

		/// <summary>
		/// How many tabs on each side of the pager position stay active and positioned; see
		/// KeepActive.
		/// </summary>
		[SerializeField]
		private int offscreenPageLimit = 1;

		[SerializeField]
		private AnimationCurve pagerAnimationCurve = UIAnimation.EaseInOutCurve();

		/// <summary>
		/// Maps scroll distance, as a fraction of the whole tab strip, to pages per second; the
		/// default gives a constant 4.
		/// </summary>
		[SerializeField]
		private AnimationCurve pagerAnimationSpeedCurve = AnimationCurve.Linear(0f, 4f, 1f, 4f);

		/// <summary>
		/// Tab view names in tab bar order; an index here is that tab's pager position and matches
		/// the same index in _pagerTabViews.
		/// </summary>
		private List<string> _pagerTabNames;

		private List<ViewController> _pagerTabViews;

		// When this field is a non-negative value, it stores the position of the
		// view controller whose child is currently targeted by the pager for
		// full visibility.
		private float _pagerPosition = -1f;

		private ViewController _targetView;

		/// <summary>
		/// Holds -1 whenever no tab is targeted, including during a manual drag.
		/// </summary>
		private int _targetIndex;

		private IEnumerator _scrollRoutine;

		/// <summary>
		/// Per view that has started an open transition: false while its completion callback should
		/// finish the show, true to make the callback skip that work; the callback removes the
		/// entry when it runs.
		/// </summary>
		private Dictionary<ViewController, bool> _cancelledOpenTransitions = new Dictionary<ViewController, bool>();

		/// <summary>
		/// Name of the last view passed to Show that is a pager tab; static, so it is shared across
		/// instances.
		/// </summary>
		public static string LastPagerTab {get;private set;}

		/// <summary>
		/// Returns the tab view nearest the pager position: 1.6 rounds to tab 2, which is then
		/// clamped into the tab list. Returns null while no pager tab is active.
		/// </summary>
		public ViewController MostVisibleView
		{
			get
			{
				if (_pagerPosition < 0f) { return null; }

				int visiblePageIndex = Mathf.RoundToInt(_pagerPosition);
				visiblePageIndex = Mathf.Clamp(visiblePageIndex, 0, _pagerTabViews.Count-1);

				return _pagerTabViews[visiblePageIndex];
			}
		}

		public ViewController TargetView { get { return _targetView; } }

		public ViewController CurrentView { get; private set; }

		protected override void Start()
		{
			base.Start();

			// Built once; a tab name with no matching view adds a null entry after GetView logs an
			// error.
			_pagerTabNames = new List<string>(tabBar.NavigationButtonViewNames);

			_pagerTabViews = new List<ViewController>(_pagerTabNames.Count);
			for(int i = 0, max = _pagerTabNames.Count; i < max; i += 1)
			{
				_pagerTabViews.Add(GetView(_pagerTabNames[i]));
			}

			_cancelledOpenTransitions.Clear();
		}

		/// <summary>
		/// Returns the view found by name, or null after logging. Moving between two pager tabs
		/// only scrolls the pager. Any other case cancels a running scroll and runs the open
		/// transition path. It then either places the pager on the target tab or clears all pager
		/// state, so MostVisibleView returns null.
		/// </summary>
		public ViewController Show(string viewName)
		{
			ViewController view = GetView(viewName);

			bool isCurrentTab = IsPagerTab(CurrentView);
			bool isTargetTab = IsPagerTab(view);

			if(isTargetTab) { LastPagerTab = viewName; }

			if(isCurrentTab && isTargetTab)
			{
				AnimateToPagerTab(view);
			}
			else
			{
				CancelScrollRoutine();
				CloseOthersAndShow(view, isTargetTab);

				if(isTargetTab)
				{
					ActivatePagerTab(view);
				}
				else
				{
					_targetView = null;
					_targetIndex = -1;
					_pagerPosition = -1f;
				}
			}

			return view;
		}

		public void Close(string viewName)
		{
			ViewController view = GetView(viewName);

			CloseView(view);
		}

		/// <summary>
		/// Returns the first view in inspector array order that is a T, or null.
		/// </summary>
		public T GetViewOfType<T>() where T : ViewController
		{
			for(int i = 0; i < viewControllers.Length; i += 1)
			{
				T target = viewControllers[i] as T;
				if(target != null) { return target; }
			}

			return null;
		}

		/// <summary>
		/// Cancels any running scroll and clamps the result to the tab range; with four tabs, 2.8 +
		/// 0.5 gives 3.
		/// </summary>
		public void AddToPagerPosition(float amount)
		{
			MovePagerPosition(amount);
		}

		public bool HasStatus<T>(ViewStatus status) where T : ViewController
		{
			T view = GetViewOfType<T>();

			return view != null && view.ViewStatus == status;
		}

		/// <summary>
		/// Starts hiding every other view at once. It marks them Hidden and deactivates them only
		/// when the target is fully shown: immediately if it already is, otherwise from the open
		/// transition's completion callback, unless that callback was cancelled in the meantime.
		/// </summary>
		private void CloseOthersAndShow(ViewController view, bool toPagerTab)
		{
			StartHidingOtherViews(view);

			if(view.ViewStatus == ViewStatus.Shown)
			{
				FinishHidingOtherViews(view);
				return;
			}

			// A tab target switches the background on and leaves it on; a non-tab target switches
			// it off once its open transition completes, whether cancelled or not.
			if(toPagerTab) { background.gameObject.SetActive(true); }

			OpenView(view);
			view.SetViewStatus(ViewStatus.Showing);
			FireViewShowingEvent(view);

			// Reset before starting, so a flag left over from an earlier cancelled show does not
			// suppress this completion.
			_cancelledOpenTransitions[view] = false;

			view.ShowOpenTransition((x) =>
			{
				bool hasCancelledTransition = false;

				if(_cancelledOpenTransitions.ContainsKey(view))
				{
					hasCancelledTransition = _cancelledOpenTransitions[view];
					_cancelledOpenTransitions.Remove(view);
				}

				if(!hasCancelledTransition)
				{
					FinishHidingOtherViews(view);
					view.SetViewStatus(ViewStatus.Shown);
					FireViewShownEvent(view);
				}

				if(!toPagerTab) { background.gameObject.SetActive(false); }
			});
		}

		/// <summary>
		/// Jumps the pager straight to the tab with no animation. With target 2 and limit 1, tabs
		/// 1, 2 and 3 are activated at x = -width, 0 and +width.
		/// </summary>
		private void ActivatePagerTab(ViewController view)
		{
			_targetView = view;
			_targetIndex = _pagerTabNames.IndexOf(view.name);
			_pagerPosition = _targetIndex;

			float width = GetComponent<RectTransform>().rect.width;

			int min = Mathf.Max(0, _targetIndex - offscreenPageLimit);
			int max = Mathf.Min(_pagerTabNames.Count-1, _targetIndex + offscreenPageLimit);
			for(int i = min; i <= max; i += 1)
			{
				ViewController tabView = _pagerTabViews[i];

				SetViewActive(tabView, true);
				tabView.GetComponent<RectTransform>().localPosition = new Vector3((i - _targetIndex) * width, 0f, 0f);
			}

			FirePagerPositionChangedEvent(-1f);
		}

		private void StartHidingOtherViews(ViewController view)
		{
			ViewController other;
			for(int i = 0, max = viewControllers.Length; i < max; i += 1)
			{
				other = viewControllers[i];
				if(other != view)
				{
					// Views already hiding or hidden keep their status and get no second hiding
					// event.
					if(other.ViewStatus != ViewStatus.Hiding && other.ViewStatus != ViewStatus.Hidden)
					{
						other.SetViewStatus(ViewStatus.Hiding);
						FireViewHidingEvent(other);
					}

					// Fast-forwards any running transition and, if the view has a pending open
					// completion, marks it cancelled so it does not finish its own show.
					StopOpenTransition(other);
				}
			}
		}

		/// <summary>
		/// Finishes a takeover in two passes. First, all other views still Hiding become Hidden
		/// with an event. Then every other view is deactivated, unless the target is a pager tab
		/// and that view is a tab within KeepActive range of the pager position.
		/// </summary>
		private void FinishHidingOtherViews(ViewController view)
		{
			bool toPagerTab = IsPagerTab(view);

			ViewController other;
			for(int i = 0, max = viewControllers.Length; i < max; i += 1)
			{
				other = viewControllers[i];
				if(other != view && other.ViewStatus == ViewStatus.Hiding)
				{
					other.SetViewStatus(ViewStatus.Hidden);
					FireViewHiddenEvent(other);
				}
			}

			for(int i = 0, max = viewControllers.Length; i < max; i += 1)
			{
				other = viewControllers[i];
				if(other != view)
				{
					if(!toPagerTab || !KeepActive(other))
					{
						SetViewActive(other, false);
					}
				}
			}
		}

		private bool IsPagerTab(string viewName)
		{
			return _pagerTabNames.Contains(viewName);
		}

		private bool IsPagerTab(ViewController view)
		{
			// Gives false for both null and non-tab views.
			return view == null ? false : IsPagerTab(view.name);
		}

		/// <summary>
		/// Scrolls from the current position to the tab. A new target cancels the old scroll, and
		/// the new one starts from wherever the position had reached.
		/// </summary>
		private void AnimateToPagerTab(ViewController toView)
		{
			if(_targetView == toView) { return; } // already animating towards this target

			CancelScrollRoutine();

			_targetView = toView;
			_targetIndex = _pagerTabNames.IndexOf(_targetView.name);

			StartCoroutine(_scrollRoutine = ScrollToTarget());
		}

		private IEnumerator ScrollToTarget()
		{
			// Keeps pending open transitions on tab views from later finishing hiding and setting
			// Shown while the scroll drives statuses.
			CancelTabViewOpenTransitionCompletionHandlers();

			float startPosition = _pagerPosition;
			float endPosition = _targetIndex;
			float deltaPosition = endPosition - startPosition;

			// figure out total duration
			float speed = pagerAnimationSpeedCurve.Evaluate(Mathf.Abs(deltaPosition) / (_pagerTabViews.Count-1));
			// Duration is distance over speed, and speed is sampled at the fraction of the full
			// strip covered. Scrolling 3 tabs of a 4-tab strip at the default 4 pages per second
			// takes 0.75 s. A zero distance gives zero duration and skips the loop.
			float duration = Mathf.Abs(deltaPosition) / speed;

			// start animating
			float now = Time.time;
			float startTime = now;
			float endTime = startTime + duration;

			float oldPosition = startPosition;
			while(now < endTime)
			{
				float progress = (now - startTime) / (duration);
				// Each frame, the easing curve maps elapsed fraction to fraction of the distance;
				// the clamp keeps an overshooting curve inside the tab range.
				_pagerPosition = startPosition + (pagerAnimationCurve.Evaluate(progress) * deltaPosition);
				_pagerPosition = Mathf.Clamp(_pagerPosition, 0f, _pagerTabViews.Count-1);

				OnPagerPositionChanged(oldPosition);

				yield return null;

				now = Time.time;
				oldPosition = _pagerPosition;
			}

			// Snaps exactly onto the target index, because the loop exits on time rather than on
			// position.
			_pagerPosition = endPosition;
			OnPagerPositionChanged(oldPosition);
			// The open transitions cancelled above no longer finish hiding the views they replaced.
			FinishHidingOtherViews(_targetView);

			_scrollRoutine = null;
		}

		private void MovePagerPosition(float amount)
		{
			CancelScrollRoutine();

			float oldPosition = _pagerPosition;

			_pagerPosition += amount;
			_pagerPosition = Mathf.Clamp(_pagerPosition, 0f, _pagerTabViews.Count-1);

			OnPagerPositionChanged(oldPosition);
		}

		/// <summary>
		/// Statuses for all tabs are resolved first, from their statuses before this move, and only
		/// then applied. A tab in KeepActive range is activated and shifted by (i - position) *
		/// width; position 1.25 and width 1080 put tab 2 at x 810. Tabs out of range are
		/// deactivated only after their status events fire.
		/// </summary>
		private void OnPagerPositionChanged(float oldPosition)
		{
			float newPosition = _pagerPosition;
			float width = GetComponent<RectTransform>().rect.width;

			ViewStatus[] statusArray = new ViewStatus[_pagerTabNames.Count];
			for(int i = 0, max = _pagerTabNames.Count; i < max; i += 1)
			{
				statusArray[i] = ResolveViewStatus(_pagerTabViews[i], i, oldPosition, newPosition);
			}

			for(int i = 0, max = _pagerTabNames.Count; i < max; i += 1)
			{
				ViewController view = _pagerTabViews[i];
				ViewStatus oldStatus = view.ViewStatus;
				ViewStatus newStatus = statusArray[i];

				bool keepActive = KeepActive(i);

				if(keepActive) { SetViewActive(view, true); }
				if(keepActive) { view.GetComponent<RectTransform>().localPosition = new Vector3((i - newPosition) * width, 0f, 0f); }

				// A jump straight to Hidden or Shown first passes through Hiding or Showing with
				// its event, so the intermediate state is never skipped.
				if(oldStatus != newStatus)
				{
					switch(newStatus)
					{
						case ViewStatus.Hidden:
							EnsureStatus(view, ViewStatus.Hiding, FireViewHidingEvent);
							break;
						case ViewStatus.Shown:
							EnsureStatus(view, ViewStatus.Showing, FireViewShowingEvent);
							break;
					}
				}
				view.SetViewStatus(newStatus);
				if(oldStatus != newStatus)
				{
					switch(newStatus)
					{
						case ViewStatus.Hidden:
							// Fast-forwards transitions so a hidden tab stops animating.
							view.FastForwardTransitionsToEnd();
							FireViewHiddenEvent(view);
							break;
						case ViewStatus.Hiding:
							FireViewHidingEvent(view);
							break;
						case ViewStatus.Showing:
							FireViewShowingEvent(view);
							break;
						case ViewStatus.Shown:
							// Only the tab reaching Shown becomes CurrentView here.
							CurrentView = view;
							FireViewShownEvent(view);
							break;
					}
				}
				if(!keepActive) { SetViewActive(view, false); }
			}

			FirePagerPositionChangedEvent(oldPosition);
		}

		private void EnsureStatus(ViewController view, ViewStatus requiredStatus, System.Action<ViewController> viewStatusEvent)
		{
			if(view.ViewStatus != requiredStatus)
			{
				view.SetViewStatus(requiredStatus);
				EventTools.Fire(viewStatusEvent, view);
			}
		}

		/// <summary>
		/// Only the target tab sitting exactly at its index is Shown, so a drag (target -1) shows
		/// none; a tab a full page or more away is Hidden. Within a page, Hidden starts Showing,
		/// and Shown or open-animating Showing starts Hiding. Another Showing tab turns Hiding when
		/// the rounded midpoint lies in (old, new]: old 0.8, new 1.3 gives midpoint 1, so tab 2 at
		/// distance 0.7 flips. Otherwise the status is kept.
		/// </summary>
		private ViewStatus ResolveViewStatus(ViewController view, int index, float oldPosition, float newPosition)
		{
			float distance = Mathf.Abs(newPosition - index);
			if(index == _targetIndex && Mathf.Approximately(distance, 0f))
			{
				return ViewStatus.Shown;
			}
			if(distance >= 1f - Mathf.Epsilon)
			{
				return ViewStatus.Hidden;
			}

			if(view.ViewStatus == ViewStatus.Hidden)
			{
				return ViewStatus.Showing;
			}
			if(view.ViewStatus == ViewStatus.Shown
				|| (view.ViewStatus == ViewStatus.Showing && view.IsShowingOpenAnimation))
			{
				return ViewStatus.Hiding;
			}

			int middleIndex = Mathf.RoundToInt((oldPosition + newPosition) / 2f);
			float small = Mathf.Min(oldPosition, newPosition);
			float big = Mathf.Max(oldPosition, newPosition);
			if(view.ViewStatus == ViewStatus.Showing
				&& small < middleIndex && middleIndex <= big)
			{
				return ViewStatus.Hiding;
			}

			return view.ViewStatus;
		}

		/// <summary>
		/// Makes the view CurrentView immediately, before its open transition finishes.
		/// </summary>
		private void OpenView(ViewController view)
		{
			SetViewActive(view, true);
			CurrentView = view;
		}

		private void CloseView(ViewController view)
		{
			SetViewActive(view, false);
		}

		private void SetViewActive(ViewController view, bool active)
		{
			view.gameObject.SetActive(active);
		}

		/// <summary>
		/// Linear search by GameObject name; when names repeat, the first match in the array wins.
		/// </summary>
		private ViewController GetView(string viewName)
		{
			foreach(ViewController view in viewControllers)
			{
				if(view.name == viewName) { return view; }
			}

			Debug.LogErrorFormat("No view with name '{0}' was registered with the navigation controller.", viewName);
			return null;
		}

		/// <summary>
		/// Clears the target even when no scroll is running, so a following AnimateToPagerTab to
		/// the same tab is not skipped by its early return.
		/// </summary>
		private void CancelScrollRoutine()
		{
			if(_scrollRoutine != null)
			{
				StopCoroutine(_scrollRoutine);
				_scrollRoutine = null;
			}

			_targetView = null;
			_targetIndex = -1;
		}

		private bool KeepActive(ViewController view)
		{
			if(!IsPagerTab(view)) { return false; }

			return KeepActive(_pagerTabNames.IndexOf(view.name));
		}

		/// <summary>
		/// The active range is the two pages around the position plus offscreenPageLimit tabs
		/// beyond them: position 1.3 with limit 1 gives floor(1.3) - 1 = 0 to ceil(1.3) + 1 = 3. At
		/// an exact integer, both bounds start from the same page.
		/// </summary>
		private bool KeepActive(int tabIndex)
		{
			var minActiveTab = Mathf.FloorToInt(_pagerPosition) - offscreenPageLimit;
			var maxActiveTab = Mathf.CeilToInt(_pagerPosition) + offscreenPageLimit;

			return !(tabIndex < minActiveTab || tabIndex > maxActiveTab);
		}

		private void StopOpenTransition(ViewController view)
		{
			if(_cancelledOpenTransitions.ContainsKey(view))
			{
				_cancelledOpenTransitions[view] = true;
			}

			view.FastForwardTransitionsToEnd();
		}

		/// <summary>
		/// Unlike StopOpenTransition, leaves the transitions running and only cancels their
		/// completion handlers.
		/// </summary>
		private void CancelTabViewOpenTransitionCompletionHandlers()
		{
			foreach(ViewController view in _pagerTabViews)
			{
				if(_cancelledOpenTransitions.ContainsKey(view))
				{
					_cancelledOpenTransitions[view] = true;
				}
			}
		}
	}
}
