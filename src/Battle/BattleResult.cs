using MELROREN.CardPacks;
using MELROREN.Model;

namespace MELROREN.Battle
{
    /// <summary>
    /// How a battle ended and what it gave.
    /// </summary>
    public class BattleResult
    {
        public bool PlayerWon { get; set; }

        public CheckpointData Checkpoint { get; set; }

        public int GoodyCoins { get; set; }

        /// <summary>
        /// The pack the battle gave, or null.
        /// </summary>
        public CardPack InstantiatedReward { get; set; }
    }
}
