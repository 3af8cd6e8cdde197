/*
 * Default loading screen: fades its canvas group in and out linearly over 0.7 seconds and shows
 * progress on a progress bar.
 */
using System.Collections;
using MELROREN.UI;
using UnityEngine;

namespace MELROREN.SceneLoading
{
    public class RegularLoader : Loader
    {
        private const string SCENE_LOADING = "LoadingScreen";

        [SerializeField]
        private CanvasGroup uiGroup;

        [SerializeField]
        private ProgressBar progressbar;

        public static void LoadScene(string scene, ISceneData data = null)
        {
            LoadSceneWithScene(scene, data, SCENE_LOADING);
        }

        protected override IEnumerator Fade(bool fadeIn)
        {
            // For example, 0.35 seconds into a fade-out the alpha is 0.5; the clamp makes the last
            // frame land exactly on 1 or 0.
            float fadeDurationInSec = 0.7f;

            float time = 0.0f;
            while (time < fadeDurationInSec)
            {
                time += Time.deltaTime;

                float progress = time / fadeDurationInSec;
                progress = Mathf.Clamp01(progress);
                if (!fadeIn)
                {
                    progress = 1.0f - progress;
                }

                uiGroup.alpha = progress;
                yield return null;
            }
        }

        protected override void OnProgressChanged(float progress)
        {
            // Receives unload-sweep progress first and then load progress from the base routine.
            progressbar.Progress = progress;
        }
    }
}
