/*
 * Scripts the second battle tutorial with the same step machine as the first. The opponent draws
 * two cards and plays into the middle slot, and the player must counter in that slot with the
 * outer slots locked. The script then waits for the opponent's attack and for the opponent card's
 * death, explaining each, and has the opponent play a second card. After that the outer slots
 * unlock and the battle runs freely. A win moves on to the next battle tutorial. A loss shows an
 * alert that cannot be dismissed and offers restart or continue.
 */
using IXBERO.AlertSystem;
using IXBERO.Localization;
using MELROREN.Model;
using MELROREN.Properties;
using MELROREN.SceneLoading;
using MELROREN.Track;
using MELROREN.UI;

namespace MELROREN.Tutorial {
	public class BattleTutorial_02 : BattleTutorialBase {

		//==================================================
		//Constructors
		//==================================================
		public BattleTutorial_02(TutorialController controller) : base(controller, new BattleTutorialProperties(1)) {
		}

		//==================================================
		//Tutorial Background Methods
		//==================================================
		protected override void ResetTutorial() {
			base.ResetTutorial();

			_step = Step.EnteringBattleView;
		}

		//==================================================
		//Flowchart
		//==================================================
		private enum Step {
			EnteringBattleView, DrawInitialCards, OpponentPlaysFirstCard, TextOpponentPlayedCard, 
			HighlightMiddleTableSlot, OpponentCardAttacks, OpponentCardHitPlayerCard, PlayerCardFightsBack,
			OpponentCardDefeated, ExplainDefeatingCards, OpponentPlaysSecondCard, TextCounterAllOpponentCards,
			RealtimeBattle, BattleEnded, LeaveScene
		}
	
		private Step _step;
		/// <summary>
		/// The name is cached when the opponent card is played, because the card is gone from the
		/// table by the time the defeat text needs it. It is cleared after use.
		/// </summary>
		private Localization.RawString _opponentMiddleSlotCardName;
	
		//==================================================
		//Implementation
		//==================================================
		public override void OnTutorialStarted() {
			base.OnTutorialStarted();

			ResetTutorial();
			Tracking.Instance.TrackEvent(EventIDs.TutorialBattleStarted_02);
		}

		public override AIProperties GetAiProperties() {
			return Properties.AIProperties;
		}

		public override BattlePlayer CreateTutorialPlayer() {
			return BattlePlayer.CreateTutorialPlayer(Properties);
		}
		public override BattlePlayer CreateTutorialOpponent() {
			return BattlePlayer.CreateTutorialOpponent(Properties);
		}

		protected override void StartBattleScript() {
			PauseBattle();
			DisableAi();
			EnableScreenClick();

			GoToStep(Step.EnteringBattleView);
		}

		protected override void GoToNextStep() {
			GoToStep(_step + 1);
		}
		
