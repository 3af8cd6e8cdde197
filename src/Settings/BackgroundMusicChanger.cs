/*
 * Swaps the background music for the lifetime of this object. Start remembers the clip the
 * AudioPlayer singleton is playing and switches to the configured one, and OnDestroy restores the
 * remembered clip. Both steps do nothing when the player is unavailable.
 */
using MELROREN.Audio;
using UnityEngine;

namespace MELROREN.Settings
{
    public class BackgroundMusicChanger : MonoBehaviour
    {

        [SerializeField]
        private AudioPlayer.BackgroundClip clip;
        private AudioPlayer.BackgroundClip _originalClip;

        protected void Start()
        {
            if (!MonoBehaviourSingleton<AudioPlayer>.IsAvailable)
                return;
            _originalClip = MonoBehaviourSingleton<AudioPlayer>.Instance.CurrentBackgroundMusic;
            MonoBehaviourSingleton<AudioPlayer>.Instance.SetBackgroundMusic(clip);
        }

        protected void OnDestroy()
        {
            if (!MonoBehaviourSingleton<AudioPlayer>.IsAvailable)
                return;
            MonoBehaviourSingleton<AudioPlayer>.Instance.SetBackgroundMusic(_originalClip);
        }
    }
}
