/*
 * Runs scripted battle tutorials by turning battle-controller events into step advances.
 * OnBattleStarted stores the controller and subscribes handlers to its play, attack, death and
 * draw events and to the presenter's opponent-animation event, then hands control to the subclass
 * through StartBattleScript. OnBattleEnded removes the same handlers. Subclasses arm one-shot
 * waits with the GoToNextStepWhen... methods. The matching handler clears its flag and calls the
 * abstract GoToNextStep, so each armed wait advances the script at most once. Helpers place
 * localized text at named anchors, toggle drag hints, show and hide a card info alert, and order
 * the opponent to play cards.
 */
using IXBERO.AlertSystem;
using IXBERO.Localization;
using System;
using System.Collections.Generic;
using MELROREN.Battle;
using MELROREN.Battle.Card;
using MELROREN.Controller;
using MELROREN.Model;
using MELROREN.Properties;
using MELROREN.SceneLoading;
using MELROREN.Track;
using MELROREN.UI;
using UnityEngine;

namespace MELROREN.Tutorial {
	/// <summary>
	/// Subclasses supply the step machine (GoToNextStep, StartBattleScript) and the players and AI
	/// settings for the battle.
	/// </summary>
	public abstract class BattleTutorialBase : TutorialBase {
		public BattleTutorialProperties Properties { get; protected set; }

		//======Variables
		protected BattleControllerTutorial _battleController;

		/// <summary>
		/// Each flag is a one-shot wait set by a GoToNextStepWhen... method. Its handler clears it
		/// before advancing.
		/// </summary>
		private bool _nextStepWhenPlayerPlaysCard = false;
		private bool _nextStepWhenOpponentPlaysCard = false;
		private bool _pauseWhenOpponentPlaysCard = false;
		private bool _nextStepWhenCardAttacks = false;
		/// <summary>
		/// Compared by reference with PendingAttack.Attacker. It is only meaningful while
		/// _nextStepWhenCardAttacks is set.
		/// </summary>
		private BattlePlayer _attackingCardPlayer = null;
		private bool _nextStepWhenCardDies = false;
		private bool _nextStepWhenBattleEnded = false;
		private bool _nextStepWhenPlayerDrawsCard = false;
		private bool _nextStepWhenOpponentDrawsCard = false;
		/// <summary>
		/// Compared by reference with CardDiedEvent.Player. It is only meaningful while
		/// _nextStepWhenCardDies is set.
		/// </summary>
		private BattlePlayer _dyingCardPlayer = null;
		/// <summary>
		/// Set inside the alert setup callback of ShowMinimalCardInfoAlert.
		/// HideMinimalCardInfoAlert needs that callback to have run first.
		/// </summary>
		private Alert _cardInfoAlert = null;

		//======Shortcuts
		protected BattlePlayer Player => _battleController.Player;
		protected BattlePlayer Opponent => _battleController.Opponent;
		protected BattlePresenter BattlePresenter => _battleController.BattlePresenter;

		public BattleTutorialBase(TutorialController controller, BattleTutorialProperties properties) : base(controller) {
			this.Properties = properties;
		}

		//==================================================
		//Tutorial Background Methods
		//==================================================
		protected virtual void ResetTutorial() {
			// Disarms every pending wait so events from a new run cannot advance steps left over
			// from an earlier one.
			_nextStepWhenPlayerPlaysCard = false;
			_nextStepWhenOpponentPlaysCard = false;
			_pauseWhenOpponentPlaysCard = false;

			_nextStepWhenCardAttacks = false;
			_attackingCardPlayer = null;
			_nextStepWhenCardDies = false;

			_nextStepWhenBattleEnded = false;
			_nextStepWhenPlayerDrawsCard = false;
			_nextStepWhenOpponentDrawsCard = false;
			_dyingCardPlayer = null;
		}

		/// <summary>
		/// The default leaves the player's start energy as the battle set it. Subclasses override
		/// this to change it.
		/// </summary>
		public virtual void ModifyPlayerStartEnergy(BattlePlayer player) {
		}

