using System;

using IXBERO.AlertSystem.Animation;

using UnityEngine;
using UnityEngine.EventSystems;

namespace MELROREN.UI
{
	/// <summary>
	/// A screen that NavigationController finds by its GameObject name and moves through the
	/// ViewStatus cycle. Each status change calls the matching OnX hook, then raises OnXEvent.
	/// The open transition plays the UIAnimations under transitionsObject whose key starts with
	/// "View.Open" and ends with the longest of them.
	/// </summary>
	public abstract class ViewController : UIBehaviour
	{
		public delegate void ViewStatusEventHandler(ViewController view);

		public event ViewStatusEventHandler OnShowingEvent;
		public event ViewStatusEventHandler OnShownEvent;
		public event ViewStatusEventHandler OnHidingEvent;
		public event ViewStatusEventHandler OnHiddenEvent;

		/// <summary>
		/// The content root, which a view can swap for another panel (PvpViewController does).
		/// </summary>
		[SerializeField]
		private RectTransform view;

		[SerializeField]
		private GameObject transitionsObject;

		private ViewStatus _viewStatus = ViewStatus.Hidden;

		private UIAnimation _openAnimation;

		private UIAnimation.AnimationEventHandler _openAnimationHandler;

		private Action<UIAnimation> _openTransitionDone;

		public abstract string ViewName { get; }

		public ViewStatus ViewStatus { get { return _viewStatus; } }

		public RectTransform View { get { return view; } }

		/// <summary>
		/// True from ShowOpenTransition until its callback runs.
		/// </summary>
		public bool IsShowingOpenAnimation { get { return _openTransitionDone != null; } }

		/// <summary>
		/// Setting the status it already has does nothing, so the pager may set it every frame.
		/// </summary>
		public void SetViewStatus(ViewStatus status)
		{
			if (status == _viewStatus) { return; }

			_viewStatus = status;
			switch (status)
			{
				case ViewStatus.Showing:
					OnShowing();
					Fire(OnShowingEvent);
					break;
				case ViewStatus.Shown:
					OnShown();
					Fire(OnShownEvent);
					break;
				case ViewStatus.Hiding:
					OnHiding();
					Fire(OnHidingEvent);
					break;
				case ViewStatus.Hidden:
					OnHidden();
					Fire(OnHiddenEvent);
					break;
			}
		}

		/// <summary>
		/// Plays the longest open animation and calls done with it when it ends. Without one, done
		/// runs at once with null. A new call replaces a pending callback, which then never runs.
		/// </summary>
		public void ShowOpenTransition(Action<UIAnimation> done)
		{
			DropOpenAnimation();

			UIAnimation longest = null;
			foreach (UIAnimation animation in UIAnimation.GetAllAnimations(transitionsObject, "View.Open*"))
			{
				if (longest == null || animation.Duration > longest.Duration) { longest = animation; }
			}

			if (longest == null)
			{
				if (done != null) { done(null); }
				return;
			}

			_openTransitionDone = done ?? (x => { });
			_openAnimation = longest;
			_openAnimationHandler = x => FinishOpenTransition();
			_openAnimation.AnimationCompletedEvent += _openAnimationHandler;
			_openAnimation.enabled = true;
			_openAnimation.ResetToBegin();
		}

		/// <summary>
		/// Ends a running open transition now: the animation stops and its callback runs.
		/// </summary>
		public void FastForwardTransitionsToEnd()
		{
			if (_openAnimation != null) { _openAnimation.enabled = false; }
			FinishOpenTransition();
		}

		protected virtual void OnShowing() { }

		protected virtual void OnShown() { }

		protected virtual void OnHiding() { }

		protected virtual void OnHidden() { }

		private void FinishOpenTransition()
		{
			if (_openTransitionDone == null) { return; }

			UIAnimation animation = _openAnimation;
			Action<UIAnimation> done = _openTransitionDone;
			DropOpenAnimation();
			done(animation);
		}

		private void DropOpenAnimation()
		{
			if (_openAnimation != null) { _openAnimation.AnimationCompletedEvent -= _openAnimationHandler; }

			_openAnimation = null;
			_openAnimationHandler = null;
			_openTransitionDone = null;
		}

		private void Fire(ViewStatusEventHandler handler)
		{
			if (handler != null) { handler(this); }
		}
	}
}
