/*
 * Lets the player pay coins to enter the current tournament, or sends them to buy more coins when
 * they cannot afford it. Every entry point first re-checks the tournament through GetTournament,
 * which closes the alert if there is no joinable tournament. On a successful server entry the
 * coins are deducted locally and a welcome alert is shown, a failure shows an error alert, and
 * either way this alert closes. Initialize must be called to pick which cost button is visible.
 */
using IXBERO.AlertSystem;
using IXBERO.Localization;
using MELROREN.Audio;
using MELROREN.Controller;
using MELROREN.GameSparks;
using UnityEngine;
using UnityEngine.UI;


namespace MELROREN.UI
{
    public class JoinTournamentAlert: Alert
    {
        [SerializeField][Header("Button content")]
        private GameObject enoughCoinsButton = null;
        [SerializeField]
        private Text enoughCoinsCost = null;

        [SerializeField]
        private GameObject insufficientCoinsButton = null;
        [SerializeField]
        private Text insufficientCoinsCost = null;

        [SerializeField][Header("Busy waiting")]
        private GameObject spinner = null;

        /// <summary>
        /// The alert cannot be dismissed through the generic cancel path; only the close button or
        /// the flows below hide it.
        /// </summary>
        public override bool Cancellable
        {
            get { return false; }
        }
        public void Initialize()
        {
            SetButtons();
        }
        public void OnCloseButtonClicked()
        {
            Close();
        }
        public void OnActionButtonClicked()
        {
            Tournament tournament = GetTournament();
            if (tournament == null)
            {
                return;
            }
            
            if (HasEnoughCoins(tournament))
            {
                // The spinner stays on until the entry result arrives or the alert closes.
                spinner.SetActive(true);
                var player = RootController.Instance.Player;
                RootController.Instance.GameSparksControllerGame.TournamentController.EnterTournament(
                        player,
                        result =>
                        {
                            spinner.SetActive(false);
                            if(result.Success)
                            {
                                // Coins are spent only after the server reports success, so a
                                // failed entry leaves the balance untouched.
                                player.SpendCoins(tournament.EntryCostCoins);
                                AlertController.Instance.Show<GenericAlert>((alert) =>
                                {
                                    alert.ConfigureAsSingleButtonAlert(Localization.Key("tournament_welcome_message"), Localization.Key("tournament_welcome_ok_button"));
                                });
                            } else
                            {
                                AlertController.Instance.Show<GenericAlert>((alert) =>
                                {
                                    alert.LookLikeOkAlert(Localization.Key("ALDEFEN_ERROR"));
                                });
                            }
                            Close();
                        }
                    );
            } else
            {
                AlertController.Instance.Show<BuyMoreCoinsAlert>((BuyMoreCoinsAlert alert) =>
                {
                    alert.SetData(tournament.EntryCostCoins);

                    // Declared as null first so each handler can unsubscribe both itself and the
                    // other one.
                    Alert.HiddenEventHandler onHidden = null;
                    System.Action onGotoShop = null;
                    onHidden = delegate (Alert buyAlert)
                    {
                        alert.HiddenEvent -= onHidden;
                        alert.GotoShopEvent -= onGotoShop;
                        // Coins may have changed while the purchase alert was open, so the cost
                        // buttons are chosen again; if the tournament is no longer joinable this
                        // closes the alert.
                        SetButtons();
                    };
                    onGotoShop = delegate ()
                    {
                        alert.HiddenEvent -= onHidden;
                        alert.GotoShopEvent -= onGotoShop;
                        // Going to the shop closes this alert as well.
                        Close();
                    };

                    alert.HiddenEvent += onHidden;
                    alert.GotoShopEvent += onGotoShop;
                });
            }
        }
        private void Close()
        {
            spinner.SetActive(false);
            Hide();
        }
        private Tournament GetTournament()
        {
            var tournament = RootController.Instance.GameSparksControllerGame.TournamentController.CurrentTournament;
            // A tournament that is unavailable or already entered is treated the same as no
            // tournament.
            if (tournament == null || !tournament.IsAvailable || tournament.Entered)
            {
                Close();
                return null;
            }
            return tournament;
        }
        private bool HasEnoughCoins(Tournament tournament)
        {
            // Equal counts as enough; e.g. 100 coins with an entry cost of 100 allows entry.
            return RootController.Instance.Player.Coins >= tournament.EntryCostCoins;
        }
        private void SetButtons()
        {
            Tournament tournament = GetTournament();
            if (tournament == null)
            {
                return;
            }
            bool hasEnoughCoins = HasEnoughCoins(tournament);
            // Only the cost label of the button that will be visible is updated.
            Text costText = hasEnoughCoins ? enoughCoinsCost : insufficientCoinsCost;
            TextLocalizer.SetOriginalText(costText, Localization.Integer(tournament.EntryCostCoins));
            enoughCoinsButton.SetActive(hasEnoughCoins);
            insufficientCoinsButton.SetActive(!hasEnoughCoins);
        }
    }
}
