using System;
using IXBERO.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI.Shop
{
	/// <summary>
	/// Shows one shop item that has no presenter of its own (a card pack, coins, diamonds): its name
	/// and price, and reports the click of its buy button.
	/// </summary>
	public class ShopItemPresenter : MonoBehaviour
	{
		#region exposed in Unity
		[SerializeField]
		private Text nameText;

		[SerializeField]
		private Text priceText;

		[SerializeField]
		private Button buyButton;
		#endregion

		private ShopItem _item;
		private Action<ShopItem> _onBuy;

		private void Awake()
		{
			buyButton.onClick.AddListener(OnBuyClicked);
		}

		/// <summary>
		/// Shows the item; onBuy is called with it when the buy button is clicked.
		/// </summary>
		public void SetData(ShopItem item, Localization.RawString name, Localization.RawString price, Action<ShopItem> onBuy)
		{
			_item = item;
			_onBuy = onBuy;
			TextLocalizer.SetOriginalText(nameText, name);
			TextLocalizer.SetOriginalText(priceText, price);
		}

		/// <summary>
		/// Buy button handler.
		/// </summary>
		private void OnBuyClicked()
		{
			_onBuy(_item);
		}
	}
}