		public virtual void OnBattleStarted(BattleControllerTutorial battleController) {
			_battleController = battleController;

			_battleController.OnPlayerCardPlayedEvent += OnPlayerCardPlayed;
			_battleController.OnOpponentCardPlayedEvent += OnOpponentCardPlayedModel; //Use Model here because OnOpponentCardPlayed has to wait for the animation
			// The step advance for an opponent card is tied to the end of its play animation. The
			// model event above only handles the optional pause.
			BattlePresenter.OpponentPlayAnimationFinishedEvent += OnOpponentCardPlayed;
			_battleController.OnAttacksProcessedEvent += OnAttacksProcessed;
			_battleController.OnCardsDiedEvent += OnCardsDefeated;
			_battleController.OnPlayerDrewCardEvent += OnPlayerCardDrawn;
			_battleController.OnOpponentDrewCardEvent += OnOpponentCardDrawn;

			// Runs last so that any waits the script arms in its first step already see the
			// subscribed events.
			StartBattleScript();
		}

		public virtual void OnBattleEnded() {
			// Unsubscribes first so no later controller event can advance steps after the battle
			// is over.
			_battleController.OnPlayerCardPlayedEvent -= OnPlayerCardPlayed;
			_battleController.OnOpponentCardPlayedEvent -= OnOpponentCardPlayedModel;
			BattlePresenter.OpponentPlayAnimationFinishedEvent -= OnOpponentCardPlayed;
			_battleController.OnAttacksProcessedEvent -= OnAttacksProcessed;
			_battleController.OnCardsDiedEvent -= OnCardsDefeated;
			_battleController.OnPlayerDrewCardEvent -= OnPlayerCardDrawn;
			_battleController.OnOpponentDrewCardEvent -= OnOpponentCardDrawn;

			// The battle-end wait is checked here rather than through an event, because this
			// method is the end notification.
			if(_nextStepWhenBattleEnded) {
				_nextStepWhenBattleEnded = false;
				GoToNextStep();
			}
		}

		public virtual void OnPlayerCardPlayed(int tableIndex) {
			if(_nextStepWhenPlayerPlaysCard) {
				// The flag is cleared before GoToNextStep so that the next step can re-arm this
				// same wait without it being undone afterwards.
				_nextStepWhenPlayerPlaysCard = false;
				GoToNextStep();
			}
		}

		/// <summary>
		/// Subscribed to the presenter's animation-finished event, so this advances only once the
		/// opponent's play animation has ended.
		/// </summary>
		public virtual void OnOpponentCardPlayed(BattleCardPresenter presenter, int tableIndex) {
			if(_nextStepWhenOpponentPlaysCard) {
				_nextStepWhenOpponentPlaysCard = false;
				GoToNextStep();
			}
		}

		/// <summary>
		/// Fires on the model event, before the animation, and only pauses. It never advances a
		/// step.
		/// </summary>
		public void OnOpponentCardPlayedModel(int tableIndex) {
			if(_pauseWhenOpponentPlaysCard) {
				_pauseWhenOpponentPlaysCard = false;
				PauseBattle();
			}
		}

		public void OnAttacksProcessed(List<PendingAttack> attacks) {
			if(_nextStepWhenCardAttacks) {
				// List.Find returns null when no attack in this batch came from the armed side. In
				// that case the flag stays set and a later batch can still match.
				PendingAttack attack = attacks.Find(x => x.Attacker == _attackingCardPlayer);
				if(attack != null) {
					_nextStepWhenCardAttacks = false;
					GoToNextStep();
				}
			}
		}

		public void OnCardsDefeated(List<CardDiedEvent> dieEvents) {
			if(_nextStepWhenCardDies) {
				// Same pattern as attacks: the step advances only when a card of the armed side
				// died in this batch.
				CardDiedEvent dieEvent = dieEvents.Find(x => x.Player == _dyingCardPlayer);
				if(dieEvent != null) {
					_nextStepWhenCardDies = false;
					GoToNextStep();
				}
			}
		}

		public void OnPlayerCardDrawn(int handIndex) {
			if(_nextStepWhenPlayerDrawsCard) {
				_nextStepWhenPlayerDrawsCard = false;
				GoToNextStep();
			}
		}

		public void OnOpponentCardDrawn(int handIndex) {
			if(_nextStepWhenOpponentDrawsCard) {
				_nextStepWhenOpponentDrawsCard = false;
				GoToNextStep();
			}
		}

		//==================================================
		//Utility Methods
		//==================================================
		protected void ShowTextInBattleCenter(Localization.RawString text, bool playSound = false) {
			ShowText(text, "battleViewCenter", false, playSound);
		}

