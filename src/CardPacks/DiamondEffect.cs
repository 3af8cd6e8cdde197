/*
 * A card-pack effect of type Diamonds that adds Amount to the diamonds of the resource batch it is
 * applied to.
 */
using System;
using MELROREN.Model;

namespace MELROREN.CardPacks
{
	public class DiamondEffect : ICardPackEffect
	{
		public DiamondEffect(int amount)
		{
			Type = EffectTypes.Diamonds;
			Amount = amount;
		}

		public EffectTypes Type { get; private set; }
		public int Amount { get; private set; }

		public void Apply( Player.ResourceBatch batch )
		{
			batch.Diamonds += Amount;
		}
	}
}
