/*
 * Reads the Feline card pack's card list and how many of each card it gives at a battleground.
 */
using System.Collections.Generic;

namespace MELROREN.Properties
{
    public class FelineCardPackProperties : CardPackProperties
    {
        public FelineCardPackProperties () : base (CardPacks.CardPackType.Feline)
        {
        }

        public List<string> Contents {
            get {
                return this.GetProperty<List<string>> ("contents", new List<string> ());
            }
        }

        /// <summary>
        /// Passes the battleground number and card name to the base lookup, with 0 when no amount
        /// is set.
        /// </summary>
        public int GetCardAmountAt (string card, int battlegroundNumber) {
            return this.GetOptionalPropertyAt<int> (battlegroundNumber, card, 0);
        }
    }
}
