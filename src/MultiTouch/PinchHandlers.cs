using UnityEngine.EventSystems;

namespace MELROREN.MultiTouch
{
    /// <summary>
    /// Receives the step in which a second finger touches down and a pinch starts.
    /// </summary>
    public interface IBeginPinchHandler : IEventSystemHandler
    {
        void OnBeginPinch(PinchEventData eventData);
    }

    /// <summary>
    /// Receives every step of a pinch while both fingers move.
    /// </summary>
    public interface IPinchHandler : IEventSystemHandler
    {
        void OnPinch(PinchEventData eventData);
    }

    /// <summary>
    /// Receives the step in which one of the two fingers lifts and the pinch ends.
    /// </summary>
    public interface IEndPinchHandler : IEventSystemHandler
    {
        void OnEndPinch(PinchEventData eventData);
    }
}
