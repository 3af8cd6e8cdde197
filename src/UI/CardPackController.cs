/*
 * Connects the on-screen card pack slots to the root card pack controller. On Awake it initialises
 * each slot presenter from the root controller's promises and subscribes to its add, unlock, open
 * and buy events. OnDestroy removes the same four handlers. A slot click is resolved to an index
 * and handled by ClaimPack, which shows an info alert, asks the root controller to open an
 * available pack, or shows an unlock alert whose showing, shown and hidden stages are re-raised as
 * this class's events. Bought and opened packs go through ShowPack, which opens the card pack view
 * and sets the view that follows it.
 */
using IXBERO.AlertSystem;
using IXBERO.UI;
using MELROREN.Audio;
using MELROREN.Controller;
using MELROREN.Model;
using MELROREN.Track;
using UnityEngine;
using MELROREN.CardPacks;

namespace MELROREN.UI
{
    public class CardPackController : MonoBehaviour
    {
        /////////////
        // Events  //
        /////////////
        #region Events
        public delegate void UnlockAlertShowingEventHandler(Alert alert);
        public delegate void UnlockAlertShownEventHandler(Alert alert);
        public delegate void UnlockAlertHiddenEventHandler(Alert alert);

        public event UnlockAlertShowingEventHandler UnlockAlertShowingEvent;
        public event UnlockAlertShownEventHandler UnlockAlertShownEvent;
        public event UnlockAlertHiddenEventHandler UnlockAlertHiddenEvent;

        /// <summary>
        /// Each Fire method invokes its event only when it has subscribers, so raising it with no
        /// listeners does nothing.
        /// </summary>
        private void FireUnlockAlertShowingEvent(Alert alert)
        {
            if (UnlockAlertShowingEvent != null)
            {
                UnlockAlertShowingEvent(alert);
            }
        }

        private void FireUnlockAlertShownEvent(Alert alert)
        {
            if (UnlockAlertShownEvent != null)
            {
                UnlockAlertShownEvent(alert);
            }
        }

        private void FireUnlockAlertHiddenEvent(Alert alert)
        {
            if (UnlockAlertHiddenEvent != null)
            {
                UnlockAlertHiddenEvent(alert);
            }
        }
        #endregion

        ////////////
        // Inputs //
        ////////////
        #region Inputs
        [SerializeField]
        private CardPackSlotPresenter[] slots;
        #endregion

        /////////////////////
        // Mono life cycle //
        /////////////////////
        #region Mono life cycle
        private void Awake()
        {
            // Initialising our internal data
            // Fill slots
            CardPackRootController controller = RootController.Instance.CardPackController;
            // Slots are filled before the handlers are attached, so they start from the root
            // controller's current promises and unlocking state, and later changes arrive through
            // the handlers.
            FillSlots();

            // Listening for events
            controller.CardPackAddedEvent += OnCardPackAdded;
            controller.CardPackStartedUnlockingEvent += OnCardPackStartedUnlocking;
            controller.CardPackOpenedEvent += OnCardPackOpened;
            controller.CardPackBoughtEvent += OnCardPackBought;
        }

        private void OnDestroy()
        {
            // Removes exactly the four handlers added in Awake, so the root controller stops
            // calling into this component once it is destroyed.
            CardPackRootController controller = RootController.Instance.CardPackController;
            controller.CardPackAddedEvent -= OnCardPackAdded;
            controller.CardPackStartedUnlockingEvent -= OnCardPackStartedUnlocking;
            controller.CardPackOpenedEvent -= OnCardPackOpened;
            controller.CardPackBoughtEvent -= OnCardPackBought;
        }
        #endregion

        ////////////////////
        // Public Methods //
        ////////////////////
        #region Public methods
        public void OpenCardPack(CardPack cardPack, string openViewAfterExit = "")
        {
            // Only the Tutorial1 pack type records the tutorial tracking event, and every pack is
            // then shown. With the default empty openViewAfterExit, ShowPack goes to CampaignView
            // on exit.
            if (cardPack.Properties.PackType == CardPacks.CardPackType.Tutorial1)
            {
                Tracking.Instance.TrackEvent(EventIDs.TutorialBattleCardpack);
            }
            ShowPack(cardPack, openViewAfterExit);
        }

        /// <summary>
        /// Compares the clicked presenter by reference against the first Constants.CardPackSlots
        /// entries and claims each matching index, so slots must hold at least that many
        /// presenters.
        /// </summary>
        public void OnSlotClicked(CardPackSlotPresenter slot)
        {
            for (int i = 0; i < Constants.CardPackSlots; i++)
            {
                if (slots[i] == slot)
                {
                    ClaimPack(i);
                }
            }
        }

        /// <summary>
        /// Returns the presenter at slotIndex directly; the index must lie within slots.
        /// </summary>
        public CardPackSlotPresenter GetSlotPresenter(int slotIndex)
        {
            return slots[slotIndex];
        }
        #endregion

