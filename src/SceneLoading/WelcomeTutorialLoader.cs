using System.Collections;
using UI.Calrofen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace MELROREN.SceneLoading
{
    /// <summary>
    /// This subclass is created because we don't use a fade transition,
    /// as we are using a fullscreen welcome, so we don't want to use a fade to black.
    /// The subclass overrides the fade method, and it has to respect the interface.
    /// So we pass a default scene as parameter to it.
    /// </summary>
    public class WelcomeTutorialLoader : LoaderWithEventSystem
    {
        /// <summary>
        /// Loading-screen scene passed to every load made through this loader.
        /// </summary>
        const string SCENE_LOADING = "CalrofenWelcomeLoadingScreen";
        /// <summary>
        /// A load through this loader lasts at least 4 seconds, giving the welcome screen time to
        /// show.
        /// </summary>
        private const float MinimumWaitTime = 4f;

        [SerializeField]
        private WelcomeScreenPresenter presenter;

        public static void LoadScene(string scene, ISceneData data)
        {
            LoadSceneWithScene(scene, data, SCENE_LOADING);
        }

        protected override float MinWaitTime
        {
            get { return MinimumWaitTime; }
        }

        protected override IEnumerator Fade(bool fadeIn)
        {
            if (fadeIn)
            {
                yield return presenter.FadeInFromBlack();
            }
            else
            {
                yield return presenter.FadeOutToBlack();
            }
        }

        protected override void OnProgressChanged(float progress)
        {
            // Raw progress is normalized before the presenter shows it.
            presenter.SetLoadProgress(NormalizeSceneLoadingProgress(progress));
        }

        protected override void OnLoadStarted()
        {
            base.OnLoadStarted();
            presenter.FadeInBackground();
        }
    }
}
