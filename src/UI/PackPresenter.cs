/*
 * Animates the 3D card pack. SetPack puts the pack type's texture on the mesh, and OnClicked fires
 * the DrawCard trigger and can spawn a short-lived particle burst. Two coroutines wait for the
 * animator to finish entering or to play its exit. SkipEnterAnimation reuses the click trigger
 * without particles.
 */
using System.Collections;
using MELROREN.CardPacks;
using MELROREN.ExtensionMethods;
using UnityEngine;

namespace MELROREN.UI
{
    public class PackPresenter : MonoBehaviour
    {
        #region Consts
        private const float _clickParticleFxDestroyDelay = 1f;
        #endregion

        #region Class variables
        [SerializeField]
        private Renderer meshRenderer;
        [SerializeField]
        private Animator animator;
        [SerializeField]
        private GameObject clickParticleFx;
        [SerializeField]
        private Transform clickParticleFxParent;
        [Space(8)]
        [SerializeField]
        private CardPackImages cardPackImages;

        private static readonly int ClickTriggerHash = Animator.StringToHash("DrawCard");
        private static readonly int ExitTriggerHash = Animator.StringToHash("Exit");
        private static readonly int DelayStateShortNameHash = Animator.StringToHash("CardPackDelay");
        private static readonly int EnterStateShortNameHash = Animator.StringToHash("enter");
        private static readonly int ExitStateShortNameHash = Animator.StringToHash("exit");
        #endregion

        #region Class functions
        public void SetPack(CardPack pack)
        {
            // Reading Renderer.material gives this renderer its own material instance, so the
            // texture change affects only this pack.
            meshRenderer.material.mainTexture = cardPackImages.GetTexture(pack.Properties.PackType);
        }

        public void OnClicked(bool showVfx = true)
        {
            animator.SetTrigger(ClickTriggerHash);
            if (showVfx)
            {
                // Each click spawns its own instance, which is parented without keeping world
                // position, centred, reset to unit scale and destroyed after 1 second.
                GameObject particles = Instantiate(clickParticleFx);
                particles.transform.SetParent(clickParticleFxParent, false);
                particles.transform.localPosition = Vector3.zero;
                particles.transform.localScale = Vector3.one;
                Destroy(particles, _clickParticleFxDestroyDelay);
            }
        }

        public void SkipEnterAnimation()
        {
            OnClicked(showVfx: false);
        }

        public IEnumerator CoEnter()
        {
            AnimatorStateInfo currentState = animator.GetCurrentAnimatorStateInfo(0);

            // && binds tighter than ||, so the loop waits while the short name hash is zero, while
            // in the delay state, or while in the enter state at normalized time up to 1. Any
            // other state ends the wait, and so does the enter state past 1; for example, enter at
            // 1.02 stops it.
            while (currentState.shortNameHash == 0 ||
                   currentState.shortNameHash == DelayStateShortNameHash ||
                   currentState.shortNameHash == EnterStateShortNameHash
                   && currentState.normalizedTime <= 1f)
            {
                yield return null;
                currentState = animator.GetCurrentAnimatorStateInfo(0);
            }
        }

        public IEnumerator CoLeave()
        {
            // An inactive object cannot run its animator, so the exit animation is skipped and the
            // object is only deactivated.
            if (gameObject.activeInHierarchy)
            {
                animator.SetTrigger(ExitTriggerHash);

                while (!animator.IsInState(ExitStateShortNameHash, normalizedTimeThreshold: 1f))
                {
                    yield return null;
                }
            }

            gameObject.SetActive(false);
        }
        #endregion
    }
}
