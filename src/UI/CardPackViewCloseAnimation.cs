/*
 * Full-screen fade used when the card pack view closes. Reset deactivates the object and sets the
 * canvas group alpha to the curve's start value. CoFadeToBlack waits delay seconds, reactivates
 * the object and drives alpha along the curve.
 */
using System.Collections;
using UnityEngine;

namespace MELROREN.UI
{
    public class CardPackViewCloseAnimation : MonoBehaviour
    {
        [SerializeField]
        private GameObject uiRoot;
        [SerializeField]
        private GameObject threeDRoot;
        [SerializeField]
        private CanvasGroup canvasGroup;
        [SerializeField]
        private AnimationCurve curve;
        [SerializeField]
        private float duration;
        [SerializeField]
        private float delay;

        public void Reset()
        {
            gameObject.SetActive(false);
            canvasGroup.alpha = curve.Evaluate(0f);
        }

        public IEnumerator CoFadeToBlack()
        {
            yield return new WaitForSeconds(delay);
            gameObject.SetActive(true);

            
            float startTime = Time.time;
            float diff = 0f;
            // The curve is sampled from 0 to 1 over half of duration, so a duration of 2 seconds
            // finishes the fade after 1 second.
            float halfDuration = duration * 0.5f;
            while (diff < halfDuration)
            {
                canvasGroup.alpha = curve.Evaluate(diff / halfDuration);
                yield return null;
                // Frame times rarely land exactly on the end, so the loop can exit below 1; the
                // line after the loop sets the final value.
                diff = Time.time - startTime;
            }

            // complete the fade
            canvasGroup.alpha = curve.Evaluate(1f);
            
        }

    }
}
