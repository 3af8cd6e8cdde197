using System.Collections.Generic;

namespace MELROREN.Model
{
    /// <summary>
    /// The cards a player takes into battle.
    /// </summary>
    public class BattleDeck : List<PlayerCard>
    {
        public BattleDeck()
        {
        }

        public BattleDeck(IEnumerable<PlayerCard> cards) : base(cards)
        {
        }
    }
}
