/*
 * Carries a finished swipe's start and end screen positions, its velocity in inches per second,
 * and the id of the pointer that made it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MELROREN.Swiping
{
    public class SwipeEventData : BaseEventData
    {
        public Vector2 start;
        public Vector2 end;
        public float velocity;
        public int pointerId;

        public SwipeEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }
    }
}
