/*
 * Plays a card animation by key and reports completion through a single handler. StartAnimation
 * finds the first entry with that key and either finishes at once, sets an animator trigger,
 * spawns one of the entry's prefabs, or both; unknown keys finish at once. _waitingForAnim and
 * _waitingForObject track which parts are still running; OnAnimationEndedTrigger and
 * OnAnimationObjectEnded each clear their own flag and call the handler only if the other part is
 * not pending, then drop it so it runs once.
 */
using MELROREN.Battle.Card;
using MELROREN.Effects;
using MELROREN.ExtensionMethods;
using MELROREN.Model;
using MELROREN.Properties;
using MELROREN.Utilities;
using UnityEngine;

namespace MELROREN
{
    [RequireComponent(typeof(Animator))]
    public class BattleCardAnimationHandler : MonoBehaviour
    {
        [System.Serializable]
        public class AnimationTypeEntry
        {
            public enum AnimationType
            {
                SetTrigger,
                SpawnObject,
                SetTriggerAndSpawnObject,
                InstantlyFinished
            }

            /// <summary>
            /// Matched with Equals against the key passed to StartAnimation and also used as the
            /// animator trigger name.
            /// </summary>
            public string animationKey = string.Empty;
            public AnimationType animationType;
            public GameObject[] possibleObjects;
        }

        private bool _verboseInEditor;

        [SerializeField]
        private AnimationTypeEntry[] animations;

        public delegate void AnimationCompletedHandler();

        private bool _waitingForAnim = false;
        private bool _waitingForObject = false;
        private Animator _animator;
        private AnimationCompletedHandler _animationCompletionHandler;

        public void StartAnimation(string animationKey, AnimationCompletedHandler animationCompletedHandler)
        {
            if (_verboseInEditor)
            {
                Debug.Log("(" + Time.time + ") Started presenting animation '" + animationKey + "'.");
            }

            if (_animator == null)
            {
                _animator = GetComponent<Animator>();
            }

            // Replaces any handler still pending from an earlier call.
            _animationCompletionHandler = animationCompletedHandler;
            foreach (var entry in animations)
            {
                if (entry.animationKey.Equals(animationKey))
                {
                    if (entry.animationType == AnimationTypeEntry.AnimationType.InstantlyFinished)
                    {
                        if (_animationCompletionHandler != null)
                        {
                            _animationCompletionHandler.Invoke();
                            _animationCompletionHandler = null;
                        }
                    }
                    else if (entry.animationType == AnimationTypeEntry.AnimationType.SetTrigger)
                    {
                        _animator.SetTrigger(entry.animationKey);

                        _waitingForAnim = true;
                    }
                    else if (entry.animationType == AnimationTypeEntry.AnimationType.SpawnObject ||
                        entry.animationType == AnimationTypeEntry.AnimationType.SetTriggerAndSpawnObject)
                    {
                        if (entry.animationType == AnimationTypeEntry.AnimationType.SetTriggerAndSpawnObject)
                        {
                            _animator.SetTrigger(entry.animationKey);
                            _waitingForAnim = true;
                        }

                        if (entry.possibleObjects != null)
                        {
                            // Random.Range with int bounds excludes the upper one, so e.g. three
                            // prefabs give index 0, 1 or 2.
                            var spawnedObject = Instantiate(entry.possibleObjects[Random.Range(0, entry.possibleObjects.Length)]);

                            spawnedObject.transform.SetParent(transform);

                            // SetParent keeps the world position, so the local position and scale
                            // are reset to sit centered on this card at unit scale.
                            spawnedObject.transform.localPosition = Vector2.zero;
                            spawnedObject.transform.localScale = Vector2.one;

                            var animationController = spawnedObject.GetComponent<CardAnimationController>();

                            // Without the component nothing would report the end, so the handler
                            // runs at once, even if a trigger was also set.
                            if (animationController == null)
                            {
                                Debug.LogError("I was expecting to find a CardAnimationController component on this object, but I didn't.");

                                if (_animationCompletionHandler != null)
                                {
                                    _animationCompletionHandler.Invoke();
                                    _animationCompletionHandler = null;
                                    _waitingForObject = false;
                                }
                            }
                            else
                            {
                                // Subscribes only when someone awaits completion; the controller
                                // then calls OnAnimationObjectEnded.
                                if (_animationCompletionHandler != null)
                                {
                                    _waitingForObject = true;
                                    animationController.OnAnimationEndedEvent += OnAnimationObjectEnded;
                                }
                                else
                                {
                                    _waitingForObject = false;
                                }
                            }
                        }
                    }
                    // Only the first matching entry is used.
                    return;
                }
            }

            // No entry has this key, so the caller is completed straight away.
            if (_animationCompletionHandler != null)
            {
                _animationCompletionHandler.Invoke();
            }
            _animationCompletionHandler = null;
        }

        public void OnAnimationEndedTrigger()
        {
            // E.g. for SetTriggerAndSpawnObject both flags start true; if the animator ends first,
            // only its flag clears and the handler waits for the spawned object.
            if (_animationCompletionHandler != null && !_waitingForObject)
            {
                _animationCompletionHandler.Invoke();
                _animationCompletionHandler = null;
            }

            _waitingForAnim = false;
        }

        public void OnAnimationObjectEnded(CardAnimationController animController)
        {
            // Unsubscribes so the controller, which by default destroys itself after raising the
            // event, is not reached again.
            animController.OnAnimationEndedEvent -= OnAnimationObjectEnded;
            if (_animationCompletionHandler != null && !_waitingForAnim)
            {
                _animationCompletionHandler.Invoke();
                _animationCompletionHandler = null;
            }

            _waitingForObject = false;
        }
    }
}
