using System;
using System.Collections.Generic;
using System.Linq;
using GameSparks;
using GameSparks.Server;
using Host;
using MELROREN;
using MELROREN.Battle.Card;
using MELROREN.Battle;
using MELROREN.Controller;
using MELROREN.EndOfBattle;
using MELROREN.GameSparks;
using MELROREN.Model;
using MELROREN.Properties;
using MELROREN.SceneLoading;
using MELROREN.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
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

        /// <summary>
        /// The tournament's battle controller with its view as the battle scene holds it, selected
        /// as BattleSceneEntryPoint does: Reset, then activated.
        /// </summary>
        private static BattleControllerPvp CreateBattle()
        {
            var battle = BattleScene.MakeBattle<BattleControllerPvp>("TournamentBattle", BattleScene.TournamentEndScreens);
            battle.Reset();
            battle.gameObject.SetActive(true);
            EngineLoop.Frame();
            return battle;
        }

        private static bool Shows<T>(BattleControllerBase battle) where T : MonoBehaviour
        {
            return battle.GetComponentInChildren<T>() != null;
        }

        /// <summary>A hand card dragged onto a table slot and let go, as a finger does.</summary>
        public static void DropOnSlot(HandCardPresenter card, BattleCardSlot slot)
        {
            var pointer = new PointerEventData(null)
            {
                pointerCurrentRaycast = new RaycastResult { worldPosition = slot.transform.position }
            };
            card.OnPointerDown(pointer);
            card.OnDrag(pointer);
            card.OnPointerUp(pointer);
        }

        /// <summary>
        /// The opponent is one hit from defeat and the player is kept at full health, so a strong
        /// opponent can't win first; the player drops whatever hand card it can pay for on a free
        /// slot until the battle ends.
        /// </summary>
        public static void WinAgainstAnOpponentOneHitFromDefeat(BattleControllerBase battle)
        {
            var links = battle.GetComponent<BattleSceneLinks>();
            battle.Opponent.CurrentHealth = 1;
            while (!battle.IsEnded)
            {
                var hand = Array.FindIndex(battle.Player.Hand, card => card != null && card.EnergyCost <= battle.Player.CurrentEnergy);
                var table = Array.FindIndex(battle.Player.Table, card => card == null);
                if (hand >= 0 && table >= 0)
                    DropOnSlot(links.handCardSlots[hand].Card, links.playerTableCardSlots[table]);
                battle.Player.CurrentHealth = battle.Player.MaxHealth;
                EngineLoop.Frame();
                Assert.True(battle.SecondsElapsedInBattle < 200);
            }
        }

        /// <summary>
        /// A logged-in player who entered the tournament and was matched, as PvpLoader passes the
        /// battle to the scene.
        /// </summary>
        private static PvpBattleSceneData TournamentSceneData()
        {
            EnterTournament();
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

        /// <summary>
        /// A logged-in player who entered the tournament and won a match there, so a loss has
        /// trophies to take.
        /// </summary>
        public static void EnterTournament()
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
        }

        /// <summary>Skips the countdown: the battle clock starts now.</summary>
        private static BattleControllerPvp StartedBattle()
        {
            var battle = CreateBattle();
            battle.SetupBattle(TournamentSceneData());
            battle.OnTimerPassed();
            Assert.True(battle.IsStarted);
            return battle;
        }

        [Fact]
        public void EnergyGrowsWithBattleTimeStopsWhilePausedAndIsCapped()
        {
            Alerts.Root();
            var battle = StartedBattle();
            var player = battle.Player;
            var energyText = battle.GetComponent<BattleSceneLinks>().playerEnergy.GetComponentInChildren<Text>();
            Assert.Equal(5f, player.CurrentEnergy);

            EngineLoop.RunSeconds(2);
            Assert.Equal(5f + 0.4f * battle.SecondsElapsedInBattle, player.CurrentEnergy, 3);
            Assert.Equal(2f, battle.SecondsElapsedInBattle, 1);
            Assert.Equal("5", energyText.text);

            // Paused by the pause button: neither the clock nor the energy moves until it is pressed again.
            TestGame.Press(battle, "PauseButton");
            float energy = player.CurrentEnergy;
            float elapsed = battle.SecondsElapsedInBattle;
            EngineLoop.RunSeconds(1);
            Assert.Equal(energy, player.CurrentEnergy);
            Assert.Equal(elapsed, battle.SecondsElapsedInBattle);
            TestGame.Press(battle, "PauseButton");

            EngineLoop.RunSeconds(15);
            Assert.Equal(player.MaxEnergy, player.CurrentEnergy);
            Assert.Equal("10", energyText.text);
            Assert.False(battle.IsEnded);
        }

        [Fact]
        public void PlayedCardsAttackAndKillAndTheBattleEndsOnADeathOrWhenTimeRunsOut()
        {
            var battle = StartedBattle();
            var links = battle.GetComponent<BattleSceneLinks>();
            var player = battle.Player;
            var opponent = battle.Opponent;
            EngineLoop.RunSeconds(0.5f);

            // A drag cut short by a pause leaves no slot behind: a tap on the card then plays nothing.
            var over = new PointerEventData(null) { pointerCurrentRaycast = new RaycastResult { worldPosition = links.playerTableCardSlots[1].transform.position } };
            links.handCardSlots[0].Card.OnPointerDown(over);
            links.handCardSlots[0].Card.OnDrag(over);
            battle.BattlePresenter.SetInteractionEnabled(false);
            battle.BattlePresenter.SetInteractionEnabled(true);
            links.handCardSlots[0].Card.OnPointerDown(over);
            links.handCardSlots[0].Card.OnPointerUp(over);
            Assert.Null(player.Table[1]);

            // A spent ability's icon plays its use animation out before it hides.
            var icons = links.handCardSlots[0].Card.TraitIcons;
            icons.Initialize(new PlayerCard("shieldbearer").Properties, 1, false);
            var shield = icons.GetActiveIcon(CardProperties.Trait.Shield);
            icons.UpdateTraitIcons(new List<CardProperties.Trait>());
            EngineLoop.RunSeconds(0.8f);
            Assert.True(shield.gameObject.activeSelf);
            EngineLoop.RunSeconds(1f);
            Assert.False(shield.gameObject.activeSelf);

            // Short of energy: refused, and the card goes back to the hand.
            player.CurrentEnergy = 0;
            var firstCard = player.Hand[0];
            DropOnSlot(links.handCardSlots[0].Card, links.playerTableCardSlots[1]);
            Assert.Same(firstCard, player.Hand[0]);
            Assert.Null(player.Table[1]);
            EngineLoop.RunSeconds(0.5f);
            Assert.Equal(links.handCardSlots[0].Card.DefaultPosition, links.handCardSlots[0].Card.transform.position);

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

            // The player plays like the AI: whatever hand card it can pay for, dropped on a free slot.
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
                            float energy = player.CurrentEnergy;
                            DropOnSlot(links.handCardSlots[hand].Card, links.playerTableCardSlots[table]);
                            Assert.Same(card, player.Table[table].OriginalCard);
                            Assert.Same(card, links.playerTableCardSlots[table].Card.Card.OriginalCard);
                            Assert.Equal(energy - card.EnergyCost, player.CurrentEnergy);
                            break;
                        }
                    }
                }
                EngineLoop.Frame();
                Assert.True(battle.SecondsElapsedInBattle < 200);
            }

            Assert.True(hitsOnPlayers > 0);
            Assert.NotEmpty(deaths);
            bool won = opponent.IsDead || (!player.IsDead && player.CurrentHealth >= opponent.CurrentHealth);
            if (!player.IsDead && !opponent.IsDead)
                Assert.Equal(180f, battle.SecondsElapsedInBattle, 0);
            Assert.True(EngineLoop.RunUntil(() => Shows<TournamentVictoryScreenPresenter>(battle) || Shows<TournamentDefeatScreenPresenter>(battle), 5));
            Assert.Equal(won, Shows<TournamentVictoryScreenPresenter>(battle));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void AWonTournamentBattleOffersThreeCardsAndCoinsAndThePickedRewardIsGiven()
        {
            var battle = StartedBattle();
            var links = battle.GetComponent<BattleSceneLinks>();
            WinAgainstAnOpponentOneHitFromDefeat(battle);
            Assert.True(EngineLoop.RunUntil(() => Shows<TournamentVictoryScreenPresenter>(battle), 5));
            Assert.Equal(links.victoryBackgroundColor, links.background.color);

            // The screen's clip shows the cards.
            var victory = battle.GetComponentInChildren<TournamentVictoryScreenPresenter>();
            EngineLoop.RunSeconds(2);
            var rewards = victory.GetComponentsInChildren<VictoryScreenCardPresenter>().Select(card => card.Reward).ToList();
            Assert.Equal(3, rewards.OfType<CardReward>().Count());
            Assert.Single(rewards.OfType<CoinReward>());
            var coinCard = victory.GetComponentsInChildren<VictoryScreenCardPresenter>().Single(card => card.Reward is CoinReward);
            Assert.True(coinCard.transform.Find("Coin").gameObject.activeSelf);
            long coins = Player.Coins;
            coinCard.OnPointerClick(new PointerEventData(null));
            Assert.Equal(coins + ((CoinReward)coinCard.Reward).Amount, Player.Coins);
            Assert.Equal("Coins", victory.transform.Find("cardTitle").GetComponent<Text>().text);
            // Another pick gives nothing more; the buttons to go on follow.
            victory.GetComponentsInChildren<VictoryScreenCardPresenter>().First(card => card.Reward is CardReward).OnPointerClick(new PointerEventData(null));
            Assert.Equal(coins + ((CoinReward)coinCard.Reward).Amount, Player.Coins);
            Assert.True(EngineLoop.RunUntil(() => victory.transform.Find("StopButton").gameObject.activeSelf
                || victory.transform.Find("ContinueButton").gameObject.activeSelf, 5));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void ABattleWhoseTimeRunsOutInTheFrameOfAKillingHitEndsOnce()
        {
            var battle = StartedBattle();
            var links = battle.GetComponent<BattleSceneLinks>();
            var ends = 0;
            battle.OnBattleDidEndEvent += () => ends++;
            var hitsOnTheOpponent = 0;
            battle.OnAttacksProcessedEvent += attacks => hitsOnTheOpponent += attacks.Count(attack => attack.IsAttackingPlayer);
            // The opponent plays nothing, so the player's card hits the opponent itself.
            battle.Opponent.EnergyGainPerSecond = 0;
            battle.Opponent.CurrentEnergy = 0;
            DropOnSlot(links.handCardSlots[0].Card, links.playerTableCardSlots[1]);
            var card = battle.Player.Table[1];
            Assert.True(EngineLoop.RunUntil(() => hitsOnTheOpponent > 0, 60));
            // The next attack is on its way when the opponent is down to its last point.
            Assert.True(EngineLoop.RunUntil(() => card.SecondsSinceLastAttack < card.AttackDurationInSeconds / 2, 60));
            battle.Opponent.CurrentHealth = 1;

            // One frame takes the battle clock past its end: time runs out, and the hit is due.
            battle.SetBattleLogicTimeScale(200f / EngineLoop.FrameTime);
            EngineLoop.Frame();
            Assert.True(battle.IsEnded);
            Assert.Equal(1, ends);
            Assert.True(EngineLoop.RunUntil(() => Shows<TournamentVictoryScreenPresenter>(battle), 5));
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
