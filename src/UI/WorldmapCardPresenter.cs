using MELROREN.Controller;
using MELROREN.Model;
using MELROREN.Properties;
using UnityEngine;
using UnityEngine.UI;
using IXBERO.AlertSystem;

namespace MELROREN.UI
{
	/// <summary>
	/// Presenter for a card that shows that card in the worldmap to play to get to a specific territory.
	/// </summary>
	public class WorldmapCardPresenter : MonoBehaviour {

		#region Exposed in Unity

		[SerializeField]
		private Image backImage;

		[SerializeField]
		private Image frontImage;

		[SerializeField]
		private Image cardImage;

		[SerializeField]
		private CardFrameImages cardRarityImages;

		[SerializeField]
		private AnimationCurve transitionCurve;

		#endregion

		/// <summary>
		/// The current card properties showing in this presenter
		/// </summary>
		public CardProperties Card { get; private set; }

		/// <summary>
		/// Sets the specified card in the presenter.
		/// </summary>
		/// <param name="card">Card.</param>
		public void SetCard(CardProperties card) {
			Card = card;
			cardImage.sprite = RootController.Instance.CardSpriteLoadingController.GetCardHeadSprite(card.SpriteIdentifier);
			frontImage.sprite = cardRarityImages.GetFrameImage2D(card.Rarity);
			backImage.sprite = cardRarityImages.GetBackImage2D(card.Rarity);
		}

		/// <summary>
		/// Sets how far in the transition we should be.
		/// </summary>
		/// <param name="t">T.</param>
		public void SetInTransitionTime(float t) {
			// The in transition runs the curve backwards: t=0 evaluates the curve at 1, and t=1 at
			// 0.
			t = transitionCurve.Evaluate(1 - t);
			// A curve value of 1 turns the card 90 degrees about Y so that it is edge-on; 0 faces
			// the camera.
			transform.localRotation = Quaternion.AngleAxis(t * 90, Vector3.up);
		}

		/// <summary>
		/// Sets how far in the transition we should be.
		/// </summary>
		/// <param name="t">The T speed.</param>
		public void SetOutTransitionTime(float t) {
			// The out transition runs the curve forwards, so the card turns away as t grows.
			t = transitionCurve.Evaluate(t);
			transform.localRotation = Quaternion.AngleAxis(t * 90, Vector3.up);
		}

		/// <summary>
		/// Called when the card has been clicked; showing the card info of the current card 
		/// <see cref="P:MELROREN.UI.WorldmapCardPresenter.Card"/>.
		/// </summary>
		public void OnCardClicked() {
			AlertController.Instance.Show<CardInfoAlert>(alert => {
				alert.Init(Card);
			});
		}
	}
}
