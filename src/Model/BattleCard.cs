using System.Collections.Generic;
using MELROREN.Controller;
using MELROREN.Properties;

namespace MELROREN.Model
{
    /// <summary>
    /// One card on the battle table: the played PlayerCard with its health, deployment and attack
    /// timers, stun, and the one-shot charges of its traits at the card's level.
    /// </summary>
    public class BattleCard
    {
        private bool _hasShieldLeft;
        private bool _hasStrikeBackLeft;
        private bool _hasReviveLeft;
        private bool _hasDrainLeft;
        private bool _hasAmbushLeft;
        private bool _hasEnergizeLeft;
        private bool _hasStunLeft;
        private bool _hasPoisonLeft;
        private readonly List<CardProperties.Direction> _healDirectionsLeft;
        private float _currentHealth;
        private float _stunSecondsLeft;
        private float _secondsSinceEnergizeClaimed = float.NaN;

        /// <summary>
        /// Stats are read once at the card's level, and each trait the card has at that level
        /// starts with one charge.
        /// </summary>
        public BattleCard(PlayerCard originalCard, bool isPlayerCard)
        {
            OriginalCard = originalCard;
            IsPlayerCard = isPlayerCard;
            Properties = originalCard.Properties;
            Level = originalCard.Level;

            MaxHealth = originalCard.Health;
            _currentHealth = MaxHealth;
            Attack = originalCard.Attack;
            DeploymentDurationInSeconds = originalCard.DeploymentDurationInSeconds;
            AttackCooldownDurationInSeconds = originalCard.AttackCooldownDurationInSeconds;
            AttackDurationInSeconds = originalCard.AttackDurationInSeconds;
            // A deployed card attacks at once; the cooldown only runs after its first attack.
            SecondsSinceLastAttack = AttackCooldownDurationInSeconds;

            _hasShieldLeft = originalCard.HasTrait(CardProperties.Trait.Shield);
            _hasStrikeBackLeft = originalCard.HasTrait(CardProperties.Trait.StrikeBack);
            _hasReviveLeft = originalCard.HasTrait(CardProperties.Trait.Revive);
            _hasDrainLeft = originalCard.HasTrait(CardProperties.Trait.Drain);
            _hasAmbushLeft = originalCard.HasTrait(CardProperties.Trait.Ambush);
            _hasEnergizeLeft = originalCard.HasTrait(CardProperties.Trait.Energize);
            _hasStunLeft = originalCard.HasTrait(CardProperties.Trait.Stun);
            _hasPoisonLeft = originalCard.HasTrait(CardProperties.Trait.Poison);
            _healDirectionsLeft = new List<CardProperties.Direction>(originalCard.HealDirections);
        }

        public PlayerCard OriginalCard { get; private set; }

        public CardProperties Properties { get; private set; }

        public int Level { get; private set; }

        public bool IsPlayerCard { get; private set; }

        public float MaxHealth { get; private set; }

        /// <summary>
        /// Heals stop at MaxHealth; damage may take it below 0.
        /// </summary>
        public float CurrentHealth
        {
            get { return _currentHealth; }
            set { _currentHealth = value > MaxHealth ? MaxHealth : value; }
        }

        public bool IsDead { get { return CurrentHealth <= 0; } }

        public int Attack { get; private set; }

        public float AttackDurationInSeconds { get; private set; }

        public float DeploymentDurationInSeconds { get; private set; }

        public float SecondsSinceDeployment { get; private set; }

        public bool IsDeploymentComplete { get { return SecondsSinceDeployment >= DeploymentDurationInSeconds; } }

        public float AttackCooldownDurationInSeconds { get; private set; }

        public float SecondsSinceLastAttack { get; private set; }

        public bool IsAttackCooledDown { get { return SecondsSinceLastAttack >= AttackCooldownDurationInSeconds; } }

        public bool HasShieldLeft { get { return _hasShieldLeft; } }

        public bool HasStunLeft { get { return _hasStunLeft; } }

        public bool HasPoisonLeft { get { return _hasPoisonLeft; } }

        public bool HasRampageTrait { get { return OriginalCard.HasTrait(CardProperties.Trait.Rampage); } }

        public float StunDuration { get { return Properties.StunDurationInSeconds; } }

        public float HealAmount { get { return Properties.GetHealAmountAtLevel(Level); } }

        /// <summary>
        /// A fresh poison effect at the card's level on every read, so each poisoned target ticks
        /// on its own clock.
        /// </summary>
        public DamageOverTime PoisonInfliction
        {
            get
            {
                return new DamageOverTime(CardProperties.Trait.Poison, Properties.GetPoisonDamageAtLevel(Level),
                    Properties.PoisonTicks, Properties.PoisonTickDurationInSeconds);
            }
        }

