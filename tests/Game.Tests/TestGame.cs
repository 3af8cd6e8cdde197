using System;
using System.IO;
using MELROREN.Controller;
using MELROREN.Track;
using UnityEngine;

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
            RootController.Create();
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
