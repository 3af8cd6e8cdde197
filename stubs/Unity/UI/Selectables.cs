// Stand-in for the Unity engine: UI Selectable, Button and Toggle (hold their state, raise onClick/onValueChanged on a click; draw nothing).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
    }

    [Serializable]
    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
    }

    [DisallowMultipleComponent]
    public class Selectable : UIBehaviour
    {
        public ColorBlock colors { get; set; }
        public SpriteState spriteState { get; set; }
        public Graphic targetGraphic { get; set; }
        public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }
        public bool interactable { get; set; } = true;

        // A click counts on an active, interactable selectable that no enabled CanvasGroup above makes non-interactable.
        internal bool Clickable()
        {
            if (!isActiveAndEnabled || !interactable)
                return false;
            // Walks all the way to the root, while Unity's Selectable stops at a CanvasGroup with
            // ignoreParentGroups set.
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.interactable)
                        return false;
                }
            }
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            // eventData is ignored, so any pointer button clicks, while Unity's Button and Toggle
            // answer only the left button.
            if (Clickable())
                onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        private bool _isOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get { return _isOn; }
            set
            {
                if (_isOn == value)
                    return;
                _isOn = value;
                onValueChanged.Invoke(_isOn);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (Clickable())
                isOn = !isOn;
        }
    }
}
