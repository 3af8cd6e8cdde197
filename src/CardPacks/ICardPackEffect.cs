using MELROREN.Model;

namespace MELROREN.CardPacks
{
	/// <summary>
	/// One thing a card pack gives when opened.
	/// </summary>
	public interface ICardPackEffect
	{
		EffectTypes Type { get; }

		int Amount { get; }

		void Apply( Player.ResourceBatch batch );
	}
}
