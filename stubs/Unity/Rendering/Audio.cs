// Stand-in for the Unity engine: AudioClip and AudioSource (play state over game time; no sound is made).
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public AudioClip() { }

        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;

        // A blank placeholder clip has length 0.
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }

    public sealed class AudioSource : Behaviour
    {
        private bool m_Playing;
        private bool m_Paused;
        private float m_PlayedTime;  // seconds played before the last Play/UnPause
        private float m_ResumedAt;   // Time.time of the last Play/UnPause
        private float m_OneShotsEndAt = float.NegativeInfinity;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;
        public bool loop { get; set; }
        public bool mute { get; set; }

        // Seconds into the clip.
        public float time
        {
            get
            {
                float t = m_Paused || !m_Playing ? m_PlayedTime : m_PlayedTime + (Time.time - m_ResumedAt) * Mathf.Abs(pitch);
                float length = clip != null ? clip.length : 0;
                return length > 0 && loop ? t % length : t;
            }
        }

        // Played and not stopped; a clip that does not loop ends after its length (a placeholder clip of length 0 plays until stopped).
        public bool isPlaying
        {
            get
            {
                if (Time.time < m_OneShotsEndAt)
                    return true;
                if (!m_Playing || m_Paused)
                    return false;
                float length = clip != null ? clip.length : 0;
                return loop || length <= 0 || time < length;
            }
        }

        public void Play()
        {
            if (clip == null)
                return;
            m_Playing = true;
            m_Paused = false;
            m_PlayedTime = 0;
            m_ResumedAt = Time.time;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_PlayedTime = 0;
            m_OneShotsEndAt = float.NegativeInfinity;
        }

        public void Pause()
        {
            if (!m_Playing || m_Paused)
                return;
            m_PlayedTime = time;
            m_Paused = true;
        }

        public void UnPause()
        {
            if (!m_Paused)
                return;
            m_Paused = false;
            m_ResumedAt = Time.time;
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null || clip.length <= 0)
                return;
            m_OneShotsEndAt = Mathf.Max(m_OneShotsEndAt, Time.time + clip.length / Mathf.Max(Mathf.Abs(pitch), 0.01f));
        }
    }
}
