using System;
using System.Collections;
using System.Collections.Generic;
using IXBERO.AlertSystem;
using IXBERO.Localization;
using MELROREN.Battle.Card;
using MELROREN.Controller;
using MELROREN.Model;
using MELROREN.Properties;
using MELROREN.SceneLoading;
using MELROREN.UI;
using UnityEngine;

namespace MELROREN.Battle
{
    /// <summary>
    /// Hub of the battle scene: the battle controller reports every change here, and the presenter
    /// shows it on the scene's objects (BattleSceneLinks): hand, stack and table cards, health and
    /// energy bars, the battle timer and the start countdown. A hand card dropped on a table slot
    /// is played through the controller. At the end it tints the background for victory or defeat
    /// and, after the death animation of the last cards, hands over to the end screen.
    /// </summary>
    public class BattlePresenter : MonoBehaviour
    {
        /// <summary>
        /// Seconds an attack, strike-back or rampage effect stays before it is removed.
        /// </summary>
        private const float EffectDurationInSeconds = 1.0f;

        [SerializeField] private BattleSceneLinks links;

        /// <summary>
        /// One background per battleground (territory), in territory order.
        /// </summary>
        [SerializeField] private SpriteArray backgrounds;

        private BattleControllerBase _battleController;

        /// <summary>
        /// Energy shown at the last UI update, so only a gain redraws the bars there; a loss is
        /// animated by the bar itself.
        /// </summary>
        private float _shownPlayerEnergy;
        private float _shownOpponentEnergy;

        /// <summary>
        /// Fires once the play animation of a card the opponent played has ended, with its table
        /// index.
        /// </summary>
        public event Action<BattleCardPresenter, int> OpponentPlayAnimationFinishedEvent;

        /// <summary>
        /// Fires once a card drawn into the hand has arrived there, with its hand index.
        /// </summary>
        public event Action<HandCardPresenter, int> HandCardDrawAnimationFinishedEvent;

        #region Setup

        /// <summary>
        /// Called from the controller's Awake; the pause and speed buttons only work for the
        /// controllers they accept and hide themselves otherwise.
        /// </summary>
        public void SetBattleController(BattleControllerBase battleController)
        {
            _battleController = battleController;
            links.pauseButton.GetComponent<PauseButton>().SetBattleController(battleController);
            links.speedButton.GetComponent<SpeedButton>().SetBattleController(battleController);
        }

        public void InitializePlayer()
        {
            var player = _battleController.Player;
            InitializeBars(links.playerHealth, links.playerEnergy, player);
            _shownPlayerEnergy = player.CurrentEnergy;

            foreach (var slot in links.handCardSlots)
            {
                slot.Card.Initialize(player, this);
                slot.Card.DrawAnimationFinishedEvent += OnHandCardDrawAnimationFinished;
            }
            foreach (var slot in links.playerTableCardSlots)
            {
                slot.Card.Init(this, _battleController);
            }
            links.stackPresenter.SetData(StackEntries(player.Stack));
        }

        public void InitializeOpponent()
        {
            var opponent = _battleController.Opponent;
            InitializeBars(links.opponentHealth, links.opponentEnergy, opponent);
            _shownOpponentEnergy = opponent.CurrentEnergy;

            foreach (var slot in links.opponentTableCardSlots)
            {
                slot.Card.Init(this, _battleController);
                slot.Card.LookLikeOpponentCard();
                slot.Card.PlayAnimationFinishedEvent += OnOpponentCardPlayAnimationFinished;
            }
        }

        private static void InitializeBars(HealthBarPresenter health, SegmentedEnergyBarPresenter energy, BattlePlayer player)
        {
            health.Initialize(player);
            energy.Initialize(player);
        }

        /// <summary>
        /// Without interaction the scene's raycaster takes no taps, and a card being dragged goes
        /// back to the hand.
        /// </summary>
        public void SetInteractionEnabled(bool interactionEnabled)
        {
            links.physicsRaycaster.enabled = interactionEnabled;
            if (interactionEnabled)
                return;

            foreach (var slot in links.handCardSlots)
            {
                if (slot.Card != null)
                    slot.Card.AbortDrag();
            }
        }

        /// <summary>
        /// Shows the seconds left as a clock; a battle without a time limit shows none.
        /// </summary>
        public void UpdateBattleTime()
        {
            var secondsLeft = _battleController.BattleSecondsLeft;
            links.timing.gameObject.SetActive(!float.IsInfinity(secondsLeft));
            if (float.IsInfinity(secondsLeft))
                return;

            TextLocalizer.SetOriginalText(links.timing, Localization.TimeSpan(TimeSpan.FromSeconds(Mathf.CeilToInt(secondsLeft))));
        }

