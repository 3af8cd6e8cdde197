/*
 * Loads a test scene through the regular loader and records its lifecycle events, its fade, its
 * progress bar and which entry points receive the scene data. The loader's events are static, so
 * the handlers are removed in a finally block. Test parallelism is turned off for the whole
 * assembly because the tests share the engine loop, the scene manager and the root controller.
 */
using System.Collections.Generic;
using System.Reflection;
using MELROREN.SceneLoading;
using MELROREN.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public class SceneLoadingTests
    {
        private class Data : ISceneData
        {
        }

        /// <summary>
        /// Records every scene data it receives, so the test can tell root entry points from child
        /// ones.
        /// </summary>
        private class RecordingEntryPoint : SceneEntryPoint
        {
            public readonly List<ISceneData> Received = new List<ISceneData>();

            public override void OnSceneLoaded(ISceneData data)
            {
                Received.Add(data);
            }
        }

        [Fact]
        public void RegularLoaderUnloadsOldScenesFadesAndHandsDataToRootEntryPoints()
        {
            EngineLoop.Reset();
            RecordingEntryPoint rootEntry = null, childEntry = null;
            Host.Scenes.Register();
            // Target is built with a root entry point and a second entry point parented beneath
            // it.
            SceneManager.RegisterScene("Target", () =>
            {
                rootEntry = new GameObject("Entry").AddComponent<RecordingEntryPoint>();
                childEntry = new GameObject("Child").AddComponent<RecordingEntryPoint>();
                childEntry.transform.SetParent(rootEntry.transform);
            });
            SceneManager.LoadScene("Old");
            // One frame lets Old finish loading, so the object created next belongs to it.
            EngineLoop.Frame();
            GameObject oldObject = new GameObject("Old object");

            List<string> events = new List<string>();
            Loader.UnloadingSceneEventHandler unloading = s => events.Add("unloading " + s);
            Loader.SceneUnloadedEventHandler unloaded = s => events.Add("unloaded " + s);
            Loader.InitializingEntryPointsEventHandler initializing = s => events.Add("initializing " + s);
            Loader.SceneLoadedEventHandler loaded = s => events.Add("loaded " + s);
            Loader.UnloadingSceneEvent += unloading;
            Loader.SceneUnloadedEvent += unloaded;
            Loader.InitializingEntryPointsEvent += initializing;
            Loader.SceneLoadedEvent += loaded;
            try
            {
                Data data = new Data();
                RegularLoader.LoadScene("Target", data);
                // This request is made while Target is still loading.
                RegularLoader.LoadScene("Other");

                float maxAlpha = 0.0f;
                CanvasGroup uiGroup = null;
                ProgressBar progressBar = null;
                // Each frame looks for the loader object and, while it exists, records the highest
                // alpha of its canvas group. This catches the fade-in even though the screen is
                // faded out by the end.
                Assert.True(EngineLoop.RunUntil(() =>
                {
                    RegularLoader loader = Object.FindObjectOfType<RegularLoader>();
                    if (loader != null)
                    {
                        uiGroup = loader.GetComponent<CanvasGroup>();
                        progressBar = loader.GetComponentInChildren<ProgressBar>();
                        maxAlpha = Mathf.Max(maxAlpha, uiGroup.alpha);
                    }
                    return events.Contains("loaded Target");
                }, 10.0f));

                // The old scene is unloaded before the new scene's entry points are initialized,
                // and the loaded event comes last.
                Assert.Equal(new[] { "unloading Old", "unloaded Old", "initializing Target", "loaded Target" }, events);
                // Unity's equality treats a destroyed object as null, so this shows that the old
                // scene's object was destroyed.
                Assert.True(oldObject == null);
                Assert.Equal(1, SceneManager.sceneCount);
                Assert.Equal("Target", SceneManager.GetSceneAt(0).name);
                // Only the entry point at the scene root receives the data, and it receives it
                // once; the child receives nothing.
                Assert.Equal(new ISceneData[] { data }, rootEntry.Received);
                Assert.Empty(childEntry.Received);
                // The loading screen faded fully in and back out, with its progress bar full.
                Assert.Equal(1.0f, maxAlpha);
                Assert.Equal(0.0f, uiGroup.alpha);
                Assert.Equal(1.0f, progressBar.Progress);
                Assert.Empty(EngineLoop.Exceptions);

                // The request made while loading was dropped; the next one after the load is taken.
                EngineLoop.RunSeconds(2.0f);
                Assert.False(SceneManager.GetSceneByName("Other").IsValid());
                RegularLoader.LoadScene("Old");
                Assert.True(EngineLoop.RunUntil(() => events.Contains("loaded Old"), 10.0f));
                // Loading Old in turn destroyed Target's entry point.
                Assert.True(rootEntry == null);
            }
            finally
            {
                // Static events outlive the test, so the handlers are removed whatever the
                // outcome.
                Loader.UnloadingSceneEvent -= unloading;
                Loader.SceneUnloadedEvent -= unloaded;
                Loader.InitializingEntryPointsEvent -= initializing;
                Loader.SceneLoadedEvent -= loaded;
            }
        }
    }
}
