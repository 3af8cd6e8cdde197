/*
 * Adds the rules shared by regular battles to BattleControllerBase: the duration comes from
 * BattleProperties, the battle ends when the timer runs out, and giving up or restarting ends it
 * with a fixed result. Ending a battle always goes through EndBattle, which then applies and shows
 * the result. It can also build a text dump of both players' health, energy and table cards.
 */
using System.Text;
using MELROREN.Battle;
using MELROREN.Model;
using MELROREN.Properties;
using UnityEngine;

namespace MELROREN.Controller
{
    public abstract class BattleControllerRegular : BattleControllerBase
    {
        private float _battleTime;

        protected BattleControllerRegular()
        { }

        public override void Reset()
        {
            base.Reset();
            var battleParams = new BattleProperties();
            // Each Reset takes the duration from a fresh BattleProperties instance, so the
            // configured value is read again for every battle.
            BattleDurationInSeconds = battleParams.BattleDurationInSeconds;
            // Player interaction is turned off as part of every reset.
            battlePresenter.SetInteractionEnabled(false);
        }

        protected override void EndBattle()
        {
            base.EndBattle();
            ApplyAndShowBattleResult();
        }

        protected override void UpdateTime()
        {
            base.UpdateTime();
            // Compares with less-or-equal so that a tick overshooting zero still times out.
            if (BattleSecondsLeft <= 0)
            {
                BattleTimedOut();
            }
        }

        public virtual void PlayerGivesUp()
        {
            // Giving up is recorded as an opponent win before the shared end-of-battle path runs.
            _result.Result = BattleResult.ResultType.OpponentWon;
            EndBattle();
        }

        public virtual void PlayerRestarts()
        {
            // A restart counts as a tie, so it should not give either side a win.
            _result.Result = BattleResult.ResultType.Tie;
            EndBattle();
        }

        /// <summary>
        /// Lists the opponent first and then the player, each followed by every table slot with its
        /// index, including empty ones.
        /// </summary>
        private string StateString()
        {
            string indent = "    ";
            string newline = "\n";

            var sb = new StringBuilder();

            AddPlayerStatsToStateString("Opponent", Opponent, sb, newline);
            for (int i = 0; i < Opponent.Table.Length; i++)
            {
                AddCardToStateString(i, Opponent.Table[i], sb, indent, newline);
            }

            AddPlayerStatsToStateString("Player", Player, sb, newline);
            for (int i = 0; i < Player.Table.Length; i++)
            {
                AddCardToStateString(i, Player.Table[i], sb, indent, newline);
            }


            return sb.ToString();
        }

        private static void AddPlayerStatsToStateString(string name, BattlePlayer player, StringBuilder sb, string newline)
        {
            sb.Append(name).Append(" (");
            // Produces lines such as "Player (health: 18/30, energy: 2/5)".
            sb.Append("health: ").Append(player.CurrentHealth).Append("/").Append(player.MaxHealth).Append(", ");
            sb.Append("energy: ").Append(player.CurrentEnergy).Append("/").Append(player.MaxEnergy).Append(")");
            sb.Append(newline);
        }

        private static void AddCardToStateString(int i, BattleCard card, StringBuilder sb, string indent, string newline)
        {
            sb.Append(indent).Append("[").Append(i).Append("] ");
            if (card == null)
            {
                // Null slots are printed as EMPTY so that the slot indexes stay aligned with the
                // table.
                sb.Append("EMPTY");
            }
            else
            {
                sb.Append(card.Properties.BaseKey).Append(": ").Append(card.CurrentHealth).Append("/").Append(card.MaxHealth);
            }
            sb.Append(newline);
        }
    }
}
