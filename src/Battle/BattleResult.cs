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
    }
}