        public void SetRandomBackgroundIndex()
        {
            SetBackgroundIndex(UnityEngine.Random.Range(0, backgrounds.Length));
        }

        /// <summary>
        /// Territories past the last background use the last one.
        /// </summary>
        public void SetBackgroundIndex(int territoryIndex)
        {
            links.background.sprite = backgrounds[Mathf.Clamp(territoryIndex, 0, backgrounds.Length - 1)];
            links.background.color = Color.white;
        }

        /// <summary>
        /// The 3-2-1-fight countdown; it starts the battle through OnTimerPassed.
        /// </summary>
        public void StartTimer()
        {
            links.startTimer.GetComponent<BattleStartTimerPresenter>().StartTimer(_battleController);
        }

        /// <summary>
        /// Every frame of a started battle, paused or not: the timer, and the energy bars once
        /// energy has grown.
        /// </summary>
        public void UpdateUI()
        {
            UpdateBattleTime();

            if (_battleController.Player.CurrentEnergy > _shownPlayerEnergy)
                links.playerEnergy.OnEnergyIncreased();
            if (_battleController.Opponent.CurrentEnergy > _shownOpponentEnergy)
                links.opponentEnergy.OnEnergyIncreased();
            _shownPlayerEnergy = _battleController.Player.CurrentEnergy;
            _shownOpponentEnergy = _battleController.Opponent.CurrentEnergy;
        }

        #endregion

        #region Hand and Table

        /// <summary>
        /// The card flies from the top of the stack into its hand slot, and the stack shows what is
        /// left.
        /// </summary>
        public void PlayerTakesCard(int handIndex, PlayerCard card, PlayerCard[] stack)
        {
            links.handCardSlots[handIndex].Card.PlayerTakesCard(links.stackPresenter.TopSlot, card, CardTexture(card), PlayCardCallback(handIndex));
            links.stackPresenter.PlayTakeCardAnimation();
            links.stackPresenter.SetData(StackEntries(stack));
        }

        public void PlayerMovesHandCard(int fromIndex, int toIndex, PlayerCard card)
        {
            var from = links.handCardSlots[fromIndex].Card;
            var to = links.handCardSlots[toIndex].Card;
            var fromPosition = from.transform.position;

            from.SetData(null, null, null);
            to.SetData(card, CardTexture(card), PlayCardCallback(toIndex));
            to.PlayerMovesCard(fromPosition);
        }

        /// <summary>
        /// The card goes back to the hand: the player is short of the energy it costs.
        /// </summary>
        public void InsufficientEnergy(int handIndex)
        {
            links.handCardSlots[handIndex].Card.InsufficientEnergy();
        }

        public void PlayPlayerCard(int handIndex, int tableIndex, BattleCard card, bool canAttack)
        {
            links.handCardSlots[handIndex].Card.PlayCard();
            links.playerTableCardSlots[tableIndex].Card.PlayCard(card, CardTexture(card.OriginalCard), canAttack);
            links.playerEnergy.OnEnergyDecreased();
            _shownPlayerEnergy = _battleController.Player.CurrentEnergy;
        }

        public void PlayOpponentCard(int handIndex, int tableIndex, BattleCard card, bool canAttack)
        {
            links.opponentTableCardSlots[tableIndex].Card.PlayCard(card, CardTexture(card.OriginalCard), canAttack);
            links.opponentEnergy.OnEnergyDecreased();
            _shownOpponentEnergy = _battleController.Opponent.CurrentEnergy;
        }

        /// <summary>
        /// Opens the card info alert for a clicked hand or table card, unless the battle controller
        /// forbids it (e.g. during a tutorial step).
        /// </summary>
        public void ShowInfo(PlayerCard card)
        {
            if (!_battleController.MayShowCardInfoAlert)
                return;

            AlertController.Instance.Show<CardInfoAlert>(alert =>
            {
                alert.Init(card.Properties, card.Level);
            });
        }

        /// <summary>
        /// Used by the tutorials to keep the player to one slot.
        /// </summary>
        public void SetPlayerTableSlotLocked(int tableIndex, bool locked)
        {
            links.playerTableCardSlots[tableIndex].SetLocked(locked);
        }

