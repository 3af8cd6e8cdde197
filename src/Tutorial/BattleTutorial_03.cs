/*
 * Scripts one tutorial battle as a chain of steps. StartBattleScript pauses the battle, turns the
 * AI off and opens the first step. From then on, GoToStep shows each step's text and arms the
 * trigger for the next: a screen tap, or a battle event watched by the base class. The current
 * step and the table position of the player's first card are the state shared by the step handlers
 * and OnPlayerCardPlayed. ResetTutorial clears both, and OnTutorialStarted calls it before the
 * script runs.
 */
using IXBERO.AlertSystem;
using IXBERO.Localization;
using MELROREN.Model;
using MELROREN.Properties;
using MELROREN.Track;

namespace MELROREN.Tutorial {
	/// <summary>
	/// Third tutorial battle: a full hand and a refill after each play, an opponent card set
	/// against the player's first one until it falls, then a live battle; it ends with the
	/// starting card pack and the way to Main, won or lost.
	/// </summary>
	public class BattleTutorial_03 : BattleTutorialBase {

		//==================================================
		//Constructors
		//==================================================
		public BattleTutorial_03(TutorialController controller) : base(controller, new BattleTutorialProperties(2)) {
		}

		//==================================================
		//Tutorial Background Methods
		//==================================================
		protected override void ResetTutorial() {
			base.ResetTutorial();

			_step = Step.EnteringBattleView;
			// -1 means no card played yet; OnPlayerCardPlayed writes the position only while it is
			// still -1.
			_firstPlayerCardPosition = -1;
		}

		//==================================================
		//Flowchart
		//==================================================
		private enum Step {
			/// <summary>
			/// GoToNextStep adds one to the current step, so this order is the script's order, and
			/// a new step must sit where it is meant to run.
			/// </summary>
			EnteringBattleView, DealCards, PlayerDrewNewCard, OpponentCountersCard, TextOpponentCountered,
			PlayerCardFights, PlayerCardDefeated, RealtimeBattle, BattleEnded
		}

		private Step _step;
		private int _firstPlayerCardPosition;

		//==================================================
		//Implementation
		//==================================================
		public override void OnTutorialStarted() {
			base.OnTutorialStarted();

			// Run after the base start, so each start begins at the first step with no position
			// left over from an earlier run.
			ResetTutorial();
			Tracking.Instance.TrackEvent(EventIDs.TutorialBattleStarted_03);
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
			// The click overlay is on before the first step, whose text waits for a tap.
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
					ShowTextInBattleCenter(Localization.Key("tutorial_battle_full_hand"));
					RunOnClick(GoToNextStep);
				break;

				case Step.DealCards:
					DisableScreenClick();
					_battleController.FillPlayerHand();
					_battleController.DrawOpponentCard(0, true);
					// Both sides may draw only from this step on, after the hand is filled and the
					// opponent's card is drawn.
					Player.CanDrawCards = true;
					Opponent.CanDrawCards = true;
					ShowTextBelowDeck(Localization.Key("tutorial_battle_play_any_card"));
					// The hand slot the played card leaves is refilled at once, which advances.
					GoToNextStepWhenPlayerDrawsCard();
				break;

				case Step.PlayerDrewNewCard:
					ShowTextBelowDeck(Localization.Key("tutorial_battle_new_card_drawn"));
					EnableScreenClick();
					RunOnClick(GoToNextStep);
				break;

				case Step.OpponentCountersCard:
					HideTexts(true);
					DisableScreenClick();
					PlayBattle();
					// The battle stops as soon as the card is placed; the text follows its animation.
					PauseBattleWhenOpponentPlaysCard();
					GoToNextStepWhenOpponentPlaysCard();
					// The opponent's first card goes to the table index of the player's first
					// card, which was recorded during DealCards, so it stands against that card.
					PlayOpponentCard(0, _firstPlayerCardPosition);
				break;

				case Step.TextOpponentCountered:
					ShowTextOnOpponent(Localization.Key("tutorial_battle_opponent_counters"));
					EnableScreenClick();
					RunOnClick(GoToNextStep);
				break;

				case Step.PlayerCardFights:
					HideTexts(true);
					DisableScreenClick();
					PlayBattle();
					// The battle runs unpaused until the player's card dies, and the next step
					// then pauses it again.
					GoToNextStepWhenPlayerCardDies();
				break;

				case Step.PlayerCardDefeated:
					PauseBattle();
					ShowTextOnPlayer(Localization.Key("tutorial_battle_card_defeated_play_more"));
					EnableScreenClick();
					RunOnClick(GoToNextStep);
				break;

				case Step.RealtimeBattle:
					Tracking.Instance.TrackEvent(EventIDs.TutorialBattleRealtime);

					DisableScreenClick();
					HideTexts(true);
					HidePointers();
					PlayBattle();
					GoToNextStepWhenBattleEnded();
				break;

				case Step.BattleEnded:
					// Won or lost, the battle tutorials are over: the starting pack and Main follow.
					if(_battleController.PlayerWon) {
						ShowTextInBattleCenter(Localization.Key("tutorial_battle_ready_for_campaign"));
						RunOnClick(GiveCardPackAndContinueToGame);
					} else {
						// The alert can be neither cancelled nor closed, so the player must choose
						// between restarting this battle and taking the pack.
						AlertController.Instance.Show<GenericAlert>(delegate(GenericAlert alert) {
							alert.ConfigureAsDoubleButtonAlert(Localization.Key("tutorial_battle_lost_replay_or_continue"),
								Localization.Key("restart"), Localization.Key("continue_message_simple"),
								delegate {
									RestartTutorial();
								}, delegate {
									GiveCardPackAndContinueToGame();
								}, null);
							alert.Cancellable = false;
							alert.CloseButtonEnabled = false;
						}, null);
					}
				break;
			}
		}

		public override void OnPlayerCardPlayed(int tableIndex) {
			base.OnPlayerCardPlayed(tableIndex);

			// Later plays leave the recorded position alone, so the opponent always counters the
			// first card played.
			if(_firstPlayerCardPosition == -1) {
				_firstPlayerCardPosition = tableIndex;
			}
		}
	}
}
