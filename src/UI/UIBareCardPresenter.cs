using MELROREN.Controller;
using MELROREN.Model;
using MELROREN.Properties;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
	/// <summary>
	/// Used to present a <see cref="Model.PlayerCard"/>. This presenter can be used for example on results that 
	/// show a card in a grid.
	/// </summary>
	public class UIBareCardPresenter : MonoBehaviour
	{
		#region Exposed in Unity

		[SerializeField]
		protected Image backImage;

		[SerializeField]
		protected CardFrameImages cardRarityImages;

		[SerializeField]
		protected Image frontImage;

		#endregion

		/// <summary>
		/// A reference to the card that is being showed.
		/// </summary>
		public PlayerCard Card { get; private set; }

		/// <summary>
		/// Sets a new  <see cref="Model.PlayerCard"/>. Sets if the users owns that card and sets the properties in the presenter.
		/// </summary>
		/// <param name="card">Card.</param>
		public virtual void SetCard(PlayerCard card)
		{
			// Subclasses should call this first, since they read Card after it returns.
			Card = card;
			frontImage.sprite = RootController.Instance.CardSpriteLoadingController.GetCardHeadSprite(card.Properties.SpriteIdentifier);
			// The back image shows the rarity frame, not the card back.
			backImage.sprite = cardRarityImages.GetFrameImage2D(card.Rarity);
		}
	}
}
