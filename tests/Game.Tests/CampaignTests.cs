using System;
using System.Linq;
using MELROREN.Battle;
using MELROREN.Controller;
using MELROREN.Model;
using Xunit;

namespace Game.Tests
{
    public class CampaignTests : IDisposable
    {
        private readonly TestGame _game = new TestGame();

        private static CampaignController Campaign
        {
            get { return RootController.Instance.CampaignController; }
        }

        public void Dispose()
        {
            _game.Dispose();
        }

        /// <summary>Ends a battle at the checkpoint as the checkpoint battle controller does.</summary>
        private static void Battle(CheckpointData checkpoint, bool won)
        {
            var result = new BattleResult
            {
                Result = won ? BattleResult.ResultType.PlayerWon : BattleResult.ResultType.OpponentWon,
                Checkpoint = checkpoint
            };
            if (won && checkpoint.ClaimGoody())
            {
                result.GoodyCoins = 5;
            }
            RootController.Instance.Player.OnBattleEnded(result);
            checkpoint.BattleEnded(won);
        }

        [Fact]
        public void WinningCheckpointsAdvancesTheTerritoryUnlocksTheNextAndPlacesAGoody()
        {
            TerritoryData first = Campaign.GetTerritory(0);
            TerritoryData second = Campaign.GetTerritory(1);
            Assert.True(first.IsUnlocked);
            Assert.False(second.IsUnlocked);
            Assert.Equal(new[] { 0, 1, 2 }, first.Checkpoints.Select(c => c.CheckpointIndex));
            Assert.Equal(new[] { 3, 4, 5 }, second.Checkpoints.Select(c => c.GlobalCheckpointIndex));

            Battle(first.Checkpoints[0], false);
            Assert.Equal(0, first.CurrentCheckpoint);
            Battle(first.Checkpoints[0], true);
            Assert.Equal(1, first.CurrentCheckpoint);
            Assert.Equal(220, RootController.Instance.Player.Coins);
            // Winning an earlier checkpoint again does not move the territory on.
            Battle(first.Checkpoints[0], true);
            Assert.Equal(1, first.CurrentCheckpoint);
            Battle(first.Checkpoints[1], true);
            Assert.False(first.Checkpoints[1].IsBossCheckpoint());
            Assert.True(first.Checkpoints[2].IsBossCheckpoint());
            Assert.DoesNotContain(first.Checkpoints, c => c.HasGoody);
            Battle(first.Checkpoints[2], true);

            Assert.True(second.IsUnlocked);
            Assert.Equal(0, first.CurrentCheckpoint);
            Assert.Equal(2, first.HighestCurrentCheckpoint);
            Assert.Same(first.Checkpoints[2], Campaign.GetHighestWonCheckpoint());
            CheckpointData goody = Assert.Single(first.Checkpoints, c => c.HasGoody);
            Assert.NotEqual(0, goody.CheckpointIndex);

            _game.Restart();
            first = Campaign.GetTerritory(0);
            goody = Assert.Single(first.Checkpoints, c => c.HasGoody);
            Assert.Equal(2, first.Checkpoints[0].TimesWon);
            Assert.Equal(1, first.Checkpoints[0].TimesLost);
            Assert.True(Campaign.GetTerritory(1).IsUnlocked);
            long coins = RootController.Instance.Player.Coins;
            Battle(goody, true);
            Assert.Equal(coins + goody.Properties.CoinRewardAmount + 5, RootController.Instance.Player.Coins);
            Assert.False(goody.ClaimGoody());
        }
    }
}
