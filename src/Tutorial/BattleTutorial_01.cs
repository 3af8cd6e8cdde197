/*
 * Scripts the first battle tutorial as a linear state machine over the Step enum. GoToStep stores
 * the step and runs its setup. Each step then waits for a screen click, a battle event armed
 * through the base class, or an alert-hidden callback, and that wait calls GoToNextStep. The
 * battle starts paused with the AI disabled. The player is walked through a card's energy, damage
 * and health, then must play a card into the only unlocked table slot and watch it attack. After
 * that the battle runs freely until it ends, and the tutorial finishes and reloads the battle
 * scene.
 */
using IXBERO.AlertSystem;
using IXBERO.Localization;
using MELROREN.Model;
using MELROREN.Properties;
using MELROREN.SceneLoading;
using MELROREN.Track;
using MELROREN.UI;

namespace MELROREN.Tutorial {
	public class BattleTutorial_01 : BattleTutorialBase {

		//==================================================
		//Constructors
		//==================================================
		public BattleTutorial_01(TutorialController controller) : base(controller, new BattleTutorialProperties(0)) {
		}

		//==================================================
		//Tutorial Background Methods
		//==================================================
		protected override void ResetTutorial() {
			base.ResetTutorial();

			_step = Step.EnteringBattleView;
			// -1 means the player has not played a card yet.
			_firstPlayerCardPosition = -1;
		}

		//==================================================
		//Flowchart
		//==================================================
		private enum Step {
			/// <summary>
			/// The order matters: GoToNextStep moves to the value after the current one, so the
			/// enum order is the script order.
			/// </summary>
			EnteringBattleView, ShowDetailedPlayerCard, PointToEnergyCost, PointToDamage, PointToHealth, HideDetailedPlayerCard, PointToOpponentHealth,
			TellPlayerThatCardsCostEnergy, ShowDragAnimation, ShowSpentPlayerEnergy, TellPlayerAboutEnergyRegain, PlayerCardAttacks, PlayerCardDealtDamageToOpponent,
			RealtimeBattle, BattleEnded, LeaveScene
		}
		
		private Step _step;
		private int _firstPlayerCardPosition;

		//==================================================
		//Implementation
		//==================================================
		public override void OnTutorialStarted() {
			base.OnTutorialStarted();

			ResetTutorial();
			Tracking.Instance.TrackEvent(EventIDs.TutorialBattleStarted_01);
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
			// With the battle paused and the AI disabled, nothing happens on the table until a
			// step resumes play.
			PauseBattle();
			DisableAi();

			HideTexts(true);
			EnableScreenClick();

			GoToStep(Step.EnteringBattleView);
		}

		public override void ModifyPlayerStartEnergy(BattlePlayer player) {
			// Starting the player at full energy lets the first card be played without waiting for
			// energy to refill.
			player.CurrentEnergy = player.MaxEnergy;
		}

		protected override void GoToNextStep() {
			// Once past LeaveScene, no case in GoToStep matches, so further calls do nothing.
			GoToStep(_step + 1);
		}
		
