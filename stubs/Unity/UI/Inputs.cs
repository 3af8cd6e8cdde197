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

        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } }

        public string text
        {
            get { return m_Text; }
            set
            {
                if (m_Text == (value ?? string.Empty))
                    return;
                m_Text = value ?? string.Empty;
                m_OnValueChanged.Invoke(m_Text);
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

        [SerializeField] private List<Entry> m_Delegates = new List<Entry>();

        public List<Entry> triggers { get { return m_Delegates; } }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            foreach (Entry entry in m_Delegates)
            {
                if (entry.eventID == EventTriggerType.PointerClick)
                    entry.callback.Invoke(eventData);
            }
        }
    }
}
