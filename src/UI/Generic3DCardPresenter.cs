using MELROREN.Properties;
using UnityEngine;

namespace MELROREN.UI
{
	/// <summary>
	/// More simplistic generic card presenter used to display 3D card in game scenes.
	/// </summary>
	public class Generic3DCardPresenter : MonoBehaviour
	{
		[Header("Meshes")]

		[SerializeField]
		private MeshRenderer frontImage;

		[SerializeField]
		private MeshRenderer backImage;

		[Header("Texture locations")]
		[SerializeField]
		private CardFrameImages cardFrames;

		/// <summary>
		/// Sets a card.
		/// </summary>
		/// <param name="card">Card.</param>
		/// <param name="cardTexture">Card texture.</param>
		public void SetCard(CardProperties card, Texture cardTexture)
		{
			var cardRarity = card.Rarity;
			// Each renderer is optional, so a prefab may have only a front or only a back.
			if (frontImage != null)
			{
				// The front expects two materials: index 0 holds the rarity frame and index 1
				// holds the card art.
				frontImage.materials[0].mainTexture = cardFrames.GetFrameImage3D(cardRarity);
				// When the texture is null the art material keeps whatever texture it had before.
				if (cardTexture != null)
				{
					frontImage.materials[1].mainTexture = cardTexture;
				}
			}
			if (backImage != null)
			{
				backImage.materials[0].mainTexture = cardFrames.GetBackImage3D(cardRarity);
			}
			// Resets the tint that SetColor may have changed earlier.
			SetColor(Color.white);
		}

		/// <summary>
		/// Sets the currency.
		/// </summary>
		/// <param name="currencyTexture">Currency texture.</param>
		public void SetCurrency(Texture currencyTexture)
		{
			if (frontImage != null)
			{
				frontImage.materials[0].mainTexture = cardFrames.GetCurrencyFrameImage3D();
				if (currencyTexture != null)
				{
					frontImage.materials[1].mainTexture = currencyTexture;
				}
			}
			// The back needs at least one material before its currency back texture is set.
			if (backImage != null && backImage.materials.Length >= 1)
			{
				backImage.materials[0].mainTexture = cardFrames.GetCurrencyBackImage3D();
			}
		}

		/// <summary>
		/// Sets the color.
		/// </summary>
		/// <param name="color">Color.</param>
		public void SetColor(Color color)
		{
			if (frontImage != null)
			{
				// Both front materials take the same tint, so the frame and the art change
				// together.
				frontImage.materials[0].color = color;
				frontImage.materials[1].color = color;
			}
		}
	}
}
