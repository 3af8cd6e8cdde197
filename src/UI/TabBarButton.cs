using IXBERO.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
    /// <summary>
    /// Wraps one tab-bar button. ToggleButton enables or disables the Button component, which
    /// controls clicks. SetButtonActive swaps between the active and inactive graphics. The badge
    /// methods show a counter badge and two exclamation badges; the special one may be left
    /// unassigned.
    /// </summary>
    public class TabBarButton : MonoBehaviour
    {
        [SerializeField] private Button button;
        [SerializeField] private GameObject activeGraphics;
        [SerializeField] private GameObject inactiveGraphics;

        [SerializeField] private GameObject badgeRoot;
        [SerializeField] private Text badgeText;

        [SerializeField] private GameObject exclamationBadgeRoot;
        [SerializeField] private GameObject specialExclamationBadgeRoot;

        public void ToggleButton(bool isActive)
        {
            button.enabled = isActive;
        }

        public void SetButtonActive(bool active)
        {
            activeGraphics.SetActive(active);
            inactiveGraphics.SetActive(!active);
        }

        public void SetBadge(bool visible, Localization.RawString text)
        {
            badgeRoot.SetActive(visible);
            // The badge text is set even when the badge is hidden, with the text content and
            // scaling reset.
            TextLocalizer.SetOriginalText(badgeText, text, resetTextContent: true, resetScaling: true);
        }

        public void SetExclamationBadge(bool visible)
        {
            exclamationBadgeRoot.SetActive(visible);
        }

        public void SetSpecialExclamationBadge(bool visible)
        {
            if(specialExclamationBadgeRoot != null)
                specialExclamationBadgeRoot.SetActive(visible);
        }

    }
}
