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
        internal bool playing;
        internal float volume = 1, pitch = 1;
        internal ATTRIBUTES_3D attributes;
        internal readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        internal EventState(string path) { this.path = path; }
    }

    // A handle; the default value is an invalid handle whose calls fail and report nothing playing.
    public struct EventInstance
    {
        readonly EventState s;
        internal EventInstance(EventState s) { this.s = s; }
        internal bool isValid => s != null;

        public RESULT start()
        {
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            if (!s.playing) EventState.Playing.Add(s);
            s.playing = true;
            Debug.Log("FMOD start " + s.path);
            return RESULT.OK;
        }

        public RESULT stop(STOP_MODE mode)
        {
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.playing = false;
            EventState.Playing.Remove(s);
            return RESULT.OK;
        }

        // The instance is freed by FMOD once stopped; here the state simply stays with its handles.
        public RESULT release() => s == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            state = s != null && s.playing ? PLAYBACK_STATE.PLAYING : PLAYBACK_STATE.STOPPED;
            return s == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
        {
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.attributes = attributes;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume, out float finalvolume)
        {
            volume = finalvolume = s == null ? 0 : s.volume;
            return s == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT setVolume(float volume)
        {
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.volume = volume;
            return RESULT.OK;
        }

        public RESULT getPitch(out float pitch, out float finalpitch)
        {
            pitch = finalpitch = s == null ? 0 : s.pitch;
            return s == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT setPitch(float pitch)
        {
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.pitch = pitch;
            return RESULT.OK;
        }

        public RESULT setParameterValue(string name, float value)
        {
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.parameters[name] = value;
            return RESULT.OK;
        }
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

        public RESULT setVolume(float volume)
        {
            b.volume = volume;
            Debug.Log("FMOD " + b.path + " volume " + volume.ToString(CultureInfo.InvariantCulture));
            return RESULT.OK;
        }

        // Events are taken to belong to the bus named like their folder: bus:/Music holds event:/music/...;
        // the master bus "bus:/" holds every event.
        public RESULT stopAllEvents(STOP_MODE mode)
        {
            string folder = b.path.Substring("bus:/".Length);
            string prefix = folder.Length == 0 ? "event:/" : "event:/" + folder + "/";
            foreach (var s in EventState.Playing.ToArray())
                if (s.path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    new EventInstance(s).stop(mode);
            return RESULT.OK;
        }
    }
}
