/*
 * Shows and hides a single tutorial text bubble by firing Animator triggers, and raises entered
 * and exited events when the animations report that they are done. The finish handlers take an int
 * flag, in the form animation events pass, where nonzero means immediate. After an exit finishes,
 * the object is deactivated unless a Show has happened since.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using IXBERO.Localization;

namespace MELROREN.Tutorial
{
	public class TutorialTextPresenter : MonoBehaviour
	{
		#region Inspector Exposed

		[SerializeField]	Text text;
		[SerializeField]	GameObject overlay;

		[SerializeField]	Animator animator;

		#endregion

		#region Events

		public event Action<bool> OnTextEnteredEvent;
		public event Action<bool> OnTextExitedEvent;

		void FireOnTextEnteredEvent(bool immediate)
		{
			if (OnTextEnteredEvent != null)
				OnTextEnteredEvent(immediate);
		}
		
		void FireOnTextExitedEvent(bool immediate)
		{
			if (OnTextExitedEvent != null)
				OnTextExitedEvent(immediate);
		}

		#endregion

		#region Statics

		static readonly int EnterTriggerId = Animator.StringToHash("Enter");
		static readonly int ExitTriggerId = Animator.StringToHash("Exit");

		static readonly int EnterImmediatelyTriggerId = Animator.StringToHash("EnterImmediately");
		static readonly int ExitImmediatelyTriggerId = Animator.StringToHash("ExitImmediately");

		#endregion

		#region Accessors

		/// <summary>
		/// Changes as soon as Show or Hide is called, not when the animation ends.
		/// </summary>
		bool _isHidden = true;

		public bool IsShowing
		{
			get { return !_isHidden; }
		}

		#endregion

		#region API

		public void Show(Localization.RawString rawString, bool showOverlay, bool animateIn = true)
		{
			_isHidden = false;

			if (!gameObject.activeSelf)
				gameObject.SetActive(true);

			TextLocalizer.SetOriginalText(text, rawString, true, true);
			overlay.SetActive(showOverlay);

			SetOnlyTrigger(animateIn? EnterTriggerId: EnterImmediatelyTriggerId);
		}

		public void Hide(bool animateOut = true)
		{
			_isHidden = true;
			
			// An inactive object gets no exit trigger.
			if (gameObject.activeSelf)
				SetOnlyTrigger(animateOut? ExitTriggerId: ExitImmediatelyTriggerId);

			if (overlay.activeSelf)
				overlay.SetActive(false);
		}

		#endregion

		#region ListenedMethods

		void ExitAnimationFinished(int immediate)
		{
			FireOnTextExitedEvent(immediate != 0);
			
			// A Show during the exit animation clears _isHidden, so the object stays active.
			if (_isHidden)
				gameObject.SetActive(false);
		}

		void EnterAnimationFinished(int immediate)
		{
			FireOnTextEnteredEvent(immediate != 0);
		}

		#endregion

		#region Animator

		/// <summary>
		/// All four triggers are cleared first so that one left unconsumed cannot fire after the
		/// new one.
		/// </summary>
		void SetOnlyTrigger(int triggerId)
		{
			ResetTriggers();
			animator.SetTrigger(triggerId);
		}

		void ResetTriggers()
		{	
			animator.ResetTrigger(EnterTriggerId);
			animator.ResetTrigger(ExitTriggerId);
			animator.ResetTrigger(EnterImmediatelyTriggerId);
			animator.ResetTrigger(ExitImmediatelyTriggerId);
		} 
		#endregion
	}
}
