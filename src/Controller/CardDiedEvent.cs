/*
 * Carries the player whose card died, that card, and its table index, all set by the constructor
 * into public fields.
 */
using MELROREN.Model;

namespace MELROREN.Controller
{
    public class CardDiedEvent
    {
        public CardDiedEvent(BattlePlayer player, BattleCard card, int tableIndex)
        {
            Player = player;
            Card = card;
            TableIndex = tableIndex;
        }

        public BattlePlayer Player;
        public BattleCard Card;
        public int TableIndex;
    }
}
