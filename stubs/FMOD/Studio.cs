// Stand-in for the FMOD Studio API (namespace FMOD.Studio): event instances and buses that keep their
// state and play nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace FMOD.Studio
{
    public enum STOP_MODE { ALLOWFADEOUT }
    public enum PLAYBACK_STATE { PLAYING, STOPPED }

    // What one created event instance holds; EventInstance handles share it.
    internal class EventState
    {
        internal static readonly List<EventState> Playing = new List<EventState>();
        internal string path;
        internal float volume = 1, pitch = 1;
        internal readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        internal EventState(string path) { this.path = path; }
        internal bool playing => Playing.Contains(this);
    }

    // A handle; the default value is an invalid handle whose calls do nothing and report nothing playing.
    public struct EventInstance
    {
        readonly EventState s;
        internal EventInstance(EventState s) { this.s = s; }
        internal bool isValid => s != null;

        public void start()
        {
            if (s == null) return;
            if (!s.playing) EventState.Playing.Add(s);
            Debug.Log("FMOD start " + s.path);
        }

        public void stop(STOP_MODE mode) => EventState.Playing.Remove(s);

        // The instance is freed by FMOD once stopped; here the state simply stays with its handles.
        public void release() { }

        public void getPlaybackState(out PLAYBACK_STATE state) =>
            state = s != null && s.playing ? PLAYBACK_STATE.PLAYING : PLAYBACK_STATE.STOPPED;

        public void set3DAttributes(ATTRIBUTES_3D attributes) { }

        public void getVolume(out float volume, out float finalvolume) => volume = finalvolume = s == null ? 0 : s.volume;

        public void setVolume(float volume) { if (s != null) s.volume = volume; }

        public void getPitch(out float pitch, out float finalpitch) => pitch = finalpitch = s == null ? 0 : s.pitch;

        public void setPitch(float pitch) { if (s != null) s.pitch = pitch; }

        public void setParameterValue(string name, float value) { if (s != null) s.parameters[name] = value; }
    }

    internal class BusState
    {
        internal string path;
        internal float volume = 1;
    }

    // A handle on a mixer bus ("bus:/" is the master bus, "bus:/Music" a group under it).
    public struct Bus
    {
        readonly BusState b;
        internal Bus(BusState b) { this.b = b; }

        public void setVolume(float volume)
        {
            b.volume = volume;
            Debug.Log("FMOD " + b.path + " volume " + volume.ToString(CultureInfo.InvariantCulture));
        }

        // Events are taken to belong to the bus named like their folder: bus:/Music holds event:/music/...;
        // the master bus "bus:/" holds every event.
        public void stopAllEvents(STOP_MODE mode)
        {
            string folder = b.path.Substring("bus:/".Length);
            string prefix = folder.Length == 0 ? "event:/" : "event:/" + folder + "/";
            foreach (var s in EventState.Playing.ToArray())
                if (s.path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    new EventInstance(s).stop(mode);
        }
    }
}
