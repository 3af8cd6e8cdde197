/*
 * Card pack properties for a given pack type, plus a "content" string list requested with an
 * empty-list default.
 */
using System.Collections.Generic;
using MELROREN.CardPacks;

namespace MELROREN.Properties
{
	public class TutorialCardPackProperties : CardPackProperties
	{
		public List<string> Content
		{
			get { return this.GetProperty("content", new List<string>()); }
		}

		public TutorialCardPackProperties(CardPackType cardPackType) : base(cardPackType)
		{

		}
	}
}
