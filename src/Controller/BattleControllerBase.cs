/*
 * Runs a real-time card battle between two sides inside Unity's per-frame Update, using its own
 * battle clock that only advances while unpaused and is scaled by a logic time scale. Every frame
 * it advances card timers, resolves per-card powers, finishes queued attacks, then starts new
 * attacks and adds energy. Attacks live in one shared list of PendingAttack objects; resolving one
 * can queue more (strike-backs, rampage overflow, recurring damage). The expected order is Reset,
 * then SetupBattleWithPlayers from a subclass, then StartBattle (reached through OnTimerPassed),
 * which sets StartTime and so lets Update run. A player's death or BattleTimedOut sets the result
 * and stops the loop; ApplyAndShowBattleResult and BattleEndAnimationEnded then hand the result to
 * subclass overrides and the presenter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MELROREN.Battle;
using MELROREN.EndOfBattle;
using MELROREN.ExtensionMethods;
using MELROREN.Model;
using MELROREN.Properties;
using MELROREN.SceneLoading;
using MELROREN.Track;
using MELROREN.Utilities;
using UnityEngine;

namespace MELROREN.Controller
{
    public abstract class BattleControllerBase : MonoBehaviour
    {
        #region Serialized Fields

        /// <summary>
        /// Assigned in the Unity inspector; Awake registers this controller with it, so it must be
        /// set before the object wakes.
        /// </summary>
        [SerializeField] protected BattlePresenter battlePresenter;
        [SerializeField] protected EndOfBattlePresenter endOfBattlePresenter;
        /// <summary>
        /// Notified after every energy increase, so the AI can react to the opponent's growing
        /// energy.
        /// </summary>
        [SerializeField] private AiControllerBase aiController;
        #endregion

        #region Fields
        /// <summary>
        /// While true, Update skips all battle logic and UpdateTime leaves the clock unchanged, so
        /// pending attacks and card timers freeze with it.
        /// </summary>
        private bool _paused;

        /// <summary>
        /// Holds queued attacks from both sides, including strike-backs, rampage and recurring
        /// attacks. Created in Reset; Update expects it to be non-null.
        /// </summary>
        private List<PendingAttack> _pendingAttacks;

        private bool _battleStarted;
        /// <summary>
        /// Once set, Update returns at its first check, so the clock, the logic and the UI refresh
        /// all stop.
        /// </summary>
        private bool _battleEnded;
        /// <summary>
        /// Starts as a tie in Reset; PlayerDied or BattleTimedOut set the winner and subclasses
        /// fill in the rest.
        /// </summary>
        protected BattleResult _result;

        /// <summary>
        /// Multiplies Time.deltaTime in UpdateTime; with 2 the battle logic runs twice as fast,
        /// with 0 it stands still without counting as paused.
        /// </summary>
        private float _battleTimeScale = 1f;

        #endregion

        #region Event wrappers

        public event Action OnBattleWillStartEvent;
        public event Action OnBattleDidStartEvent;
        public event Action OnBattleDidEndEvent;
        public event Action<int> OnPlayerDrewCardEvent;
        public event Action<int> OnPlayerCardPlayedEvent;
        public event Action<int> OnOpponentDrewCardEvent;
        public event Action<int> OnOpponentCardPlayedEvent;
        public event Action<List<PendingAttack>> OnAttacksProcessedEvent;
        public event Action<List<CardDiedEvent>> OnCardsDiedEvent;
        public event Action<bool> OnBattlePausedEvent;

        #endregion

        #region Properties

        public BattlePlayer Player { get; protected set; }
        public BattlePlayer Opponent { get; protected set; }
        /// <summary>
        /// Battle clock, not Unity's Time.time: it starts at Time.time in StartBattle and then only
        /// grows by the scaled delta of unpaused frames. Attack timing is measured against it.
        /// </summary>
        public float CurrentTime { get; private set; }
        public float DeltaTime { get; private set; }
        public float StartTime { get; private set; }
        public float BattleDurationInSeconds { get; protected set; }

        /// <summary>
        /// Reset sets both times to NaN, so before the battle starts this yields 0 rather than NaN.
        /// Example: StartTime 10 and CurrentTime 25.5 give 15.5.
        /// </summary>
        public float SecondsElapsedInBattle
        {
            get
            {
                var elapsedTime = CurrentTime - StartTime;
                if (float.IsNaN(elapsedTime) || elapsedTime <= 0)
                    return 0;
                return elapsedTime;
            }
        }

        /// <summary>
        /// With the default infinite duration this stays infinite. Example: duration 90 and 95
        /// seconds elapsed give -5, clamped to 0.
        /// </summary>
        public float BattleSecondsLeft
        {
            get
            {
                var timeLeft = BattleDurationInSeconds - SecondsElapsedInBattle;
                if (timeLeft < 0)
                    timeLeft = 0;
                return timeLeft;
            }
        }
        
        public bool IsStarted { get { return _battleStarted; } }
        public bool IsPaused { get { return _paused; } }
        public bool IsEnded { get { return _battleEnded; } }
        /// <summary>
        /// Reset loads the default; it can be changed afterwards, but only before
        /// SetupBattleWithPlayers copies it into both players.
        /// </summary>
        public float EnergyStart { get; set; }

        /// <summary>
        /// Lazily yields the occupied slots of the Player's table, then the Opponent's; both
        /// players must already be set.
        /// </summary>
        private IEnumerable<BattleCard> TableCards
        {
            get
            {
                foreach (var card in Player.Table)
                    if (card != null)
                        yield return card;
                foreach (var card in Opponent.Table)
                    if (card != null)
                        yield return card;
            }
        }

        public AiControllerBase AiController { get { return aiController; } }
        public BattlePresenter BattlePresenter { get { return battlePresenter; } }
        public EndOfBattlePresenter EndOfBattlePresenter { get { return endOfBattlePresenter; } }
        public bool MayShowCardInfoAlert { get; protected set; }
        #endregion

        #region Battle Initialization

        private void Awake()
        {
            // Runs before any other battle call, so the presenter knows its controller before
            // setup.
            battlePresenter.SetBattleController(this);
        }

        /// <summary>
        /// NaN times keep Update idle until StartBattle sets StartTime; the infinite duration means
        /// no time limit unless a subclass sets one. A fresh attack list and a tie result are
        /// created here.
        /// </summary>
        public virtual void Reset()
        {
            Player = null;
            Opponent = null;
            CurrentTime = float.NaN;
            DeltaTime = float.NaN;
            StartTime = float.NaN;
            BattleDurationInSeconds = float.PositiveInfinity;
            _paused = false;
            _result = new BattleResult();
            _result.Result = BattleResult.ResultType.Tie;
            MayShowCardInfoAlert = true;
            _pendingAttacks = new List<PendingAttack>();

            // Get default values from Battle properties
            var battleProps = new BattleProperties();
            EnergyStart = battleProps.EnergyStartingValue;
        }

        public virtual void StartBattleAfterCountdown()
        {
            // Only starts the presenter's countdown; the battle itself begins in StartBattle,
            // which OnTimerPassed calls.
            battlePresenter.StartTimer();
        }

        public virtual void StartBattle()
        {
            // The will-start event fires before the initial draw, the did-start event after the
            // clock and flag are set.
            FireOnBattleWillStartEvent();
            DrawInitialCards();
            // Setting both to the same value makes the elapsed time start at 0; StartTime being a
            // number is what lets Update begin ticking.
            StartTime = CurrentTime = Time.time;
            _battleStarted = true;
            FireOnBattleDidStartEvent();
        }

        protected void SetupBattleWithPlayers(BattlePlayer player, BattlePlayer opponent)
        {
            // Both sides get the same starting energy and default gain rate, but only the Player
            // gets the pre-play time. The presenter is initialized only after both players are
            // assigned and configured.
            var battleProps = new BattleProperties();

            Player = player;
            Player.CurrentEnergy = EnergyStart;
            Player.EnergyGainPerSecond = battleProps.EnergyGainPerSecond;
            Player.PrePlayTimeInSeconds = battleProps.PrePlayTimeInSeconds;

            Opponent = opponent;
            Opponent.CurrentEnergy = EnergyStart;
            Opponent.EnergyGainPerSecond = battleProps.EnergyGainPerSecond; // default, can be changed by checkpoint

            battlePresenter.InitializePlayer();
            battlePresenter.InitializeOpponent();
            battlePresenter.UpdateBattleTime();
            battlePresenter.SetRandomBackgroundIndex();
        }

        public virtual void DrawInitialCards()
        {
            // The Player's draws are sorted and animated through the presenter; the opponent's are
            // unsorted and only raise the opponent draw event.
            Player.DrawCards(ShowPlayerDrawsCard, null);
            Opponent.DrawCardsUnsorted(NotifyOpponentDrewCard);
        }
        #endregion

        #region Battle Loop and Controls

        protected void Update()
        {
            // Idle before the battle starts (StartTime is NaN) and after it ends.
            if (float.IsNaN(StartTime) || _battleEnded)
                return;

            UpdateTime();

            if (!IsPaused && !_battleEnded)
            {
                // Order matters: timers advance first, then per-card powers, then finished attacks
                // are resolved, all before new attacks are started.
                UpdateCardTimers();
                ProcessActions();
                ProcessAttacks();

                // ProcessAttacks can kill a player and end the battle, so new attacks and energy
                // gain are skipped once either side is dead.
                if (!Player.IsDead && !Opponent.IsDead)
                {
                    StartNewAttacks();
                    IncreaseEnergy();
                }
            }


            // Runs even while paused, so the UI keeps reflecting the frozen state.
            UpdateUI();
        }
        
        public void SetBattleLogicTimeScale(float timescale)
        {
            _battleTimeScale = timescale;
        }

        public void Pause()
        {
            SetPaused(true);
        }

        public void Play()
        {
            SetPaused(false);
        }
        

        public bool PlayerPlaysCard(int handIndex, int tableIndex)
        {
            // Any refusal from CanPlayCard is shown to the user as insufficient energy for that
            // hand slot.
            if (!Player.CanPlayCard(Player.Hand[handIndex], true))
            {
                battlePresenter.InsufficientEnergy(handIndex);
                return false;
            }

            // PlayCard can still refuse; in that case nothing is shown and no event fires.
            if (!Player.PlayCard(handIndex, tableIndex, CurrentTime))
                return false;

            var playedCard = Player.Table[tableIndex];
            bool canAttack = playedCard.CanAttackFromPosition(true, tableIndex);
            battlePresenter.PlayPlayerCard(handIndex, tableIndex, Player.Table[tableIndex], canAttack);
            FireOnPlayerCardPlayedEvent(tableIndex);
            // Refills the hand slot just emptied, either by drawing a new card or by moving
            // another hand card into it.
            Player.DrawCardIfPossible(handIndex, ShowPlayerDrawsCard, ShowPlayerMovesHandCard);

            return true;
        }

        public bool OpponentPlaysCard(int handIndex, int tableIndex) 
        {
            // A slot holding a dead card counts as free; a living card blocks the play.
            if (Opponent.Table[tableIndex] != null && !Opponent.Table[tableIndex].IsDead)
                return false;

            // Unlike PlayerPlaysCard, failures here give no presenter feedback and only return
            // false to the caller.
            if (Opponent.CurrentEnergy < Opponent.Hand[handIndex].EnergyCost)
                return false;

            if (!Opponent.PlayCard(handIndex, tableIndex, CurrentTime))
                return false;
            
            var playedCard = Opponent.Table[tableIndex];
            bool canAttack = playedCard.CanAttackFromPosition(false, tableIndex);
            battlePresenter.PlayOpponentCard(handIndex, tableIndex, Opponent.Table[tableIndex], canAttack);
            FireOnOpponentCardPlayedEvent(tableIndex);
            Opponent.DrawCardIfPossibleUnsorted(handIndex, NotifyOpponentDrewCard);

            return true;
        }

        public void OnTimerPassed()
        {
            // Ignored once the battle has ended, so a late countdown cannot restart it.
            if (IsEnded)
                return;
            
            StartBattle();
            battlePresenter.SetInteractionEnabled(true);
        }

        protected virtual void UpdateTime()
        {
            // Paused frames report a zero delta and leave CurrentTime unchanged.
            if (_paused)
            {
                DeltaTime = 0;
                return;
            }

            // Example: a frame of 0.02 seconds at scale 0.5 advances the battle clock by 0.01.
            DeltaTime = Time.deltaTime * _battleTimeScale;
            CurrentTime += DeltaTime;
        }

        protected void UpdateUI()
        {
            battlePresenter.UpdateUI();
        }

        protected void StartNewAttacks()
        {
            // The Player's table is scanned before the opponent's each frame; each slot decides on
            // its own whether to attack.
            for (var i = 0; i < Player.Table.Length; i++)
            {
                StartAttackIfPossible(i, Player);
            }

            for (var i = 0; i < Opponent.Table.Length; i++)
            {
                StartAttackIfPossible(i, Opponent);
            }
        }

        protected BattlePlayer OpponentOf(BattlePlayer thisSide)
        {
            // Anything that is not the Player counts as this side's opponent side's counterpart,
            // so passing Opponent returns Player and any other value returns Opponent.
            return thisSide == Player ? Opponent : Player;
        }

      
        
        #endregion

        #region Battle Logic

        /// <summary>
        /// Pipeline of finish, damage, death; each stage stops early when it produces nothing, and
        /// the attacks-processed event fires before dead cards are handled.
        /// </summary>
        protected void ProcessAttacks()
        {
            var finishedAttacks = FinishPendingAttacks();
            if (finishedAttacks.Count == 0)
                return;

            var processedAttacks = DealDamage(finishedAttacks);
            if (processedAttacks.Count == 0)
                return;

            FireOnAttacksProcessedEvent(processedAttacks);

            var deadCards = ProcessDeadCards(processedAttacks);
            if (deadCards.Count == 0)
                return;

            FireOnCardsDiedEvent(deadCards);
        }

        protected List<PendingAttack> FinishPendingAttacks()
        {
            // Collected into a separate list so DealDamage can remove these attacks from the
            // shared queue while iterating.
            var finishedAttacks = new List<PendingAttack>();
            foreach (var attack in _pendingAttacks)
            {
                if (attack.IsFinished(CurrentTime))
                    finishedAttacks.Add(attack);
            }
            return finishedAttacks;
        }

        protected List<PendingAttack> DealDamage(List<PendingAttack> finishedAttacks)
        {
            // Each finished attack is removed from the queue and reported as processed. If a hit
            // on a player kills them, the method returns at once: later finished attacks stay
            // queued and are not reported this frame.
            var processedAttacks = new List<PendingAttack>();
            foreach (var attack in finishedAttacks)
            {
                _pendingAttacks.Remove(attack);
                processedAttacks.Add(attack);

                if (attack.IsAttackingPlayer)
                {
                    if (DealPlayerDamage(attack))
                    {
                        PlayerDied(attack.Defender);
                        return processedAttacks;
                    }
                }
                else
                {
                    var defendingTableIndex = attack.ToIndex;
                    var defendingCard = attack.Defender.Table[defendingTableIndex];

                    // The hit lands on nothing, which counts as zero health at impact, so a
                    // rampage card's full damage overflows onto the player.
                    if (defendingCard == null) //Defender died in the meanwhile through e.g. poison
                    {
                        attack.CardHealthAtImpact = 0;
                        TriggerRampageIfPossible(attack);
                        continue;
                    }

                    // The stun and poison charges are used up even when a shield blocks the
                    // effect; a shield only prevents the stun or the poison itself from being
                    // applied.
                    if (attack.StunDefender)
                    {
                        attack.AttackingCard.ClaimStun();
                        battlePresenter.UpdateSpecialPowerMarkers(attack.Attacker == Player,
                            attack.FromIndex);
                        if (!defendingCard.HasShieldLeft)
                        {
                            defendingCard.InflictStun(attack.AttackingCard.StunDuration);
                            battlePresenter.ReceiveStun(attack.Defender, attack.ToIndex, attack.AttackingCard.StunDuration);
                        }
                    }
                    if (attack.PoisonDefender)
                    {
                        attack.AttackingCard.ClaimPoison();
                        battlePresenter.UpdateSpecialPowerMarkers(attack.Attacker == Player,
                            attack.FromIndex);
                        if (!defendingCard.HasShieldLeft)
                        {
                            AddRecurringAttack(attack, attack.AttackingCard.PoisonInfliction);
                            battlePresenter.ReceivePoison(attack.Defender, attack.ToIndex, attack.AttackingCard.PoisonInfliction.Duration);
                        }
                    }
                    // Only recurring attacks carry a DamageOverTime. A target-specific effect
                    // stops when a different card now occupies the slot; a tick that reports more
                    // damage queues the next recurring attack. The attack then continues to the
                    // same shield and damage step as a normal hit.
                    if (attack.DamageOverTime != null && attack.IsFinished(CurrentTime))
                    {
                        if (attack.DamageOverTime.TargetSpecific() && defendingCard != attack.DefendingCard)
                            continue;

                        if(attack.DamageOverTime.DealDamage(CurrentTime))
                        {
                            AddRecurringAttack(attack, attack.DamageOverTime);
                        }
                        if (attack.DamageOverTime.IsFinished(CurrentTime))
                        {
                            battlePresenter.ReceiveRecurringEffect(attack.Defender, attack.ToIndex, 
                                attack.DamageOverTime.Trait);
                        }
                    }

                    // A claimed shield absorbs the whole hit: no damage, no heals and no
                    // strike-back.
                    if (defendingCard.ClaimShield())
                    {
                        battlePresenter.UpdateSpecialPowerMarkers(attack.Defender == Player,
                            defendingTableIndex);
                        battlePresenter.UseShield(attack.Defender == Player,
                            defendingTableIndex);
                    }
                    else
                    {
                        DealCardDamage(attack);

                        if (defendingCard.ClaimStrikeBack())
                        {
                            // The strike-back runs from the defender's slot back to the attacker's
                            // slot, starting now. If the attacking slot is empty by then, it
                            // targets the attacking player instead.
                            var strikeBack = new PendingAttack
                            {
                                Attacker = attack.Defender,
                                Defender = attack.Attacker,
                                FromIndex = attack.ToIndex,
                                ToIndex = attack.FromIndex,
                                StartTime = CurrentTime,
                                AttackingCard = defendingCard,
                                IsAttackingPlayer = attack.Attacker.Table[attack.FromIndex] == null
                            };
                            _pendingAttacks.Add(strikeBack);
                            
                            battlePresenter.UpdateSpecialPowerMarkers(attack.Defender == Player,
                                defendingTableIndex);

                            battlePresenter.DoStrikeBackDamage(strikeBack.Attacker, strikeBack.FromIndex, strikeBack.ToIndex);
                            
                        }
                    }
                }
            }

            return processedAttacks;
        }

        protected void DealCardDamage(PendingAttack attack)
        {
            // Example: health 3 and damage 5 record 3 as health at impact and leave -2; because 5
            // exceeds 3, a rampage card would overflow.
            var damage = attack.Damage;
            var defendingTableIndex = attack.ToIndex;
            var defendingCard = attack.Defender.Table[defendingTableIndex];

            attack.CardHealthAtImpact = defendingCard.CurrentHealth;
            defendingCard.CurrentHealth -= damage;
            
            // Heals from neighbours are applied after the damage and before ProcessDeadCards
            // checks IsDead, so a card pushed to zero can be healed back up. The presenter is then
            // shown the raw damage, not the net change.
            CheckForHeals(attack.Defender, defendingTableIndex, defendingCard);
            battlePresenter.TakeDamage(attack.Defender, defendingTableIndex, damage);
        }

        protected bool DealPlayerDamage(PendingAttack attack)
        {
            var defender = attack.Defender;
            var damage = attack.Damage;
            defender.CurrentHealth -= damage;
            battlePresenter.PlayerTakesDamage(defender, damage, attack.ToIndex);

            // True when this hit leaves the defending player dead.
            return defender.IsDead;
        }

        protected List<CardDiedEvent> ProcessDeadCards(List<PendingAttack> processedAttacks)
        {
            var deadCards = new List<CardDiedEvent>();
            foreach (var attack in processedAttacks)
            {
                var defendingTableIndex = attack.ToIndex;
                var defendingCard = attack.Defender.Table[defendingTableIndex];
                if (defendingCard == null || !defendingCard.IsDead)
                    continue;
                
                // Several attacks can hit the same card in one frame; only the first one kills and
                // reports it, and only that attack gets a rampage check.
                if (deadCards.Contains(x => x.Card == defendingCard))
                    continue;
                
                attack.Defender.KillCard(defendingTableIndex);
                battlePresenter.KillCard(attack.Defender, defendingTableIndex);

                deadCards.Add(new CardDiedEvent(attack.Defender, defendingCard, defendingTableIndex));

                TriggerRampageIfPossible(attack);
            }
            return deadCards;
        }

        protected void PlayerDied(BattlePlayer playerThatDied)
        {
            // The side that died loses.
            _result.Result = playerThatDied.IsPlayer ? BattleResult.ResultType.OpponentWon : BattleResult.ResultType.PlayerWon;
            EndBattle();
        }

        protected void BattleTimedOut()
        {
            // Equal health goes to the Player: with 10 against 10 the Player wins.
            if (Player.CurrentHealth < Opponent.CurrentHealth)
                _result.Result = BattleResult.ResultType.OpponentWon;
            else
                _result.Result = BattleResult.ResultType.PlayerWon;
            _result.BattleTimedOut = true;

            EndBattle();
        }

        protected virtual void EndBattle()
        {
            // Update stops at its next frame because of this flag.
            _battleEnded = true;
            FireOnBattleDidEndEvent();
        }

        public void ApplyAndShowBattleResult()
        {
            // The subclass fills the result before applying it, and only then is it shown.
            FillBattleResult();
            ApplyBattleResults();
            battlePresenter.BattleEnded(_result);
        }

        protected virtual EndOfBattleSceneData CreateSceneData()
        {
            return new EndOfBattleSceneData();
        }

        protected virtual void FillSceneData(EndOfBattleSceneData sceneData)
        {
            sceneData.BattleResult = _result;
            // Set only when a concrete reward pack was created.
            sceneData.ImmediatelyOpenPack = _result.InstantiatedReward != null;
        }

        public void BattleEndAnimationEnded()
        {
            // Subclasses can provide their own scene data type and add fields to it before it is
            // shown.
            var sceneData = CreateSceneData();
            FillSceneData(sceneData);
            battlePresenter.ShowBattleResult(sceneData);
        }

        protected abstract void FillBattleResult();
        protected abstract void ApplyBattleResults();

        #endregion

        #region Premium Properties

        protected void ProcessActions()
        {
            // Revives, then drains, then ambushes, each for the Player before the opponent.
            ClaimRevives(Player);
            ClaimRevives(Opponent);
            ClaimDrains(Player);
            ClaimDrains(Opponent);
            ClaimAmbushes(Player);
            ClaimAmbushes(Opponent);
        }

        protected void ClaimRevives(BattlePlayer player)
        {
            for(var i = 0; i < player.Table.Length; i++)
            {
                var card = player.Table[i];
                if (card == null)
                    continue;

                if (card.ClaimRevive())
                {
                    // The health gained depends on the reviving card's level.
                    player.CurrentHealth += card.Properties.GetReviveAmountAtLevel(card.Level);
                    battlePresenter.ReceivePlayerHealth(player);
                    BattlePresenter.UpdateSpecialPowerMarkers(player.IsPlayer, i);
                }
            }
        }
        
        protected void ClaimDrains(BattlePlayer player)
        {
            var hasDrained = false;
            var targetPlayer = OpponentOf(player);
            // Computed once before the loop, so all drain cards of this side share the same floor.
            // With positive energy the floor is 0: energy 3 drained by 5 ends at 0. With energy
            // already below 0, the floor is that current value.
            var energyMin = Mathf.Min(0, targetPlayer.CurrentEnergy);

            for (var i = 0; i < player.Table.Length; i++)
            {
                var drainingCard = player.Table[i];
                if (drainingCard == null)
                    continue;

                if (drainingCard.ClaimDrain())
                {
                    // prevent energy total from draining drastically, but still be able to be drained a little even when below 0
                    targetPlayer.CurrentEnergy = Mathf.Max(energyMin, targetPlayer.CurrentEnergy - drainingCard.Properties.DrainAmount);
                    BattlePresenter.UpdateSpecialPowerMarkers(player.IsPlayer, i);
                    hasDrained = true;
                }
            }

            // The presenter is told only once, however many cards drained.
            if (hasDrained)
                BattlePresenter.RemovePlayerEnergy(targetPlayer);
        }

        protected void ClaimAmbushes(BattlePlayer player)
        {
            for(var i = 0; i < player.Table.Length; i++)
            {
                var card = player.Table[i];
                if (card == null)
                    continue;

                if (card.ClaimAmbush())
                {
                    // Only the markers are refreshed here; nothing else about the ambush is
                    // handled in this controller.
                    BattlePresenter.UpdateSpecialPowerMarkers(player.IsPlayer, i);
                }
            }
        }

        protected void CheckForHeals(BattlePlayer battlePlayer, int defendingTableIndex, BattleCard defendingCard)
        {
            float allHeals = 0;
            // Each Direction value is used as an offset from the damaged slot on the defender's
            // own table; offsets that fall outside the table are skipped.
            foreach (CardProperties.Direction direction in Enum.GetValues(typeof(CardProperties.Direction)))
            {
                var index = defendingTableIndex + (int)direction;
                if (index < 0 || index >= Constants.TableDeckSize)
                    continue;

                var other = battlePlayer.Table[index];
                if (other != null && other.ClaimHeal(index, defendingTableIndex))
                {
                    var health = other.HealAmount;
                    allHeals += health;

                    Debug.LogFormat("{0} healed {1} for {2} HP", index, defendingTableIndex, health);
                    defendingCard.CurrentHealth += health;
                    battlePresenter.GiveHeal(battlePlayer, index, defendingTableIndex);
                    battlePresenter.UpdateHealMarkers(battlePlayer == Player,
                        index);
                }
            }
            // The neighbours' heals are summed for a single presenter call, which is skipped when
            // nothing was healed.
            if(!Mathf.Approximately(allHeals, 0))
                battlePresenter.ReceiveHeal(battlePlayer, defendingTableIndex, allHeals);
        }

        #endregion

        #region Energy

        protected void IncreaseEnergy()
        {
            IncreaseEnergyOfPlayer(Player);
            IncreaseEnergyOfPlayer(Opponent);

            AiController.NotifyEnergyIncreased();
        }

        protected void IncreaseEnergyOfPlayer(BattlePlayer player)
        {
            // No cap is applied here. Example: gain 0.5 per second over a 0.02 second frame adds
            // 0.01, or 0.02 when energized.
            var deltaEnergy = player.EnergyGainPerSecond*DeltaTime;
            if (IsEnergized(player))
                deltaEnergy *= 2;

            player.CurrentEnergy += deltaEnergy;
        }

        protected bool IsEnergized(BattlePlayer player)
        {
            var isEnergized = false;
            // Called every frame and does not stop at the first hit, so every card able to claim
            // an energize claims it and updates its markers this frame.
            for (var i = 0; i < player.Table.Length; i++)
            {
                var card = player.Table[i];
                if (card == null)
                    continue;

                if (card.ClaimEnergize())
                {
                    battlePresenter.UpdateSpecialPowerMarkers(card.IsPlayerCard, i);
                    battlePresenter.EnergizePlayed();
                    isEnergized = true;
                    continue;
                }

                if (card.IsEnergizing())
                    isEnergized = true;
            }
            return isEnergized;
        }

        #endregion

        #region Card Draw

        protected void UpdateCardTimers()
        {
            // Only reached while unpaused; uses the scaled battle delta.
            foreach (var card in TableCards)
            {
                card.UpdateTime(DeltaTime);
            }
        }

        protected void ShowPlayerDrawsCard(int index, PlayerCard card)
        {
            // Passes the stack as an array to the presenter, then raises the draw event.
            battlePresenter.PlayerTakesCard(index, card, Player.Stack.ToArray());
            NotifyPlayerDrewCard(index, card);
        }

        protected void ShowPlayerMovesHandCard(int fromIndex, int toIndex, PlayerCard card)
        {
            battlePresenter.PlayerMovesHandCard(fromIndex, toIndex, card);
        }

        protected void NotifyPlayerDrewCard(int index, PlayerCard card)
        {
            FireOnPlayerDrewCardEvent(index);
        }

        protected void NotifyOpponentDrewCard(int index, PlayerCard card)
        {
            // Opponent draws are not shown through the presenter, only announced as an event.
            FireOnOpponentDrewCardEvent(index);
        }

        #endregion

        #region Attacks

        private void StartAttackIfPossible(int index, BattlePlayer player)
        {
            var attackingCard = player.Table[index];
            // A card attacks only after deployment has finished and its cooldown has run out.
            if (attackingCard == null || !attackingCard.IsDeploymentComplete || !attackingCard.IsAttackCooledDown)
                return;

            foreach(CardProperties.Direction direction in attackingCard.OriginalCard.AttackDirections) 
            {
                // Directions are mirrored for the opponent: direction +1 from slot 2 targets slot
                // 3 for the Player but slot 1 for the opponent. Every in-range direction queues
                // its own attack.
                var otherIndex = player==Player ?
                    index + (int)direction :
                    index - (int)direction;
                
                if (otherIndex < 0 || otherIndex >= Constants.TableDeckSize)
                    continue;

                AddAttack(player, attackingCard, index, otherIndex);
            }
        }

        private void TriggerRampageIfPossible(PendingAttack finishedAttack)
        {
            // Only hits aimed at a card qualify, and only when the damage exceeds the health the
            // card had at impact.
            var isValidAttack = finishedAttack.AttackingCard.HasRampageTrait && !finishedAttack.IsAttackingPlayer && finishedAttack.Damage > finishedAttack.CardHealthAtImpact;
            if (!isValidAttack)
                return;

            AddRampageAttack(finishedAttack);
        }

        private void AddAttack(BattlePlayer player, BattleCard attackingCard, int index, int targetIndex)
        {
            // The defending card is captured when the attack starts; an empty slot means the
            // attack targets the opposing player.
            var defendingCard = OpponentOf(player).Table[targetIndex];

            var attack = new PendingAttack
            {
                Attacker = player,
                Defender = OpponentOf(player),
                FromIndex = index,
                ToIndex = targetIndex,
                StartTime = CurrentTime,
                AttackingCard = attackingCard,
                DefendingCard = defendingCard,
                StunDefender = attackingCard.HasStunLeft,
                PoisonDefender = attackingCard.HasPoisonLeft,
                IsAttackingPlayer = (defendingCard == null)
            };
            _pendingAttacks.Add(attack);
            attackingCard.StartAttack();

            // Chooses the poison animation when the attacker still has poison left, otherwise the
            // normal one.
            if (attack.PoisonDefender)
                battlePresenter.DoPoisonDamage(player, index, targetIndex);
            else
                battlePresenter.DoDamage(player, index, targetIndex);
        }

        private void AddRampageAttack(PendingAttack attack)
        {
            // The overflow always targets the defending player directly, starting at the current
            // time.
            var rampageAttack = new RampageAttack
            {
                Attacker = attack.Attacker,
                Defender = attack.Defender,
                FromIndex = attack.FromIndex,
                ToIndex = attack.ToIndex,
                StartTime = CurrentTime,
                AttackingCard = attack.AttackingCard,
                CardHealthAtImpact = attack.CardHealthAtImpact,
                IsAttackingPlayer = true
            };
            _pendingAttacks.Add(rampageAttack);
            battlePresenter.ShowRampageAttack(rampageAttack.Defender, rampageAttack.ToIndex);
        }

        private void AddRecurringAttack(PendingAttack attack, DamageOverTime damageOverTime)
        {
            // A null effect queues nothing.
            if (damageOverTime == null)
                return;
            
            // Keeps the original StartTime rather than the current time. Stun and poison are
            // switched off so each tick does not apply them again.
            var recurringAttack = new RecurringAttack
            {
                Attacker = attack.Attacker,
                AttackingCard = attack.AttackingCard,
                DefendingCard = attack.DefendingCard,
                Defender = attack.Defender,
                FromIndex = attack.FromIndex,
                IsAttackingPlayer = attack.IsAttackingPlayer,
                StartTime = attack.StartTime,
                ToIndex = attack.ToIndex,
                DamageOverTime = damageOverTime,
                StunDefender = false,
                PoisonDefender = false
            };
            _pendingAttacks.Add(recurringAttack);
        }

        #endregion

        #region Events

        private void SetPaused(bool paused)
        {
            // Setting the same state again does nothing, so the pause event fires only on real
            // changes.
            if (_paused == paused)
                return;
            _paused = paused;

            EventTools.Fire(OnBattlePausedEvent, _paused);
        }

        /// <summary>
        /// C# only lets the declaring class raise its events, so these protected wrappers are how
        /// subclasses fire them.
        /// </summary>
        protected void FireOnBattleWillStartEvent()
        {
            EventTools.Fire(OnBattleWillStartEvent);
        }

        protected void FireOnBattleDidStartEvent()
        {
            EventTools.Fire(OnBattleDidStartEvent);
        }

        protected void FireOnBattleDidEndEvent()
        {
            EventTools.Fire(OnBattleDidEndEvent);
        }

        protected void FireOnPlayerDrewCardEvent(int handIndex)
        {
            EventTools.Fire(OnPlayerDrewCardEvent, handIndex);
        }

        protected void FireOnPlayerCardPlayedEvent(int tableIndex)
        {
            EventTools.Fire(OnPlayerCardPlayedEvent, tableIndex);
        }

        protected void FireOnOpponentDrewCardEvent(int handIndex)
        {
            EventTools.Fire(OnOpponentDrewCardEvent, handIndex);
        }

        protected void FireOnOpponentCardPlayedEvent(int tableIndex)
        {
            EventTools.Fire(OnOpponentCardPlayedEvent, tableIndex);
        }

        protected void FireOnAttacksProcessedEvent(List<PendingAttack> processedAttacks)
        {
            EventTools.Fire(OnAttacksProcessedEvent, processedAttacks);
        }

        protected void FireOnCardsDiedEvent(List<CardDiedEvent> cardsThatDied)
        {
            EventTools.Fire(OnCardsDiedEvent, cardsThatDied);
        }
        #endregion
    }
}
