using System;
using System.IO;
using System.Linq;
using Host;
using IXBERO.AlertSystem;
using MELROREN;
using MELROREN.Battle;
using MELROREN.CardPacks;
using MELROREN.Controller;
using MELROREN.Model;
using MELROREN.SceneLoading;
using MELROREN.Tutorial;
using MELROREN.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The tutorials as a player meets them in the running game: each starts where TutorialController
    /// says, shows its text over the host's overlay, ends on its tap or action and stays finished
    /// after a restart.
    /// </summary>
    public sealed class TutorialTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "tutorial-tests-" + Guid.NewGuid().ToString("N"));

        public TutorialTests()
        {
            // Whatever an earlier test left running quits before the data folder changes.
            EngineLoop.Reset();
            RootController.Delete();
            Application.persistentDataPath = _folder;
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            RootController.Delete();
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        private static TutorialController Tutorials
        {
            get { return RootController.Instance.TutorialController; }
        }

        /// <summary>Saves what runs, quits and starts the app anew, until the scene is up.</summary>
        internal static void StartUntil(string scene)
        {
            if (RootController.Instance != null)
            {
                RootController.Instance.SaveAll();
            }
            EngineLoop.Reset();
            RootController.Delete();
            Scenes.Start();
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetSceneByName(scene).isLoaded && SceneManager.sceneCount == 1, 30.0f));
        }

        /// <summary>Loads the scene as the game does and runs until the loader has brought it up.</summary>
        internal static void LoadUntil(string scene, ISceneData data = null)
        {
            bool loaded = false;
            Loader.SceneLoadedEventHandler onLoaded = name => loaded |= name == scene;
            Loader.SceneLoadedEvent += onLoaded;
            RegularLoader.LoadScene(scene, data);
            Assert.True(EngineLoop.RunUntil(() => loaded, 30.0f));
            Loader.SceneLoadedEvent -= onLoaded;
        }

        /// <summary>The battle of the checkpoint, as the checkpoint alert's battle button starts it.</summary>
        internal static BattleSceneData CheckpointBattle(CheckpointData checkpoint)
        {
            return new BattleSceneData(BattlePlayer.CreatePlayerBattlePlayer(RootController.Instance.Player), BattlePlayer.CreateOpponentForCheckpoint(checkpoint), checkpoint);
        }

        /// <summary>
        /// A tap where the tutorial waits for one: the click overlay over the screen while it is up,
        /// else the text.
        /// </summary>
        private static void Tap()
        {
            Transform root = TutorialPresenter.Instance.transform;
            Transform target = root.Find("ClickOverlay").gameObject.activeInHierarchy ? root.Find("ClickOverlay") : root.Find("Text");
            target.GetComponent<Button>().OnPointerClick(new PointerEventData(null));
        }

        /// <summary>The tutorial of the type starts with its text up; a tap ends it as finished.</summary>
        internal static void ReadAndTap<T>(string key) where T : TutorialBase
        {
            Assert.True(EngineLoop.RunUntil(() => Tutorials.CurrentTutorial is T, 5.0f));
            EngineLoop.RunSeconds(0.2f);
            Assert.True(TutorialPresenter.Instance.GetComponentInChildren<TutorialTextPresenter>(true).IsShowing);
            Tap();
            Assert.True(Tutorials.HasFinishedTutorial(key));
            Assert.False(Tutorials.CurrentTutorial is T);
        }

        /// <summary>
        /// Plays as a player does until done: taps where the tutorial waits for a tap (and goes on
        /// after a lost tutorial battle), and while no overlay covers the battle, drops a hand
        /// card it can pay for on a free slot that is not locked.
        /// </summary>
        internal static bool PlayUntil(Func<bool> done, float seconds)
        {
            float nextMove = 0f;
            return EngineLoop.RunUntil(() =>
            {
                if (done() || Time.time < nextMove)
                    return done();
                nextMove = Time.time + 0.25f;
                Tap();
                GenericAlert alert = AlertController.Instance.GetAlert<GenericAlert>();
                if (alert != null && alert.Status == AlertStatus.Shown)
                    CloudSaveTests.Answer(alert, "Continue");
                var battle = UnityEngine.Object.FindObjectOfType<BattleControllerBase>();
                if (battle == null || !battle.IsStarted || battle.IsEnded || TutorialPresenter.Instance.transform.Find("ClickOverlay").gameObject.activeSelf)
                    return false;
                var links = battle.GetComponent<BattleSceneLinks>();
                var card = links.handCardSlots.Select(slot => slot.Card).FirstOrDefault(hand => hand.Card != null
                    && battle.Player.Hand.Contains(hand.Card) && hand.Card.EnergyCost <= battle.Player.CurrentEnergy);
                var free = Enumerable.Range(0, 3).Where(i => battle.Player.Table[i] == null && !links.playerTableCardSlots[i].IsLocked);
                if (card != null && free.Any())
                    BattleTests.DropOnSlot(card, links.playerTableCardSlots[free.First()]);
                return false;
            }, seconds);
        }

        /// <summary>The battle of the tutorial of the type, once it has started.</summary>
        private static BattleControllerTutorial TutorialBattle<T>() where T : BattleTutorialBase
        {
            Assert.True(EngineLoop.RunUntil(() => Tutorials.CurrentTutorial is T && UnityEngine.Object.FindObjectOfType<BattleControllerTutorial>() != null
                && UnityEngine.Object.FindObjectOfType<BattleControllerTutorial>().IsStarted, 20.0f));
            return UnityEngine.Object.FindObjectOfType<BattleControllerTutorial>();
        }

        [Fact]
        public void ANewPlayerPlaysTheBattleTutorialsInOrderResumesAfterARestartAndReachesMainWithTheStartingPack()
        {
            StartUntil(Constants.SCENE_BATTLE);
            int cardsFound = RootController.Instance.Player.FoundCardCollection.Count;

            // The first lesson: one card dealt, the side slots locked, the AI held back and the
            // battle paused while the texts explain.
            var battle = TutorialBattle<BattleTutorial_01>();
            Assert.True(battle.IsPaused);
            Assert.False(battle.AiController.enabled);
            Assert.True(battle.BattlePresenter.GetPlayerTableSlot(0).IsLocked && battle.BattlePresenter.GetPlayerTableSlot(2).IsLocked);
            Assert.Equal(1, battle.Player.Hand.Count(card => card != null));
            EngineLoop.RunSeconds(0.5f);
            Assert.True(TutorialPresenter.Instance.GetComponentInChildren<TutorialTextPresenter>(true).IsShowing);
            Assert.True(PlayUntil(() => battle.IsEnded, 120.0f));
            Assert.True(battle.PlayerWon);
            Assert.All(battle.Opponent.Table, card => Assert.Null(card));
            Assert.True(PlayUntil(() => Tutorials.HasFinishedTutorial(TutorialController.BattleTutorial_01Key), 10.0f));

            // The second, cut short by a restart: it starts again, the first is not shown again.
            battle = TutorialBattle<BattleTutorial_02>();
            Assert.True(PlayUntil(() => battle.Opponent.Table[1] != null, 20.0f));
            StartUntil(Constants.SCENE_BATTLE);
            battle = TutorialBattle<BattleTutorial_02>();
            Assert.True(PlayUntil(() => Tutorials.HasFinishedTutorial(TutorialController.BattleTutorial_02Key), 300.0f));

            // The third ends with the starting pack and the way to Main.
            battle = TutorialBattle<BattleTutorial_03>();
            Assert.True(PlayUntil(() => SceneManager.GetSceneByName(Constants.SCENE_MAIN).isLoaded && SceneManager.sceneCount == 1, 300.0f));
            Assert.True(Tutorials.HasFinishedTutorial(TutorialController.BattleTutorial_03Key));
            Assert.False(Tutorials.ShouldStartBattleTutorial());
            Assert.True(RootController.Instance.Player.FoundCardCollection.Count > cardsFound);
            // The pack opens at once, with its tutorial pointing at the cards button and its badge.
            Assert.True(PlayUntil(() => Tutorials.HasFinishedTutorial(TutorialController.StartingCardPackTutorialKey), 10.0f));
            Assert.True(Tutorials.ShouldShowCardCollectionBadge);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void TheWorldMapTutorialsLeadToTheFirstOfficialBattleAndPointAtLaterAndEarlierBattlegroundsOnce()
        {
            TestGame.SaveBattleTutorialsFinished();
            StartUntil(Constants.SCENE_MAIN);
            CampaignController campaign = RootController.Instance.CampaignController;

            // The first visit: two texts, then the way into the first battleground and its battle.
            LoadUntil(Constants.SCENE_WORLDMAP);
            Assert.IsType<WorldMapTutorial>(Tutorials.CurrentTutorial);
            EngineLoop.RunSeconds(0.2f);
            Tap();
            Tap();
            Assert.False(TutorialPresenter.Instance.transform.Find("ClickOverlay").gameObject.activeSelf);
            // The pointer at the Frozen Wastes is on screen.
            RectTransform overlay = (RectTransform)TutorialPresenter.Instance.transform;
            Vector3 pointer = overlay.Find("pointer").localPosition;
            Assert.InRange(pointer.x, overlay.rect.xMin, overlay.rect.xMax);
            Assert.InRange(pointer.y, overlay.rect.yMin, overlay.rect.yMax);
            UnityEngine.Object.FindObjectOfType<MapViewDirector>().SelectTerritory(0);
            EngineLoop.RunSeconds(1.0f);
            Assert.True(TutorialPresenter.Instance.transform.Find("pointer").gameObject.activeSelf);
            Assert.IsType<WorldMapTutorial>(Tutorials.CurrentTutorial);
            LoadUntil(Constants.SCENE_BATTLE, CheckpointBattle(campaign.GetCheckpoint(0, 0)));
            Assert.True(Tutorials.HasFinishedTutorial(TutorialController.WorldViewTutorialKey));

            // That battle is the first after the battle tutorials: its countdown waits for the tap.
            var battle = UnityEngine.Object.FindObjectOfType<BattleControllerCheckpoint>();
            EngineLoop.RunSeconds(4.0f);
            Assert.False(battle.IsStarted);
            ReadAndTap<FirstOfficialBattleTutorial>(TutorialController.FirstOfficialBattleTutorialKey);
            Assert.True(EngineLoop.RunUntil(() => battle.IsStarted, 5.0f));

            // A later battleground, selected on the map.
            LoadUntil(Constants.SCENE_WORLDMAP);
            Assert.Null(Tutorials.CurrentTutorial);
            UnityEngine.Object.FindObjectOfType<MapViewDirector>().SelectTerritory(1);
            ReadAndTap<BattlegroundTutorial>(TutorialController.BattlegroundTutorialKey);

            // Back from a battle lost in the second battleground: the earlier ones, then replaying.
            var lost = new BattleResult { Result = BattleResult.ResultType.OpponentWon, Checkpoint = campaign.GetCheckpoint(1, 0) };
            LoadUntil(Constants.SCENE_WORLDMAP, new EndOfBattleSceneData { BattleResult = lost });
            ReadAndTap<PreviousBattlegroundsTutorial>(TutorialController.PreviousBattlegroundsTutorialKey);
            ReadAndTap<ReplayBattlegroundsTutorial>(TutorialController.ReplayBattlegroundsTutorialKey);

            StartUntil(Constants.SCENE_MAIN);
            LoadUntil(Constants.SCENE_WORLDMAP, new EndOfBattleSceneData { BattleResult = lost });
            UnityEngine.Object.FindObjectOfType<MapViewDirector>().SelectTerritory(1);
            Assert.Null(Tutorials.CurrentTutorial);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void TheBossAndAbilitiesTutorialsStartInTheirBattlesAndAnAbilityIsExplainedWhileTheBattleWaits()
        {
            TestGame.SaveBattleTutorialsFinished();
            StartUntil(Constants.SCENE_MAIN);
            CampaignController campaign = RootController.Instance.CampaignController;
            LoadUntil(Constants.SCENE_BATTLE, CheckpointBattle(campaign.GetCheckpoint(0, 0)));
            ReadAndTap<FirstOfficialBattleTutorial>(TutorialController.FirstOfficialBattleTutorialKey);

            // The first battleground's boss: its countdown waits for the tap.
            LoadUntil(Constants.SCENE_BATTLE, CheckpointBattle(campaign.GetTerritory(0).Checkpoints[campaign.GetTerritory(0).Checkpoints.Count - 1]));
            var battle = UnityEngine.Object.FindObjectOfType<BattleControllerCheckpoint>();
            ReadAndTap<BossBattleTutorial>(TutorialController.BossBattleTutorialKey);
            Assert.True(EngineLoop.RunUntil(() => battle.IsStarted, 5.0f));

            // Another battle: the first card with an ability pauses it until the explanation is read.
            LoadUntil(Constants.SCENE_BATTLE, CheckpointBattle(campaign.GetCheckpoint(0, 1)));
            battle = UnityEngine.Object.FindObjectOfType<BattleControllerCheckpoint>();
            Assert.True(EngineLoop.RunUntil(() => Tutorials.CurrentTutorial is AbilitiesTutorial, 120.0f));
            Assert.True(battle.IsPaused);
            EngineLoop.RunSeconds(0.2f);
            Tap();
            Assert.False(battle.IsPaused);
            Assert.Null(Tutorials.CurrentTutorial);

            // The abilities explained are kept; the tutorial goes on in later battles.
            StartUntil(Constants.SCENE_MAIN);
            Assert.NotEmpty((System.Collections.IList)Tutorials.AbilitiesTutorial.Serialize()["ExplainedTraits"]);
            Assert.False(Tutorials.HasFinishedTutorial(TutorialController.AbilitiesTutorialKey));
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>Taps the cards button of the tab bar.</summary>
        private static CardCollectionViewController OpenCardsTab()
        {
            NavigationController.Instance.Show("CampaignView");
            EngineLoop.RunSeconds(1.0f);
            UnityEngine.Object.FindObjectOfType<TabBarController>().transform.Find("Buttons/CardsButton").GetComponentInChildren<Button>().onClick.Invoke();
            EngineLoop.RunSeconds(1.0f);
            return (CardCollectionViewController)NavigationController.Instance.CurrentView;
        }

        [Fact]
        public void TheCardsTabsTutorialsShowTheDeckNewCardsAnUpgradeToItsEndAndATraitOnceEach()
        {
            TestGame.SaveBattleTutorialsFinished();
            StartUntil(Constants.SCENE_MAIN);
            Player player = RootController.Instance.Player;

            // The first visit shows the deck and badges the campaign next.
            OpenCardsTab();
            ReadAndTap<DeckViewTutorial>(TutorialController.DeckViewTutorialKey);
            Assert.True(Tutorials.ShouldShowCampaignViewBadge);

            // A card found and not in the deck.
            player.AddCard("troll", CardFoundSource.Shop);
            OpenCardsTab();
            ReadAndTap<NewCardsInDeckTutorial>(TutorialController.NewCardsInDeckTutorialKey);

            // A card with the copies and coins for its upgrade: pointed at, upgraded in its info, then
            // three texts on what upgrades give.
            player.AddCard("footman", CardFoundSource.Shop);
            CardCollectionViewController view = OpenCardsTab();
            Assert.True(EngineLoop.RunUntil(() => Tutorials.CurrentTutorial is UpgradeCardsTutorial, 2.0f));
            EngineLoop.RunSeconds(0.2f);
            Tap();
            EngineLoop.RunSeconds(2.0f);
            Assert.True(TutorialPresenter.Instance.transform.Find("pointer").gameObject.activeSelf);
            CollectionCardPresenter footman = view.GetComponentsInChildren<CollectionCardPresenter>().First(card => card.Card != null && card.Card.Name == "footman");
            TestGame.Press(footman, "cardButton");
            TestGame.Press(footman, "upgradeButton");
            EngineLoop.RunSeconds(1.0f);
            var info = (CardInfoViewController)NavigationController.Instance.CurrentView;
            TestGame.Press(info, "upgradeButton");
            Assert.Equal(2, info.Card.Level);
            TestGame.Press(info, "OnCloseClicked");
            EngineLoop.RunSeconds(1.0f);
            for (int text = 0; text < 3; text++)
            {
                Assert.IsType<UpgradeCardsTutorial>(Tutorials.CurrentTutorial);
                Tap();
            }
            Assert.True(Tutorials.HasFinishedTutorial(TutorialController.UpgradeCardsTutorialKey));

            // The first card shown with a trait: its trait explained at its icons.
            CollectionCardPresenter shieldbearer = view.GetComponentsInChildren<CollectionCardPresenter>().First(card => card.Card != null && card.Card.Name == "shieldbearer");
            TestGame.Press(shieldbearer, "cardButton");
            TestGame.Press(shieldbearer, "infoButton");
            ReadAndTap<TraitIconTutorial>(TutorialController.TraitIconTutorialKey);

            StartUntil(Constants.SCENE_MAIN);
            player.AddCard("footman", CardFoundSource.Shop);
            OpenCardsTab();
            Assert.Null(Tutorials.CurrentTutorial);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void MainsTutorialsStartOnTheirViewsAndAlertsEndOnTheTapOrTheShopAndStayFinished()
        {
            TestGame.SaveBattleTutorialsFinished();
            StartUntil(Constants.SCENE_MAIN);
            var navigation = NavigationController.Instance;
            Player player = RootController.Instance.Player;

            // A pack with coins and a card already owned explains the coins.
            var packs = navigation.GetViewOfType<CampaignViewController>().CardPackController;
            packs.OpenCardPack(CardPackRootController.CreateSingleCardCardPack(player.FoundCardCollection[0].Name, 10, CardFoundSource.Campaign), "CampaignView");
            ReadAndTap<CoinsTutorial>(TutorialController.CoinsTutorialKey);

            // The campaign view with a pack in a slot explains the packs.
            navigation.Show("ShopView");
            Assert.Null(Tutorials.CurrentTutorial);
            RootController.Instance.CardPackController.AddCardPackPromise(CardPackType.Bronze, 1);
            navigation.Show("CampaignView");
            ReadAndTap<CardPacksTutorial>(TutorialController.CardPacksTutorialKey);

            // The level-up alert, then the discount it leads to from level 3 on: the packs are
            // discounted and the store badged until the shop is shown, scrolled to its packs.
            player.AddXP(20);
            player.AddXP(30);
            AlertController.Instance.Show<LevelupAlert>(alert => alert.Init(1, player.Level));
            EngineLoop.RunSeconds(1.0f);
            ReadAndTap<PlayerLevelUpTutorial>(TutorialController.PlayerLevelUpTutorialKey);
            TestGame.Press(AlertController.Instance.GetAlert<LevelupAlert>(), "ContinueButton");
            Assert.True(EngineLoop.RunUntil(() => Tutorials.CurrentTutorial is CardPackDiscountTutorial, 5.0f));
            Assert.True(RootController.Instance.CardPackDiscountController.DiscountsAreAvailable);
            Assert.True(Tutorials.ShouldShowStoreBadge);
            navigation.Show("ShopView");
            Assert.True(EngineLoop.RunUntil(() => Tutorials.HasFinishedTutorial(TutorialController.CardPackDiscountTutorialKey), 5.0f));
            Assert.True(Tutorials.HasScrolledToCardPacksInShop);
            Assert.False(Tutorials.ShouldShowStoreBadge);

            // After a restart the same packs, views and alerts start nothing.
            StartUntil(Constants.SCENE_MAIN);
            NavigationController.Instance.Show("CampaignView");
            AlertController.Instance.Show<LevelupAlert>(alert => alert.Init(3, 4));
            EngineLoop.RunSeconds(1.0f);
            Assert.Null(Tutorials.CurrentTutorial);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