		private void GoToStep(Step nextStep) {
			_step = nextStep;
			switch(_step) {
				case Step.EnteringBattleView:
					// Draws into hand slot 1, the slot that the next step reads with
					// Player.Hand[1].
					_battleController.DrawPlayerCard(1, true, true);
					// Locking slots 0 and 2 leaves slot 1 as the only place to play. The later
					// damage step relies on this when it reads the name from table slot 1.
					_battleController.BattlePresenter.SetPlayerTableSlotLocked(0, true);
					_battleController.BattlePresenter.SetPlayerTableSlotLocked(2, true);
					ShowTextInBattleCenter(Localization.Format(Localization.Key("tutorial_battle_creature_at_side"), GetPlayerHandCardName(1)));
					RunOnClick(GoToNextStep);
					break;

				case Step.ShowDetailedPlayerCard:
					PlayerCard card = Player.Hand[1];
					ShowMinimalCardInfoAlert(card.Properties, card.Level);
					ShowTextBelowInfoAlert(Localization.Format(Localization.Key("tutorial_battle_this_is_your_loyal"), CalrofenLocalizations.GetCardName(card.Properties)));
					RunOnClick(GoToNextStep);
				break;

				case Step.PointToEnergyCost:
					ShowTextBelowInfoAlert(Localization.Key("energy_explanation"));
					PointAt("cardInfoViewEnergy");
					RunOnClick(GoToNextStep);
					break;

				case Step.PointToDamage:
					ShowTextBelowInfoAlert(Localization.Format(Localization.Key("damage_explanation"), SharedKeys.GetCreatureTypeSingular()));
					PointAt("cardInfoViewAttack");
					RunOnClick(GoToNextStep);
					break;

				case Step.PointToHealth:
					ShowTextBelowInfoAlert(Localization.Format(Localization.Key("health_explanation"), SharedKeys.GetCreatureTypeSingular()));
					PointAt("cardInfoViewHealth");
					RunOnClick(GoToNextStep);
				break;

				case Step.HideDetailedPlayerCard:
					// This step advances from the alert's hidden callback rather than from a
					// click, so the next text appears only after the alert is gone.
					HideMinimalCardInfoAlert(GoToNextStep);
					HideTexts(true);
				break;

				case Step.PointToOpponentHealth:
					ShowTextInBattleCenter(Localization.Key("tutorial_battle_this_is_opponent_health"));
					PointAt("opponentHealthBar");
					RunOnClick(GoToNextStep);
					break;

				case Step.TellPlayerThatCardsCostEnergy:
					ShowTextInBattleCenter(Localization.Format(Localization.Key("tutorial_battle_defeating_requires_help"),
						SharedKeys.GetCreatureTypePlural()));
					PointAt("playerEnergyBar");
					RunOnClick(GoToNextStep);
					break;

				case Step.ShowDragAnimation:
					ShowTextInBattleCenter(Localization.Format(Localization.Key("tutorial_battle_choose_creature"), SharedKeys.GetCreatureTypePlural()));
					HidePointers();
					DisableScreenClick();
					// Calls the private parameterless overload below, not the base helper that
					// takes a slot index.
					ShowDragAnimation();
					GoToNextStepWhenPlayerPlaysCard();
					break;

				case Step.ShowSpentPlayerEnergy:
					ShowTextBelowDeck(Localization.Format(Localization.Key("tutorial_battle_energy_cost_has_been_taken"), SharedKeys.GetCreatureTypeSingular()));
					HideDragAnimations();
					// The card play has just advanced the script. Pausing here holds the battle
					// while the energy cost is explained.
					PauseBattle();
					PointAt("playerEnergyBar");
					RunOnClick(GoToNextStep);
					break;

				case Step.TellPlayerAboutEnergyRegain:
					ShowTextBelowDeck(Localization.Key("energy_refills"));
					HidePointers();
					RunOnClick(GoToNextStep);
					break;

				case Step.PlayerCardAttacks:
					HideTexts(true);
					PlayBattle();
					// Play resumes until the player's card attacks, and OnAttacksProcessed then
					// advances to the damage explanation.
					GoToNextStepWhenPlayerCardAttacks();
					break;

				case Step.PlayerCardDealtDamageToOpponent:
					HidePointers();
					PauseBattle();
					ShowTextOnOpponent(Localization.Format(Localization.Key("tutorial_battle_hit_opponent"), GetPlayerTableCardName(1)));
					PointAt("opponentHealthBar");
					RunOnClick(GoToNextStep);
					break;

				case Step.RealtimeBattle:
					Tracking.Instance.TrackEvent(EventIDs.TutorialBattleRealtime);

					DisableScreenClick();
					HideTexts(true);
					HidePointers();
					PlayBattle();
					// From here the script waits for OnBattleEnded, with screen clicks disabled.
					GoToNextStepWhenBattleEnded();
				break;

				case Step.BattleEnded:
					ShowTextInBattleCenter(Localization.Key("first_battle_congratulations"));
					RunOnClick(GoToNextStep);
				break;
			
				case Step.LeaveScene:	
					// Whether the player won is passed on to EndTutorial.
					EndTutorial(_battleController.PlayerWon, true);	
					RegularLoader.LoadScene("BattleView");
				break;
			}
		}

		public override void OnPlayerCardPlayed(int tableIndex) {
			// The base call runs first, so any armed wait advances before the position is
			// recorded. Only the first card played is kept.
			base.OnPlayerCardPlayed(tableIndex);

			if(_firstPlayerCardPosition == -1) {
				_firstPlayerCardPosition = tableIndex;
			}
		}

		private void ShowDragAnimation() {
			// While no card has been played (-1), or the first card went to slot 0 or 2, the hint
			// points to slot 1. Only after a first card in slot 1 does it point to slot 2.
			if(_firstPlayerCardPosition != 1) {
				Presenter.SetDragAnimationToSlot1Visible(true);
			} else {
				Presenter.SetDragAnimationToSlot2Visible(true);
			}
		}
	}
}
