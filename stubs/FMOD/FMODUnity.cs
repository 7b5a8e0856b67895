// Stand-in for FMOD's Unity integration (namespace FMODUnity): RuntimeManager, RuntimeUtils,
// StudioEventEmitter and the [EventRef] inspector attribute. No FMODUnity.Settings: the game's own
// global Settings class must be the one TitleScreen.cs sees.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    // Marks a string field as an FMOD event path ("event:/...") in the inspector.
    [AttributeUsage(AttributeTargets.Field)]
    public class EventRefAttribute : Attribute { }

    public static class RuntimeManager
    {
        static readonly Dictionary<string, BusState> buses = new Dictionary<string, BusState>();
        static readonly Dictionary<Guid, string> paths = new Dictionary<Guid, string>();

        // A test's Engine.Reset starts the audio engine afresh too.
        static RuntimeManager() => Engine.Resetting += () => { buses.Clear(); paths.Clear(); EventState.Playing.Clear(); };

        public static Bus GetBus(string path)
        {
            if (!buses.TryGetValue(path, out var b)) buses[path] = b = new BusState { path = path };
            return new Bus(b);
        }

        // Fire and forget: nothing keeps it, so it only prints that it started.
        public static void PlayOneShot(string path, Vector3 position)
        {
            Debug.Log("FMOD start " + path);
        }

        public static EventInstance CreateInstance(string path) => new EventInstance(new EventState(path));

        public static EventInstance CreateInstance(Guid guid) =>
            paths.TryGetValue(guid, out var path) ? CreateInstance(path) : default;

        // Every path has a fixed GUID (from its hash), remembered so CreateInstance(Guid) finds the path.
        public static Guid PathToGUID(string path)
        {
            var guid = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(path)));
            paths[guid] = path;
            return guid;
        }
    }

    public static class RuntimeUtils
    {
        public static ATTRIBUTES_3D To3DAttributes(Vector3 position) => new ATTRIBUTES_3D();
    }

    // The game event on which an emitter plays its Event by itself.
    public enum EmitterGameEvent { None, ObjectStart }

    // Plays its Event when Play() is called, or when its object starts if PlayEvent says so, reusing
    // one instance.
    public class StudioEventEmitter : MonoBehaviour
    {
        [EventRef] public string Event;
        public EmitterGameEvent PlayEvent;
        EventInstance instance;
        public EventInstance EventInstance => instance;

        public void Play()
        {
            if (string.IsNullOrEmpty(Event)) return;
            if (!instance.isValid) instance = RuntimeManager.CreateInstance(Event);
            instance.start();
        }

        void Start()
        {
            if (PlayEvent == EmitterGameEvent.ObjectStart) Play();
        }
    }
}
