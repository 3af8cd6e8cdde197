/*
 * Entry animation for the card pack view, built on UIAnimation. On enable it hides the UI and 3D
 * roots and fades the overlay in over Duration. When that fade completes, the roots are shown and,
 * after fadeOutDelay seconds, the overlay fades out again to reveal them.
 */
using IXBERO.AlertSystem.Animation;
using System.Collections;
using UnityEngine;
using MELROREN.Effects;

namespace MELROREN.UI
{
    public class CardPackViewOpenAnimation : UIAnimation
    {
        [SerializeField]
        private CanvasGroupFader overlayFader;
        [SerializeField]
        private GameObject uiRoot;
        [SerializeField]
        private GameObject threeDRoot;
        [SerializeField]
        private float fadeOutDelay;

        protected override void OnEnable()
        {
            base.OnEnable();
            uiRoot.SetActive(false);
            threeDRoot.SetActive(false);
            overlayFader.FadeIn(Duration);
            overlayFader.FadeInCompletedEvent += OnFadeInCompleted;
        }

        protected void OnDisable()
        {
            // The handler is removed on disable, so each enable leaves exactly one subscription.
            overlayFader.FadeInCompletedEvent -= OnFadeInCompleted;
        }

        private void OnFadeInCompleted(CanvasGroupFader fader)
        {
            StartCoroutine(CoFadeOutDelay());
        }

        private IEnumerator CoFadeOutDelay()
        {
            uiRoot.SetActive(true);
            threeDRoot.SetActive(true);
            yield return new WaitForSeconds(fadeOutDelay);
            overlayFader.FadeOut(-1f);
        }
    }
}
