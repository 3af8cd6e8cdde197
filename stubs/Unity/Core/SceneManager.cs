// Stand-in for the Unity engine: scenes by name. Scene assets are not written: a loaded scene is empty
// unless a test or the host has said with SceneManager.RegisterScene what its root objects are.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    internal sealed class SceneData
    {
        internal readonly List<GameObject> roots = new List<GameObject>();

        internal string name;

        internal bool isLoaded;
    }

    public struct Scene
    {
        private readonly SceneData _data;

        internal Scene(SceneData data)
        {
            _data = data;
        }

        public string name
        {
            get { return _data != null ? _data.name : null; }
        }

        public bool isLoaded
        {
            get { return _data != null && _data.isLoaded; }
        }

        public bool IsValid()
        {
            return _data != null;
        }

        public GameObject[] GetRootGameObjects()
        {
            if (!isLoaded)
                throw new ArgumentException("The scene is not loaded.");
            return _data.roots.ToArray();
        }
    }

    public static class SceneManager
    {
        /// <summary>Frames a scene takes to load to 0.9 progress, the point where Unity holds activation.</summary>
        private const int LoadFrames = 3;

        private static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action>();

        private static readonly List<SceneData> Loaded = new List<SceneData>();

        private static readonly List<PendingLoad> Pending = new List<PendingLoad>();

        private static SceneData _dontDestroyOnLoad = new SceneData { name = "DontDestroyOnLoad", isLoaded = true };

        private static SceneData _active;

        private static SceneData _building;

        public static int sceneCount
        {
            get { return Loaded.Count; }
        }

        internal static bool SuspendActivation
        {
            get { return _building != null; }
        }

        /// <summary>
        /// Stand-in call, for tests and the host only: what the scene of this name holds. The action
        /// runs when the scene is activated; every GameObject it creates is a root of that scene, and
        /// their Awake and OnEnable run after it returns, as when Unity loads a scene asset.
        /// </summary>
        public static void RegisterScene(string sceneName, Action build)
        {
            Builders[sceneName] = build;
        }

        public static Scene GetSceneAt(int index)
        {
            return new Scene(Loaded[index]);
        }

        public static Scene GetSceneByName(string name)
        {
            return new Scene(Loaded.Find(s => s.name == name));
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            LoadSceneAsync(sceneName, mode).progress = 0.9f;
        }

        /// <summary>
        /// Any name is accepted here. A name with no registered builder loads an empty scene, while
        /// Unity logs an error and returns null for a scene it cannot load.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            PendingLoad load = new PendingLoad { name = sceneName, mode = mode, operation = new AsyncOperation() };
            Pending.Add(load);
            return load.operation;
        }

        [Obsolete("Use SceneManager.UnloadSceneAsync.")]
        public static bool UnloadScene(string sceneName)
        {
            SceneData scene = Loaded.Find(s => s.name == sceneName);
            if (scene == null)
                return false;
            foreach (GameObject root in scene.roots.ToArray())
                Object.DestroyImmediate(root);
            scene.isLoaded = false;
            Loaded.Remove(scene);
            if (_active == scene)
                _active = Loaded.Count > 0 ? Loaded[0] : null;
            return true;
        }

        internal static void Tick()
        {
            // Loads finish in the order they were asked for; one held back holds back those after it.
            while (Pending.Count > 0)
            {
                PendingLoad load = Pending[0];
                if (load.operation.progress < 0.9f)
                {
                    load.operation.progress = Mathf.Min(0.9f, load.operation.progress + 0.9f / LoadFrames);
                    return;
                }
                if (!load.operation.allowSceneActivation)
                    return;
                Pending.RemoveAt(0);
                Activate(load);
            }
        }

        internal static void AddRoot(GameObject go)
        {
            SceneData scene = _building ?? ActiveScene();
            if (!scene.roots.Contains(go))
                scene.roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go)
        {
            SceneData scene = SceneOf(go);
            if (scene != null)
                scene.roots.Remove(go);
        }

        internal static SceneData SceneOf(GameObject root)
        {
            if (_dontDestroyOnLoad.roots.Contains(root))
                return _dontDestroyOnLoad;
            return Loaded.Find(s => s.roots.Contains(root));
        }

        internal static void MoveToDontDestroyOnLoad(GameObject root)
        {
            RemoveRoot(root);
            _dontDestroyOnLoad.roots.Add(root);
        }

        internal static List<GameObject> AllRootObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (SceneData scene in Loaded)
                roots.AddRange(scene.roots);
            roots.AddRange(_dontDestroyOnLoad.roots);
            return roots;
        }

        internal static void Reset()
        {
            foreach (GameObject root in AllRootObjects())
                Object.DestroyImmediate(root);
            Loaded.Clear();
            Pending.Clear();
            _dontDestroyOnLoad = new SceneData { name = "DontDestroyOnLoad", isLoaded = true };
            _active = null;
            _building = null;
        }

        private static SceneData ActiveScene()
        {
            if (_active == null)
            {
                _active = Loaded.Count > 0 ? Loaded[0] : new SceneData { name = "Untitled", isLoaded = true };
                if (!Loaded.Contains(_active))
                    Loaded.Add(_active);
            }
            return _active;
        }

        private static void Activate(PendingLoad load)
        {
            if (load.mode == LoadSceneMode.Single)
            {
                foreach (SceneData old in Loaded.ToArray())
                    UnloadScene(old.name);
            }

            SceneData scene = new SceneData { name = load.name, isLoaded = true };
            Loaded.Add(scene);
            if (load.mode == LoadSceneMode.Single || _active == null)
                _active = scene;

            Action build;
            if (Builders.TryGetValue(load.name, out build))
            {
                _building = scene;
                try
                {
                    build();
                }
                finally
                {
                    _building = null;
                }
            }
            foreach (GameObject root in scene.roots.ToArray())
            {
                if (root.activeInHierarchy)
                    root.NotifyActivation(true);
            }
            load.operation.Finish();
        }

        private sealed class PendingLoad
        {
            internal string name;

            internal LoadSceneMode mode;

            internal AsyncOperation operation;
        }
    }
}
