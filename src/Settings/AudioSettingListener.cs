/*
 * Keeps an AudioSource's enabled flag in step with the music or sound preference chosen in the
 * Inspector. It applies the preference at Start and again whenever the shared GamePreferences
 * reports a change to the MusicOn or SoundOn key. It also applies it whenever a new source is
 * assigned through Clip.
 */
using MELROREN.Controller;
using UnityEngine;

namespace MELROREN.Settings
{
    public class AudioSettingListener : MonoBehaviour
    {
        [SerializeField]
        private AudioSource clip;

        [SerializeField]
        private AudioSetting setting;

        public AudioSource Clip
        {
            get
            {
                return clip;
            }

            set
            {
                clip = value;
                UpdateValue();
            }
        }

        private void Start()
        {
            UpdateValue();
            // The handler is added in Start and removed in OnDestroy, so RootController.Instance
            // and its GamePreferences must exist at both points.
            RootController.Instance.GamePreferences.PreferenceChangedEvent += OnPreferenceChanged;
        }

        private void OnDestroy()
        {
            RootController.Instance.GamePreferences.PreferenceChangedEvent -= OnPreferenceChanged;
        }

        private void OnPreferenceChanged(string key)
        {
            if (key == "MusicOn" || key == "SoundOn")
            {
                UpdateValue();
            }
        }

        private void UpdateValue()
        {
            if (clip != null)
            {
                // Any setting other than Music, which here can only be SoundFX, follows SoundOn.
                clip.enabled = setting == AudioSetting.Music ? RootController.Instance.GamePreferences.MusicOn : RootController.Instance.GamePreferences.SoundOn;
            }
        }

        private enum AudioSetting
        {
            Music,
            SoundFX
        }
    }
}
