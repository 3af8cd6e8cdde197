using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELROREN.Audio
{
    /// <summary>
    /// Plays the sound effects and the background music through two AudioSources, with the clips
    /// assigned per enum value in the prefab. A source that is disabled (AudioSettingListener
    /// follows the sound and music settings) stays silent; music resumes when its source is
    /// enabled again.
    /// </summary>
    public class AudioPlayer : MonoBehaviourSingleton<AudioPlayer>
    {
        public enum Clip
        {
            ScreenOpens,
            ScreenCloses,
            ButtonClick,
            ClickNotAllowed,
            ClickedBattleButton,
            CardMoved,
            CardIsHit,
            CardAttack,
            CardUpgraded,
            UnlockCardPack,
            CoinsAdded,
            DiamondsAdded,
            NumberChangePling,
            Victory,
            Defeat,
            BattleCountDownPling,
            BattleCountDownHighPling
        }

        public enum BackgroundClip
        {
            Menu,
            Battle
        }

        [Serializable]
        private class ClipAssignment
        {
            public Clip clip;
            public AudioClip audioClip;
        }

        [Serializable]
        private class BackgroundClipAssignment
        {
            public BackgroundClip clip;
            public AudioClip audioClip;
        }

        [SerializeField]
        private AudioSource soundSource;

        [SerializeField]
        private AudioSource musicSource;

        [SerializeField]
        private List<ClipAssignment> clips = new List<ClipAssignment>();

        [SerializeField]
        private List<BackgroundClipAssignment> backgroundClips = new List<BackgroundClipAssignment>();

        /// <summary>
        /// The music played from the start, and afterwards the one last set.
        /// </summary>
        [SerializeField]
        private BackgroundClip backgroundMusic;

        private readonly Dictionary<Clip, Coroutine> _loops = new Dictionary<Clip, Coroutine>();

        public BackgroundClip CurrentBackgroundMusic
        {
            get { return backgroundMusic; }
        }

        /// <summary>
        /// Plays the clip after delay seconds, if there is an audio player.
        /// </summary>
        public static void PlayIfAvailable(Clip clip, float delay = 0f)
        {
            DoWith(player => player.Play(clip, delay));
        }

        public void Play(Clip clip)
        {
            var audioClip = GetAudioClip(clip);
            if (audioClip != null && IsOn(soundSource))
            {
                soundSource.PlayOneShot(audioClip);
            }
        }

        /// <summary>
        /// Plays the clip loops times in a row, or until StopLooping when loops is -1. Starting a
        /// clip that is already looping restarts its count.
        /// </summary>
        public void StartLooping(Clip clip, int loops)
        {
            StopLooping(clip);
            if (loops == 0 || !gameObject.activeInHierarchy)
                return;
            _loops[clip] = StartCoroutine(Loop(clip, loops));
        }

        public void StopLooping(Clip clip)
        {
            Coroutine loop;
            if (_loops.TryGetValue(clip, out loop))
            {
                _loops.Remove(clip);
                StopCoroutine(loop);
            }
        }

        /// <summary>
        /// Switches the music; setting the track already playing lets it play on.
        /// </summary>
        public void SetBackgroundMusic(BackgroundClip clip)
        {
            backgroundMusic = clip;
            if (musicSource == null)
                return;

            var audioClip = GetAudioClip(clip);
            if (musicSource.clip != audioClip)
            {
                musicSource.Stop();
                musicSource.clip = audioClip;
                musicSource.loop = true;
            }
            UpdateMusic();
        }

        protected override void Start()
        {
            base.Start();
            SetBackgroundMusic(backgroundMusic);
        }

        private void Update()
        {
            UpdateMusic();
        }

        private void Play(Clip clip, float delay)
        {
            if (delay > 0f && gameObject.activeInHierarchy)
                StartCoroutine(PlayDelayed(clip, delay));
            else
                Play(clip);
        }

        private IEnumerator PlayDelayed(Clip clip, float delay)
        {
            yield return new WaitForSeconds(delay);
            Play(clip);
        }

        private IEnumerator Loop(Clip clip, int loops)
        {
            var audioClip = GetAudioClip(clip);
            for (int played = 0; loops < 0 || played < loops; played++)
            {
                Play(clip);
                // Each play starts when the previous one has ended; a clip of no length is played
                // once a frame.
                yield return new WaitForSeconds(audioClip != null ? audioClip.length : 0f);
            }
            _loops.Remove(clip);
        }

        /// <summary>
        /// Music plays while its source is on and stops while it is off.
        /// </summary>
        private void UpdateMusic()
        {
            if (musicSource == null)
                return;

            if (IsOn(musicSource) && musicSource.clip != null)
            {
                if (!musicSource.isPlaying)
                    musicSource.Play();
            }
            else if (musicSource.isPlaying)
            {
                musicSource.Stop();
            }
        }

        private static bool IsOn(AudioSource source)
        {
            return source != null && source.isActiveAndEnabled;
        }

        private AudioClip GetAudioClip(Clip clip)
        {
            var assignment = clips.Find(x => x.clip == clip);
            return assignment != null ? assignment.audioClip : null;
        }

        private AudioClip GetAudioClip(BackgroundClip clip)
        {
            var assignment = backgroundClips.Find(x => x.clip == clip);
            return assignment != null ? assignment.audioClip : null;
        }
    }
}
