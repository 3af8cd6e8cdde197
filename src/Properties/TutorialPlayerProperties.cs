/*
 * Reads a tutorial player's card names, card levels and health under a caller-supplied base key;
 * the two lists are requested with null defaults and health with 1.
 */
using System.Collections.Generic;

namespace MELROREN.Properties
{
	public class TutorialPlayerProperties : BaseProperties
	{
		public List<string> Cards
		{
			get { return this.GetProperty("Cards", (List<string>)null); }
		}

		public List<int> CardsLevels
		{
			get { return this.GetProperty("CardsLevels", (List<int>)null); }
		}

		public float Health
		{
			get { return this.GetProperty("Health", 1); }
		}

		public TutorialPlayerProperties(string baseKey) : base(baseKey)
		{

		}
	}
}
