// Stand-in for the Unity engine: AudioClip and AudioSource (play state; no sound is made).
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public AudioClip() { }

        // A blank placeholder clip has length 0.
        public float length { get { return 0; } }
    }

    public sealed class AudioSource : Behaviour
    {
        private bool m_Playing;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }

        // Played and not stopped: a placeholder clip of length 0 plays until stopped.
        public bool isPlaying
        {
            get { return m_Playing; }
        }

        public void Play()
        {
            if (clip == null)
                return;
            m_Playing = true;
        }

        public void Stop()
        {
            m_Playing = false;
        }

        // A placeholder clip of length 0 is over as soon as it starts.
        public void PlayOneShot(AudioClip clip)
        {
        }
    }
}
