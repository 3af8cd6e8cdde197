/*
 * Base for loading screens. A static LoadSceneWithScene call records the target scene, its data
 * and the loading scene in static fields, takes a snapshot of the open scenes and adds the loading
 * scene. A Loader in that scene copies the data on Awake and runs DoLoadingRoutine from Start. The
 * routine fades in, unloads the snapshot scenes and loads the target with activation held until
 * the minimum wait and AllowSceneActivation permit it. It then passes the data to each
 * SceneEntryPoint on the target's root objects, fades out and unloads the loading scene;
 * subclasses shape the screen through Fade and the virtual hooks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MELROREN.SceneLoading
{
    public abstract class Loader : MonoBehaviour
    {
        public delegate void SceneLoadedEventHandler(string sceneName);
        public delegate void SceneUnloadedEventHandler(string sceneName);
        public delegate void UnloadingSceneEventHandler(string sceneName);
        public delegate void InitializingEntryPointsEventHandler(string sceneName);

        public static event InitializingEntryPointsEventHandler InitializingEntryPointsEvent;
        public static event SceneLoadedEventHandler SceneLoadedEvent;
        public static event UnloadingSceneEventHandler UnloadingSceneEvent;
        public static event SceneUnloadedEventHandler SceneUnloadedEvent;

        /// <summary>
        /// Set by LoadSceneWithScene and cleared only at the end of DoLoadingRoutine; any request
        /// in between is dropped with a warning.
        /// </summary>
        private static bool _isLoading;

        private static string _newScene;
        private static string _loadingScene;

        /// <summary>
        /// Static so that data recorded before the loading scene exists can reach the loader
        /// instance created inside it.
        /// </summary>
        protected static ISceneData _dataToPass;

        /// <summary>
        /// Scenes open when the request was made, captured before the loading scene is added so the
        /// loading scene is not unloaded with them.
        /// </summary>
        private static List<Scene> _oldScenes = new List<Scene>();

        protected bool _minWaitingTimePassed;

        private float _loadingStartTime;

        protected virtual bool AllowSceneActivation =>
            _minWaitingTimePassed;

        protected virtual float MinWaitTime => 0.0f;

        /// <summary>
        /// Measured in unscaled time from the start of DoLoadingRoutine, so it includes the fade-in
        /// and the unloading.
        /// </summary>
        protected float TimePassed => Time.unscaledTime - _loadingStartTime;

        protected ISceneData SceneData { get; private set; }

        protected virtual void Awake()
        {
            SceneData = _dataToPass;
        }

        protected virtual void Start()
        {
            StartSceneLoad(string.Empty, null);
        }

        /// <summary>
        /// An empty scene or null data falls back to the last recorded request, so a subclass can
        /// reuse the recorded loading scene while redirecting to a different target or data.
        /// </summary>
        protected void StartSceneLoad(string scene = "", ISceneData data = null)
        {
            string sceneToLoad = string.IsNullOrEmpty(scene) ? _newScene : scene;
            ISceneData dataToPass = data ?? _dataToPass;

            StartCoroutine(DoLoadingRoutine(sceneToLoad, dataToPass, _loadingScene));
        }

        private static void FireInitializingEntryPointsEvent(string sceneName)
        {
            if (InitializingEntryPointsEvent != null)
                InitializingEntryPointsEvent(sceneName);
        }

        private static void FireSceneLoadedEvent(string sceneName)
        {
            if (SceneLoadedEvent != null)
                SceneLoadedEvent(sceneName);
        }

        private static void FireUnloadingSceneEvent(string sceneName)
        {
            if (UnloadingSceneEvent != null)
                UnloadingSceneEvent(sceneName);
        }

        private static void FireSceneUnloadedEvent(string sceneName)
        {
            if (SceneUnloadedEvent != null)
                SceneUnloadedEvent(sceneName);
        }

        protected static void LoadSceneWithScene(string scene, ISceneData data, string loadingScene)
        {
            if (_isLoading)
            {
                Debug.LogWarningFormat("[Loader] I'm already loading {0}, so I won't try to load another one.", _newScene);
                return;
            }

            _isLoading = true;

            _newScene = scene;
            _dataToPass = data;
            _loadingScene = loadingScene;

            _oldScenes.Clear();
            for (int i = 0; i < SceneManager.sceneCount; ++i)
            {
                _oldScenes.Add(SceneManager.GetSceneAt(i));
            }

            SceneManager.LoadSceneAsync(loadingScene, LoadSceneMode.Additive);
        }

        protected abstract IEnumerator Fade(bool fadeIn);

        private IEnumerator DoLoadingRoutine(string sceneToLoad, ISceneData data, string loadingScene)
        {
            _loadingStartTime = Time.unscaledTime;
            _minWaitingTimePassed = false;

            yield return StartCoroutine(Fade(true));

            for (int i = 0; i < _oldScenes.Count; ++i)
            {
                Scene oldScene = _oldScenes[i];

                FireUnloadingSceneEvent(oldScene.name);

                // Each unloaded scene is followed by an unused-asset sweep, whose progress feeds
                // OnProgressChanged.
                SceneManager.UnloadScene(oldScene.name);
                AsyncOperation unloadOp = Resources.UnloadUnusedAssets();
                while (!unloadOp.isDone)
                {
                    OnProgressChanged(unloadOp.progress);
                    yield return null;
                }

                FireSceneUnloadedEvent(oldScene.name);
            }

            OnUnloadFinished();

            OnLoadStarted();
            OnProgressChanged(0.0f);

            AsyncOperation loadOp = SceneManager.LoadSceneAsync(sceneToLoad, LoadSceneMode.Additive);
            // With activation held, Unity's load progress stops at 0.9, which is why the loop
            // below waits for that value rather than isDone.
            loadOp.allowSceneActivation = false;

            while (loadOp.progress < 0.9f)
            {
                OnProgressChanged(GetLoadProgress(loadOp));
                yield return null;
            }

            OnProgressChanged(GetLoadProgress(loadOp));
            OnLoadFinished();

            // Waits only for the part of MinWaitTime that remains; if loading already took longer,
            // the value is negative and there is no wait.
            yield return StartCoroutine(WaitForMinWaitTime(MinWaitTime - TimePassed));

            while (!AllowSceneActivation)
            {
                OnProgressChanged(GetLoadProgress(loadOp));
                yield return null;
            }

            OnActivateScene();
            loadOp.allowSceneActivation = true;

            while (!loadOp.isDone)
            {
                OnProgressChanged(GetLoadProgress(loadOp));
                yield return null;
            }

            OnProgressChanged(GetLoadProgress(loadOp));

            FireInitializingEntryPointsEvent(sceneToLoad);
            bool foundEntryPoint = false;
            // Only root objects of the target scene are searched, and every entry point found
            // receives the same data.
            GameObject[] roots = SceneManager.GetSceneByName(sceneToLoad).GetRootGameObjects();
            for (int i = 0; i < roots.Length; ++i)
            {
                SceneEntryPoint entryPoint = roots[i].GetComponent<SceneEntryPoint>();
                if (entryPoint != null)
                {
                    entryPoint.OnSceneLoaded(data);
                    foundEntryPoint = true;
                }
            }

            if (!foundEntryPoint)
            {
                Debug.LogWarning(string.Format("[Loader] Cannot find a SceneEntryPoint and cannot pass data to scene: {0}", _newScene));
            }

            yield return StartCoroutine(Fade(false));

            // The loading scene that holds this loader is unloaded last, after the fade-out. Only
            // then is _isLoading cleared, so new requests are accepted before SceneLoadedEvent
            // fires.
            SceneManager.UnloadScene(loadingScene);
            Resources.UnloadUnusedAssets();
            _isLoading = false;

            FireSceneLoadedEvent(sceneToLoad);
        }

        private IEnumerator WaitForMinWaitTime(float seconds)
        {
            if (seconds > 0.0f)
            {
                yield return new WaitForSeconds(seconds);
            }

            _minWaitingTimePassed = true;
            OnWaitTimePassed();
        }

        /// <summary>
        /// Maps the held-load range onto 0 to 1; for example, 0.45 becomes 0.5 and 0.9 becomes 1.
        /// </summary>
        protected float NormalizeSceneLoadingProgress(float rawProgress)
        {
            return Mathf.Clamp01(rawProgress / 0.9f);
        }

        /// <summary>
        /// Caps real progress by the elapsed fraction of MinWaitTime, so the bar cannot run ahead
        /// of the minimum wait. For example, with MinWaitTime 2.5, one second passed and progress
        /// 0.9, it reports 0.4.
        /// </summary>
        protected virtual float GetLoadProgress(AsyncOperation loadOperation)
        {
            return Mathf.Min(loadOperation.progress, Mathf.Clamp01(TimePassed / MinWaitTime));
        }

        protected virtual void OnUnloadFinished()
        {
        }

        protected virtual void OnLoadStarted()
        {
        }

        protected virtual void OnLoadFinished()
        {
        }

        protected virtual void OnWaitTimePassed()
        {
        }

        protected virtual void OnActivateScene()
        {
        }

        protected virtual void OnProgressChanged(float progress)
        {
        }
    }
}
