using System;
using MELROREN.Utilities;
using Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI.TabSystem
{
    /// <summary>
    /// Tab toggle button that flips IsActive, shows the matching sprite, plays one tween and stops
    /// the opposite one, then raises ActiveStateChangedEvent. On enable it re-applies the current
    /// state without animation, so a re-enabled button matches IsActive.
    /// </summary>
    public class TabButtonView : MonoBehaviour
    {
        [SerializeField] private Sprite activeSprite;
        [SerializeField] private Sprite inactiveSprite;

        [SerializeField] private Button _button;
        [SerializeField] private Image _target;

        [SerializeField] private Tweener activateAnimation;
        [SerializeField] private Tweener deactivateAnimation;

        public event Action<bool> ActiveStateChangedEvent;

        public bool IsActive { get; private set; }

        public bool interactable
        {
            get { return _button.interactable; }
            set { _button.interactable = value; }
        }

        public Sprite ActiveSprite
        {
            get { return activeSprite; }
        }

        public Sprite InactiveSprite
        {
            get { return inactiveSprite; }
        }

        public Sprite CurrentSprite
        {
            get { return IsActive ? activeSprite : inactiveSprite; }
        }

        private void OnEnable()
        {
            SynchronizeUi(animate: false);
        }

        /// <summary>
        /// IsActive flips before the UI sync, so the event always reports the new state.
        /// </summary>
        public void Toggle(bool animate = true)
        {
            IsActive = !IsActive;

            SynchronizeUi(animate);

            EventTools.Fire(ActiveStateChangedEvent, IsActive);
        }

        private void SynchronizeUi(bool animate)
        {
            var instantly = !animate;

            if (IsActive)
            {
                SetSprite(activeSprite);
                Animate(activateAnimation, deactivateAnimation, instantly);
            }
            else if (!IsActive)
            {
                SetSprite(inactiveSprite);
                Animate(deactivateAnimation, activateAnimation, instantly);
            }
        }

        private void SetSprite(Sprite sprite)
        {
            // Both the image and the button's highlighted sprite are set, so hovering shows the
            // current state's sprite; SpriteState is a struct and must be assigned back.
            _target.sprite = sprite;
            var spriteState = _button.spriteState;
            spriteState.highlightedSprite = sprite;
            _button.spriteState = spriteState;
        }

        /// <summary>
        /// The opposite tween is stopped first; the chosen one then either plays or, when instantly
        /// is true, gets StopAndReset(true) instead.
        /// </summary>
        private void Animate(Tweener animationToStart, Tweener animationToStop, bool instantly)
        {
            if (animationToStop != null)
            {
                animationToStop.StopIfNeeded();
            }

            if (animationToStart != null)
            {
                if (instantly)
                {
                    animationToStart.StopAndReset(true);
                }
                else
                {
                    animationToStart.Play();
                }
            }
        }
    }
}
