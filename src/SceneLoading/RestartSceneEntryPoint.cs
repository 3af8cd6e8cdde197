using System.Collections;
using System.Collections.Generic;
using MELROREN.Controller;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MELROREN.SceneLoading
{
    /// <summary>
    /// This is the entry point for the special RestartScene. 
    /// The purpose of this scene is to destroy all the singletons and
    /// restart the game, using an option stored in the New SceneData.
    /// </summary>
    public class RestartSceneEntryPoint : SceneEntryPoint
    {	
        private ISceneData _sceneData;
        private bool _isCleaned;
        private bool _isLoaded;

        public override void OnSceneLoaded(ISceneData data)
        {
            _sceneData = data;
            Loader.SceneLoadedEvent += OnLoadingFinished;
            StartCoroutine(CleanAndRestart());
        }
        
        IEnumerator CleanAndRestart()
        {
            var singletonObjects = new List<MonoBehaviour>(FindObjectsOfType<DontDestroyOnLoad>());
			// Analytics objects are destroyed as well as DontDestroyOnLoad objects.
			singletonObjects.AddRange(FindObjectsOfType<GoogleAnalyticsV4>());
			
            for (var i = 0; i < singletonObjects.Count; i++)
            {
                Destroy(singletonObjects[i].gameObject);
            }            
            // Waits one frame because Destroy takes effect at the end of the frame.
            yield return null;

            // Saving must happen before Delete, while RootController still holds the data.
            RootController.Instance.SaveAll(); //ok, lets be safe and manually save
            RootController.Delete();//Delete root controller
            _isCleaned = true;
            LoadSplashScreen();
        }

        private void OnLoadingFinished(string scenename)
        {
            Loader.SceneLoadedEvent -= OnLoadingFinished;
            _isLoaded = true;
            LoadSplashScreen();
        }

        private void LoadSplashScreen()
        {
            if (_isCleaned && _isLoaded)
            {
                // Subscribed before the splash scene loads so the new RootController's
                // initialization is not missed.
                RootController.RootControllerInitialized += OnRootControllerInitialized;

                RestorePlayerPrefs();
                SceneManager.LoadScene("SparklingSplashScreen");
            }
        }

        private void OnRootControllerInitialized()
        {
            RootController.RootControllerInitialized -= OnRootControllerInitialized;
            RestoreGamePreferences();
        }

        /// <summary>
        /// Use PlayerPrefs for preferences we need immediately.
        /// </summary>
        private void RestorePlayerPrefs()
        {
            // Other scene data types restore nothing.
            if (_sceneData is NewGameSceneData)
                ((NewGameSceneData)_sceneData).RestorePlayerPrefs();
        }

        /// <summary>
        /// Restore preferences will take a little bit of time because we have to get info from gamesparks,
        /// so we just restore right after loading the root controller, which will be in the background.
        /// </summary>
        private void RestoreGamePreferences()
        {
            if (_sceneData is NewGameSceneData)
                ((NewGameSceneData)_sceneData).RestoreGamePreferences();
        }
    }
}