        public BattleCardSlot GetPlayerTableSlot(int tableIndex)
        {
            return links.playerTableCardSlots[tableIndex];
        }

        /// <summary>
        /// A hand card dropped on a table slot: a slot with a living card sends it back, otherwise
        /// the controller plays it (and sends it back itself when energy is short).
        /// </summary>
        private Action<BattleCardSlot> PlayCardCallback(int handIndex)
        {
            return slot =>
            {
                var tableIndex = Array.IndexOf(links.playerTableCardSlots, slot);
                var onTable = _battleController.Player.Table[tableIndex];
                if (onTable != null && !onTable.IsDead)
                {
                    links.handCardSlots[handIndex].Card.BattleSlotTaken();
                    return;
                }
                _battleController.PlayerPlaysCard(handIndex, tableIndex);
            };
        }

        private void OnHandCardDrawAnimationFinished(HandCardPresenter presenter)
        {
            var handIndex = Array.FindIndex(links.handCardSlots, slot => slot.Card == presenter);
            if (HandCardDrawAnimationFinishedEvent != null)
                HandCardDrawAnimationFinishedEvent(presenter, handIndex);
        }

        private void OnOpponentCardPlayAnimationFinished(BattleCardPresenter presenter)
        {
            var tableIndex = Array.FindIndex(links.opponentTableCardSlots, slot => slot.Card == presenter);
            if (OpponentPlayAnimationFinishedEvent != null)
                OpponentPlayAnimationFinishedEvent(presenter, tableIndex);
        }

        #endregion

        #region Combat

        public void DoDamage(BattlePlayer attacker, int fromIndex, int toIndex)
        {
            TableCard(attacker.IsPlayer, fromIndex).DoDamageAnimation();
        }

        public void DoPoisonDamage(BattlePlayer attacker, int fromIndex, int toIndex)
        {
            TableCard(attacker.IsPlayer, fromIndex).DoDamageAnimation();
        }

        public void DoStrikeBackDamage(BattlePlayer attacker, int fromIndex, int toIndex)
        {
            TableCard(attacker.IsPlayer, fromIndex).DoStrikeBackAnimation();
            PlayEffect(links.strikeBackEffectPrefab, TableSlot(!attacker.IsPlayer, toIndex).transform.position);
        }

        public void TakeDamage(BattlePlayer defender, int tableIndex, float damage)
        {
            TableCard(defender.IsPlayer, tableIndex).TakeDamage(damage);
            PlayEffect(links.attackEffectPrefab, TableSlot(defender.IsPlayer, tableIndex).transform.position);
        }

        /// <summary>
        /// The damage shows in the health bar's column of the attack; the player's own loss also
        /// flashes the red vignette.
        /// </summary>
        public void PlayerTakesDamage(BattlePlayer defender, float damage, int column)
        {
            if (defender.IsPlayer)
            {
                links.playerHealth.OnDamageTaken((int)damage, column);
                links.playerHealthVignet.TakeDamage(damage);
                PlayEffect(links.attackEffectPrefab, links.playerDamagePositions[column]);
            }
            else
            {
                links.opponentHealth.OnDamageTaken((int)damage, column);
                PlayEffect(links.attackEffectPrefab, links.opponentDamagePositions[column]);
            }
        }

        public void KillCard(BattlePlayer owner, int tableIndex)
        {
            TableCard(owner.IsPlayer, tableIndex).KillCard();
        }

        /// <summary>
        /// The overflow of a killing blow goes on to the player behind the slot.
        /// </summary>
        public void ShowRampageAttack(BattlePlayer defender, int tableIndex)
        {
            var positions = defender.IsPlayer ? links.playerDamagePositions : links.opponentDamagePositions;
            PlayEffect(links.rampageEffectPrefab, positions[tableIndex]);
        }

        /// <summary>
        /// The hit lands on the shield; the card takes no damage.
        /// </summary>
        public void UseShield(bool isPlayer, int tableIndex)
        {
            PlayEffect(links.attackEffectPrefab, TableSlot(isPlayer, tableIndex).transform.position);
        }

        public void ReceiveStun(BattlePlayer defender, int tableIndex, float durationInSeconds)
        {
            TableCard(defender.IsPlayer, tableIndex).ReceiveStun(durationInSeconds);
        }

        public void ReceivePoison(BattlePlayer defender, int tableIndex, float durationInSeconds)
        {
            TableCard(defender.IsPlayer, tableIndex).ReceivePoison(durationInSeconds);
        }

