/*
 * Shows the reveal of one chest reward: ShowEffect switches on the visual for the reward's type
 * (card, card pack, coins or diamonds), writes its label into the shared amount text, then fires
 * the animator's Enter trigger. No show step deactivates anything, so visuals are hidden only by
 * OnEnable and by the Exit coroutine, which fires Exit, waits each frame until the animator is in
 * the Exited state and then switches all four visuals off. Running Exit between two ShowEffect
 * calls keeps a single visual on screen.
 */
using System.Collections;
using System.Collections.Generic;
using IXBERO.Localization;
using MELROREN.CardPacks;
using MELROREN.Controller;
using MELROREN.ExtensionMethods;
using MELROREN.Model;
using MELROREN.Properties;
using MELROREN.UI;
using UnityEngine;
using UnityEngine.UI;
using static IXBERO.Localization.Localization;

namespace MELROREN.RewardsScreen
{
	/// <summary>
	/// Presenter for animating reward effects.
	/// </summary>
	public class ChestEffectPresenter : MonoBehaviour
	{
		/// <summary>
		/// Trigger and state names are hashed once; they must match the names used in the animator
		/// controller.
		/// </summary>
		private static readonly int EnterTriggerHash = Animator.StringToHash("Enter");
		private static readonly int ExitTriggerHash = Animator.StringToHash("Exit");
		private static readonly int ExitedStateHash = Animator.StringToHash("Exited");

		/// <summary>
		/// Slot in cardPackMesh.materials whose main texture is replaced per pack type.
		/// </summary>
		private const int cardPackMaterialIndex = 0;
		private const int cardImageMaterialIndex = 1;
		private const int cardFrontFrameMaterialIndex = 0;  // currently only one Material on the frame,
		private const int cardBackFrameMaterialIndex = 0;   // so the Index are both the same

		[SerializeField]
		private Animator animator = null;

		[Header("Currencies")]
		[SerializeField]
		private GameObject coinEffect = null;
		[SerializeField]
		private GameObject diamondEffect = null;
		[SerializeField]
		private Text amount = null;

		[Header("Card Pack")]
		[SerializeField]
		private GameObject cardPack = null;
		[SerializeField]
		private MeshRenderer cardPackMesh;
		[SerializeField]
		private CardPackImages cardPackImages = null;

		[Header("Card")]
		[SerializeField]
		private Generic3DCardPresenter cardPresenter = null;

		protected void OnEnable()
		{
			cardPack.SetActive(false);
			coinEffect.SetActive(false);
			diamondEffect.SetActive(false);
			cardPresenter.gameObject.SetActive(false);
		}

		/// <summary>
		/// Shows animation for a reward.
		/// </summary>
		/// <param name="reward">Reward to show animation for.</param>
		public void ShowEffect(Reward reward)
		{
			// The casts rely on RewardType matching the reward's concrete class; a type not listed
			// here shows no visual, but the Enter trigger still fires.
			switch (reward.RewardType)
			{
				case RewardType.Card:
					ShowCardEffect(((CardReward)reward).Name);
					break;
				case RewardType.CardPack:
					ShowCardPackEffect(((CardPackReward)reward).PackType);
					break;
				case RewardType.Coins:
					ShowCoinEffect(((CoinReward)reward).Amount);
					break;
				case RewardType.Diamonds:
					ShowDiamondEffect(((DiamondReward)reward).Amount);
					break;
			}

			animator.SetTrigger(EnterTriggerHash);
		}

		/// <summary>
		/// Coroutine for exiting the rewards effect screen. Resets animation state on exit.
		/// </summary>
		public IEnumerator Exit()
		{
			animator.SetTrigger(ExitTriggerHash);
			// Polled once per frame; if the animator never reaches Exited, this coroutine never
			// finishes.
			while (!animator.IsInState(ExitedStateHash))
			{
				yield return null;
			}

			// Reset the thing for next time.
			cardPack.SetActive(false);
			coinEffect.SetActive(false);
			diamondEffect.SetActive(false);
			cardPresenter.gameObject.SetActive(false);
		}

		private void ShowCardPackEffect(CardPackType type)
		{
			cardPackMesh.materials[cardPackMaterialIndex].mainTexture = cardPackImages.GetTexture(type);
			cardPack.SetActive(true);
			TextLocalizer.SetOriginalText(amount, CalrofenLocalizations.GetCardPackName(type), true, true);
		}

		private void ShowCoinEffect(int amount)
		{
			coinEffect.SetActive(true);
			// this.amount is the Text field, since the parameter of the same name shadows it.
			TextLocalizer.SetOriginalText(this.amount, Format(Key("n_coins"), Integer(amount)), true, true);
		}

		private void ShowDiamondEffect(int amount)
		{
			diamondEffect.SetActive(true);
			TextLocalizer.SetOriginalText(this.amount, Format(Key("n_diamonds"), Integer(amount)), true, true);
		}

		private void ShowCardEffect(string name)
		{
			CardProperties card = new CardProperties(name);
			// The card image comes from the root controller's sprite loader, keyed by the card's
			// sprite identifier, and is passed on as that sprite's texture.
			cardPresenter.SetCard(card, RootController.Instance.CardSpriteLoadingController.GetCardHeadSprite(card.SpriteIdentifier).texture);
			cardPresenter.gameObject.SetActive(true);
			TextLocalizer.SetOriginalText(amount, CalrofenLocalizations.GetCardName(card), true, true);
		}
	}
}
