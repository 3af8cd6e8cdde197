/*
 * Runs the splash screen. Start begins loading the IntroVideo scene but holds back its activation
 * until FinishedPlaying is called. StartPlayingSound enables the audio source only when the stored
 * sound preference allows it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MELROREN
{
    public class SplashSparkling : MonoBehaviour
    {
        [SerializeField]
        private AudioSource audioSource;

        AsyncOperation _introSceneLoad;

        protected virtual void Start()
        {
            _introSceneLoad = SceneManager.LoadSceneAsync("IntroVideo");
            _introSceneLoad.allowSceneActivation = false;
        }

        private static bool SoundOn
        {
            get
            {
                // With no stored preference, sound counts as on; otherwise only a stored 1 means
                // on.
                if (!PlayerPrefs.HasKey("SoundOn"))
                    return true;

                return PlayerPrefs.GetInt("SoundOn") == 1;
            }
        }

        public void FinishedPlaying()
        {
            _introSceneLoad.allowSceneActivation = true;
        }

        public void StartPlayingSound()
        {
            if (SoundOn)
                audioSource.enabled = true;
        }
    }
}
