/*
 * Chooses trait- and direction-specific effect prefabs from a BattleVFXPrefabs asset and plays
 * them through the inherited FxPlayer methods. Stun is the only continuous effect whose instance
 * is remembered, so StopStun can destroy it early.
 */
using MELROREN.Effects;
using UnityEngine;
using static MELROREN.Properties.CardProperties;

namespace MELROREN.Battle.Card
{
    /// <summary>
    /// Plays vfx that are specific to battle cards (e.g. Heal effects for all of a cards traits)
    /// </summary>
	public class BattleCardFx : FxPlayer
	{
		[SerializeField]
		BattleVFXPrefabs vfxPrefabs;

		GameObject _stunEffect;

		public void GiveHeal(Direction direction)
		{
			var prefab = vfxPrefabs.GetHealEffect(direction);

			// A missing heal prefab is logged and skipped rather than played.
			if (prefab == null)
			{
				Debug.LogWarningFormat("No heal effect prefab defined for direction {0}", direction);
				return;
			}
			
			Play(prefab);
		}

		public void ReceiveHeal()
		{
			ReceiveImpactEffect(Trait.Heal);
		}

		public void ReceiveStun(float duration)
		{
			var effect = ReceiveContinuousEffect(Trait.Stun, duration);

			// A null instance does not replace the stored one.
			if (effect != null)
			{
				_stunEffect = effect;
			}
		}

		public void StopStun()
		{
			if (_stunEffect == null)
			{
				return;
			}

			DestroyFxInstance(_stunEffect);
		}

		public void ReceivePoison(float duration)
		{
			ReceiveImpactEffect(Trait.Poison);
			// Poison shows a one-off impact and then a lasting effect for the given duration.
			ReceiveContinuousEffect(Trait.Poison, duration);
		}

        public void ReceiveRecurringEffect(Trait trait)
        {
            var prefab = vfxPrefabs.GetRecurringEffect(trait);
            // Traits without a recurring prefab show nothing.
            if (prefab == null)
            {
                return;
            }

            Play(prefab);
        }

        public void Kill()
		{
			Play(vfxPrefabs.deathEffectPrefab, true);
		}

		void ReceiveImpactEffect(Trait trait)
		{
			var prefab = vfxPrefabs.GetImpactEffect(trait);
			
			Play(prefab);
		}

		GameObject ReceiveContinuousEffect(Trait trait, float duration)
		{
			var prefab = vfxPrefabs.GetContinuousEffect(trait);
			
			return PlayForDuration(prefab, duration);
		}
	}
}
