using UnityEngine;
using UnityEngine.EventSystems;

namespace MELROREN.MultiTouch
{
    /// <summary>
    /// One step of a two-finger pinch: where the fingers' centre is on screen, how far it moved
    /// since the previous step and by how much the distance between the fingers grew.
    /// </summary>
    public class PinchEventData : BaseEventData
    {
        /// <summary>
        /// The step from the two touches' previous screen positions to their current ones.
        /// </summary>
        public PinchEventData(EventSystem eventSystem, Vector2 previousFirst, Vector2 previousSecond, Vector2 first, Vector2 second)
            : base(eventSystem)
        {
            Center = (first + second) * 0.5f;
            Delta = Center - (previousFirst + previousSecond) * 0.5f;
            float previousDistance = Vector2.Distance(previousFirst, previousSecond);
            // Fingers that started on the same point give no scale rather than an infinite one.
            ScaleDelta = previousDistance > 0f ? Vector2.Distance(first, second) / previousDistance : 1f;
        }

        /// <summary>
        /// The screen point halfway between the two touches.
        /// </summary>
        public Vector2 Center { get; private set; }

        /// <summary>
        /// The movement of Center in screen pixels since the previous step.
        /// </summary>
        public Vector2 Delta { get; private set; }

        /// <summary>
        /// The current distance between the touches over the previous one: above 1 when the
        /// fingers spread (zoom in), below 1 when they close.
        /// </summary>
        public float ScaleDelta { get; private set; }
    }
}
