using System;
using System.Collections.Generic;
using System.Linq;
using GameSparks;
using GameSparks.Server;
using Host;
using MELROREN.Battle;
using MELROREN.Controller;
using MELROREN.EndOfBattle;
using MELROREN.GameSparks;
using MELROREN.Model;
using MELROREN.SceneLoading;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class BattleTests : IDisposable
    {
        private readonly TestGame _game = new TestGame();

        public BattleTests()
        {
            GameServer.Reset();
        }

        private static Player Player
        {
            get { return RootController.Instance.Player; }
        }

        public void Dispose()
        {
            _game.Dispose();
            GameServer.Reset();
        }

        private static TournamentController Tournaments
        {
            get { return RootController.Instance.GameSparksControllerGame.TournamentController; }
        }

        /// <summary>The end screen the battle scene hands over to; keeps what it was shown.</summary>
        private class EndScreen : EndOfBattlePresenter
        {
            public EndOfBattleSceneData Shown { get; private set; }

            public override void Show(EndOfBattleSceneData sceneData)
            {
                base.Show(sceneData);
                Shown = sceneData;
            }
        }

        /// <summary>
        /// The PvP controller with its presenter, end screen and AI wired as the battle scene holds
        /// them, then selected as BattleSceneEntryPoint does: Reset, then activated.
        /// </summary>
        private static BattleControllerPvp CreateBattle(out EndScreen endScreen)
        {
            var root = new GameObject("BattleView");
            root.SetActive(false);
            var presenter = root.AddComponent<BattlePresenter>();
            endScreen = root.AddComponent<EndScreen>();
            var controller = root.AddComponent<BattleControllerPvp>();
            var ai = root.AddComponent<AiController>();
            Scenes.SetField(controller, "battlePresenter", presenter);
            Scenes.SetField(controller, "endOfBattlePresenter", endScreen);
            Scenes.SetField(controller, "aiController", ai);
            Scenes.SetField(ai, "battleController", controller);
            controller.Reset();
            root.SetActive(true);
            return controller;
        }

        /// <summary>
        /// A logged-in player who entered the tournament and was matched, as PvpLoader passes the
        /// battle to the scene.
        /// </summary>
        private static PvpBattleSceneData TournamentSceneData()
        {
            GameSparksControllerForever forever = RootController.Instance.GameSparksControllerForever;
            Assert.True(EngineLoop.RunUntil(() => forever.HasInitializedConnection, 1.0f));
            forever.Authenticator.Register("Ann", "ann", "secret", r => { });
            EngineLoop.RunSeconds(0.1f);
            Player.AddCoins(1000);
            Player.EnsureDeckSizes();
            Tournaments.FetchTournament(r => { });
            EngineLoop.RunSeconds(0.1f);
            Tournaments.EnterTournament(Player, r => { });
            EngineLoop.RunSeconds(0.1f);
            // One won match first, so the battle's loss has trophies to take.
            Tournaments.RetrieveMatch(Player, r => { });
            EngineLoop.RunSeconds(0.1f);
            Tournaments.WinMatch(Player, Tournaments.StartMatch(), r => { });
            EngineLoop.RunSeconds(0.1f);
            var data = new PvpBattleSceneData
            {
                Player = OnlinePlayer.CreateFromPlayer(Player),
                IsTournamentBattle = true,
                PreviousLeague = Tournaments.CurrentTournament.League
            };
            Tournaments.RetrieveMatch(Player, r => { });
            EngineLoop.RunSeconds(0.1f);
            data.Opponent = Tournaments.StartMatch();
            Assert.NotNull(data.Opponent);
            return data;
        }

        [Fact]
        public void ATournamentBattleRunsToItsEndAgainstTheAiAndTheResultReachesTheTournamentAndTheEndScreen()
        {
            EndScreen endScreen;
            var battle = CreateBattle(out endScreen);
            var data = TournamentSceneData();
            long trophiesBefore = Tournaments.CurrentTournament.Trophies;
            Assert.True(trophiesBefore > data.Opponent.TrophiesDeltaLose);
            battle.SetupBattle(data);
            var opponentPlays = 0;
            battle.OnOpponentCardPlayedEvent += i => opponentPlays++;

            // The countdown, then the battle; the player never plays, so the AI must win.
            battle.StartBattleAfterCountdown();
            EngineLoop.RunSeconds(1);
            Assert.False(battle.IsStarted);
            Assert.True(EngineLoop.RunUntil(() => endScreen.Shown != null, 400));

            Assert.True(battle.IsEnded);
            Assert.True(opponentPlays > 0);
            BattleResult result = endScreen.Shown.BattleResult;
            Assert.Equal(BattleResult.ResultType.OpponentWon, result.Result);
            Assert.Same(data.Opponent, result.OnlineOpponent);
            Assert.Equal(trophiesBefore, result.TrophiesBefore);
            Assert.Equal(trophiesBefore - data.Opponent.TrophiesDeltaLose, result.TrophiesAfter);
            // The loss reached the server's tournament.
            Tournaments.FetchTournament(r => { });
            EngineLoop.RunSeconds(0.1f);
            Assert.Equal(result.TrophiesAfter, Tournaments.CurrentTournament.Trophies);
            // Three cards and one coin reward are offered, whatever the outcome.
            Assert.Equal(4, result.TournamentPossibleRewards.Count);
            Assert.Equal(3, result.TournamentPossibleRewards.OfType<CardReward>().Count());
            Assert.Single(result.TournamentPossibleRewards.OfType<CoinReward>());
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>Skips the countdown: the battle clock starts now.</summary>
        private static BattleControllerPvp StartedBattle(out EndScreen endScreen)
        {
            var battle = CreateBattle(out endScreen);
            battle.SetupBattle(TournamentSceneData());
            battle.OnTimerPassed();
            Assert.True(battle.IsStarted);
            return battle;
        }

        [Fact]
        public void EnergyGrowsWithBattleTimeAtTheBattleSpeedStopsWhilePausedAndIsCapped()
        {
            EndScreen endScreen;
            var battle = StartedBattle(out endScreen);
            var player = battle.Player;
            Assert.Equal(5f, player.CurrentEnergy);

            EngineLoop.RunSeconds(2);
            Assert.Equal(5f + 0.4f * battle.SecondsElapsedInBattle, player.CurrentEnergy, 3);
            Assert.Equal(2f, battle.SecondsElapsedInBattle, 1);

            // Paused: neither the clock nor the energy moves.
            battle.Pause();
            float energy = player.CurrentEnergy;
            float elapsed = battle.SecondsElapsedInBattle;
            EngineLoop.RunSeconds(1);
            Assert.Equal(energy, player.CurrentEnergy);
            Assert.Equal(elapsed, battle.SecondsElapsedInBattle);

            // At half speed a second of play is half a second of battle.
            battle.Play();
            battle.SetBattleLogicTimeScale(0.5f);
            EngineLoop.RunSeconds(1);
            Assert.Equal(elapsed + 0.5f, battle.SecondsElapsedInBattle, 1);
            Assert.Equal(energy + 0.2f, player.CurrentEnergy, 1);

            battle.SetBattleLogicTimeScale(1f);
            EngineLoop.RunSeconds(15);
            Assert.Equal(player.MaxEnergy, player.CurrentEnergy);
            Assert.False(battle.IsEnded);
        }

        [Fact]
        public void PlayedCardsAttackAndKillAndTheBattleEndsOnADeathOrWhenTimeRunsOut()
        {
            EndScreen endScreen;
            var battle = StartedBattle(out endScreen);
            var player = battle.Player;
            var opponent = battle.Opponent;

            // Short of energy: refused, and the card stays in the hand.
            player.CurrentEnergy = 0;
            var firstCard = player.Hand[0];
            Assert.False(battle.PlayerPlaysCard(0, 1));
            Assert.Same(firstCard, player.Hand[0]);
            Assert.Null(player.Table[1]);

            var hitsOnPlayers = 0;
            battle.OnAttacksProcessedEvent += attacks =>
            {
                foreach (var attack in attacks)
                    if (attack.IsAttackingPlayer)
                        hitsOnPlayers++;
            };
            var deaths = new List<CardDiedEvent>();
            battle.OnCardsDiedEvent += died =>
            {
                deaths.AddRange(died);
                // A killed card has left its table slot when the event fires.
                foreach (var death in died)
                    Assert.True(death.Player.Table[death.TableIndex] == null || death.Player.Table[death.TableIndex] != death.Card);
            };

            // The player plays like the AI: whatever hand card it can pay for, on a free slot.
            while (!battle.IsEnded)
            {
                for (var hand = 0; hand < player.Hand.Length; hand++)
                {
                    var card = player.Hand[hand];
                    if (card == null || card.EnergyCost > player.CurrentEnergy)
                        continue;
                    for (var table = 0; table < player.Table.Length; table++)
                    {
                        if (player.Table[table] == null || player.Table[table].IsDead)
                        {
                            Assert.True(battle.PlayerPlaysCard(hand, table));
                            break;
                        }
                    }
                }
                EngineLoop.Frame();
                Assert.True(battle.SecondsElapsedInBattle < 200);
            }

            Assert.True(hitsOnPlayers > 0);
            Assert.NotEmpty(deaths);
            Assert.True(EngineLoop.RunUntil(() => endScreen.Shown != null, 5));
            var result = endScreen.Shown.BattleResult;
            if (result.BattleTimedOut)
            {
                Assert.Equal(180f, battle.SecondsElapsedInBattle, 0);
                Assert.Equal(player.CurrentHealth < opponent.CurrentHealth, result.Result == BattleResult.ResultType.OpponentWon);
            }
            else
            {
                Assert.True(player.IsDead || opponent.IsDead);
                Assert.Equal(opponent.IsDead, result.PlayerWon);
            }
        }

        [Fact]
        public void GivingUpLosesAndEndsTheBattleForGood()
        {
            EndScreen endScreen;
            var battle = StartedBattle(out endScreen);
            EngineLoop.RunSeconds(1);

            battle.PlayerGivesUp();
            Assert.True(battle.IsEnded);
            float elapsed = battle.SecondsElapsedInBattle;
            Assert.True(EngineLoop.RunUntil(() => endScreen.Shown != null, 5));
            Assert.Equal(BattleResult.ResultType.OpponentWon, endScreen.Shown.BattleResult.Result);
            Assert.False(endScreen.Shown.BattleResult.BattleTimedOut);
            // The clock stays where it was and a late countdown cannot restart it.
            battle.OnTimerPassed();
            EngineLoop.RunSeconds(1);
            Assert.Equal(elapsed, battle.SecondsElapsedInBattle);
        }
    }
}
