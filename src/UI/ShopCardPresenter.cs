/*
 * Shows a player card offered in the shop. SetCard stores the card, hands it to the progress bar,
 * loads the head sprite through the root controller's sprite loader, and picks the frame sprite
 * and localized rarity text from the card's rarity. It holds no event subscriptions, so calling
 * SetCard again just overwrites the previous card's visuals.
 */
using MELROREN.Audio;
using IXBERO.Localization;
using MELROREN.Battle;
using MELROREN.Controller;
using MELROREN.Effects;
using MELROREN.Model;
using MELROREN.Properties;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
	/// <summary>
	/// Preview card for random cards to buy in the shop.
	/// </summary>
	public class ShopCardPresenter : MonoBehaviour
	{
		#region exposed in Unity
		[SerializeField]
		private Image frontFrame;

		[SerializeField]
		private CardFrameImages cardRarityImages;

		[SerializeField]
		private Image frontImage;

		[SerializeField]
		private TMPro.TextMeshProUGUI rarityLabel;

		[SerializeField]
		private CardProgressBar progressBar;
		#endregion

		public PlayerCard Card { get; private set; }

		/// <summary>
		/// Set the specified card.
		/// </summary>
		/// <param name="card">Card.</param>
		public void SetCard(PlayerCard card)
		{
			Card = card;
			progressBar.SetCard(card);
			frontImage.sprite = RootController.Instance.CardSpriteLoadingController.GetCardHeadSprite(card.Properties.SpriteIdentifier);
			frontFrame.sprite = cardRarityImages.GetFrameImage2D(card.Rarity);
			// The rarity text is set without a rarity color.
			rarityLabel.SetOriginalText(CalrofenLocalizations.GetRarity(card.Rarity));
		}
	}
}
