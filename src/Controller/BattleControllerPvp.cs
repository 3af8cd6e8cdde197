/*
 * Runs a player-versus-player battle from PvpBattleSceneData and turns its outcome into trophies:
 * ordinary matches update the player's ladder trophies, while tournament matches report a win or
 * loss to the tournament controller and offer random card and coin rewards. FillBattleResult
 * copies scene data into the result, ApplyBattleResults applies it, and both depend on SetupBattle
 * having stored the scene data first.
 */
using MELROREN.GameSparks;
using MELROREN.Model;
using MELROREN.SceneLoading;

namespace MELROREN.Controller
{
    public class BattleControllerPvp : BattleControllerRegular
    {
        private PvpBattleSceneData _sceneData;

        public BattleControllerPvp() { }

        /// <summary>
        /// Must run before the battle ends, because FillBattleResult reads the stored scene data.
        /// </summary>
        public void SetupBattle(PvpBattleSceneData battle)
        {
            _sceneData = battle;
            SetupBattleWithPlayers(battle.Player.BattlePlayer, battle.Opponent.BattlePlayer);
        }

        protected override void FillBattleResult()
        {
            _result.OnlinePlayer = _sceneData.Player;
            _result.OnlineOpponent = _sceneData.Opponent;
            _result.IsTournamentBattle = _sceneData.IsTournamentBattle;
            _result.PreviousLeague = _sceneData.PreviousLeague;

            // The list is always created, so non-tournament results carry an empty list rather
            // than null.
            _result.TournamentPossibleRewards = new System.Collections.Generic.List<Reward>();
            if (_sceneData.IsTournamentBattle)
            {
                var rewards = _sceneData.Opponent.RewardProperties;

                int numberOfCardRewards = 3;
                // Three cards are asked for, but the loop uses the returned Count, so fewer
                // rewards are added if fewer come back.
                var availableRewards = rewards.GetRandomCardRewards(numberOfCardRewards);
                for (int i = 0, c = availableRewards.Count; i < c; i++)
                {
                    var cardInfo = availableRewards[i];
                    // Each card reward is a single copy of the card, tagged as found in a
                    // tournament.
                    var cardReward = new CardReward(cardInfo.BaseKey, CardFoundSource.Tournament, 1);
                    _result.TournamentPossibleRewards.Add(cardReward);
                }

                int numberOfCoinRewards = 1;
                for (int j = 0, c = numberOfCoinRewards; j < c; j++)
                {
                    int coins = rewards.GetRandomCoinsReward();
                    var coinRewards = new CoinReward(coins);
                    _result.TournamentPossibleRewards.Add(coinRewards);
                }
            }
        }

        protected override void ApplyBattleResults()
        {
            Player player = RootController.Instance.Player;

            if (!_result.IsTournamentBattle)
            {
                // Trophies are read before and after OnPvpBattleEnded so that the result can show
                // the change the player applied.
                _result.TrophiesBefore = player.Trophies;
                player.OnPvpBattleEnded(_result.PlayerWon);
                _result.TrophiesAfter = player.Trophies;
            }
            else
            {
                // With no current tournament, neither trophy value is filled in and no win or loss
                // is reported.
                if (RootController.Instance.GameSparksControllerGame.TournamentController.HasTournament)
                {
                    TournamentController tournamentController =
                        RootController.Instance.GameSparksControllerGame.TournamentController;

                    _result.TrophiesBefore = tournamentController.CurrentTournament.Trophies;

                    if (_result.PlayerWon)
                    {
                        // Example: 120 tournament trophies and a win delta of 8 give 128; a loss
                        // delta of 5 would give 115.
                        _result.TrophiesAfter = _result.TrophiesBefore + _result.OnlineOpponent.TrophiesDeltaWin;
                        tournamentController.WinMatch(player, _result.OnlineOpponent, null);
                    }
                    else
                    {
                        _result.TrophiesAfter = _result.TrophiesBefore - _result.OnlineOpponent.TrophiesDeltaLose;
                        tournamentController.LoseMatch(player, _result.OnlineOpponent, null);
                    }
                }
            }
            // Saves in every branch, including tournament results with no active tournament.
            RootController.Instance.SaveAll();
        }
    }
}