		protected void ShowTextOnOpponent(Localization.RawString text, bool playSound = false) {
			ShowText(text, "onOpponentTableCards", false, playSound);
		}

		protected void ShowTextOnPlayer(Localization.RawString localizationKey, bool playSound = false) {
			ShowText(localizationKey, "onPlayerTableCards", false, playSound);
		}

		protected void ShowTextBelowInfoAlert(Localization.RawString localizationKey, bool playSound = false) {
			ShowText(localizationKey, "belowInfoCard", false, playSound);
		}

		protected void ShowTextBelowDeck(Localization.RawString localizationKey, bool playSound = false) {
			ShowText(localizationKey, "belowDeck", false, playSound);
		}

		/// <summary>
		/// The hand slot must hold a card, because its Properties are read directly.
		/// </summary>
		protected Localization.RawString GetPlayerHandCardName(int handIndex) {
			return CalrofenLocalizations.GetCardName(Player.Hand[handIndex].Properties);
		}

		protected Localization.RawString GetPlayerTableCardName(int tableIndex) {
			return CalrofenLocalizations.GetCardName(Player.Table[tableIndex].Properties);
		}

		/// <summary>
		/// Only slots 1 and 2 have drag hints. For example, tableIndex 0 hides both hints, and
		/// tableIndex 2 shows only the slot-2 hint.
		/// </summary>
		protected void ShowDragAnimation(int tableIndex) {
			Presenter.SetDragAnimationToSlot1Visible(tableIndex == 1);
			Presenter.SetDragAnimationToSlot2Visible(tableIndex == 2);
		}

		protected void HideDragAnimations() {
			Presenter.SetDragAnimationToSlot1Visible(false);
			Presenter.SetDragAnimationToSlot2Visible(false);
		}

		/// <summary>
		/// Ends the tutorial, then reloads the battle scene. Its only difference from
		/// ContinueWithNextBattleTutorial is the first argument passed to EndTutorial.
		/// </summary>
		protected void RestartTutorial() {
			EndTutorial(false, true);
			RegularLoader.LoadScene("BattleView");
		}

		protected void ContinueWithNextBattleTutorial() {
			EndTutorial(true, true);
			RegularLoader.LoadScene("BattleView");
		}

		protected void GiveCardPackAndContinueToGame() {
			EndTutorial(true, true);
			// Instead of reloading the battle scene, this leaves through the controller, which
			// applies the battle results.
			_battleController.ApplyResultsAndLoadMainScene();
		}

		protected void ShowMinimalCardInfoAlert(CardProperties card, int level) {
			// The alert is stored inside the setup delegate, so _cardInfoAlert is only set once
			// the alert controller runs that delegate.
			AlertController.Instance.Show<MinimalCardInfoAlert>(delegate(MinimalCardInfoAlert alert) {
				_cardInfoAlert = alert;
				alert.Init(card, level);
			}, null);
		}

		protected void HideMinimalCardInfoAlert(Action onHiddenCallback = null) {
			// Wraps the optional callback so that callers may pass null.
			Alert.HiddenEventHandler onHidden = delegate(Alert alert) {
				if(onHiddenCallback != null) {
					onHiddenCallback();
				}
			};
			_cardInfoAlert.AddOnHiddenEvent(onHidden);
			_cardInfoAlert.Hide();
		}

		/// <summary>
		/// Plays a random card from the opponents hand. If there are multiple hand cards and/or table slots
		/// used set the corresponding argument to the index in the list instead of -1
		/// </summary>
		protected void PlayOpponentCard(int handIndex = -1, int tableIndex = -1) {
			// One list is reused, first for filled hand slots and then for empty table slots. It
			// is cleared after each pick.
			List<int> filledIndices = new List<int>();
			if(handIndex == -1) {
				//Find filled hand spots
				for(int i = 0, len = Opponent.Hand.Length; i < len; ++i) {
					if(Opponent.Hand[i] != null) {
						filledIndices.Add(i);
					}
				}
				if(filledIndices.Count == 0) {
					Debug.LogWarning(GetType().Name + " ordered the opponent to play a card, but the opponent has no cards in his hand. Ignoring order.");
					return;
				}
				// The int overload of Random.Range excludes its maximum. So with the hand [A,
				// null, B], filledIndices is {0, 2} and one of those two is chosen.
				handIndex = filledIndices[UnityEngine.Random.Range(0, filledIndices.Count)];
				filledIndices.Clear();
			}
			if(tableIndex == -1) {
				//Find empty table spots
				for(int i = 0, len = Opponent.Table.Length; i < len; ++i) {
					if(Opponent.Table[i] == null) {
						filledIndices.Add(i);
					}
				}
				// Returning here plays nothing. Any wait armed for the opponent's play stays set.
				if(filledIndices.Count == 0) {
					Debug.LogWarning(GetType().Name + " ordered the opponent to play a card, but the opponent has no empty spots on the table. Ignoring order.");
					return;
				}
				tableIndex = filledIndices[UnityEngine.Random.Range(0, filledIndices.Count)];
				filledIndices.Clear();
			}
			_battleController.OpponentPlaysCard(handIndex, tableIndex);
		}