        public void ReceiveRecurringEffect(BattlePlayer defender, int tableIndex, CardProperties.Trait trait)
        {
            TableCard(defender.IsPlayer, tableIndex).ReceiveRecurringEffect(trait);
        }

        /// <summary>
        /// The healer's effect points at its neighbour: the target's offset is the direction.
        /// </summary>
        public void GiveHeal(BattlePlayer owner, int healerIndex, int targetIndex)
        {
            TableCard(owner.IsPlayer, healerIndex).GiveHeal((CardProperties.Direction)(targetIndex - healerIndex));
        }

        public void ReceiveHeal(BattlePlayer owner, int tableIndex, float amount)
        {
            TableCard(owner.IsPlayer, tableIndex).ReceiveHeal(amount);
        }

        public void UpdateHealMarkers(bool isPlayer, int tableIndex)
        {
            UpdateSpecialPowerMarkers(isPlayer, tableIndex);
        }

        /// <summary>
        /// Spent trait charges play their icon's use animation. A slot whose card has already gone
        /// (an attack still pending from a dead card) has nothing to show.
        /// </summary>
        public void UpdateSpecialPowerMarkers(bool isPlayer, int tableIndex)
        {
            var card = TableCard(isPlayer, tableIndex);
            if (card.Card != null)
                card.UpdateTraitIcons();
        }

        public void ReceivePlayerHealth(BattlePlayer player)
        {
            (player.IsPlayer ? links.playerHealth : links.opponentHealth).OnHealthAdded();
        }

        public void RemovePlayerEnergy(BattlePlayer player)
        {
            if (player.IsPlayer)
            {
                links.playerEnergy.OnEnergyDecreased();
                _shownPlayerEnergy = player.CurrentEnergy;
            }
            else
            {
                links.opponentEnergy.OnEnergyDecreased();
                _shownOpponentEnergy = player.CurrentEnergy;
            }
        }

        /// <summary>
        /// An energize has just started doubling the energy gain: both bars show the energy of
        /// this frame at once.
        /// </summary>
        public void EnergizePlayed()
        {
            links.playerEnergy.OnEnergyIncreased();
            links.opponentEnergy.OnEnergyIncreased();
        }

        private BattleCardSlot TableSlot(bool isPlayer, int tableIndex)
        {
            return (isPlayer ? links.playerTableCardSlots : links.opponentTableCardSlots)[tableIndex];
        }

        private BattleCardPresenter TableCard(bool isPlayer, int tableIndex)
        {
            return TableSlot(isPlayer, tableIndex).Card;
        }

        /// <summary>
        /// A one-off effect at a world position, removed after EffectDurationInSeconds.
        /// </summary>
        private void PlayEffect(GameObject prefab, Vector3 position)
        {
            var effect = Instantiate(prefab, position, Quaternion.identity, links.battleRoot.transform);
            Destroy(effect, EffectDurationInSeconds);
        }

        #endregion

        #region End of Battle

        /// <summary>
        /// Input stops and the background takes the victory or defeat tint; the end screen follows
        /// after the death animation of the last cards, through BattleEndAnimationEnded.
        /// </summary>
        public void BattleEnded(BattleResult result)
        {
            SetInteractionEnabled(false);
            links.background.color = result.PlayerWon ? links.victoryBackgroundColor : links.defeatBackgroundColor;
            StartCoroutine(BattleEndRoutine());
        }

        private IEnumerator BattleEndRoutine()
        {
            yield return new WaitForSeconds(Constants.BattleCardDeathAnimationTimeInSeconds);
            _battleController.BattleEndAnimationEnded();
        }

        /// <summary>
        /// The battle's buttons and timer make way for the end screen.
        /// </summary>
        public void ShowBattleResult(EndOfBattleSceneData sceneData)
        {
            links.uiRoot.SetActive(false);
            _battleController.EndOfBattlePresenter.Show(sceneData);
        }

        #endregion

        private static Texture CardTexture(PlayerCard card)
        {
            return RootController.Instance.CardSpriteLoadingController.GetCardFullSprite(card.Properties.SpriteIdentifier).texture;
        }

        private static StackPresenter.StackEntry[] StackEntries(IEnumerable<PlayerCard> stack)
        {
            var entries = new List<StackPresenter.StackEntry>();
            foreach (var card in stack)
            {
                entries.Add(new StackPresenter.StackEntry { card = card, frontTexture = CardTexture(card) });
            }
            return entries.ToArray();
        }
    }
}
