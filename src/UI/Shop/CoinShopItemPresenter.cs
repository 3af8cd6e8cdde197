using System;
using IXBERO.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI.Shop
{
	/// <summary>
	/// Shows one coin package (coins and diamond price) and reports the buy click.
	/// </summary>
	public class CoinShopItemPresenter : MonoBehaviour
	{
		#region exposed in Unity
		[SerializeField]
		private Text coinsAmountText;

		[SerializeField]
		private Text diamondCostText;
		#endregion

		private CoinShopItem _item;
		private Action<CoinShopItem> _onBuy;

		/// <summary>
		/// Shows the package; onBuy is called with it when the buy button is clicked.
		/// </summary>
		public void SetData(CoinShopItem item, Action<CoinShopItem> onBuy)
		{
			_item = item;
			_onBuy = onBuy;
			if(coinsAmountText != null) TextLocalizer.SetOriginalText(coinsAmountText, Localization.Integer(item.CoinsAmount));
			if(diamondCostText != null) TextLocalizer.SetOriginalText(diamondCostText, Localization.Integer(item.DiamondCost));
		}

		/// <summary>
		/// Buy button handler.
		/// </summary>
		public void OnBuyClicked()
		{
			if(_item != null && _onBuy != null) _onBuy(_item);
		}
	}
}
