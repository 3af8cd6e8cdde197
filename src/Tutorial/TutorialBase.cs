using System;
using IXBERO.Localization;
using MELROREN.Audio;
using UnityEngine;

namespace MELROREN.Tutorial
{
    /// <summary>
    /// Base of every tutorial: TutorialController starts and ends it, and the helpers below drive
    /// the persistent TutorialPresenter (texts, pointer, screen click) and the current battle.
    /// </summary>
    public abstract class TutorialBase
    {
        private readonly TutorialController _controller;
        private Action _onClick;

        protected TutorialBase(TutorialController controller)
        {
            _controller = controller;
        }

        protected TutorialPresenter Presenter { get { return TutorialPresenter.Instance; } }

        protected TutorialController Controller { get { return _controller; } }

        /// <summary>
        /// The overlay starts in front of alerts; a tutorial that points into an alert moves it
        /// behind them with ShowAlertsInFrontOfTutorial.
        /// </summary>
        public virtual void OnTutorialStarted()
        {
            Presenter.SortBeforeAlerts(true);
        }

        /// <summary>
        /// A click still awaited when the tutorial ends is dropped.
        /// </summary>
        public virtual void OnTutorialEnded()
        {
            StopWaitingForClick();
        }

        /// <summary>
        /// Hiding the modal clears the texts, pointers, highlight and click overlay of this
        /// tutorial; without it they stay for whatever follows.
        /// </summary>
        public void EndTutorial(bool markAsFinished, bool hideTutorialModal)
        {
            if (hideTutorialModal)
            {
                HideTexts(true);
                HidePointers();
                Presenter.HideHighlight();
                DisableScreenClick();
            }
            _controller.EndCurrentTutorial(markAsFinished);
        }

        #region Texts and pointers

        /// <summary>
        /// The text at the overlay's text position of the key; with pointer it shows its overlay,
        /// the mark pointing from it.
        /// </summary>
        protected void ShowText(Localization.RawString text, string positionKey, bool pointer, bool playSound = false)
        {
            Presenter.ShowText(text, Presenter.GetTextPosition(positionKey), pointer);
            if (playSound)
            {
                AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.ScreenOpens);
            }
        }

        protected void ShowCenterText(Localization.RawString text, bool pointer = true)
        {
            ShowText(text, "center", pointer);
        }

        protected void HideTexts(bool fadeAlso)
        {
            Presenter.HideAllText(fadeAlso);
        }

        protected void PointAt(string positionKey)
        {
            Presenter.PointAt(Presenter.GetPosition(positionKey));
        }

        protected void PointAt(TutorialPresenter.Position position)
        {
            Presenter.PointAt(position);
        }

        protected void PointAt(RectTransform target, Vector2 relativeOffset, float rotation)
        {
            Presenter.PointAt(target, relativeOffset, rotation);
        }

        protected void PointAt(Rect target, Camera camera, Vector2 relativeOffset, float rotation)
        {
            Presenter.PointAt(target, camera, relativeOffset, rotation);
        }

        protected void HidePointers()
        {
            Presenter.HidePointer();
        }

        protected void ShowAlertsInFrontOfTutorial()
        {
            Presenter.SortBeforeAlerts(false);
        }

        #endregion

        #region Screen clicks

        /// <summary>
        /// The action runs once, on the next screen click; a later call replaces an action still
        /// waiting.
        /// </summary>
        protected void RunOnClick(Action action)
        {
            StopWaitingForClick();
            _onClick = action;
            Presenter.ScreenClickedEvent += OnScreenClicked;
        }

        protected void EnableScreenClick()
        {
            Presenter.SetClickOverlayActive(true);
        }

        protected void DisableScreenClick()
        {
            Presenter.SetClickOverlayActive(false);
        }

        private void OnScreenClicked()
        {
            Action action = _onClick;
            StopWaitingForClick();
            action();
        }

        private void StopWaitingForClick()
        {
            Presenter.ScreenClickedEvent -= OnScreenClicked;
            _onClick = null;
        }

        #endregion

        #region Battle

        protected void PauseBattle()
        {
            _controller.BattleController.Pause();
        }

        protected void PlayBattle()
        {
            _controller.BattleController.Play();
        }

        /// <summary>
        /// The opponent then plays only what the tutorial orders.
        /// </summary>
        protected void DisableAi()
        {
            _controller.BattleController.AiController.enabled = false;
        }

        #endregion
    }
}
