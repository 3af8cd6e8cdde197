using System;
using System.Collections.Generic;
using System.IO;
using IXBERO.Storage;
using MELROREN;
using MELROREN.Controller;
using MELROREN.Track;
using MELROREN.Tutorial;
using Services.Web;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// A new start of the game's controllers on a data folder of its own, as GameStart makes them.
    /// </summary>
    public sealed class TestGame : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        public TestGame()
        {
            Application.persistentDataPath = _folder;
            Restart();
        }

        /// <summary>Saves what runs and starts again from the saved game.</summary>
        public void Restart()
        {
            if (RootController.Instance != null)
            {
                RootController.Instance.SaveAll();
            }
            RootController.Delete();
            EngineLoop.Reset();
            new GameObject("GoogleAnalytics").AddComponent<GoogleAnalyticsV4>();
            new GameObject("Tracking").AddComponent<Tracking>();
            WebServer.Listen();
            RootController.Create();
        }

        /// <summary>
        /// Saves a game in the data folder whose player has played the battle tutorials, so that the
        /// next start goes to Main; and the other tutorials named, too.
        /// </summary>
        public static void SaveBattleTutorialsFinished(params string[] alsoFinished)
        {
            var finished = new List<object> { TutorialController.BattleTutorial_01Key, TutorialController.BattleTutorial_02Key, TutorialController.BattleTutorial_03Key };
            finished.AddRange(alsoFinished);
            Storage.Save(StorageLifecycle.Game, new Dictionary<string, object>
            {
                { "Tutorial", new Dictionary<string, object> { { "FinishedTutorials", finished } } }
            });
        }

        /// <summary>Records in the saved game that this version ran last, so no gift from before the leaderboards is owed.</summary>
        public static void SaveCurrentVersion()
        {
            var save = Storage.Load(StorageLifecycle.Game);
            save["VersionUpdate"] = new Dictionary<string, object> { { "LastRunVersion", VersionUpdateController.CurrentVersion } };
            Storage.Save(StorageLifecycle.Game, save);
        }

        /// <summary>Quits what runs and starts the app as the host does, until Main is up.</summary>
        public static void StartMain()
        {
            EngineLoop.Reset();
            RootController.Delete();
            Host.Scenes.Start();
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetSceneByName(Constants.SCENE_MAIN).isLoaded && SceneManager.sceneCount == 1, 20.0f));
        }

        /// <summary>A player's tap on the button of that name under the object: a hidden or disabled one does nothing, and a handler is reached only if joined.</summary>
        public static void Press(Component under, string name)
        {
            Button button = Array.Find(under.GetComponentsInChildren<Button>(true), candidate => candidate.name == name);
            Assert.True(button != null, "No button " + name);
            button.OnPointerClick(new PointerEventData(null));
        }

        public void Dispose()
        {
            RootController.Delete();
            EngineLoop.Reset();
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }
    }
}
