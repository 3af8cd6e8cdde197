using System;
using System.Linq;
using MELROREN.CardPacks;
using MELROREN.Model;
using MELROREN.SceneLoading;
using MELROREN.Tutorial;

namespace MELROREN.Controller
{
    /// <summary>
    /// The scripted battle of a battle tutorial: the tutorial gives both sides and the AI settings,
    /// deals the cards by hand and hears of the battle's start and end. A tutorial battle changes no
    /// player data; only the last tutorial hands out the first tutorial pack on its way to Main.
    /// </summary>
    public class BattleControllerTutorial : BattleControllerRegular
    {
        private BattleTutorialBase _tutorial;

        public bool PlayerWon { get { return _result.PlayerWon; } }

        public void SetupBattle(BattleTutorialBase tutorial)
        {
            _tutorial = tutorial;
            AiController.SetProperties(tutorial.GetAiProperties());
            SetupBattleWithPlayers(tutorial.CreateTutorialPlayer(), tutorial.CreateTutorialOpponent());
            tutorial.ModifyPlayerStartEnergy(Player);
        }

        /// <summary>
        /// Starts at once, without the countdown; the tutorial's script begins with it.
        /// </summary>
        public override void StartBattle()
        {
            base.StartBattle();
            battlePresenter.SetInteractionEnabled(true);
            _tutorial.OnBattleStarted(this);
        }

        /// <summary>
        /// Draws into the hand slot even while the player's side draws nothing by itself; with
        /// notifyListeners false the card is shown without a draw event.
        /// </summary>
        public void DrawPlayerCard(int handIndex, bool evenIfDrawingDisabled, bool notifyListeners)
        {
            Action<int, PlayerCard> onCardDrawn = notifyListeners
                ? (Action<int, PlayerCard>)ShowPlayerDrawsCard
                : (index, card) => battlePresenter.PlayerTakesCard(index, card, Player.Stack.ToArray());
            DrawWithDrawingEnabled(Player, evenIfDrawingDisabled, () => Player.DrawCardIfPossibleUnsorted(handIndex, onCardDrawn));
        }

        public void FillPlayerHand()
        {
            DrawWithDrawingEnabled(Player, true, () => Player.DrawCards(ShowPlayerDrawsCard, ShowPlayerMovesHandCard));
        }

        public void DrawOpponentCard(int handIndex, bool evenIfDrawingDisabled)
        {
            DrawWithDrawingEnabled(Opponent, evenIfDrawingDisabled, () => Opponent.DrawCardIfPossibleUnsorted(handIndex, NotifyOpponentDrewCard));
        }

        /// <summary>
        /// Gives the first tutorial pack, opened as soon as Main is loaded, and goes there.
        /// </summary>
        public void ApplyResultsAndLoadMainScene()
        {
            _result.InstantiatedReward = CardPackRootController.CreateTutorialCardPack(_result.RewardType);
            _result.InstantiatedReward.Apply();
            RootController.Instance.SaveAll();

            var sceneData = CreateSceneData();
            FillSceneData(sceneData);
            RegularLoader.LoadScene("Main", sceneData);
        }

        protected override void EndBattle()
        {
            base.EndBattle();
            _tutorial.OnBattleEnded();
        }

        protected override void FillBattleResult()
        {
            _result.RewardType = CardPackType.Tutorial1;
        }

        /// <summary>
        /// Nothing of the player changes; the tutorials' progress so far is saved.
        /// </summary>
        protected override void ApplyBattleResults()
        {
            RootController.Instance.SaveAll();
        }

        private static void DrawWithDrawingEnabled(BattlePlayer side, bool enable, Action draw)
        {
            bool canDrawCards = side.CanDrawCards;
            side.CanDrawCards = canDrawCards || enable;
            draw();
            side.CanDrawCards = canDrawCards;
        }
    }
}
