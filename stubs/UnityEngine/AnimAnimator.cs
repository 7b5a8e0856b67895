// Stands in for the Unity engine: Animator, with one state a clip (by the clip's name) and no
// transitions; a state stays current until another is played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public float normalizedTime { get; internal set; }
    }

    public class Animator : Behaviour
    {
        public float speed = 1;
        List<AnimationClip> m_Clips = new List<AnimationClip>();
        // Play state and parameters are not copied by Instantiate: a clone starts afresh.
        [NonSerialized] Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        [NonSerialized] ClipTime m_State;
        [NonSerialized] bool m_Asked;
        [NonSerialized] int m_Gen;

        public void AddClip(AnimationClip clip) => m_Clips.Add(clip);

        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name) h = (h ^ c) * 16777619;
            return (int)h;
        }

        public bool HasState(int layerIndex, int stateID) => Find(stateID) != null;

        AnimationClip Find(int hash) => m_Clips.Find(c => StringToHash(c.name) == hash);

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
            => Play(StringToHash(stateName), layer, normalizedTime);

        // Hash 0 means the current state. Without a time, the current state goes on unless it has
        // ended (a clip that does not loop, played through), and another state starts from 0.
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            AnimationClip c = stateNameHash == 0 ? (m_State?.clip ?? (m_Clips.Count > 0 ? m_Clips[0] : null)) : Find(stateNameHash);
            if (c == null) return;
            bool fromStart = float.IsNegativeInfinity(normalizedTime);
            if (fromStart && m_State != null && m_State.clip == c && (c.isLooping || m_State.time < c.length)) return;
            m_State = new ClipTime(c, fromStart ? 0 : normalizedTime * Math.Max(c.length, 0.0001f));
            m_Gen++;
            if (!live) m_Asked = true;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
            => new AnimatorStateInfo { normalizedTime = m_State == null ? 0 : m_State.time / m_State.Length };

        public bool IsInTransition(int layerIndex) => false;
        public void StopPlayback() { }
        public float GetFloat(string name) => m_Floats.TryGetValue(name, out float v) ? v : 0;
        public void SetFloat(string name, float value) => m_Floats[name] = value;

        // Becoming enabled starts the default (first) state, unless a Play came while disabled.
        internal override void EngineOnEnable()
        {
            if (!m_Asked || m_State == null)
                m_State = m_Clips.Count > 0 ? new ClipTime(m_Clips[0], 0) : null;
            m_Asked = false;
            m_Gen++;
        }

        internal override void EngineOnDisable() => m_Asked = false;

        internal override void EngineUpdate()
        {
            if (m_State == null) return;
            int gen = m_Gen;
            m_State.Advance(Time.deltaTime * speed, gameObject, () => gen != m_Gen);
        }
    }
}
