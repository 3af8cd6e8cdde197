/*
 * Describes one attack in progress between two battle players: when it ends and how much damage it
 * deals. The base attack ends once the attacking card's attack duration has elapsed since
 * StartTime and deals that card's Attack. RampageAttack deals the attack minus the health recorded
 * at impact. RecurringAttack hands both decisions to a DamageOverTime, which counts down ticks.
 */
using MELROREN.Model;
using MELROREN.Properties;

namespace MELROREN.Controller
{
    public class PendingAttack
    {
        public BattlePlayer Attacker { get; set; }
        public BattlePlayer Defender { get; set; }
        public int FromIndex { get; set; }
        public int ToIndex { get; set; }
        public float StartTime { get; set; }
        public BattleCard AttackingCard { get; set; }
        public BattleCard DefendingCard { get; set; }
        public float CardHealthAtImpact { get; set; }
        public bool IsAttackingPlayer { get; set; }
        public bool StunDefender { get; set; }
        public bool PoisonDefender { get; set; }

        public DamageOverTime DamageOverTime { get; set; }

        public virtual bool IsFinished(float currentTime)
        {
            return currentTime - StartTime >= AttackingCard.AttackDurationInSeconds;
        }

        public virtual float Damage
        {
            get { return AttackingCard.Attack; }
        }
    }

    public class RampageAttack : PendingAttack
    {
        public override float Damage
        {
            // For example, an Attack of 10 against 4 health at impact deals 6. If the health is
            // greater than the attack, the result is negative.
            get { return base.Damage - CardHealthAtImpact; }
        }
    }

    public class RecurringAttack : PendingAttack
    {
        public override bool IsFinished(float currentTime)
        {
            return DamageOverTime.IsFinished(currentTime - StartTime);
        }
        public override float Damage
        {
            get { return DamageOverTime.DamagePerTick; }
        }
    }

    public class DamageOverTime
    {
        public DamageOverTime(CardProperties.Trait trait, int damage, int ticks, float tickDuration)
        {
            // One tick fewer than ticks is held as the count left, so with ticks 3 the countdown
            // starts at 2. _duration and Duration both equal ticks times tickDuration.
            _ticksLeft = ticks - 1;
            _tickDuration = tickDuration;
            _duration = ticks * _tickDuration;
            Trait = trait;
            DamagePerTick = damage;
            Duration = ticks * _tickDuration;
        }

        public CardProperties.Trait Trait { get; private set; }
        public int DamagePerTick { get; private set; }
        public float Duration { get; private set; }

        public bool TargetSpecific()
        {
            return true;
        }

        /// <summary>
        /// Returns true, and uses up one tick, only when IsFinished holds and ticks remain. Once
        /// the count reaches 0, every call returns false.
        /// </summary>
        public bool DealDamage(float timePassed)
        {
            bool result = IsFinished(timePassed) && _ticksLeft > 0;
            if (result)
            {
                _ticksLeft--;
            }
            return result;
        }

        /// <summary>
        /// With ticks 3 and tickDuration 1, the duration is 3 and ticks left is 2. This turns true
        /// once more than 1 second has passed. After DealDamage drops the count to 1, it needs more
        /// than 2 seconds, and at 0 more than 3.
        /// </summary>
        public bool IsFinished(float timePassed)
        {
            return _duration - timePassed < _ticksLeft * _tickDuration;
        }

        private readonly float _duration;
        private int _ticksLeft;
        private readonly float _tickDuration;
    }
}
