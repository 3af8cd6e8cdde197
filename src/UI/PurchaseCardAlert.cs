/*
 * Shows a purchase dialog for one shop card: it finds the player's copy of the card, spawns a
 * preview of it, and fills in the card's name, rarity and three buy buttons. SetData must run
 * first, since it stores the item, callback and card that UpdateContent and the button handlers
 * read. UpdateContent can then be called again to refresh the amounts, costs and price colors. A
 * button click sets the item's purchase amount type and passes the amount and coin cost to the
 * caller's callback.
 */
using System;
using MELROREN.Controller;
using IXBERO.Localization;
using MELROREN.Model;
using MELROREN.UI.Shop;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI {
	public class PurchaseCardAlert : IXBERO.AlertSystem.Alert {
		// Alert content
		[SerializeField]
		[Header("Alert content")]
		private Text cardNameText;
		[SerializeField]
		private Text cardRarityText;
		[SerializeField]
		private UIBareCardPresenter plainCardPrefab;
		[SerializeField]
		private Transform cardRoot;
		[SerializeField]
		private PriceColors priceColors;

		// Button content
		[SerializeField]
		[Header("Button content")]
		private Button buyOneButton;
		[SerializeField]
		private Text buyOneButtonCostText;
		[SerializeField]
		private Button buyFiveButton;
		[SerializeField]
		private Text buyFiveButtoncostText;
		[SerializeField]
		private GameObject neededForUpgradeRoot;
		[SerializeField]
		private Button buyXButton;
		[SerializeField]
		private Text buyXButtonCostText;
		[SerializeField]
		private Text buyXButtonAmountText;

		private CardShopItem _item;
		private Action<long, long> _onClickCallback;
		private PlayerCard _card;
		private UIBareCardPresenter _presenter = null;
		/// <summary>
		/// Copies still missing for the next level, recomputed on each UpdateContent.
		/// </summary>
		private long _cardsNeeded;

		public void SetData(CardShopItem item, Action<long, long> onClickCallback) {
			_item = item;
			_onClickCallback = onClickCallback;
			_card = RootController.Instance.Player.GetCardByName(item.CardName);
			if (_card == null) {
				// Thrown before the old preview is touched, so a failed call leaves the previous
				// preview in place.
				throw new System.NullReferenceException(string.Format("The card ('{0}') is not available in the collection",
				                                                       item.CardName
				                                                      ));
			}
			// Removing the previous preview keeps repeated SetData calls from stacking card
			// previews under cardRoot.
			if (_presenter != null) {
				Destroy(_presenter.gameObject);
			}
			_presenter = Instantiate<UIBareCardPresenter>(plainCardPrefab);
			// Passing false keeps the prefab's local layout instead of its world position.
			_presenter.transform.SetParent(cardRoot, false);
			_presenter.SetCard(_card);
			UpdateContent();
		}

		public void UpdateContent() {
			// For example, a requirement of 10 with progress 7 gives 3 copies needed.
			_cardsNeeded = _card.RequiredProgressForNextLevel - _card.Progress;
			// Alert content
			Color rarityColor = GlobalUIColors.GetRarityColor(_card.Rarity);
			TextLocalizer.SetOriginalText(cardNameText,
			                              CalrofenLocalizations.GetCardName(_card.Properties),
			                              true, true
			                             );
			TextLocalizer.SetOriginalText(cardRarityText,
			                              Localization.Format("{0}: {1}",
			                                                  Localization.Key("card_rarity"),
			                                                  Localization.Colored(rarityColor, CalrofenLocalizations.GetRarity(_card.Rarity))
			                                                 ),
			                              true, true
			                             );
			// Button content
			SetButton(buyOneButton,   buyOneButtonCostText,  1,          _item.CoinCost(1),           CardShopItem.PurchaseAmountType.One, _onClickCallback);
			SetButton(buyFiveButton,  buyFiveButtoncostText, 5,          _item.CoinCost(5),           CardShopItem.PurchaseAmountType.Five, _onClickCallback);
			// The upgrade button buys exactly the missing copies, with the count narrowed to int
			// for the cost lookup.
			SetButton(buyXButton,     buyXButtonCostText,    _cardsNeeded,_item.CoinCost((int) _cardsNeeded), CardShopItem.PurchaseAmountType.Upgrade, _onClickCallback);
			TextLocalizer.SetOriginalText(buyXButtonAmountText,
			                              Localization.Format(Localization.Key("number_of_times_some_item"),
			                                                  Localization.Literal(string.Empty),
			                                                  Localization.Integer(_cardsNeeded)
			                                                 ),
			                              true, true
			                             );
			// The upgrade section is hidden when no copies are missing, including when the result
			// is zero or below.
			neededForUpgradeRoot.SetActive(_cardsNeeded > 0);
		}

		private void SetButton(Button button, Text text, long amount, long cost, CardShopItem.PurchaseAmountType type, Action<long, long> callback) {
			TextLocalizer.SetOriginalText(text, Localization.Integer(cost),
			                              true, true
			                             );
			// Coins are read at update time, so the color only changes when UpdateContent runs
			// again.
			text.color = (RootController.Instance.Player.Coins >= cost)
				? priceColors.normalPriceColor
				: priceColors.insufficientFundsPriceColor;
			// Clearing first keeps repeated updates from adding duplicate handlers, which would
			// fire the callback several times per click.
			button.onClick.RemoveAllListeners();
			// The amount and cost are captured now, so a click reports the values from the latest
			// update.
			button.onClick.AddListener(()=>{
				_item.AmountType = type;
				callback(amount, cost);
			});
		}
	}
}
