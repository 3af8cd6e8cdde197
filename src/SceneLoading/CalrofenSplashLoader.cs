/*
 * Loading screen that fades through a welcome presenter, shows normalized progress and holds the
 * new scene for at least four seconds. Once that time has passed, it either allows activation at
 * once or shows a yes/no update alert and waits for an answer. The alert appears only when an
 * update is reported and the target data is not LockedGameSceneData. Either answer lets the load
 * continue, and yes also opens the app store page.
 */
using IXBERO.AlertSystem;
using IXBERO.AlertSystem.Animation;
using IXBERO.Localization;
using System.Collections;
using MELROREN.Controller;
using UI.Calrofen;
using UnityEngine;

namespace MELROREN.SceneLoading
{
    public class CalrofenSplashLoader : LoaderWithEventSystem
    {
        private const string SCENE_LOADING = "CalrofenSplashLoadingScreen";

        private const float MinimumWaitTime = 4.0f;

        [SerializeField]
        private WelcomeScreenPresenter presenter;

        private bool _canContinue;

        protected override float MinWaitTime => MinimumWaitTime;

        /// <summary>
        /// Activation needs both the base minimum wait and _canContinue, which is set only in
        /// OnWaitTimePassed or the alert callbacks.
        /// </summary>
        protected override bool AllowSceneActivation => base.AllowSceneActivation && _canContinue;

        public static void LoadScene(string scene, ISceneData data)
        {
            LoadSceneWithScene(scene, data, SCENE_LOADING);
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

        protected override void OnLoadStarted()
        {
            base.OnLoadStarted();
            presenter.FadeInBackground();
        }

        protected override void OnWaitTimePassed()
        {
            base.OnWaitTimePassed();

            if (_dataToPass is LockedGameSceneData || !RootController.Instance.VersionUpdateController.UpdateAvailable)
            {
                _canContinue = true;
            }
            else
            {
                AlertController.Instance.Show<GenericAlert>(alert =>
                {
                    alert.LookLikeYesNoAlert(Localization.Key("update_new_version_available"),
                        () =>
                        {
                            Application.OpenURL(Constants.AppStoreURL);
                            _canContinue = true;
                        },
                        () =>
                        {
                            _canContinue = true;
                        });
                });
            }
        }

        protected override void OnProgressChanged(float progress)
        {
            // Raw progress is divided by 0.9, where a held load stops, so the presenter shows full
            // progress at that point.
            presenter.SetLoadProgress(NormalizeSceneLoadingProgress(progress));
        }
    }
}
