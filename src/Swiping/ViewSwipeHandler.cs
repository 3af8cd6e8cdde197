/*
 * Decides whether a drag pages between tab views or is vertical, and drives the
 * NavigationController to match. OnBeginDrag claims one pointer and announces that direction
 * resolution has started. OnDrag fixes the direction once the pointer has moved far enough and
 * feeds horizontal movement into the pager. OnSwipe or OnEndDrag then release the pointer and
 * either switch to the neighbouring tab or snap to the most visible view. Listeners hear about
 * direction changes and about resolutions cancelled before any direction was chosen.
 */
using System.Collections.Generic;
using IXBERO.Core.Utilities;
using IXBERO.UI;
using MELROREN.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MELROREN.Swiping
{
    public class ViewSwipeHandler : MonoBehaviour
    {
        public enum DragDirection
        {
            Undecided,
            Vertical,
            Horizontal,
        }

        /// <summary>
        /// Means no pointer is claimed; IsDragging compares against it.
        /// </summary>
        private const int INVALID_TOUCH_ID = -1;

        public event System.Action<DragDirection> OnDragDirectionChangedEvent;
        public event System.Action OnDirectionResolutionStartedEvent;
        public event System.Action OnDirectionResolutionCancelledEvent;

        void FireOnDragDirectionChangedEvent()
        {
            if (OnDragDirectionChangedEvent != null)
                OnDragDirectionChangedEvent(_dragDirection);
        }

        void FireOnDirectionResolutionStartedEvent()
        {
            if (OnDirectionResolutionStartedEvent != null)
                OnDirectionResolutionStartedEvent();
        }

        void FireOnDirectionResolutionCancelledEvent()
        {
            if (OnDirectionResolutionCancelledEvent != null)
                OnDirectionResolutionCancelledEvent();
        }

        private DragDirection _dragDirection = DragDirection.Undecided;
        private NavigationController _navigationController;
        private List<string> _tabButtons;

        /// <summary>
        /// The cosine of the largest angle away from pure left or right that still counts as a
        /// swipe; 0.707 is about 45 degrees.
        /// </summary>
        [Tooltip("The higher this number, the closer a swipe must be to 'left' or 'right' before it is accepted.")]
        [SerializeField, Range(0.0f, 1.0f)]
        private float swipeAcceptanceCriterion = 0.707f;

        /// <summary>
        /// Compared with the absolute cosine to the vertical axis, so up and down both count; at
        /// 0.707, a drag within about 45 degrees of vertical is treated as vertical.
        /// </summary>
        [SerializeField, Tooltip("The higher this number, the closer a swipe must be to 'up' or 'down' before it is regarded as a vertical drag."), Range(0.0f, 1.0f)]
        private float verticalDragThreshold = 0.707f;

        /// <summary>
        /// Distance in inches the pointer must travel from the drag start before a direction is
        /// chosen.
        /// </summary>
        [SerializeField]
        private float dragDecideThreshold = 0.5f;

        private Vector2 _dragStart = Vector2.zero;
        private int _dragTouchId = INVALID_TOUCH_ID;

        public bool IsDragging 
        {
            get { return _dragTouchId != INVALID_TOUCH_ID; }
        }

        public DragDirection CurrentDragDirection 
        {
            get { return _dragDirection; }
            private set
            {
                // Setting the same value again fires no event.
                if (_dragDirection != value)
                {
                    _dragDirection = value;
                    FireOnDragDirectionChangedEvent();
                }
            }
        }

        public int TrackedPointerId
        {
            get {  return _dragTouchId; }
        }

        protected void Start()
        {
            _tabButtons = TabBarController.Instance.NavigationButtonViewNames.ToList();
            _navigationController = NavigationController.Instance;
            // Passing false keeps a cancellation event from firing during setup.
            ResetDrag(false);
        }

        public void OnSwipe(SwipeEventData eventData)
        {
            // Read before ResetDrag, which puts the direction back to Undecided.
            DragDirection dragDirectionBefore = CurrentDragDirection;

            // Only the claimed pointer's swipe is handled, and it releases the claim even when the
            // component is disabled.
            if (IsTrackingPointerId(eventData.pointerId))
            {
                ResetDrag();
            }
            else
            {
                return;
            }

            if (!enabled)
                return;

            // A swipe that follows a vertical drag changes no view.
            if (dragDirectionBefore == DragDirection.Horizontal || dragDirectionBefore == DragDirection.Undecided)
            {
                Vector2 normalizedVector = (eventData.end - eventData.start).normalized;

                // A drag to the left moves to the next tab (index + 1) and a drag to the right to
                // the previous one; a swipe inside neither cone snaps back.
                if (Vector2.Dot(normalizedVector, Vector2.left) >= swipeAcceptanceCriterion)
                {
                    SwitchViewToDirection(1);
                }
                else if (Vector2.Dot(normalizedVector, Vector2.right) >= swipeAcceptanceCriterion)
                {
                    SwitchViewToDirection(-1);
                }
                else
                {
                    SnapToMostVisibleView();
                }
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!enabled || !IsTrackingPointerId(eventData.pointerId))
                return;

            // Example: at 160 dpi, 80 px of travel is 0.5 in and decides the direction; a move
            // straight up gives a vertical dot product of 1, so the drag is Vertical.
            if (CurrentDragDirection == DragDirection.Undecided)
            {
                Vector2 distanceVector = (eventData.position - _dragStart);
                float distanceInch = distanceVector.magnitude / Screen.dpi;
                if (distanceInch >= dragDecideThreshold)
                {
                    Vector2 normalized = distanceVector.normalized;

                    float verticalDotProduct = Mathf.Abs(Vector2.Dot(normalized, Vector2.up));
                    if (verticalDotProduct >= verticalDragThreshold)
                    {
                        CurrentDragDirection = DragDirection.Vertical;
                    }
                    else
                    {
                        CurrentDragDirection = DragDirection.Horizontal;
                    }
                }
            }

            if (CurrentDragDirection == DragDirection.Vertical)
            {
                return;
            }
            else if (CurrentDragDirection == DragDirection.Horizontal)
            {
                // The move is turned into a fraction of the screen width and added with the
                // opposite sign; for example, a 54 px move left on a 1080 px screen adds 0.05.
                float draggPositionDeltaX = (eventData.delta.x / Screen.width);
                _navigationController.AddToPagerPosition(-draggPositionDeltaX);
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // A second pointer that starts while one is claimed is ignored, and the first keeps
            // control.
            if (!IsDragging)
            {
                CurrentDragDirection = DragDirection.Undecided;
                _dragTouchId = eventData.pointerId;
                _dragStart = eventData.position;
                FireOnDirectionResolutionStartedEvent();
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (IsTrackingPointerId(eventData.pointerId))
            {
                ResetDrag();
            }
            else
            {
                return;
            }

            if (!enabled)
                return;

            SnapToMostVisibleView();
        }

        private bool IsTrackingPointerId(int pointerId)
        {
            return _dragTouchId == pointerId;
        }

        private void ResetDrag(bool fireResolutionEndedEvent = true)
        {
            // Leaving a decided direction fires a change back to Undecided. If no direction was
            // ever decided, listeners get a cancellation instead, when one is requested.
            if (_dragDirection != DragDirection.Undecided)
            {
                CurrentDragDirection = DragDirection.Undecided;
            }
            else if (fireResolutionEndedEvent)
            {
                FireOnDirectionResolutionCancelledEvent();
            }

            _dragTouchId = INVALID_TOUCH_ID;
        }

        private void SnapToMostVisibleView()
        {
            _navigationController.Show(_navigationController.MostVisibleView.name);
        }

        private void SwitchViewToDirection(int direction)
        {
            ViewController view = _navigationController.MostVisibleView;

            if (view == null)
                return;

            // The view must be one of the tab bar's views and the neighbour must exist, so at
            // either end of the list the swipe does nothing.
            int tabButtonsPosition = _tabButtons.IndexOf(view.name);

            if (tabButtonsPosition < 0 || tabButtonsPosition + direction < 0 || tabButtonsPosition + direction >= _tabButtons.Count)
                return;

            _navigationController.Show(_tabButtons[tabButtonsPosition + direction]);
        }
    }
}
