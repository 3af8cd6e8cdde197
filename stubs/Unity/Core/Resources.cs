// Stand-in for the Unity engine: Resources (text assets read from the game's src/Resources, copied
// beside the program; other assets are blank placeholders, a data asset the same one each load),
// TextAsset and ScriptableObject.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        /// <summary>The folder that holds the game's Resources files.</summary>
        public static string RootPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        private static readonly Dictionary<string, Object> DataAssets = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (systemTypeInstance == typeof(TextAsset))
            {
                string file = FindFile(path);
                return file == null ? null : new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
            }
            // A data asset (ScriptableObject) is loaded once, as Unity keeps a loaded asset: what its
            // first loader (the host) sets in it, every later load sees.
            Object asset;
            if (DataAssets.TryGetValue(path, out asset) && asset.GetType() == systemTypeInstance)
                return asset;
            Object placeholder = (Object)Activator.CreateInstance(systemTypeInstance, true);
            placeholder.name = Path.GetFileName(path);
            if (placeholder is ScriptableObject)
                DataAssets[path] = placeholder;
            return placeholder;
        }

        /// <summary>
        /// Art is not shipped: a sprite sheet gives a blank sprite for each slice that sprite-sheets.txt
        /// names for its folder (the sheets' import settings); anything else holds no assets.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string file = FindFile("sprite-sheets");
            if (typeof(T) != typeof(Sprite) || file == null)
                return new T[0];
            foreach (string line in File.ReadAllLines(file))
            {
                string[] folderAndSlices = line.Split('=');
                if (!line.StartsWith("#") && folderAndSlices.Length == 2 && folderAndSlices[0].Trim() == Path.GetDirectoryName(path))
                    return Array.ConvertAll(folderAndSlices[1].Split(','), slice => (T)Load(slice.Trim(), typeof(T)));
            }
            return new T[0];
        }

        public static void UnloadAsset(Object assetToUnload)
        {
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return EngineLoop.CompleteNextFrame();
        }

        private static string FindFile(string path)
        {
            string directory = Path.Combine(RootPath, Path.GetDirectoryName(path) ?? string.Empty);
            if (!Directory.Exists(directory))
                return null;
            foreach (string file in Directory.GetFiles(directory, Path.GetFileName(path) + ".*"))
                return file;
            return null;
        }
    }

    public class TextAsset : Object
    {
        internal TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; private set; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T instance = (T)Activator.CreateInstance(typeof(T), true);
            EngineLoop.Send(instance, "Awake");
            EngineLoop.Send(instance, "OnEnable");
            return instance;
        }
    }
}
