using IXBERO.AlertSystem;
using IXBERO.Localization;
using MELROREN.CardPacks;
using MELROREN.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
    /// <summary>
    /// Offers what can be done with a locked pack slot: start unlocking it (when no other slot
    /// unlocks), open it at once for diamonds, or open it for free once the speed-up boost is ready
    /// and a video can be played.
    /// </summary>
    public class OpenPackAlert : Alert
    {
        [SerializeField]
        private Text packNameText = null;

        [SerializeField]
        private Text timeText = null;

        [SerializeField]
        private Text speedUpCostText = null;

        [SerializeField]
        private GameObject startUnlockingButton = null;

        [SerializeField]
        private GameObject speedUpButton = null;

        [SerializeField]
        private GameObject freeSpeedUpButton = null;

        private CardPackPromise _promise;

        public void SetData(CardPackPromise promise)
        {
            _promise = promise;
            TextLocalizer.SetOriginalText(packNameText, CalrofenLocalizations.GetCardPackName(promise.Type));
            UpdateContent();
        }

        public void OnStartUnlockingClicked()
        {
            CardPackRootController controller = RootController.Instance.CardPackController;
            if (!_promise.IsUnlocking && !controller.IsUnlockingSomeSlot)
            {
                controller.StartOpeningSlot(_promise.OccupiedSlotIndex);
            }
            Hide();
        }

        /// <summary>
        /// Opens the pack for its speed-up cost; when diamonds fall short, offers the diamond shop
        /// instead.
        /// </summary>
        public void OnSpeedUpClicked()
        {
            bool spedUp = RootController.Instance.CardPackController.SpeedUpPack(_promise.OccupiedSlotIndex);
            Hide();
            if (!spedUp)
            {
                AlertController.Instance.Show<GenericAlert>(alert =>
                {
                    alert.ConfigureAsSingleButtonAlert(
                        Localization.Key("get_more_diamonds_in_the_store"),
                        Localization.Key("visit_the_store"),
                        ShopViewController.GotoDiamondSection);
                });
            }
        }

        public void OnFreeSpeedUpClicked()
        {
            if (CanSpeedUpForFree())
            {
                RootController.Instance.CardPackController.SpeedUpPackFree(_promise.OccupiedSlotIndex);
            }
            Hide();
        }

        /// <summary>
        /// The remaining time and the speed-up cost go down while the alert is open.
        /// </summary>
        private void Update()
        {
            if (_promise != null && Status == AlertStatus.Shown)
            {
                UpdateContent();
            }
        }

        private void UpdateContent()
        {
            CardPackRootController controller = RootController.Instance.CardPackController;
            if (_promise.IsUnlocking)
            {
                TextLocalizer.SetOriginalText(timeText, Localization.TimeSpan(_promise.TimeLeft));
            }
            else
            {
                TextLocalizer.SetOriginalText(timeText, Localization.TimeSpan(_promise.Properties.OpeningTime));
            }
            TextLocalizer.SetOriginalText(speedUpCostText, Localization.Integer(_promise.UpSpeedCostDiamonds));

            startUnlockingButton.SetActive(!_promise.IsUnlocking && !controller.IsUnlockingSomeSlot);
            speedUpButton.SetActive(true);
            freeSpeedUpButton.SetActive(CanSpeedUpForFree());
        }

        private bool CanSpeedUpForFree()
        {
            return _promise.CanUpspeed && RootController.Instance.VideoAdController.CanPlayVideo;
        }
    }
}
