/*
 * Holds designer-assigned effect prefabs and looks them up at runtime. It has one death effect,
 * three trait-keyed tables (impact, continuous, recurring) and one direction-keyed heal table.
 * Each getter searches its table for an entry whose key matches, then returns that entry's prefab,
 * or null when no entry is found, so callers must handle a missing effect.
 */
using UnityEngine;
using MELROREN.ExtensionMethods;
using MELROREN.Properties;

namespace MELROREN
{
    [CreateAssetMenu(menuName = "ScriptableObjects/BattleVFXPrefabs")]
    public class BattleVFXPrefabs : ScriptableObject
    {
        /// <summary>
        /// Pairs a trait with a prefab. The same type serves all three trait tables, so the table
        /// an entry sits in decides which kind of effect it is.
        /// </summary>
        [System.Serializable]
        public class TraitEffect
        {
            public CardProperties.Trait effectForTrait;
            public GameObject effectPrefab;
        }

        [System.Serializable]
        public class HealEffect
        {
            public CardProperties.Direction direction;
            public GameObject effectPrefab;
        }

        public GameObject deathEffectPrefab;
        
        [SerializeField]
        private TraitEffect[] impactEffects;
        [SerializeField]
        private TraitEffect[] continuousEffects;
        [SerializeField]
        private TraitEffect[] recurringEffects;
        [SerializeField]
        private HealEffect[] healEffects;

        public GameObject GetImpactEffect(CardProperties.Trait trait)
        {
            var effect = impactEffects.Find(x => x.effectForTrait == trait);
            return effect == null ? null : effect.effectPrefab;            
        }

        public GameObject GetContinuousEffect(CardProperties.Trait trait)
        {
            var effect = continuousEffects.Find(x => x.effectForTrait == trait);
            return effect == null ? null : effect.effectPrefab;
        }

        public GameObject GetRecurringEffect(CardProperties.Trait trait)
        {
            var effect = recurringEffects.Find(x => x.effectForTrait == trait);
            return effect == null ? null : effect.effectPrefab;
        }

        /// <summary>
        /// Heal effects are keyed by direction rather than trait; a direction with no entry yields
        /// null.
        /// </summary>
        public GameObject GetHealEffect(CardProperties.Direction direction)
        {
            var effect = healEffects.Find(x => x.direction == direction);
            return effect == null ? null : effect.effectPrefab;
        }
    }
}
