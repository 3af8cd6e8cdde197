// The example that does Unity's part: it sets the data folder, says what the scenes hold (scene
// assets are not written), starts the first scene, plays the splash, and runs frames for the
// seconds given. Usage: dotnet run --project host -- [seconds] [data folder]
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 10.0f;
            Application.persistentDataPath = Path.GetFullPath(args.Length > 1 ? args[1] : "data");

            Scenes.Start();
            EngineLoop.RunSeconds(seconds);
            Scenes.Report();

            // Quitting destroys every object; the game saves on the way out.
            EngineLoop.Reset();
            return 0;
        }
    }
}
