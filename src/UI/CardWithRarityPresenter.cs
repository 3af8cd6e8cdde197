using MELROREN.Controller;
using IXBERO.Localization;
using MELROREN.Properties;
using UnityEngine;
using UnityEngine.UI;
using IXBERO.UI;

namespace MELROREN.UI
{
	/// <summary>
	/// A card presenter that shows the rarity of a card. Clicking it only shows the card info,
	/// unlike the <see cref="CollectionCardPresenter"/> for example.
	/// </summary>
	public class CardWithRarityPresenter : MonoBehaviour
	{
		#region Exposed in Unity

		[SerializeField]
		private Image frameImage;

		[SerializeField]
		private Image cardImage;

		[SerializeField]
		private CardFrameImages cardRarityImages;

		[SerializeField]
		private TMPro.TextMeshProUGUI rarityLabel;

		#endregion


		private CardProperties _cardProperties;
		private Model.PlayerCard _card;

		/// <summary>
		/// Set the properties of this card presenter.
		/// </summary>
		/// <param name="card">The card.</param>
		public void SetData(CardProperties card)
		{
			// Calling again with the same properties instance returns early, so the player card
			// lookup and sprite loading are skipped.
			if (_cardProperties == card) { return; }
			_cardProperties = card;
			// The owned card is looked up by base key and kept for the info view; the sprites and
			// label below come from the properties alone.
			_card = RootController.Instance.Player.GetCardByName(_cardProperties.BaseKey);
			frameImage.sprite = cardRarityImages.GetFrameImage2D(card.Rarity);
			cardImage.sprite = RootController.Instance.CardSpriteLoadingController.GetCardHeadSprite(card.SpriteIdentifier);
			rarityLabel.SetOriginalText(Localization.Colored(GlobalUIColors.GetRarityColor(card.Rarity), CalrofenLocalizations.GetRarity(card.Rarity)));
		}

		/// <summary>
		/// Called when a card is clicked. Handles the showing of the card info to see the properties of the card.
		/// </summary>
		public void OnCardClicked()
		{
			var cardInfoVC = NavigationController.Instance.Show("CardInfoView") as CardInfoViewController;
			cardInfoVC.Init(_card);
			// The predicate always returns false, so the use button is never allowed from this
			// presenter.
			cardInfoVC.SetUseButtonAllowedPredicate(x => false);
		}
	}
}
