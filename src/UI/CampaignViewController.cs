/*
 * Handles button clicks on the campaign screen. Pack claims are passed to the root card pack
 * controller, and Battle loads the world map scene, asking yes or no first when all card pack
 * slots are full.
 */
using IXBERO.AlertSystem;
using MELROREN.CardPacks;
using MELROREN.Controller;
using MELROREN.SceneLoading;
using UnityEngine;
using Localization = IXBERO.Localization.Localization;

namespace MELROREN.UI
{
    public class CampaignViewController : ViewController
    {
        public const string CampaignViewStateKey = "CampaignViewState";

        [SerializeField] private CardPackController cardPackController;

        /// <summary>
        /// Set in Start from the root controller and separate from the serialized
        /// cardPackController field. The claim handlers read this one, so they need Start to have
        /// run first.
        /// </summary>
        private CardPackRootController _cardPackController;

        public override string ViewName => "CampaignView";
        public CardPackController CardPackController => cardPackController;

        public void OnBattleClicked()
        {
            if (RootController.Instance.CardPackController.AllSlotsFull)
            {
                // The yes callback still loads the world map. No action is passed for the other
                // choice, so the player stays on this screen.
                AlertController.Instance.Show<GenericAlert>(x => x.LookLikeYesNoAlert(
                    Localization.Key("cardpack_slots_full"), () => RegularLoader.LoadScene("WorldMap", null), null),
                    null);
            }
            else
            {
                RegularLoader.LoadScene("WorldMap", null);
            }
        }

        public void OnClaimFreeVictoryPack()
        {
            _cardPackController.ClaimFreeVictoryPack();
        }

        public void OnClaimFreeTimedPack()
        {
            _cardPackController.ClaimFreeTimedPack();
        }

        public void OnSettingsButtonClicked()
        {
            AlertController.Instance.Show<SettingsAlert>(null);
        }

        protected override void Start()
        {
            base.Start();
            _cardPackController = RootController.Instance.CardPackController;
        }
    }
}
