/*
 * A card-pack effect of type Coins that adds Amount to the coins of the resource batch it is
 * applied to.
 */
using System;
using MELROREN.Model;

namespace MELROREN.CardPacks
{
	public class CoinEffect : ICardPackEffect
	{
		public CoinEffect(int amount)
		{
			Type = EffectTypes.Coins;
			Amount = amount;
		}

		public EffectTypes Type { get; private set; }
		public int Amount { get; private set; }

		public void Apply( Player.ResourceBatch batch )
		{
			batch.Coins += Amount;
		}
	}
}
