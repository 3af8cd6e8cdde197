using System.Collections.Generic;
using MELROREN.CardPacks;
using MELROREN.Model;

namespace MELROREN.Battle
{
    /// <summary>
    /// How a battle ended and what it gave.
    /// </summary>
    public class BattleResult
    {
        public enum ResultType
        {
            Tie,
            PlayerWon,
            OpponentWon
        }

        public ResultType Result { get; set; }

        public bool PlayerWon
        {
            get { return Result == ResultType.PlayerWon; }
        }

        /// <summary>
        /// True when the battle clock ran out rather than a player dying or giving up.
        /// </summary>
        public bool BattleTimedOut { get; set; }

        public CheckpointData Checkpoint { get; set; }

        public int GoodyCoins { get; set; }

        /// <summary>
        /// The pack the battle gave, or null.
        /// </summary>
        public CardPack InstantiatedReward { get; set; }

        /// <summary>
        /// The kind of pack promised for a win when no pack was given at once.
        /// </summary>
        public CardPackType RewardType { get; set; }

        /// <summary>
        /// Whether a free pack slot took the promised pack.
        /// </summary>
        public bool DidHaveUnusedSlot { get; set; }

        public OnlinePlayer OnlinePlayer { get; set; }

        public OnlinePlayer OnlineOpponent { get; set; }

        public bool IsTournamentBattle { get; set; }

        public int PreviousLeague { get; set; }

        /// <summary>
        /// The rewards a tournament win lets the player choose from; empty for other battles.
        /// </summary>
        public List<Reward> TournamentPossibleRewards { get; set; }

        public long TrophiesBefore { get; set; }

        public long TrophiesAfter { get; set; }
    }
}
