/*
 * Shows a static preview of one league reward by activating the root object for its type and
 * filling that root's images. Card packs use the small sprite for their pack type. Cards use a
 * rarity frame plus a head sprite loaded by the card's identifier through the root controller.
 * Coins and diamonds only activate their root.
 */
using MELROREN.Controller;
using MELROREN.ExtensionMethods;
using MELROREN.Model;
using MELROREN.Properties;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
	// Present simplified presentation of various reward types. This is used for non-animated preview of what you can win in leagues
	public class TournamentRewardPromisePresenter : MonoBehaviour
	{
		// Reward objects
		[SerializeField][Header("Reward objects")]private GameObject cardPackRoot;
		[SerializeField] private GameObject cardRoot;
		[SerializeField] private GameObject coinsRoot;
		[SerializeField] private GameObject diamondsRoot;

		// Reward contents
		[SerializeField][Header("Reward contents")]private Image cardPackImage;
		[SerializeField] private Image cardFrameImage;
		[SerializeField] private Image cardFrontImage;

		// Lookup values
		[SerializeField][Header("Lookup values")]private CardPackImages cardPackImages;
		[SerializeField] private CardFrameImages cardRarityImages;

		public void SetData(Reward rewardPromise)
		{
			// Only the matching root is activated here and other roots are left as they are; a
			// type outside these four cases changes nothing.
			switch (rewardPromise.RewardType)
			{
				case RewardType.CardPack:
					cardPackRoot.SetActive(true);
					cardPackImage.sprite = cardPackImages.GetSmallSprite(((CardPackReward)rewardPromise).PackType);
					break;
				case RewardType.Card:
					cardRoot.SetActive(true);
					CardProperties card = ((CardReward)rewardPromise).Card;
					cardFrameImage.sprite = cardRarityImages.GetFrameImage2D(card.Rarity);
					cardFrontImage.sprite = RootController.Instance.CardSpriteLoadingController.GetCardHeadSprite(card.SpriteIdentifier);
					break;
				case RewardType.Coins:
					coinsRoot.SetActive(true);
					break;
				case RewardType.Diamonds:
					diamondsRoot.SetActive(true);
					break;
			}
		}
	}
}
