// Stand-in for the Unity engine: Animator (holds its bool parameters and the state it plays, advanced by game time
// through its controller's states), RuntimeAnimatorController, AnimatorStateInfo, legacy Animation, AnimationClip.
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
        public int shortNameHash { get; internal set; }
        public float normalizedTime { get; internal set; }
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

        // The stand-in gives every state this length in seconds (Unity takes it from the state's clip).
        private const float StateLength = 1f;

        private class LayerState
        {
            public int shortName;
            public float normalizedAtSync;
            public float syncTime;
        }

        private static readonly uint[] s_Crc = BuildCrcTable();

        private readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        private readonly Dictionary<int, LayerState> m_Layers = new Dictionary<int, LayerState>();
        private bool m_Stopped;

        // A CRC-32 of the name: stable, the same for the same name.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? string.Empty))
                crc = s_Crc[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return (int)~crc;
        }

        // No state of the stand-in reads a float parameter.
        public void SetFloat(int id, float value) { }

        public void SetBool(int id, bool value) { m_Bools[id] = value; }
        public bool GetBool(string name) { bool v; return m_Bools.TryGetValue(StringToHash(name), out v) && v; }

        // A trigger is a bool that stays set until reset (no transition consumes it here); GetBool reads it, as in Unity.
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id)
        {
            string state;
            if (runtimeAnimatorController != null && runtimeAnimatorController.triggers.TryGetValue(id, out state))
                Play(state);
            else
                SetBool(id, true);
        }
        public void ResetTrigger(string name) { SetBool(StringToHash(name), false); }
        public void ResetTrigger(int id) { SetBool(id, false); }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            LayerState layer;
            if (!m_Layers.ContainsKey(layerIndex) && layerIndex == 0 && runtimeAnimatorController != null)
                Play(runtimeAnimatorController.entry);
            if (!m_Layers.TryGetValue(layerIndex, out layer))
                return new AnimatorStateInfo();
            // A state that has played goes on to its next state at the moment it ended.
            string nextState;
            while (!m_Stopped && Normalized(layer) >= 1 && runtimeAnimatorController != null
                && runtimeAnimatorController.next.TryGetValue(layer.shortName, out nextState))
            {
                float ended = layer.syncTime + (1 - layer.normalizedAtSync) * StateLength;
                Play(nextState);
                layer = m_Layers[0];
                layer.syncTime = ended;
            }
            return new AnimatorStateInfo { shortNameHash = layer.shortName, normalizedTime = Normalized(layer) };
        }

        // The old API: the animator no longer advances until something is played again.
        public void Stop()
        {
            foreach (LayerState layer in m_Layers.Values)
            {
                layer.normalizedAtSync = Normalized(layer);
                layer.syncTime = Time.time;
            }
            m_Stopped = true;
        }

        // Plays the state of the base layer from its start.
        private void Play(string stateName)
        {
            m_Layers[0] = new LayerState { shortName = StringToHash(stateName), syncTime = Time.time };
            m_Stopped = false;
        }

        private float Normalized(LayerState layer)
        {
            if (m_Stopped)
                return layer.normalizedAtSync;
            return layer.normalizedAtSync + (Time.time - layer.syncTime) / StateLength;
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

    // Legacy animation: holds its clip; nothing is animated.
    public sealed class Animation : Behaviour
    {
        public AnimationClip clip { get; set; }

        public bool Play()
        {
            return clip != null;
        }
    }
}
