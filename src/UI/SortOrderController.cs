/*
 * Manages six sort buttons as a radio group. Awake builds three maps: criterion to button, button
 * back to criterion, and button to its image. A click resolves the button to its criterion and
 * assigns CurrentSortOrder. That setter recolors the buttons and raises SortOrderSelectedEvent
 * with the old and new order. CurrentSortOrderIcon reads the sprite of the current button's image
 * through the same maps.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
    public class SortOrderController : MonoBehaviour
    {

        [SerializeField, Header("Sort buttons")] private Button energyCostButton;
        [SerializeField] private Button deployTimeButton;
        [SerializeField] private Button healthButton;
        [SerializeField] private Button attackTimeButton;
        [SerializeField] private Button damageButton;
        [SerializeField] private Button damagePerSecondButton;

        [SerializeField, Header("Button colors")] private Color checkedColor;
        [SerializeField] private Color uncheckedColor;

        [SerializeField, Header("Button images")] private Image energyCostButtonImage;
        [SerializeField] private Image deployTimeButtonImage;
        [SerializeField] private Image healthButtonImage;
        [SerializeField] private Image attackTimeButtonImage;
        [SerializeField] private Image damageButtonImage;
        [SerializeField] private Image damagePerSecondButtonImage;
        
        /// <summary>
        /// Starts at the enum's default value; only the CurrentSortOrder setter changes it.
        /// </summary>
        private SortCriterium _sortOrder;

        /// <summary>
        /// Filled in Awake; every lookup below needs these maps, so nothing may use them before
        /// Awake runs.
        /// </summary>
        private Dictionary<SortCriterium, Button> _sortingToButton = new Dictionary<SortCriterium, Button>();
        private Dictionary<Button, SortCriterium> _buttonToSorting = new Dictionary<Button, SortCriterium>();
        private Dictionary<Button, Image> _buttonToIcon = new Dictionary<Button, Image>();

        private const SortCriterium DefaultSortOrder = SortCriterium.EnergyCost;

        private void FireSortOrderSelectedEvent(SortCriterium oldSortOrder, SortCriterium newSortOrder)
        {
            if (SortOrderSelectedEvent != null)
            {
                SortOrderSelectedEvent(oldSortOrder, newSortOrder);
            }
        }

        // Event fired when a new sort order is selected.
        public event Action<SortCriterium, SortCriterium> SortOrderSelectedEvent;

        public IEnumerable<Button> SortButtons
        {
            get
            {
                foreach (var button in _sortingToButton.Values)
                {
                    yield return button;
                }
            }
        }

        public SortCriterium CurrentSortOrder
        {
            // getter and setter of currently active sort order
            get
            {
                return _sortOrder;
            }
            set
            {
                // The event fires even when value equals the current order, with old and new
                // equal; only the recoloring is skipped then.
                SortCriterium oldValue = _sortOrder;
                if (_sortOrder != value)
                {
                    _sortOrder = value;
                    SetCheckedButton(_sortingToButton[value]); // ensure up to date appearance
                }
                FireSortOrderSelectedEvent(oldValue, value); // notify UI clients of new selected sort order
            }
        }

        public Sprite CurrentSortOrderIcon
        {
            // Two lookups: criterion to button, then button to its Image, returning the sprite
            // that Image currently shows.
            get { return _buttonToIcon[_sortingToButton[CurrentSortOrder]].sprite; }
        }

        private void Awake()
        {
            // initialize mapping from sort order to button
            _sortingToButton[SortCriterium.EnergyCost] = energyCostButton;
            _sortingToButton[SortCriterium.DeployTime] = deployTimeButton;
            _sortingToButton[SortCriterium.Health] = healthButton;
            _sortingToButton[SortCriterium.AttackTime] = attackTimeButton;
            _sortingToButton[SortCriterium.Damage] = damageButton;
            _sortingToButton[SortCriterium.DamagePerSecond] = damagePerSecondButton;

            // check that every button is set and initialize mapping from button to sort order
            foreach (SortCriterium criterium in _sortingToButton.Keys)
            {
                Button b;
                // Every key was just added, so TryGetValue always finds it; the null check catches
                // buttons left unassigned in the inspector.
                _sortingToButton.TryGetValue(criterium, out b);
                if (b == null)
                {
                    Debug.LogError("Sort button for " + criterium + " is not set", this);
                }
                else
                {
                    // Unassigned buttons get no reverse entry, so only assigned buttons can be
                    // resolved by OnButtonClicked.
                    _buttonToSorting[b] = criterium;
                }
            }

            // initialize mapping from button to button image
            _buttonToIcon[energyCostButton] = energyCostButtonImage;
            _buttonToIcon[deployTimeButton] = deployTimeButtonImage;
            _buttonToIcon[healthButton] = healthButtonImage;
            _buttonToIcon[attackTimeButton] = attackTimeButtonImage;
            _buttonToIcon[damageButton] = damageButtonImage;
            _buttonToIcon[damagePerSecondButton] = damagePerSecondButtonImage;
        }

        private void Start()
        {
            // Applies the initial checked color once Awake has built the maps, since nothing else
            // colors the buttons until the order changes.
            SetCheckedButton(_sortingToButton[CurrentSortOrder]);  // ensure up to date appearance
        }

        // Set the active sort order and fire a SortOrderSelected event.
        public void OnButtonClicked(Button clickedButton)
        {
            // The button must be one of the assigned sort buttons; any other throws
            // KeyNotFoundException from the lookup.
            CurrentSortOrder = _buttonToSorting[clickedButton];
        }

        public void SetButtonsEnabled(bool enabled)
        {
            foreach (var button in SortButtons)
            {
                // Skips criteria whose button was never assigned.
                if (button != null)
                {
                    button.interactable = enabled;
                }
            }
        }

        /// <summary>
        /// Gives checkedButton the checked color and every other button the unchecked color.
        /// </summary>
        private void SetCheckedButton(Button checkedButton){

            // remove checked state from all buttons
			foreach (KeyValuePair<SortCriterium, Button> entry in _sortingToButton) {
				Button b = entry.Value;
                Color normalColor = b == checkedButton ? checkedColor : uncheckedColor;
                // ColorBlock is a struct, so it is copied, changed and assigned back; the
                // assignment only happens when the color actually differs.
                var colorBlock = b.colors;
                if (colorBlock.normalColor != normalColor)
                {
                    colorBlock.normalColor = normalColor;
                    b.colors = colorBlock;
                }
			}
        }

    }
}
