// Stands in for the Unity engine: AnimationClip (a name, a length, looping, events) and the play
// position shared by Animation and Animator.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public readonly float length;
        internal readonly bool isLooping;
        internal readonly List<(float time, string function, object parameter)> events = new List<(float, string, object)>();

        public AnimationClip(string name, float length, bool loop = false)
        {
            this.name = name;
            this.length = length;
            isLooping = loop;
        }

        public void AddEvent(float time, string function, object parameter = null)
        {
            int i = events.Count;
            while (i > 0 && events[i - 1].time > time) i--;
            events.Insert(i, (time, function, parameter));
        }
    }

    // A clip's play position in seconds; a looping clip's time keeps growing, one length a lap.
    internal sealed class ClipTime
    {
        public readonly AnimationClip clip;
        public float time;
        bool fresh = true;

        public ClipTime(AnimationClip clip, float time) { this.clip = clip; this.time = time; }

        public float Length => Math.Max(clip.length, 0.0001f);

        // Moves on by dt, sending each event passed to the object (an event at the start time too,
        // the first time). Stops early when changed() says an event changed what plays.
        public void Advance(float dt, GameObject go, Func<bool> changed)
        {
            float a = time, b = time + dt;
            bool from = fresh;
            fresh = false;
            time = b;
            if (clip.events.Count == 0 || dt < 0) return;
            float len = Length;
            int k0 = clip.isLooping ? (int)Math.Floor(a / len) : 0;
            int k1 = clip.isLooping ? (int)Math.Floor(b / len) : 0;
            for (int k = k0; k <= k1; k++)
                foreach (var e in clip.events.ToArray())
                {
                    float t = k * len + e.time;
                    if (t > b) break;
                    if (t < a || (t == a && !from)) continue;
                    go.SendMessageInternal(e.function, e.parameter);
                    if (changed()) return;
                }
        }
    }
}
