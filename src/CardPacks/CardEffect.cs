/*
 * A card-pack effect of type Card that, when applied, asks the resource batch to add Amount of the
 * card keyed by Name.
 */
using System;
using MELROREN.Model;

namespace MELROREN.CardPacks
{
	public class CardEffect : ICardPackEffect
	{
		public CardEffect(string name, int amount)
		{
			Type = EffectTypes.Card;
			Amount = amount;
			Name = name;
		}

		public EffectTypes Type { get; private set; }
		public int Amount { get; private set; }
		public string Name { get; private set; }

		public void Apply( Player.ResourceBatch batch )
		{
			batch.AddCard(Name, Amount);
		}
	}
}
