using System;
using IXBERO.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI.Shop
{
	/// <summary>
	/// Shows one shop item that has no presenter of its own (a card pack, coins, diamonds): its name
	/// and price, and reports the buy click.
	/// </summary>
	public class ShopItemPresenter : MonoBehaviour
	{
		#region exposed in Unity
		[SerializeField]
		private Text nameText;

		[SerializeField]
		private Text priceText;
		#endregion

		private ShopItem _item;
		private Action<ShopItem> _onBuy;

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
		public void OnBuyClicked()
		{
			_onBuy(_item);
		}
	}
}
