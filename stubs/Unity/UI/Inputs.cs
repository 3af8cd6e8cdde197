// Stand-in for the Unity engine: the UI input field (holds its text, raises onValueChanged when the text changes)
// and the event trigger (calls its pointer-click entries on a click); no keyboard or pointer is read.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] private string _text = string.Empty;
        [SerializeField] private OnChangeEvent _onValueChanged = new OnChangeEvent();

        public OnChangeEvent onValueChanged { get { return _onValueChanged; } }

        public string text
        {
            get { return _text; }
            set
            {
                if (_text == (value ?? string.Empty))
                    return;
                _text = value ?? string.Empty;
                _onValueChanged.Invoke(_text);
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public enum EventTriggerType { PointerClick }

    public class EventTrigger : MonoBehaviour, IPointerClickHandler
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        [SerializeField] private List<Entry> _triggers = new List<Entry>();

        public List<Entry> triggers { get { return _triggers; } }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            foreach (Entry entry in _triggers)
            {
                if (entry.eventID == EventTriggerType.PointerClick)
                    entry.callback.Invoke(eventData);
            }
        }
    }
}
