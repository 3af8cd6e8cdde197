// Stand-in for the Unity engine: Animator (holds its parameters and the state it plays, advanced by game time through its
// controller's states), RuntimeAnimatorController, AnimatorStateInfo, legacy Animation and AnimationState, AnimationClip.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        public AnimationClip() { }

        // Settable in the stand-in (Unity derives it from the clip's curves); a blank placeholder lasts 0 s.
        public float length { get; set; }
    }

    public struct AnimatorStateInfo
    {
        internal int m_FullPath;
        internal int m_ShortName;
        internal float m_NormalizedTime;
        internal float m_Length;
        internal float m_Speed;

        public int fullPathHash { get { return m_FullPath; } }
        public int shortNameHash { get { return m_ShortName; } }
        public int nameHash { get { return m_FullPath; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        public float length { get { return m_Length; } }
        public float speed { get { return m_Speed; } }

        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == m_FullPath || hash == m_ShortName;
        }
    }

    /// <summary>
    /// The animator controller asset. Unity's is made in the editor; in the stand-in its maker names the
    /// state an animator enters first, the state each state goes on to once it has played, and the
    /// triggers that lead from any state to another.
    /// </summary>
    public sealed class RuntimeAnimatorController : Object
    {
        internal readonly string entry;
        internal readonly Dictionary<int, string> next = new Dictionary<int, string>();
        internal readonly Dictionary<int, string> triggers = new Dictionary<int, string>();

        public RuntimeAnimatorController(string entryState)
        {
            entry = entryState;
        }

        public RuntimeAnimatorController Then(string state, string nextState)
        {
            next[Animator.StringToHash(state)] = nextState;
            return this;
        }

        public RuntimeAnimatorController On(string trigger, string state)
        {
            triggers[Animator.StringToHash(trigger)] = state;
            return this;
        }
    }

    public sealed class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        // The stand-in gives every state this length (Unity takes it from the state's clip).
        public const float StateLength = 1f;

        private class LayerState
        {
            public int fullPath;
            public int shortName;
            public float normalizedAtSync;
            public float syncTime;
        }

        private static readonly uint[] s_Crc = BuildCrcTable();

        private readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> m_Integers = new Dictionary<int, int>();
        private readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        private readonly Dictionary<int, LayerState> m_Layers = new Dictionary<int, LayerState>();
        private float m_Speed = 1;
        private bool m_Stopped;

        public float speed
        {
            get { return m_Speed; }
            set
            {
                foreach (LayerState layer in m_Layers.Values)
                    Sync(layer);
                m_Speed = value;
            }
        }

        // A CRC-32 of the name: stable, the same for the same name.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? string.Empty))
                crc = s_Crc[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return (int)~crc;
        }

        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { m_Floats[id] = value; }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { float v; return m_Floats.TryGetValue(id, out v) ? v : 0; }

        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
        public void SetInteger(int id, int value) { m_Integers[id] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { int v; return m_Integers.TryGetValue(id, out v) ? v : 0; }

        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { m_Bools[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { bool v; return m_Bools.TryGetValue(id, out v) && v; }

        // A trigger is a bool that stays set until reset (no transition consumes it here); GetBool reads it, as in Unity.
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id)
        {
            string state;
            if (runtimeAnimatorController != null && runtimeAnimatorController.triggers.TryGetValue(id, out state))
                Play(state, 0);
            else
                SetBool(id, true);
        }
        public void ResetTrigger(string name) { SetBool(name, false); }
        public void ResetTrigger(int id) { SetBool(id, false); }

        // stateName is "State" or "Layer.State"; layer -1 means the base layer.
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            int dot = stateName.LastIndexOf('.');
            int fullPath = StringToHash(dot >= 0 ? stateName : "Base Layer." + stateName);
            Play(fullPath, StringToHash(dot >= 0 ? stateName.Substring(dot + 1) : stateName), layer, normalizedTime);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(stateNameHash, stateNameHash, layer, normalizedTime);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            LayerState layer;
            if (!m_Layers.ContainsKey(layerIndex) && layerIndex == 0 && runtimeAnimatorController != null)
                Play(runtimeAnimatorController.entry, 0);
            if (!m_Layers.TryGetValue(layerIndex, out layer))
                return new AnimatorStateInfo { m_Length = StateLength, m_Speed = 1 };
            // A state that has played goes on to its next state at the moment it ended.
            string nextState;
            while (!m_Stopped && m_Speed > 0 && Normalized(layer) >= 1 && runtimeAnimatorController != null
                && runtimeAnimatorController.next.TryGetValue(layer.shortName, out nextState))
            {
                float ended = layer.syncTime + (1 - layer.normalizedAtSync) * StateLength / m_Speed;
                Play(nextState, 0);
                layer = m_Layers[0];
                layer.syncTime = ended;
            }
            return new AnimatorStateInfo
            {
                m_FullPath = layer.fullPath,
                m_ShortName = layer.shortName,
                m_NormalizedTime = Normalized(layer),
                m_Length = StateLength,
                m_Speed = 1
            };
        }

        // Moves every layer's state on by deltaTime seconds, in addition to the game time that passes.
        public void Update(float deltaTime)
        {
            foreach (LayerState layer in m_Layers.Values)
                layer.normalizedAtSync += deltaTime * m_Speed / StateLength;
        }

        // The old API: the animator no longer advances until something is played again.
        public void Stop()
        {
            foreach (LayerState layer in m_Layers.Values)
                Sync(layer);
            m_Stopped = true;
        }

        private void Play(int fullPath, int shortName, int layer, float normalizedTime)
        {
            LayerState state = new LayerState
            {
                fullPath = fullPath,
                shortName = shortName,
                normalizedAtSync = float.IsNegativeInfinity(normalizedTime) ? 0 : normalizedTime,
                syncTime = Time.time
            };
            m_Layers[layer < 0 ? 0 : layer] = state;
            m_Stopped = false;
        }

        private float Normalized(LayerState layer)
        {
            if (m_Stopped)
                return layer.normalizedAtSync;
            return layer.normalizedAtSync + (Time.time - layer.syncTime) * m_Speed / StateLength;
        }

        private void Sync(LayerState layer)
        {
            layer.normalizedAtSync = Normalized(layer);
            layer.syncTime = Time.time;
        }

        private static uint[] BuildCrcTable()
        {
            uint[] table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                table[i] = c;
            }
            return table;
        }
    }

    public sealed class AnimationState
    {
        private float m_TimeAtSync;
        private float m_SyncTime;
        private bool m_Enabled;

        internal AnimationState(string name, AnimationClip clip)
        {
            this.name = name;
            this.clip = clip;
        }

        public string name { get; set; }
        public AnimationClip clip { get; private set; }
        public float length { get { return clip != null ? clip.length : 0; } }
        public WrapMode wrapMode { get; set; }
        public float speed { get; set; } = 1;

        public bool enabled
        {
            get { return m_Enabled; }
            set { time = time; m_Enabled = value; }
        }

        public float time
        {
            get { return m_Enabled ? m_TimeAtSync + (Time.time - m_SyncTime) * speed : m_TimeAtSync; }
            set { m_TimeAtSync = value; m_SyncTime = Time.time; }
        }

        public float normalizedTime
        {
            get { return length > 0 ? time / length : 0; }
            set { time = value * length; }
        }

        internal bool playing
        {
            get { return m_Enabled && (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || time < length); }
        }
    }

    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

    // Legacy animation: plays clips over game time; nothing is animated.
    public sealed class Animation : Behaviour
    {
        private readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();

        public AnimationClip clip { get; set; }
        public WrapMode wrapMode { get; set; }

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState state in m_States.Values)
                {
                    if (state.playing)
                        return true;
                }
                return false;
            }
        }

        public AnimationState this[string name]
        {
            get { return State(name); }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            m_States[newName] = new AnimationState(newName, clip) { wrapMode = wrapMode };
        }

        public bool IsPlaying(string name)
        {
            AnimationState state = State(name);
            return state != null && state.playing;
        }

        public bool Play()
        {
            return clip != null && Play(clip.name);
        }

        // Plays the named clip from its start and stops the others.
        public bool Play(string animation)
        {
            AnimationState state = State(animation);
            if (state == null)
                return false;
            Stop();
            state.time = 0;
            state.enabled = true;
            return true;
        }

        public void Stop()
        {
            foreach (AnimationState state in m_States.Values)
                Stop(state);
        }

        public void Stop(string name)
        {
            AnimationState state = State(name);
            if (state != null)
                Stop(state);
        }

        private static void Stop(AnimationState state)
        {
            state.enabled = false;
            state.time = 0;
        }

        // The default clip is known under its own name.
        private AnimationState State(string name)
        {
            AnimationState state;
            if (m_States.TryGetValue(name, out state))
                return state;
            if (clip != null && clip.name == name)
            {
                state = new AnimationState(name, clip) { wrapMode = wrapMode };
                m_States[name] = state;
                return state;
            }
            return null;
        }
    }
}
