/*
 * Settings alert that mirrors three game preferences in toggles and writes each change straight
 * back to RootController's GamePreferences. Awake sets the toggle states before adding the
 * listeners, so the initial assignment does not fire the handlers and rewrite the same
 * preferences. OnDestroy removes the same three listeners. Awake also fills the version label with
 * a localized format around a literal version string.
 */
using IXBERO.AlertSystem;
using IXBERO.Localization;
using MELROREN.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
    public class SettingsAlert : Alert
    {
        [SerializeField] private Toggle musicToggle;
        [SerializeField] private Toggle soundfxToggle;
        [SerializeField] private Toggle notificationsToggle;
        [SerializeField] private Text version;

        protected override void Awake() {
            base.Awake();
            musicToggle.isOn = RootController.Instance.GamePreferences.MusicOn;
            soundfxToggle.isOn = RootController.Instance.GamePreferences.SoundOn;
            notificationsToggle.isOn = RootController.Instance.GamePreferences.NotificationsOn;
            
            musicToggle.onValueChanged.AddListener(OnMusicToggled);
            soundfxToggle.onValueChanged.AddListener(OnSoundToggled);
            notificationsToggle.onValueChanged.AddListener(OnNotificationsToggled);
            // The version is passed with Localization.Literal, so it is inserted unchanged rather
            // than looked up as a key.
            TextLocalizer.SetOriginalText(version, Localization.Format(Localization.Key("game_version"), Localization.Literal("1.3.9")));
        }

        protected override void OnDestroy() {
            base.OnDestroy();
            musicToggle.onValueChanged.RemoveListener(OnMusicToggled);
            soundfxToggle.onValueChanged.RemoveListener(OnSoundToggled);
            notificationsToggle.onValueChanged.RemoveListener(OnNotificationsToggled);
        }

        /// <summary>
        /// Each handler only stores the new value in GamePreferences; nothing else in this class
        /// reacts to the change.
        /// </summary>
        private void OnMusicToggled(bool value) {
            RootController.Instance.GamePreferences.MusicOn = value;
        }

        private void OnSoundToggled(bool value) {
           RootController.Instance.GamePreferences.SoundOn = value;
        }

        private void OnNotificationsToggled(bool value) {
            RootController.Instance.GamePreferences.NotificationsOn = value;
        }
    }
}
