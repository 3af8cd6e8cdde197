/*
 * Exercises the battle model directly: BattlePlayer health and energy, playing cards into table
 * slots, and filling the hand from the stack through draw and move callbacks. It also covers
 * BattleCard deployment and attack timers and its trait claims. A TestGame is made for each test
 * and disposed after it, and Player reads the player from RootController.Instance. Cards come from
 * Card, which builds a PlayerCard by name and sets its level, so the tests rest on the footman,
 * scout, wolf, shieldbearer, acolyte and mystic data at those levels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MELROREN.Controller;
using MELROREN.Model;
using MELROREN.Properties;
using Xunit;

namespace Game.Tests
{
    public class BattleModelTests : IDisposable
    {
        private readonly TestGame _game = new TestGame();

        /// <summary>
        /// Static, yet it reads whatever RootController.Instance holds when called; the tests call
        /// it only while _game is alive.
        /// </summary>
        private static Player Player
        {
            get { return RootController.Instance.Player; }
        }

        public void Dispose()
        {
            _game.Dispose();
        }

        private static PlayerCard Card(string name, int level)
        {
            var card = new PlayerCard(name);
            card.SetLevel(level);
            return card;
        }

        [Fact]
        public void HealsStopAtMaxAndOnlyDeadCardsCanBeReplaced()
        {
            // Two footmen with 500 as the second argument, which the heal below shows to be the
            // health cap: 500 - 499 = 1, then + 1000 would give 1001 but stays at 500.
            var side = BattlePlayer.CreateFromDeck(new List<PlayerCard> { Card("footman", 1), Card("footman", 1) }, 500);
            side.CurrentHealth -= 499;
            side.CurrentHealth += 1000;
            Assert.Equal(500f, side.CurrentHealth);

            // Energy is filled so the plays below are affordable, and DrawCardsUnsorted with null
            // fills the hand with no callback.
            side.CurrentEnergy = side.MaxEnergy;
            side.DrawCardsUnsorted(null);
            // Plays hand slot 0 into table slot 1.
            Assert.True(side.PlayCard(0, 1, 0));
            var card = side.Table[1];
            // A level 1 footman: 100 - 30 = 70, and + 50 = 120 is held at its maximum of 100.
            card.CurrentHealth -= 30;
            card.CurrentHealth += 50;
            Assert.Equal(100f, card.CurrentHealth);
            // Table slot 1 holds a living card, so hand slot 1 cannot be played onto it.
            Assert.False(side.PlayCard(1, 1, 0));
            // At 0 health the card counts as dead, and the same play succeeds, putting a new card
            // object in the slot.
            card.CurrentHealth -= 100;
            Assert.True(side.PlayCard(1, 1, 0));
            Assert.NotSame(card, side.Table[1]);
        }

        [Fact]
        public void DrawingFillsTheHandFromTheStackSortedByCostAndReportsMoves()
        {
            // The player's decks are made full before a battle side is built from them.
            Player.EnsureDeckSizes();
            // A fixed seed makes the stack order the same on every run.
            UnityEngine.Random.InitState(3);
            var side = BattlePlayer.CreatePlayerBattlePlayer(Player);
            var moves = 0;
            // shown mirrors the hand as the callbacks report it, the way a view would follow it.
            var shown = new PlayerCard[side.Hand.Length];
            Action<int, PlayerCard> drawn = (index, card) => shown[index] = card;
            Action<int, int, PlayerCard> moved = (from, to, card) =>
            {
                // A move must start from the slot where that card was last reported.
                Assert.Same(card, shown[from]);
                moves++;
                shown[from] = null;
                shown[to] = card;
            };

            // The four cards on top of the stack before the draw.
            var top = side.Stack.Take(4).ToList();
            side.DrawCards(drawn, null);
            // The hand holds exactly those four in any slot order, sorted by energy cost and
            // matching the mirror, while 4 cards stay on the stack.
            Assert.True(new HashSet<PlayerCard>(top).SetEquals(side.Hand));
            Assert.Equal(side.Hand.OrderBy(card => card.EnergyCost).Select(card => card.EnergyCost), side.Hand.Select(card => card.EnergyCost));
            Assert.Equal(side.Hand, shown);
            Assert.Equal(4, side.Stack.Count());

            // The dearest card leaves, so a cheaper drawn card pushes the others along.
            side.CurrentEnergy = side.MaxEnergy;
            // Hand slot 3 holds the dearest card after sorting. The play has no callback, so the
            // test empties the mirror slot itself.
            Assert.True(side.PlayCard(3, 0, 0));
            shown[3] = null;
            var next = side.Stack.First();
            // The next stack card lands in the hand, and the draw and move callbacks keep the
            // mirror in step while the cost order is restored. The stack drops from 4 to 3.
            side.DrawCardIfPossible(3, drawn, moved);
            Assert.Contains(next, side.Hand);
            Assert.NotEqual(0, moves);
            Assert.Equal(side.Hand.OrderBy(card => card.EnergyCost).Select(card => card.EnergyCost), side.Hand.Select(card => card.EnergyCost));
            Assert.Equal(side.Hand, shown);
            Assert.Equal(3, side.Stack.Count());

            // With drawing off, the emptied slot stays null and the stack keeps its 3 cards.
            side.CanDrawCards = false;
            Assert.True(side.PlayCard(0, 1, 0));
            side.DrawCardIfPossible(0, drawn, moved);
            Assert.Null(side.Hand[0]);
            Assert.Equal(3, side.Stack.Count());

            // The AI's hand is filled slot by slot in stack order, until the stack runs out.
            var opponent = BattlePlayer.CreateFromDeck(new List<PlayerCard> { Card("footman", 1), Card("scout", 1), Card("wolf", 1) }, 500);
            var order = opponent.Stack.ToList();
            // The hand equals the first two stack cards in order, so this side's hand has two
            // slots and one card stays on the stack.
            opponent.DrawCardsUnsorted(null);
            Assert.Equal(order.Take(2), opponent.Hand);
            opponent.CurrentEnergy = opponent.MaxEnergy;
            Assert.True(opponent.PlayCard(1, 0, 0));
            // Refilling slot 1 takes the third card. After the next play the stack is empty and
            // the slot stays null.
            opponent.DrawCardIfPossibleUnsorted(1, null);
            Assert.Same(order[2], opponent.Hand[1]);
            Assert.True(opponent.PlayCard(1, 1, 0));
            opponent.DrawCardIfPossibleUnsorted(1, null);
            Assert.Null(opponent.Hand[1]);
        }

        [Fact]
        public void DeploymentAndAttackTimersRunOnBattleTimeAndStandStillWhileStunned()
        {
            // footman: deploys in 1.5 s, attacks every 3 s.
            var card = new BattleCard(Card("footman", 1), true);
            // Worked case: 1 s elapses, then a 2 s stun comes. Of the next 2.25 s only 0.25 s
            // counts, 1.25 s in total, short of 1.5 s, and another 0.25 s reaches 1.5 s.
            card.UpdateTime(1f);
            Assert.False(card.IsDeploymentComplete);
            card.InflictStun(2f);
            card.UpdateTime(2.25f);
            Assert.False(card.IsDeploymentComplete);
            card.UpdateTime(0.25f);
            Assert.True(card.IsDeploymentComplete);
            // Ready to attack as soon as it is deployed.
            Assert.True(card.IsAttackCooledDown);

            // The attack starts the 3 s cooldown: 2.5 s is not enough, and 2.5 + 0.5 = 3 s is.
            card.StartAttack();
            Assert.False(card.IsAttackCooledDown);
            card.UpdateTime(2.5f);
            Assert.False(card.IsAttackCooledDown);
            card.UpdateTime(0.5f);
            Assert.True(card.IsAttackCooledDown);
        }

        [Fact]
        public void TraitChargesFollowTheCardLevelAndAreSpentOnce()
        {
            // A level 1 footman has no strike back to claim. At level 3 the card has the trait and
            // the claim succeeds once.
            Assert.False(new BattleCard(Card("footman", 1), true).ClaimStrikeBack());
            var footman = new BattleCard(Card("footman", 3), true);
            // The card's trait collection; RemoveClaimedPower drops the spent StrikeBack from the
            // collection passed in.
            var traits = footman.OriginalCard.Traits;
            Assert.Contains(CardProperties.Trait.StrikeBack, traits);
            Assert.True(footman.ClaimStrikeBack());
            Assert.False(footman.ClaimStrikeBack());
            footman.RemoveClaimedPower(traits);
            Assert.DoesNotContain(CardProperties.Trait.StrikeBack, traits);

            // A level 1 shieldbearer has one shield: one claim, then none left.
            var shieldbearer = new BattleCard(Card("shieldbearer", 1), false);
            Assert.True(shieldbearer.HasShieldLeft);
            Assert.True(shieldbearer.ClaimShield());
            Assert.False(shieldbearer.HasShieldLeft);
            Assert.False(shieldbearer.ClaimShield());

            // acolyte heals left and right from level 2, each side once.
            Assert.False(new BattleCard(Card("acolyte", 1), true).ClaimHeal(1, 0));
            var acolyte = new BattleCard(Card("acolyte", 2), true);
            // With 1 as first argument, 0 and 2 can each be claimed once and 1 never. A level 2
            // acolyte heals 10.
            Assert.True(acolyte.ClaimHeal(1, 0));
            Assert.False(acolyte.ClaimHeal(1, 0));
            Assert.False(acolyte.ClaimHeal(1, 1));
            Assert.True(acolyte.ClaimHeal(1, 2));
            Assert.Equal(10f, acolyte.HealAmount);

            // mystic energizes from level 2, once deployed, for 5 s.
            var levelOne = new BattleCard(Card("mystic", 1), true);
            // Even fully deployed, a level 1 mystic cannot energize.
            levelOne.UpdateTime(levelOne.DeploymentDurationInSeconds);
            Assert.False(levelOne.ClaimEnergize());
            var mystic = new BattleCard(Card("mystic", 2), true);
            // Level 2 cannot energize before deployment, then can once.
            Assert.False(mystic.ClaimEnergize());
            mystic.UpdateTime(mystic.DeploymentDurationInSeconds);
            Assert.True(mystic.ClaimEnergize());
            Assert.False(mystic.ClaimEnergize());
            // The energizing lasts 5 s: true at 4.9 s, false at 5.1 s.
            mystic.UpdateTime(4.9f);
            Assert.True(mystic.IsEnergizing());
            mystic.UpdateTime(0.2f);
            Assert.False(mystic.IsEnergizing());
        }
    }
}
