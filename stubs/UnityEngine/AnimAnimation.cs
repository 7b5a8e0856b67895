// Stands in for the Unity engine: the legacy Animation component and its AnimationStates.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Only speed is exposed, whereas Unity's AnimationState also has time, normalizedTime, length,
    /// name, weight, enabled and wrapMode.
    /// </summary>
    public class AnimationState
    {
        public float speed = 1;
        internal readonly AnimationClip clip;
        internal AnimationState(AnimationClip clip) { this.clip = clip; }
    }

    public class Animation : Behaviour, IEnumerable
    {
        public bool playAutomatically = true;
        AnimationClip clip;
        List<AnimationClip> m_Clips = new List<AnimationClip>();
        // Play state is not copied by Instantiate: a clone starts afresh.
        [NonSerialized] List<AnimationState> m_States;
        [NonSerialized] List<AnimationState> m_Queue = new List<AnimationState>();
        [NonSerialized] AnimationState m_Playing;
        [NonSerialized] ClipTime m_Time;
        [NonSerialized] int m_Gen;

        List<AnimationState> States => m_States ??= m_Clips.Select(c => new AnimationState(c)).ToList();

        public void AddClip(AnimationClip c)
        {
            if (clip == null) clip = c;
            m_Clips.Add(c);
            m_States?.Add(new AnimationState(c));
        }

        public AnimationState this[string name] => States.Find(s => s.clip.name == name);
        public AnimationClip GetClip(string name) => this[name]?.clip;
        public IEnumerator GetEnumerator() => States.GetEnumerator();
        public bool isPlaying => m_Playing != null;

        /// <summary>
        /// The default clip is the first one added, and there is no public clip property to change
        /// it as Unity's Animation has.
        /// </summary>
        public bool Play() => clip != null && Play(clip.name);

        // Stops the others; a clip already playing goes on without rewinding.
        public bool Play(string name)
        {
            AnimationState s = this[name];
            if (s == null) return false;
            m_Queue.Clear();
            if (s != m_Playing) Start(s);
            return true;
        }

        // Plays once the ones playing or queued before it have finished.
        public AnimationState PlayQueued(string name)
        {
            AnimationState s = this[name];
            if (s == null) return null;
            if (m_Playing == null) Start(s); else m_Queue.Add(s);
            return s;
        }

        public void Stop()
        {
            m_Queue.Clear();
            Clear();
        }

        void Clear()
        {
            m_Playing = null;
            m_Time = null;
            m_Gen++;
        }

        void Start(AnimationState s)
        {
            m_Playing = s;
            m_Time = new ClipTime(s.clip, 0);
            m_Gen++;
        }

        internal override void EngineOnEnable()
        {
            if (playAutomatically && m_Playing == null) Play();
        }

        internal override void EngineOnDisable() => Stop();

        internal override void EngineUpdate()
        {
            if (m_Playing == null) return;
            int gen = m_Gen;
            m_Time.Advance(Time.deltaTime * m_Playing.speed, gameObject, () => gen != m_Gen);
            if (gen != m_Gen || m_Playing.clip.isLooping || m_Time.time < m_Playing.clip.length) return;
            Clear();
            if (m_Queue.Count == 0) return;
            AnimationState next = m_Queue[0];
            m_Queue.RemoveAt(0);
            Start(next);
        }
    }
}
