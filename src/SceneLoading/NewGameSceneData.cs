using MELROREN.Controller;
using MELROREN.ExtensionMethods;
using IXBERO.Localization;
using UnityEngine;

namespace MELROREN.SceneLoading
{
    /// <summary>
    /// Snapshot of audio and language settings taken before a restart, so they survive the
    /// singletons being destroyed.
    /// </summary>
    public class NewGameSceneData : ISceneData
    {
        private bool _musicOn;
        private bool _soundOn;
        private Localization.Culture _currentCulture;

        /// <summary>
        /// Must be constructed while RootController still exists; it reads GamePreferences and the
        /// current culture at that moment.
        /// </summary>
        public NewGameSceneData()
        {
            var prefs = RootController.Instance.GamePreferences;
            _musicOn = prefs.MusicOn;
            _soundOn = prefs.SoundOn;
            _currentCulture = Localization.CurrentCulture;
        }

        /// <summary>
        /// Uses PlayerPrefs for preferences we need immediately.
        /// </summary>
        public void RestorePlayerPrefs()
        {
            // Written to PlayerPrefs as 1 or 0 so the restarted game can read them before
            // GameSparks preferences have loaded.
            PlayerPrefs.SetInt("MusicOn", (_musicOn ? 1 : 0));
            PlayerPrefs.SetInt("SoundOn", (_soundOn ? 1 : 0));
            Localization.CurrentCulture = _currentCulture;
        }

        /// <summary>
        /// GamePrefereces are loaded from GameSparks, so the RootController will take some time to load it; 
        /// and when we restart, we don't have to wait for it.
        /// We just restore it in the background.
        /// </summary>
        public void RestoreGamePreferences()
        {
            // Called only after RootController has initialized again, so Instance here is the new
            // controller.
            var prefs = RootController.Instance.GamePreferences;
            prefs.MusicOn = _musicOn;
            prefs.SoundOn = _soundOn;
        }
    }
}