        /////////////////////
        // Private methods //
        /////////////////////
        #region Private methods
        private void OnCardPackBought(CardPack boughtPack)
        {
            // Passes the current view's name so that closing the card pack view returns to the
            // view the purchase was made from.
            ShowPack(boughtPack, NavigationController.Instance.CurrentView.ViewName);
        }

        private void OnCardPackAdded(int slot, CardPackPromise promiseAdded)
        {
            // The slot index comes from the root controller and selects the presenter directly.
            slots[slot].Init(promiseAdded);
        }

        private void OnCardPackStartedUnlocking(int slot, CardPackPromise promise)
        {
            slots[slot].StartUnlocking();

            // Disable every other slot
            for (int i = 0; i < slots.Length; i++)
            {
                // The unlocking slot gets false and every other slot gets true. With slot 1 of
                // three slots, the flags are true, false, true.
                slots[i].SetOtherIsUnlocking(i != slot);
            }
        }

        private void OnCardPackOpened(int slot, CardPack claimedPack)
        {
            // Show the summary view
            ShowPack(claimedPack, NavigationController.Instance.CurrentView.ViewName);

            // Do not update anything if it got automatically opened
            if (slot >= 0)
            {
                // Update slot
                slots[slot].Opened(claimedPack);

                // Update the other slots
                CardPackRootController controller = RootController.Instance.CardPackController;
                for (int i = 0; i < slots.Length; i++)
                {
                    // Recomputed after an open: a slot is flagged only while the root controller
                    // still unlocks some slot and that slot's OccupiedSlotIndex differs from it.
                    // If nothing is unlocking, every slot gets false.
                    slots[i].SetOtherIsUnlocking(controller.IsUnlockingSomeSlot && controller.CurrentlyUnlockingSlot.OccupiedSlotIndex != i);
                }
            }
        }

        /// <summary>
        /// Checks run in order: clicks are dropped while blocked, an empty slot shows an OK alert
        /// with a localized hint, an available pack is opened through the root controller, and a
        /// locked pack gets the unlock alert.
        /// </summary>
        private void ClaimPack(int slotNumber)
        {
            // Ignore clicks while an alert is showing or the card pack view is not hidden.
            if (AlertController.Instance.IsAlertShowing() ||
                !NavigationController.Instance.HasStatus<CardPackView>(ViewStatus.Hidden))
            {
                return;
            }

            CardPackRootController controller = RootController.Instance.CardPackController;
            CardPackPromise promise = controller.GetPromise(slotNumber);
            // A null promise means the slot holds no pack.
            if (promise == null)
            {
                AlertController.Instance.Show<GenericAlert>((alert) =>
                {
                    alert.LookLikeOkAlert(IXBERO.Localization.Localization.Key("defeat_to_win_card_packs"));
                });
            }
            else
            {
                if (promise.IsAvailable)
                {
                    // Open pack if it already has been unlocked
                    controller.OpenPack(slotNumber);
                }
                else
                {
                    // The showing event is raised and the alert filled inside the setup callback,
                    // before display. The shown event comes from the second callback and the
                    // hidden event from the alert's own hidden hook, which gives the order
                    // showing, shown, hidden.
                    AlertController.Instance.Show<OpenPackAlert>((showingAlert) =>
                    {
                        FireUnlockAlertShowingEvent(showingAlert);

                        showingAlert.SetData(promise);
                        showingAlert.AddOnHiddenEvent((alert) =>
                        {
                            FireUnlockAlertHiddenEvent(alert);
                        });
                    }, shownAlert => FireUnlockAlertShownEvent(shownAlert));
                }
            }
        }

        private void FillSlots()
        {
            CardPackRootController controller = RootController.Instance.CardPackController;
            for (int i = 0; i < Constants.CardPackSlots; i++)
            {
                // Every slot is initialised, including slots whose promise is null.
                slots[i].Init(controller.GetPromise(i));
                // When no slot is unlocking, SetOtherIsUnlocking is not called here, so slots keep
                // the state Init gives them.
                if (controller.IsUnlockingSomeSlot)
                {
                    slots[i].SetOtherIsUnlocking(i != controller.CurrentlyUnlockingSlot.OccupiedSlotIndex);
                }
            }
        }

        /// <summary>
        /// Shows the card pack view and registers where to go when it exits. It then starts the
        /// pack and plays the unlock sound.
        /// </summary>
        private void ShowPack(CardPack claimedPack, string openViewAfterExit = "")
        {
            CardPackView cardPackView = (CardPackView)NavigationController.Instance.Show("CardPackView");
            cardPackView.SetActionAfterExit(() => {
                // The exit action captures openViewAfterExit; a null or empty value falls back to
                // CampaignView.
                if (string.IsNullOrEmpty(openViewAfterExit))
                {
                    NavigationController.Instance.Show("CampaignView");
                }
                else
                {
                    NavigationController.Instance.Show(openViewAfterExit);
                }
            });
            cardPackView.OpenPack(claimedPack);
            AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.UnlockCardPack);
        }
        #endregion
    }
}
