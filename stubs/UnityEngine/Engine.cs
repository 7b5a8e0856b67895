// Stand-in for the Unity engine: the player loop (Engine), lifecycle messages, destruction and scene loading.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("FMOD")] // FMOD clears its state on Engine.Resetting

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> comps = new List<Component>();
        static readonly List<(Object o, double at)> pendingDestroy = new List<(Object, double)>();
        static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        static int pendingScene = -1;
        internal static int sleepDepth; // > 0 while a builder or Instantiate runs: nothing wakes
        internal static string activeScene = "";
        internal static event Action Resetting; // FMOD's static state

        public static int Frame { get; private set; }
        public static bool QuitRequested { get; internal set; }
        public static TextWriter Log = Console.Out;
        public static string PrefsPath { get => PlayerPrefs.path; set => PlayerPrefs.SetPath(value); }
        public static void SavePrefs() => PlayerPrefs.Save();
        public static void Press(KeyCode key, int frames = 1) => Input.Press(key, frames);
        public static IEnumerable<GameObject> AllObjects() => objects.Where(o => !o.destroyed).ToList();

        public static void RegisterScene(string name, Action build) => scenes.Add((name, build));

        internal static void RequestScene(string name)
        {
            int i = scenes.FindIndex(s => s.name == name);
            if (i < 0) Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered");
            else pendingScene = i;
        }
        internal static void RequestScene(int index)
        {
            if (index < 0 || index >= scenes.Count) Debug.LogError("Scene with build index " + index + " couldn't be loaded");
            else pendingScene = index;
        }

        public static void Reset()
        {
            DestroyRoots(true);
            pendingDestroy.Clear(); scenes.Clear(); Coroutines.all.Clear();
            pendingScene = -1; sleepDepth = 0; activeScene = ""; Frame = 0; QuitRequested = false;
            Time.Reset(); Input.Reset(); PlayerPrefs.Reset(); Physics2D.Reset();
            // Random.rng gets the fixed seed 0 on every reset, so runs repeat. Unity seeds its
            // random generator differently at each launch.
            Random.rng = new System.Random(0);
            Application.targetFrameRate = -1; Cursor.visible = true;
            Resetting?.Invoke();
        }

        public static void Step()
        {
            Frame++;
            Time.NextFrame();
            Input.NextFrame();
            foreach (var mb in Live())
                if (!mb.started && IsLive(mb)) { mb.started = true; Messages.Invoke(mb, "Start"); }
            // Physics steps exactly once per frame here, before Update. Unity steps it on a fixed
            // timestep, which can mean zero or several steps in one frame.
            Physics2D.Step();
            Send("Update");
            foreach (var c in comps.ToArray())
                if (!c.destroyed && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.live))
                    try { c.EngineUpdate(); } catch (Exception e) { Debug.LogError(e); }
            Coroutines.Resume(false);
            Send("LateUpdate");
            // OnGUI is sent once per frame here. Unity calls it once per GUI event, so at least
            // twice a frame, for layout and for repaint.
            Send("OnGUI");
            Coroutines.Resume(true);
            var due = pendingDestroy.Where(p => p.at <= Time.timeAsDouble + 1e-6).ToList();
            pendingDestroy.RemoveAll(due.Contains);
            foreach (var p in due) DestroyNow(p.o);
            Sweep();
            Coroutines.all.RemoveAll(c => c.done);
            if (pendingScene >= 0) LoadScene();
        }

        static MonoBehaviour[] Live() => comps.OfType<MonoBehaviour>().Where(IsLive).ToArray();
        static bool IsLive(MonoBehaviour mb) => !mb.destroyed && mb.live;
        static void Send(string msg)
        {
            foreach (var mb in Live()) if (mb.started && IsLive(mb)) Messages.Invoke(mb, msg);
        }

        static void LoadScene()
        {
            var (name, build) = scenes[pendingScene];
            pendingScene = -1;
            DestroyRoots(false);
            activeScene = name;
            sleepDepth++;
            try { build(); } finally { sleepDepth--; }
            WakeAll();
        }

        // Destroys every root object (but those marked DontDestroyOnLoad unless all), then forgets them.
        static void DestroyRoots(bool all)
        {
            foreach (var go in objects.ToList())
                if (!go.destroyed && go.transform.parent == null && (all || !go.dontDestroy)) DestroyGameObject(go);
            Sweep();
        }
        static void Sweep()
        {
            objects.RemoveAll(o => o.destroyed);
            comps.RemoveAll(c => c.destroyed);
        }

        // ---- registration and waking ----
        internal static void Register(GameObject go) => objects.Add(go);
        internal static void RegisterComponent(Component c) => comps.Add(c);
        internal static IEnumerable<T> ComponentsOf<T>() where T : Component => comps.OfType<T>().Where(c => !c.destroyed);
        // Camera.main, EventSystem.current: the first active object whose T is enabled.
        internal static T FirstEnabled<T>() where T : Behaviour => AllObjects().Where(o => o.activeInHierarchy)
            .Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null && c.enabled);

        // Awake then OnEnable for every active object not yet awake, parents first, in creation order.
        internal static void WakeAll()
        {
            foreach (var go in objects.ToList()) WakeWithParents(go);
        }
        static void WakeWithParents(GameObject go)
        {
            if (go.destroyed || !go.activeInHierarchy) return;
            if (go.transform.parent != null) WakeWithParents(go.transform.parent.gameObject);
            WakeObject(go);
        }
        static void WakeObject(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (!c.destroyed && go.activeInHierarchy) Wake(c);
        }
        static void WakeTree(GameObject go)
        {
            WakeObject(go);
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeInHierarchy) WakeTree(child.gameObject);
        }
        static void Wake(Component c)
        {
            if (!(c is Behaviour b)) return;
            if (!b.awoken)
            {
                b.awoken = true;
                if (b is MonoBehaviour mb) Messages.Invoke(mb, "Awake");
            }
            if (!b.destroyed && b.enabled && b.gameObject.activeInHierarchy) SetLive(b, true);
        }
        internal static void WakeComponentIfNeeded(Component c)
        {
            if (sleepDepth == 0 && c.gameObject.activeInHierarchy) Wake(c);
        }
        internal static void WakeClone(GameObject go)
        {
            if (sleepDepth == 0 && go.activeInHierarchy) WakeTree(go);
        }

        internal static void SetLive(Behaviour b, bool on)
        {
            if (b.live == on) return;
            b.live = on;
            if (on) { b.EngineOnEnable(); if (b is MonoBehaviour mb) Messages.Invoke(mb, "OnEnable"); }
            else { b.EngineOnDisable(); if (b is MonoBehaviour mb) Messages.Invoke(mb, "OnDisable"); }
        }

        // Called after SetActive or SetParent changed whether go may be active in the hierarchy.
        internal static void HierarchyChanged(GameObject go, bool before)
        {
            bool after = go.activeInHierarchy;
            if (before == after) return;
            if (after) { if (sleepDepth == 0) WakeTree(go); }
            else SleepTree(go);
        }
        static void SleepTree(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                if (c is Behaviour b) SetLive(b, false);
                if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
            }
            foreach (var child in go.transform.children.ToArray()) SleepTree(child.gameObject);
        }

        // ---- destruction ----
        internal static void DestroyLater(Object o, float t)
        {
            if (o == null) return;
            pendingDestroy.Add((o, t < 0 ? double.MinValue : Time.timeAsDouble + t));
        }

        internal static void DestroyNow(Object o)
        {
            if (o == null) return;
            if (o is GameObject go) DestroyGameObject(go);
            else if (o is Transform) Debug.LogError("Can't destroy Transform component of '" + o.name + "'");
            else if (o is Component c) DestroyComponent(c);
            else o.destroyed = true;
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.destroyed) return;
            SleepTree(go);
            CallOnDestroy(go);
            go.transform.parentField?.children.Remove(go.transform);
            go.transform.parentField = null;
        }
        static void CallOnDestroy(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Messages.Invoke(mb, "OnDestroy");
            foreach (var child in go.transform.children.ToArray()) CallOnDestroy(child.gameObject);
            foreach (var c in go.components) { c.destroyed = true; if (c is MonoBehaviour mb) Coroutines.StopAll(mb); }
            go.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is Behaviour b) SetLive(b, false);
            if (c is MonoBehaviour mb)
            {
                if (mb.awoken) Messages.Invoke(mb, "OnDestroy");
                Coroutines.StopAll(mb);
            }
            c.destroyed = true;
            c.gameObject.components.Remove(c);
        }
    }
}
