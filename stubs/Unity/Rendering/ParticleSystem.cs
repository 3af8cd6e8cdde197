// Stand-in for the Unity engine: ParticleSystem (play state over game time; emits and draws no particles).
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        private enum State { Stopped, Playing, Paused }

        private State m_State = State.Stopped;
        private float m_PlayedTime;   // seconds played before the last Play/Pause
        private float m_ResumedAt;    // Time.time of the last Play
        private float m_Duration = 5;
        private bool m_Loop = true;

        public struct MainModule
        {
            private readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system) { m_System = system; }

            public float duration { get { return m_System.m_Duration; } set { m_System.m_Duration = value; } }
            public bool loop { get { return m_System.m_Loop; } set { m_System.m_Loop = value; } }
        }

        public MainModule main { get { return new MainModule(this); } }

        // Without particles, a system that does not loop is done once its duration has passed.
        public bool isPlaying { get { return m_State == State.Playing && (m_Loop || Elapsed() < m_Duration); } }
        public bool isPaused { get { return m_State == State.Paused; } }
        public bool isStopped { get { return !isPlaying && !isPaused; } }

        public void Play() { Play(true); }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                if (system.isStopped)
                    system.m_PlayedTime = 0;
                system.m_State = State.Playing;
                system.m_ResumedAt = Time.time;
            }
        }

        public void Pause() { Pause(true); }

        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                if (!system.isPlaying)
                    continue;
                system.Sync();
                system.m_State = State.Paused;
            }
        }

        public void Stop() { Stop(true); }

        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system.m_State = State.Stopped;
                system.m_PlayedTime = 0;
            }
        }

        // There are no particles to remove.
        public void Clear() { }

        private ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        private float Elapsed()
        {
            return m_State == State.Playing ? m_PlayedTime + (Time.time - m_ResumedAt) : m_PlayedTime;
        }

        private void Sync()
        {
            m_PlayedTime = Elapsed();
            m_ResumedAt = Time.time;
        }
    }
}