		/// <summary>
		/// Plays a random card from the opponents hand that has the trait <paramref name="trait"/>.
		/// If there are multiple table slots used set the corresponding argument to the index in the list instead of -1
		/// </summary>
		/// <param name="trait">Trait.</param>
		protected void PlayOpponentCardWithTrait(CardProperties.Trait trait, int tableIndex = -1) {
			// Collects only filled hand slots whose card has the trait. The chosen slot is then
			// passed on, so only the table slot can still be random.
			List<int> filledIndices = new List<int>();
			for(int i = 0, len = Opponent.Hand.Length; i < len; ++i) {
				if(Opponent.Hand[i] != null && Opponent.Hand[i].HasTrait(trait)) {
					filledIndices.Add(i);
				}
			}

			if(filledIndices.Count == 0) {
				Debug.LogError(GetType().Name + " ordered the opponent to play a card with " + trait + ", but the opponent has no cards with this trait in his hand. Ignoring order.");
				return;
			}

			PlayOpponentCard(filledIndices[UnityEngine.Random.Range(0, filledIndices.Count)], tableIndex);
		}

		protected void GoToNextStepWhenPlayerDrawsCard() {
			_nextStepWhenPlayerDrawsCard = true;
		}

		protected void GoToNextStepWhenPlayerPlaysCard() {
			_nextStepWhenPlayerPlaysCard = true;
		}

		protected void GoToNextStepWhenPlayerCardAttacks() {
			// Player and opponent attack waits share one flag, so arming one side replaces a
			// pending wait for the other.
			_nextStepWhenCardAttacks = true;
			_attackingCardPlayer = Player;
		}

		protected void GoToNextStepWhenOpponentCardAttacks() {
			_nextStepWhenCardAttacks = true;
			_attackingCardPlayer = Opponent;
		}

		/// <summary>
		/// Like the attack waits, the player and opponent death waits share one flag, and the later
		/// call decides which side counts.
		/// </summary>
		protected void GoToNextStepWhenPlayerCardDies() {
			_nextStepWhenCardDies = true;
			_dyingCardPlayer = Player;
		}

		protected void GoToNextStepWhenOpponentCardDies() {
			_nextStepWhenCardDies = true;
			_dyingCardPlayer = Opponent;
		}

		protected void GoToNextStepWhenOpponentPlaysCard() {
			_nextStepWhenOpponentPlaysCard = true;
		}

		/// <summary>
		/// Pauses the battle when the opponent plays a card. This is usually set in combination with
		/// <code>GoToNextStepWhenOpponentPlaysCard</code>. The battle will _not_ be paused automatically because the card player's
		/// animation is finished.
		/// </summary>
		protected void PauseBattleWhenOpponentPlaysCard() {
			// Consumed by OnOpponentCardPlayedModel, which clears this flag after pausing once.
			_pauseWhenOpponentPlaysCard = true;
		}

		protected void GoToNextStepWhenOpponentDrawsCard() {
			_nextStepWhenOpponentDrawsCard = true;
		}

		protected void GoToNextStepWhenBattleEnded() {
			_nextStepWhenBattleEnded = true;
		}

		//==================================================
		//Abstract Methods
		//==================================================
		protected abstract void GoToNextStep();
		/// <summary>
		/// Called once from OnBattleStarted after all event handlers are attached.
		/// </summary>
		protected abstract void StartBattleScript();

		public abstract AIProperties GetAiProperties();
		public abstract BattlePlayer CreateTutorialPlayer();
		public abstract BattlePlayer CreateTutorialOpponent();
	}
}
