using MELROREN.Model;

namespace MELROREN.Controller
{
    /// <summary>
    /// The Opponent's AI in regular and PvP battles. After each reaction time it plays the most
    /// expensive hand card it can pay for (keeping the energy reserve) onto the free table slot that
    /// serves that card best.
    /// </summary>
    public class AiController : AiControllerBase
    {
        private float _nextPlayTime = float.NaN;

        /// <summary>
        /// The first card waits one reaction time from the battle start. A refused play keeps the
        /// AI ready to try again on the next frame.
        /// </summary>
        protected override void Think()
        {
            var battle = BattleController;
            if (float.IsNaN(_nextPlayTime) || _nextPlayTime < battle.StartTime)
                _nextPlayTime = battle.StartTime + Properties.ReactionTimeInSeconds;
            if (battle.CurrentTime < _nextPlayTime)
                return;

            var handIndex = ChooseHandCard(battle.Opponent);
            if (handIndex < 0)
                return;

            var tableIndex = ChooseTableSlot(battle.Opponent, battle.Player, battle.Opponent.Hand[handIndex]);
            if (tableIndex < 0)
                return;

            if (battle.OpponentPlaysCard(handIndex, tableIndex))
                _nextPlayTime = battle.CurrentTime + Properties.ReactionTimeInSeconds;
        }

        /// <summary>
        /// -1 when no hand card is affordable. Ties go to the lower hand slot.
        /// </summary>
        private int ChooseHandCard(BattlePlayer opponent)
        {
            var best = -1;
            for (var i = 0; i < opponent.Hand.Length; i++)
            {
                var card = opponent.Hand[i];
                if (card == null || card.EnergyCost + Properties.EnergyReserve > opponent.CurrentEnergy)
                    continue;
                if (best < 0 || card.EnergyCost > opponent.Hand[best].EnergyCost)
                    best = i;
            }
            return best;
        }

        /// <summary>
        /// -1 when every slot holds a living card. A slot from which the card can attack counts
        /// most, then a slot facing a living card of the Player, which it blocks.
        /// </summary>
        private static int ChooseTableSlot(BattlePlayer opponent, BattlePlayer player, PlayerCard card)
        {
            var best = -1;
            var bestScore = -1;
            for (var i = 0; i < opponent.Table.Length; i++)
            {
                if (opponent.Table[i] != null && !opponent.Table[i].IsDead)
                    continue;

                var score = 0;
                if (CanAttackFrom(card, i))
                    score += 2;
                if (i < player.Table.Length && player.Table[i] != null && !player.Table[i].IsDead)
                    score += 1;

                if (score > bestScore)
                {
                    best = i;
                    bestScore = score;
                }
            }
            return best;
        }

        /// <summary>
        /// The Opponent's table faces the other way, so its attack directions are mirrored.
        /// </summary>
        private static bool CanAttackFrom(PlayerCard card, int tableIndex)
        {
            foreach (var direction in card.AttackDirections)
            {
                var target = tableIndex - (int)direction;
                if (target >= 0 && target < Constants.TableDeckSize)
                    return true;
            }
            return false;
        }
    }
}
