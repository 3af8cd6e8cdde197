/*
 * Exercises the card pack flow of a running game: opening packs in the Main scene's pack view, the
 * timed unlock of packs won into the campaign's slots, diamond speed-ups, slot capacity, the
 * victory and free packs, and the slot alerts and presenters. Most tests drive the
 * CardPackRootController reached through RootController.Instance and watch its events. The UI
 * tests press named buttons and advance EngineLoop by seconds so tweens and alerts can finish. A
 * TestGame per test supplies the running game, and tests that need the Main scene delete the root
 * controller and start again with chosen tutorials saved as finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MELROREN.CardPacks;
using MELROREN.Controller;
using MELROREN.Model;
using MELROREN.Tutorial;
using MELROREN.UI;
using IXBERO.AlertSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class CardPackTests : IDisposable
    {
        /// <summary>
        /// Created for every test and disposed in Dispose, so each test gets its own game.
        /// </summary>
        private readonly TestGame _game = new TestGame();

        /// <summary>
        /// Read through RootController.Instance on every use, so after a restart it is the
        /// controller of the current instance.
        /// </summary>
        private static CardPackRootController Packs
        {
            get { return RootController.Instance.CardPackController; }
        }

        private static Player Player
        {
            get { return RootController.Instance.Player; }
        }

        public void Dispose()
        {
            _game.Dispose();
        }

        [Fact]
        public void APackOpenedInMainRevealsEachCardThenItsSummaryAndLeavesForTheCampaignTwiceInARun()
        {
            // The game from TestGame is deleted so Main can be started with the tutorials saved
            // below.
            RootController.Delete();
            TestGame.SaveBattleTutorialsFinished();
            TestGame.StartMain();
            CardPackView view = NavigationController.Instance.GetViewOfType<CardPackView>();
            var shown = new List<ICardPackEffect>();
            // Collects every effect the view reveals, in the order shown.
            view.EffectShownEvent += shown.Add;
            for (int round = 0; round < 2; round++)
            {
                shown.Clear();
                CardPack pack = null;
                // A handler is added every round; each one records the pack the view begins to
                // show.
                view.CardPackShowingEvent += showing => pack = showing;
                Packs.OpenPackImmediately(CardPackType.Free, CardFoundSource.FreeCardPack);
                // Three seconds lets the pack arrive and its first card show while the pack view
                // stays current.
                EngineLoop.RunSeconds(3.0f);
                Assert.Same(view, NavigationController.Instance.CurrentView);
                // The first card shows by itself once the pack is in; each tap shows the next, then the summary.
                for (int tap = 0; tap < pack.Effects.Count(); tap++)
                {
                    // With N effects, N taps reveal the remaining N-1 cards plus the summary,
                    // since the first card needed no tap; one second each lets the reveal play.
                    TestGame.Press(view, "OnPackClicked");
                    EngineLoop.RunSeconds(1.0f);
                }
                // Cards come first, then coins and diamonds.
                Assert.Equal(pack.Effects.OrderBy(effect => effect.Type == EffectTypes.Card ? 0 : 1), shown);
                // The summary has one presenter per effect of the pack.
                Assert.Equal(pack.Effects.Count(), view.GetComponentsInChildren<PackCardSummaryPresenter>().Length);

                // Continue is locked for a moment after the summary shows.
                EngineLoop.RunSeconds(1.0f);
                // After the extra second the continue press is accepted, and three seconds more
                // let the campaign view come up; the second round shows this works again.
                TestGame.Press(view, "continueButton");
                EngineLoop.RunSeconds(3.0f);
                Assert.IsType<CampaignViewController>(NavigationController.Instance.CurrentView);
            }
            // Any exception the engine loop caught during the run fails the test.
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void AWonPackUnlocksInItsSlotAndSpeedingItUpOpensItForThePlayer()
        {
            var opened = new List<KeyValuePair<int, CardPack>>();
            // Records the slot and pack of each opened pack.
            Packs.CardPackOpenedEvent += (slot, pack) => opened.Add(new KeyValuePair<int, CardPack>(slot, pack));

            // The pack is accepted into the first free slot, slot 0.
            Assert.True(Packs.AddCardPackPromise(CardPackType.Bronze, 1));
            CardPackPromise promise = Packs.GetPromise(0);
            Assert.False(promise.IsUnlocking);

            Packs.StartOpeningSlot(0);
            Assert.True(Packs.IsUnlockingSomeSlot);
            Assert.False(promise.IsAvailable);
            // Bronze opens in a quarter of an hour; at the start the speed-up costs its maximum.
            Assert.InRange(promise.TimeLeft.TotalMinutes, 14.9, 15.0);
            Assert.Equal(6, promise.UpSpeedCostDiamonds);

            // The opening survives a new start of the game.
            _game.Restart();
            // The promise is read again from the restarted game; it is still unlocking, so the
            // started unlock was kept across the restart.
            promise = Packs.GetPromise(0);
            Assert.True(promise.IsUnlocking);
            // Added again to the controller read after the restart; Assert.Single below holds only
            // if the open reaches the list once.
            Packs.CardPackOpenedEvent += (slot, pack) => opened.Add(new KeyValuePair<int, CardPack>(slot, pack));

            // Ten diamonds cover the speed-up cost of 6, and the balances are read after the
            // top-up so the checks below compare differences.
            Player.AddDiamonds(10);
            long diamonds = Player.Diamonds;
            long coins = Player.Coins;
            Assert.True(Packs.SpeedUpPack(0));

            // Speeding up takes exactly the 6 diamonds quoted, empties slot 0, ends the unlocking
            // and reports slot 0 opened at once.
            Assert.Equal(diamonds - 6, Player.Diamonds);
            Assert.Null(Packs.GetPromise(0));
            Assert.False(Packs.IsUnlockingSomeSlot);
            Assert.Single(opened);
            Assert.Equal(0, opened[0].Key);
            ICardPackEffect[] effects = opened[0].Value.Effects;
            // Coins grow by the sum of the pack's coin effects, and every card effect's name is
            // now in the player's collection.
            Assert.Equal(coins + effects.Where(e => e.Type == EffectTypes.Coins).Sum(e => e.Amount), Player.Coins);
            var cardNames = effects.OfType<CardEffect>().Select(e => e.Name).ToList();
            Assert.NotEmpty(cardNames);
            Assert.All(cardNames, name => Assert.NotNull(Player.GetCardByName(name)));
        }

        [Fact]
        public void SlotsRefuseAFifthPackOneSlotUnlocksAtATimeAndAnOpenedSlotIsTheNextFilled()
        {
            // Fills every slot; the check below shows CardPackSlots is four, indices 0 to 3.
            for (int i = 0; i < MELROREN.Constants.CardPackSlots; i++)
            {
                Assert.True(Packs.AddCardPackPromise(CardPackType.Silver, 1));
            }
            Assert.True(Packs.AllSlotsFull);
            // With all slots full a further pack is refused and false is returned.
            Assert.False(Packs.AddCardPackPromise(CardPackType.Bronze, 1));
            Assert.Equal(new[] { 0, 1, 2, 3 }, Packs.GetOccupiedSlots().Select(p => p.OccupiedSlotIndex).OrderBy(i => i));

            Packs.StartOpeningSlot(2);
            // A second start while slot 2 unlocks does not take over: slot 2 stays the one
            // unlocking and slot 3 does not start.
            Packs.StartOpeningSlot(3);
            Assert.Equal(2, Packs.CurrentlyUnlockingSlot.OccupiedSlotIndex);
            Assert.False(Packs.GetPromise(3).IsUnlocking);
            // A pack not yet unlocking costs the full maximum to speed up.
            Assert.Equal(18, Packs.GetPromise(3).UpSpeedCostDiamonds);

            // Opening slot 3 frees it, so the next pack added goes into that slot, the only one
            // empty.
            Packs.OpenPack(3);
            Assert.False(Packs.AllSlotsFull);
            Assert.True(Packs.AddCardPackPromise(CardPackType.Bronze, 1));
            Assert.Equal(CardPackType.Bronze, Packs.GetPromise(3).Type);
        }

        [Fact]
        public void TheVictoryPackComesAfterEnoughWinsAndTheFreePackOnlyAfterItsWait()
        {
            // A new player waits a full period for the first free pack.
            Assert.False(Packs.FreePackAvailable);
            // For a new player the timestamp lies in the future.
            Assert.True(Packs.FreePackAvailableTimeStamp > DateTime.UtcNow);

            int changes = 0;
            // Counts changes of victory pack availability: one on becoming available, one more on
            // claiming.
            Packs.VictoryPackAvailableChangedEvent += () => changes++;
            var opened = new List<int>();
            Packs.CardPackOpenedEvent += (slot, pack) => opened.Add(slot);

            // Starting at 1 gives BattleWinsForFreePack minus one wins, one short of the
            // threshold; with a threshold of 5, that is four wins.
            for (long i = 1; i < Packs.BattleWinsForFreePack; i++)
            {
                Packs.AddFreeVictoryPackProgress();
            }
            Assert.False(Packs.VictoriesPackAvailable);
            Packs.AddFreeVictoryPackProgress();
            Packs.AddFreeVictoryPackProgress();
            Assert.True(Packs.VictoriesPackAvailable);
            // Wins past the threshold are not banked.
            Assert.Equal(Packs.BattleWinsForFreePack, Packs.BattleWinAwards);
            Assert.Equal(1, changes);

            long coins = Player.Coins;
            // Claiming reports the pack opened with slot -1 instead of a slot index, resets the
            // progress to 0 and counts one claimed free pack.
            Packs.ClaimFreeVictoryPack();
            Assert.Equal(new[] { -1 }, opened);
            Assert.Equal(0, Packs.BattleWinAwards);
            Assert.False(Packs.VictoriesPackAvailable);
            Assert.Equal(1, Packs.FreePacksClaimed);
            Assert.Equal(2, changes);
            // The pack gave either coins or at least one card.
            Assert.True(Player.Coins > coins || Player.FoundCardCollection.Count > 0);
        }

        /// <summary>A tap on the campaign's slot of that name, until the alert it opens is shown.</summary>
        private static OpenPackAlert TapSlot(string slot)
        {
            // Pressing the view's slot button by name opens an OpenPackAlert; up to three seconds
            // lets it finish showing.
            TestGame.Press(NavigationController.Instance.GetViewOfType<CampaignViewController>(), slot);
            OpenPackAlert shown = AlertController.Instance.GetAlert<OpenPackAlert>();
            Assert.True(EngineLoop.RunUntil(() => shown.Status == AlertStatus.Shown, 3f));
            return shown;
        }

        private static bool ButtonShown(OpenPackAlert alert, string name)
        {
            // activeSelf reads the button's own active flag, not whether its parents are active.
            return alert.transform.Find(name).gameObject.activeSelf;
        }

        [Fact]
        public void ATappedSlotsAlertStartsUnlockingItAndSendsThePlayerShortOfDiamondsToTheShop()
        {
            RootController.Delete();
            TestGame.SaveBattleTutorialsFinished(TutorialController.CardPacksTutorialKey);
            TestGame.SaveCurrentVersion();
            TestGame.StartMain();
            Packs.AddCardPackPromise(CardPackType.Bronze, 1);
            Packs.AddCardPackPromise(CardPackType.Silver, 1);

            // Slot1 is the first slot, holding the Bronze pack added first: its speed-up costs 6,
            // it can be started, and no free speed-up is offered.
            OpenPackAlert alert = TapSlot("Slot1");
            Assert.Equal("Bronze pack", alert.transform.Find("packNameText").GetComponent<Text>().text);
            Assert.Equal("6", alert.transform.Find("speedUpCostText").GetComponent<Text>().text);
            Assert.True(ButtonShown(alert, "startUnlockingButton"));
            Assert.False(ButtonShown(alert, "freeSpeedUpButton"));
            TestGame.Press(alert, "startUnlockingButton");
            Assert.True(EngineLoop.RunUntil(() => alert.Status == AlertStatus.Hidden, 3f));
            // Once the alert has hidden, slot 0 is the one unlocking.
            Assert.Equal(0, Packs.CurrentlyUnlockingSlot.OccupiedSlotIndex);

            // While slot 0 unlocks, slot 1 can only be sped up, and not with too few diamonds.
            alert = TapSlot("Slot2");
            Assert.False(ButtonShown(alert, "startUnlockingButton"));
            // Spending all but 17 leaves the player one short of the 18 diamonds a Silver pack not
            // yet unlocking costs to speed up, so the press opens the store alert instead.
            Player.SpendDiamonds((int)Player.Diamonds - 17);
            TestGame.Press(alert, "speedUpButton");
            GenericAlert shop = AlertController.Instance.GetAlert<GenericAlert>();
            Assert.True(EngineLoop.RunUntil(() => shop.Status == AlertStatus.Shown, 3f));
            Assert.Equal("You need more diamonds. Get more in the store.", shop.transform.Find("Message").GetComponent<Text>().text);
            Assert.Equal(17, Player.Diamonds);
            // Nothing was spent and the Silver pack is still in slot 1.
            Assert.NotNull(Packs.GetPromise(1));
        }

        /// <summary>Starts Main for a player past the card packs tutorial, with diamonds to speed packs up.</summary>
        private static void StartInMain()
        {
            RootController.Delete();
            TestGame.SaveBattleTutorialsFinished(TutorialController.CardPacksTutorialKey);
            TestGame.SaveCurrentVersion();
            TestGame.StartMain();
            // Forty diamonds cover the speed-ups used below: 6 for Bronze, 18 for a Silver pack
            // not yet unlocking.
            Player.AddDiamonds(40);
        }

        private static CardPackSlotPresenter Slot(int index)
        {
            // The presenter of that slot index inside the campaign view's own pack controller.
            return NavigationController.Instance.GetViewOfType<CampaignViewController>().CardPackController.GetSlotPresenter(index);
        }

        private static bool Shows(CardPackSlotPresenter slot, string state)
        {
            // A state counts as shown when the child object of that name is active.
            return slot.transform.Find(state).gameObject.activeSelf;
        }

        [Fact]
        public void AnOpenedSlotKeepsTheNextPackWhileAnotherPackIsOpened()
        {
            StartInMain();
            Packs.AddCardPackPromise(CardPackType.Bronze, 1);
            EngineLoop.RunSeconds(1.0f);
            // After a second for the slot to fill, the Bronze pack is sped up, opened and tapped
            // through, which leaves slot 0 showing empty.
            Assert.True(Packs.SpeedUpPack(0));
            MainSceneTests.TapThroughPack();
            Assert.True(Shows(Slot(0), "EmptyActivator"));

            // The silver pack in its place stays there while another pack is opened.
            Packs.AddCardPackPromise(CardPackType.Silver, 1);
            // The Silver pack goes into the freed slot 0 and stays shown as filled after a Free
            // pack is opened and tapped through.
            Packs.OpenPackImmediately(CardPackType.Free, CardFoundSource.FreeCardPack);
            MainSceneTests.TapThroughPack();
            Assert.True(Shows(Slot(0), "FilledActivator"));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void ASlotWithOnlyAnIntroOrOnlyAnOutroTweenShowsItsNewPackAndOpensIt()
        {
            StartInMain();
            CardPackSlotStatePresenter noOutro = Slot(0).GetComponentInChildren<CardPackSlotStatePresenter>(true);
            CardPackSlotStatePresenter noIntro = Slot(1).GetComponentInChildren<CardPackSlotStatePresenter>(true);
            // Setting these private fields to null leaves slot 0's state presenter with no outro
            // tween and slot 1's with no intro tween.
            Host.Scenes.SetField(noOutro, "outroTweener", null);
            Host.Scenes.SetField(noIntro, "introTweener", null);

            Packs.AddCardPackPromise(CardPackType.Bronze, 1);
            Packs.AddCardPackPromise(CardPackType.Silver, 1);
            EngineLoop.RunSeconds(1.0f);
            Assert.True(Shows(Slot(0), "FilledActivator"));
            Assert.True(Shows(Slot(1), "FilledActivator"));
            // Speeding up the Silver pack in slot 1 opens it, and the slot still turns to empty
            // without its intro tween.
            Assert.True(Packs.SpeedUpPack(1));
            MainSceneTests.TapThroughPack();
            Assert.True(Shows(Slot(1), "EmptyActivator"));
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
