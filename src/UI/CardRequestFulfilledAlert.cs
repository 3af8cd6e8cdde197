/*
 * Shows that a card request was fulfilled: the player's found card with the requested name, and
 * the donated amount formatted with the "amount" text.
 */
using UnityEngine;
using TMPro;
using IXBERO.AlertSystem;
using IXBERO.Localization;
using MELROREN.GameSparks;
using MELROREN.Controller;
using MELROREN.Model;

namespace MELROREN.UI {
    public class CardRequestFulfilledAlert : Alert {
        [SerializeField] private UIBareCardPresenter  card;
        [SerializeField] private TextMeshProUGUI      title;
        [SerializeField] private TextMeshProUGUI      cardAmount;

        public void SetData(MELRORENFeedController.CardRequestEntry entry) {
            // Matches the request to the player's found cards by card name.
            PlayerCard foundCard = RootController.Instance.Player.FoundCardCollection.Find(x => x.Name == entry.CardName);
            card.SetCard(foundCard);
            TextLocalizer.SetOriginalText(cardAmount, Localization.Format(Localization.Key("amount"), Localization.Integer(entry.AmountDonated)));
        }
    }
}
