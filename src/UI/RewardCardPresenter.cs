using IXBERO.AlertSystem;
using MELROREN.Controller;
using MELROREN.Properties;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
	/// <summary>
	/// Card presenter for a card in the reward screens that pop up after a battle has been won and a user is rewarded with new cards.
	/// </summary>
	public class RewardCardPresenter : MonoBehaviour
	{
		#region Exposed in Unity

		[SerializeField]
		private Image backgroundRarityImage;

		[SerializeField]
		private Image cardImage;

		[SerializeField]
		private CardFrameImages cardRarityImages;

		#endregion

		/// <summary>
		/// The current card properties set in this presenter
		/// </summary>
		public CardProperties Card { get; private set; }

		/// <summary>
		/// Sets the card for this presenter.
		/// </summary>
		/// <param name="card">Card.</param>
		public void SetCard(CardProperties card)
		{
			Card = card;
			// Only the head sprite and rarity frame are shown; no player data is read.
			cardImage.sprite = RootController.Instance.CardSpriteLoadingController.GetCardHeadSprite(card.SpriteIdentifier);
			backgroundRarityImage.sprite = cardRarityImages.GetFrameImage2D(card.Rarity);
		}

		/// <summary>
		/// Called when the card has been clicked; Showing the card info of 
		/// <see cref="P:MELROREN.UI.RewardCardPresenter.Card"/>.
		/// </summary>
		public void OnCardClicked()
		{
			// The alert gets the card properties alone, with no owned level.
			AlertController.Instance.Show<CardInfoAlert>(alert => {
				alert.Init(Card);
			});
		}
	}
}
