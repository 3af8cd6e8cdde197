using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Calrofen
{
    /// <summary>
    /// The welcome loading screen: a black cover that fades away when the screen comes in and back
    /// when it goes, a background that fades in once loading starts, and a filled image showing the
    /// load progress. Fades run in scaled game time.
    /// </summary>
    public class WelcomeScreenPresenter : MonoBehaviour
    {
        [SerializeField]
        private CanvasGroup blackCover;

        [SerializeField]
        private CanvasGroup background;

        [SerializeField]
        private Image progressFill;

        [SerializeField]
        private float fadeDuration = 0.5f;

        [SerializeField]
        private float backgroundFadeDuration = 1.0f;

        /// <summary>
        /// The screen starts black, with the background hidden and no progress.
        /// </summary>
        private void Awake()
        {
            blackCover.alpha = 1.0f;
            background.alpha = 0.0f;
            progressFill.fillAmount = 0.0f;
        }

        public IEnumerator FadeInFromBlack()
        {
            yield return Fade(blackCover, 1.0f, 0.0f, fadeDuration);
        }

        public IEnumerator FadeOutToBlack()
        {
            yield return Fade(blackCover, 0.0f, 1.0f, fadeDuration);
        }

        /// <summary>
        /// Starts the fade and returns at once; it goes on while loading runs.
        /// </summary>
        public void FadeInBackground()
        {
            StartCoroutine(Fade(background, background.alpha, 1.0f, backgroundFadeDuration));
        }

        /// <param name="progress">From 0 to 1; values outside are clamped.</param>
        public void SetLoadProgress(float progress)
        {
            progressFill.fillAmount = Mathf.Clamp01(progress);
        }

        private static IEnumerator Fade(CanvasGroup group, float from, float to, float duration)
        {
            float time = 0.0f;
            group.alpha = from;
            while (time < duration)
            {
                yield return null;
                time += Time.deltaTime;
                group.alpha = Mathf.Lerp(from, to, time / duration);
            }
            group.alpha = to;
        }
    }
}