		private void GoToStep(Step nextStep) {
			_step = nextStep;
			switch(_step) {
				case Step.EnteringBattleView:
					ShowTextInBattleCenter(Localization.Key("tutorial_battle_this_time"));
					RunOnClick(GoToNextStep);
					PauseBattle();
				break;

				case Step.DrawInitialCards:
					// The wait is armed before the draws so that the opponent draw event advances
					// the script. Because the flag is one-shot, only the first matching draw
					// counts.
					GoToNextStepWhenOpponentDrawsCard();
					_battleController.FillPlayerHand();
					_battleController.DrawOpponentCard(1, true);
					_battleController.DrawOpponentCard(0, true);
				Player.CanDrawCards = true;
				Opponent.CanDrawCards = true;
				break;

				case Step.OpponentPlaysFirstCard:
					GoToNextStepWhenOpponentPlaysCard();
					// Plays hand slot 1 into table slot 1, the slot the next step reads with
					// Opponent.Table[1].
					PlayOpponentCard(1, 1);
				break;

				case Step.TextOpponentPlayedCard:
					BattleCard opponentCard = Opponent.Table[1];
					_opponentMiddleSlotCardName = CalrofenLocalizations.GetCardName(opponentCard.OriginalCard.Properties);
					ShowTextInBattleCenter(Localization.Format(Localization.Key("tutorial_battle_we_better_counter"), _opponentMiddleSlotCardName));
					RunOnClick(GoToNextStep);
				break;

				case Step.HighlightMiddleTableSlot:
				DisableScreenClick();
					HideTexts(true);
					ShowDragAnimation(1);
					_battleController.BattlePresenter.SetPlayerTableSlotLocked(0, true);
					_battleController.BattlePresenter.SetPlayerTableSlotLocked(2, true);
					// The highlight and the drag hint both mark slot 1, the only slot left
					// unlocked.
					_battleController.BattlePresenter.GetPlayerTableSlot(1).SetHighlight(true);
					GoToNextStepWhenPlayerPlaysCard();
				break;

				case Step.OpponentCardAttacks:
					_battleController.BattlePresenter.GetPlayerTableSlot(1).SetHighlight(false);
					HideDragAnimations();
					PlayBattle();
					// Play resumes, and the script pauses again when an attack from the opponent's
					// side is processed.
					GoToNextStepWhenOpponentCardAttacks();
				break;

				case Step.OpponentCardHitPlayerCard:
					PauseBattle();
					BattleCard playerCard = Player.Table[1];
					ShowTextInBattleCenter(Localization.Format(Localization.Key("tutorial_battle_creature_hit"), CalrofenLocalizations.GetCardName(playerCard.OriginalCard.Properties)));
					RunOnClick(GoToNextStep);
				break;

				case Step.PlayerCardFightsBack:
					HideTexts(true);
					PlayBattle();
					// Play resumes until a card on the opponent's side dies.
					GoToNextStepWhenOpponentCardDies();
				break;

				case Step.OpponentCardDefeated:
					PauseBattle();
					ShowTextInBattleCenter(Localization.Format(Localization.Key("tutorial_battle_your_creature_defeated"), _opponentMiddleSlotCardName));
					_opponentMiddleSlotCardName = null;
					RunOnClick(GoToNextStep);
				break;

				case Step.ExplainDefeatingCards:
					ShowTextInBattleCenter(Localization.Key("tutorial_battle_it_is_important"));
					RunOnClick(GoToNextStep);
				break;

				case Step.OpponentPlaysSecondCard:
					GoToNextStepWhenOpponentPlaysCard();
					// Calls the controller directly with fixed hand and table slots, without the
					// empty-slot checks in PlayOpponentCard.
					_battleController.OpponentPlaysCard(0, 0);
				break;

				case Step.TextCounterAllOpponentCards:
					ShowTextInBattleCenter(Localization.Key("tutorial_battle_counter_all_cards_and_attack"));
					RunOnClick(GoToNextStep);
				break;

				case Step.RealtimeBattle:
					Tracking.Instance.TrackEvent(EventIDs.TutorialBattleRealtime);

					DisableScreenClick();
					HideTexts(true);
					HidePointers();
					PlayBattle();
					// The outer slots are unlocked only for the free battle, so the player can now
					// use every slot.
					_battleController.BattlePresenter.SetPlayerTableSlotLocked(0, false);
					_battleController.BattlePresenter.SetPlayerTableSlotLocked(2, false);
					GoToNextStepWhenBattleEnded();
				break;

				case Step.BattleEnded:
					// Neither branch calls GoToNextStep. Each one ends the tutorial itself through
					// ContinueWithNextBattleTutorial or RestartTutorial.
					if(_battleController.PlayerWon) {
						ShowTextInBattleCenter(Localization.Key("tutorial_battle_proven_yourself_worthy"));
						RunOnClick(ContinueWithNextBattleTutorial);
					} else {
						AlertController.Instance.Show<GenericAlert>(delegate(GenericAlert alert) {
							alert.ConfigureAsDoubleButtonAlert(Localization.Key("tutorial_battle_lost_replay_or_continue"),
								Localization.Key("restart"), Localization.Key("continue_message_simple"),
								delegate {
									RestartTutorial();
								}, delegate {
									ContinueWithNextBattleTutorial();
								}, null);
							// With cancelling and the close button both off, the player must pick
							// restart or continue.
							alert.Cancellable = false;
							alert.CloseButtonEnabled = false;
						}, null);
					}
				break;
			
				case Step.LeaveScene:	
					EndTutorial(_battleController.PlayerWon, true);	
					RegularLoader.LoadScene("BattleView");
				break;
			}
		}
	}
}
