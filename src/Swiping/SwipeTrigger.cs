/*
 * Turns drag callbacks into either a swipe or an ordinary end of drag. Begin and drag events are
 * passed on as they arrive, while a record for each pointer tracks the start point, latest
 * position and start time. When the drag ends, the record's average speed decides whether the
 * swipe event or the end-drag event is raised, never both.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace MELROREN.Swiping
{
    public class SwipeTrigger : MonoBehaviour, IDragHandler, IEndDragHandler, IBeginDragHandler
    {
        [SerializeField]
        private SwipeTriggerEvent swipeTriggerEvent;

        [SerializeField]
        private DragTriggerEvent dragTriggerEvent;

        [SerializeField]
        private EndDragTriggerEvent endDragTriggerEvent;

        [SerializeField]
        private BeginDragTriggerEvent beginDragTriggerEvent;

        [SerializeField]
        private float swipeVelocityThreshold = 4.3f;

        /// <summary>
        /// Keyed by pointer id so that simultaneous drags are tracked separately; each entry lives
        /// from OnBeginDrag until OnEndDrag removes it.
        /// </summary>
        private Dictionary<int, Swipe> _swipes = new Dictionary<int, Swipe>();

        /// <summary>
        /// Average speed in inches per second from the start to the latest recorded position, timed
        /// up to now. Example: 200 px at 160 dpi is 1.25 in, and over 0.25 s that gives 5, which is
        /// above the default threshold of 4.3.
        /// </summary>
        public static float GetSwipeVelocity(Swipe swipe)
        {
            Vector2 distanceVector = swipe.end - swipe.start;
            TimeSpan duration = DateTime.UtcNow - swipe.startTime;
            float distanceInch = distanceVector.magnitude / Screen.dpi;
            return distanceInch / (float)duration.TotalSeconds;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            beginDragTriggerEvent.Invoke(eventData);

            // A pointer that is already tracked keeps its first record. The start uses the press
            // position, so any movement before the drag began also counts.
            if (!_swipes.ContainsKey(eventData.pointerId))
            {
                Swipe swipe = new Swipe
                {
                    start = eventData.pressPosition,
                    end = eventData.position,
                    startTime = DateTime.UtcNow
                };
                _swipes.Add(eventData.pointerId, swipe);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            dragTriggerEvent.Invoke(eventData);

            if (!_swipes.ContainsKey(eventData.pointerId))
                return;

            _swipes[eventData.pointerId].end = eventData.position;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // An end from an untracked pointer raises no event at all.
            if (!_swipes.ContainsKey(eventData.pointerId))
                return;

            Swipe swipe = _swipes[eventData.pointerId];
            float velocity = GetSwipeVelocity(swipe);
            _swipes.Remove(eventData.pointerId);

            // A speed exactly equal to the threshold counts as a swipe.
            if (velocity >= swipeVelocityThreshold)
            {
                SwipeEventData swipeEventData = new SwipeEventData(EventSystem.current)
                {
                    start = swipe.start,
                    end = swipe.end,
                    velocity = velocity,
                    pointerId = eventData.pointerId
                };
                swipeTriggerEvent.Invoke(swipeEventData);
            }
            else
            {
                endDragTriggerEvent.Invoke(eventData);
            }
        }

        public class Swipe
        {
            public Vector2 start;
            public Vector2 end;
            public DateTime startTime;
        }

        [Serializable]
        public class SwipeTriggerEvent : UnityEvent<SwipeEventData>
        {
        }

        [Serializable]
        public class DragTriggerEvent : UnityEvent<PointerEventData>
        {
        }

        [Serializable]
        public class BeginDragTriggerEvent : UnityEvent<PointerEventData>
        {
        }

        [Serializable]
        public class EndDragTriggerEvent : UnityEvent<PointerEventData>
        {
        }
    }
}
