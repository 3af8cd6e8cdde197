/*
 * Gives the free card pack's unlock wait as a TimeSpan built from the whole-hour "timedHours"
 * property.
 */
using System;

namespace MELROREN.Properties
{
    public class FreeCardPackProperties : CardPackProperties
    {
        public FreeCardPackProperties () : base (CardPacks.CardPackType.Free)
        {
        }

        public TimeSpan FreePackUnlockTime
        {
            get
            {
               return TimeSpan.FromHours(this.GetProperty<int>("timedHours", 0));
            }
        }
    }
}
