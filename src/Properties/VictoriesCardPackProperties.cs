/*
 * Card pack properties for the Victories pack type, adding a victory count requested with a
 * default of 0.
 */
using MELROREN.CardPacks;

namespace MELROREN.Properties
{
	public class VictoriesCardPackProperties : CardPackProperties
	{
		public int VictoriesCount
		{
			get { return this.GetProperty("victoriesCount", 0); }
		}

		public VictoriesCardPackProperties() : base(CardPackType.Victories)
		{

		}
	}
}