        /// <summary>
        /// Advances the card's clocks by one battle step. A stunned card's deployment and attack
        /// timers stand still until the stun has run out; the rest of the step then counts.
        /// </summary>
        public void UpdateTime(float deltaTime)
        {
            if (!float.IsNaN(_secondsSinceEnergizeClaimed))
            {
                _secondsSinceEnergizeClaimed += deltaTime;
            }

            if (_stunSecondsLeft > 0)
            {
                var stunned = deltaTime < _stunSecondsLeft ? deltaTime : _stunSecondsLeft;
                _stunSecondsLeft -= stunned;
                deltaTime -= stunned;
            }

            if (!IsDeploymentComplete)
            {
                SecondsSinceDeployment += deltaTime;
                return;
            }

            SecondsSinceLastAttack += deltaTime;
        }

        public void StartAttack()
        {
            SecondsSinceLastAttack = 0;
        }

        /// <summary>
        /// A longer stun replaces a shorter one still running; stuns do not add up.
        /// </summary>
        public void InflictStun(float durationInSeconds)
        {
            if (durationInSeconds > _stunSecondsLeft)
            {
                _stunSecondsLeft = durationInSeconds;
            }
        }

        /// <summary>
        /// Directions are mirrored for an opponent card, as its attacks are. True when any target
        /// of the card from this slot lies on the table (slots 0 to 2).
        /// </summary>
        public bool CanAttackFromPosition(bool isPlayer, int tableIndex)
        {
            foreach (var direction in OriginalCard.AttackDirections)
            {
                var target = isPlayer ? tableIndex + (int)direction : tableIndex - (int)direction;
                if (target >= 0 && target < Constants.TableDeckSize)
                {
                    return true;
                }
            }

            return false;
        }

        public bool ClaimShield()
        {
            return Claim(ref _hasShieldLeft);
        }

        public bool ClaimStrikeBack()
        {
            return Claim(ref _hasStrikeBackLeft);
        }

        public bool ClaimStun()
        {
            return Claim(ref _hasStunLeft);
        }

        public bool ClaimPoison()
        {
            return Claim(ref _hasPoisonLeft);
        }

        /// <summary>
        /// Revive, drain, ambush and energize act once, as soon as the card is deployed.
        /// </summary>
        public bool ClaimRevive()
        {
            return IsDeploymentComplete && Claim(ref _hasReviveLeft);
        }

        public bool ClaimDrain()
        {
            return IsDeploymentComplete && Claim(ref _hasDrainLeft);
        }

        public bool ClaimAmbush()
        {
            return IsDeploymentComplete && Claim(ref _hasAmbushLeft);
        }

        /// <summary>
        /// Starts the energize window that IsEnergizing reports.
        /// </summary>
        public bool ClaimEnergize()
        {
            if (!IsDeploymentComplete || !Claim(ref _hasEnergizeLeft))
            {
                return false;
            }

            _secondsSinceEnergizeClaimed = 0;
            return true;
        }

        public bool IsEnergizing()
        {
            return !float.IsNaN(_secondsSinceEnergizeClaimed) &&
                _secondsSinceEnergizeClaimed < Properties.EnergizeDurationInSeconds;
        }

        /// <summary>
        /// Each heal direction heals once. Directions are the card's own, so they are mirrored for
        /// an opponent card: its Left is the next slot up, as on the player's side its Right is. A
        /// dead card heals nobody.
        /// </summary>
        public bool ClaimHeal(int healerIndex, int targetIndex)
        {
            if (IsDead)
            {
                return false;
            }

            var direction = (CardProperties.Direction)(IsPlayerCard ? targetIndex - healerIndex : healerIndex - targetIndex);
            return _healDirectionsLeft.Remove(direction);
        }

        /// <summary>
        /// Takes the traits whose charges are spent out of the list, for the trait icons. Heal
        /// goes once every heal direction is spent.
        /// </summary>
        public void RemoveClaimedPower(List<CardProperties.Trait> traits)
        {
            RemoveIfSpent(traits, CardProperties.Trait.Shield, _hasShieldLeft);
            RemoveIfSpent(traits, CardProperties.Trait.StrikeBack, _hasStrikeBackLeft);
            RemoveIfSpent(traits, CardProperties.Trait.Revive, _hasReviveLeft);
            RemoveIfSpent(traits, CardProperties.Trait.Drain, _hasDrainLeft);
            RemoveIfSpent(traits, CardProperties.Trait.Ambush, _hasAmbushLeft);
            RemoveIfSpent(traits, CardProperties.Trait.Energize, _hasEnergizeLeft);
            RemoveIfSpent(traits, CardProperties.Trait.Stun, _hasStunLeft);
            RemoveIfSpent(traits, CardProperties.Trait.Poison, _hasPoisonLeft);
            RemoveIfSpent(traits, CardProperties.Trait.Heal, _healDirectionsLeft.Count > 0);
        }

        private static void RemoveIfSpent(List<CardProperties.Trait> traits, CardProperties.Trait trait, bool hasChargeLeft)
        {
            if (!hasChargeLeft)
            {
                traits.Remove(trait);
            }
        }

        private static bool Claim(ref bool hasChargeLeft)
        {
            var hadCharge = hasChargeLeft;
            hasChargeLeft = false;
            return hadCharge;
        }
    }
}
