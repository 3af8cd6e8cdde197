using UnityEngine;

namespace MELROREN.Effects {
    /// <summary>
    /// Spawns effect prefabs on this object. A missing prefab plays nothing, so callers may pass
    /// whatever their prefab lookup returned.
    /// </summary>
    public class FxPlayer : MonoBehaviour {
        /// <summary>
        /// A one-off effect that removes itself. Detached effects are spawned at this position but
        /// not parented, so they outlive this object (e.g. a death effect of a card that goes away).
        /// </summary>
        protected GameObject Play(GameObject prefab, bool detached = false) {
            if (prefab == null) {
                return null;
            }

            return detached
                ? Instantiate(prefab, transform.position, transform.rotation)
                : Instantiate(prefab, transform);
        }

        /// <summary>
        /// An effect that runs for durationInSeconds and is then destroyed; null for a missing
        /// prefab.
        /// </summary>
        protected GameObject PlayForDuration(GameObject prefab, float durationInSeconds) {
            var instance = Play(prefab);
            if (instance != null) {
                Destroy(instance, durationInSeconds);
            }
            return instance;
        }

        /// <summary>
        /// Ends an effect before its time.
        /// </summary>
        protected void DestroyFxInstance(GameObject instance) {
            if (instance != null) {
                Destroy(instance);
            }
        }
    }
}
