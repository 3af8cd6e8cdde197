// Stand-in for the Unity engine: ParticleSystem (whether it plays; emits and draws no particles).
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        private bool _playing;

        public bool isStopped { get { return !_playing; } }

        // Plays or stops the system and the systems below it.
        public void Play() { Set(true); }

        public void Stop() { Set(false); }

        private void Set(bool playing)
        {
            foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>(true))
                system._playing = playing;
        }
    }
}
