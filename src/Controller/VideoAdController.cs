using System.Collections.Generic;
using StorageHelpers;
using UnityEngine.Advertisements;

namespace MELROREN.Controller
{
    /// <summary>
    /// Tells whether the ad network has a video ready, and keeps the count of videos watched that
    /// GameStats reports, loaded and saved with the game.
    /// </summary>
    public class VideoAdController : IController
    {
        private const string VideosWatchedCountKey = "VideosWatchedCount";

        public VideoAdController(Dictionary<string, object> storage)
        {
            VideosWatchedCount = DictionaryField.Get(storage, 0, VideosWatchedCountKey);
        }

        public int VideosWatchedCount { get; private set; }

        /// <summary>
        /// True while the ad network has a video ready.
        /// </summary>
        public bool CanPlayVideo
        {
            get { return Advertisement.IsReady(); }
        }

        public void Delete() { }

        public Dictionary<string, object> Serialize()
        {
            var storage = new Dictionary<string, object>();
            DictionaryField.Set(storage, VideosWatchedCountKey, VideosWatchedCount);
            return storage;
        }
    }
}
