using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELROREN.Swiping
{
    /// <summary>
    /// Turns the ScrollRect off while the swipe handler decides the drag direction, and back on
    /// when the drag matches the scroll axis, the decision is cancelled or the drag ends.
    /// </summary>
    [RequireComponent(typeof(ScrollRect))]
    public class ScrollDuringDragDisabler : UIBehaviour
    {
        [SerializeField]
        private ViewSwipeHandler swipeHandler;

        private Vector2 _dragStart;
        private ScrollRect _scrollRect;

        protected override void Awake()
        {
            _scrollRect = GetComponent<ScrollRect>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Subscriptions follow enable and disable, so a disabled component never reacts to the
            // handler's events.
            swipeHandler.OnDragDirectionChangedEvent += OnDragDirectionChangedHandler;
            swipeHandler.OnDirectionResolutionStartedEvent += OnDirectionResolutionStartedHandler;
            swipeHandler.OnDirectionResolutionCancelledEvent += OnDirectionResolutionCancelledHandler;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            swipeHandler.OnDragDirectionChangedEvent -= OnDragDirectionChangedHandler;
            swipeHandler.OnDirectionResolutionStartedEvent -= OnDirectionResolutionStartedHandler;
            swipeHandler.OnDirectionResolutionCancelledEvent -= OnDirectionResolutionCancelledHandler;
        }

        public void OnDirectionResolutionStartedHandler()
        {
            _scrollRect.enabled = false;
        }

        public void OnDirectionResolutionCancelledHandler()
        {
            _scrollRect.enabled = true;
        }

        public void OnDragDirectionChangedHandler(ViewSwipeHandler.DragDirection direction)
        {
            // A direction that does not match the scroll axis leaves scrolling disabled for the
            // rest of the drag; the return to Undecided when the drag ends turns it back on.
            if ((_scrollRect.vertical && direction == ViewSwipeHandler.DragDirection.Vertical)
                || _scrollRect.horizontal && direction == ViewSwipeHandler.DragDirection.Horizontal
                || direction == ViewSwipeHandler.DragDirection.Undecided)
            {
                _scrollRect.enabled = true;
            }
        }
    }
}
