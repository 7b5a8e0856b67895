// Runs the game inside a test as the start does: the start's own scene builders, keys pressed on
// frames, and the log kept for the test to read. Tests run one at a time (the engine is global).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class GameRun : IDisposable
{
    // The game's static fields as they were before any game code ran; each run starts from them,
    // as a new start of the program would.
    static List<(FieldInfo field, object value)> s_Statics;

    readonly StringWriter m_Log = new StringWriter();

    public GameRun(string prefs = null, bool start = true)
    {
        Engine.Reset();
        if (s_Statics == null)
        {
            s_Statics = typeof(Game).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters)
                .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(f => !f.IsLiteral && !f.IsInitOnly).Select(f => (f, f.GetValue(null))).ToList();
        }
        s_Statics.ForEach(s => s.field.SetValue(null, s.value));
        Engine.Log = m_Log;
        Scenes.Register();
        Engine.PrefsPath = prefs;
        if (start)
        {
            Start();
        }
    }

    /// <summary>Loads the first scene, as the start does.</summary>
    public void Start()
    {
        SceneManager.LoadScene(0);
        Frames(1);
    }

    public string Log => m_Log.ToString();

    public void Frames(int n)
    {
        for (int i = 0; i < n && !Engine.QuitRequested; i++)
        {
            Engine.Step();
        }
    }

    /// <summary>Presses key for held frames, then runs after more frames.</summary>
    public void Press(KeyCode key, int after = 20, int held = 1)
    {
        Engine.Press(key, held);
        Frames(after);
    }

    /// <summary>Runs frames until the log holds text; fails past max frames.</summary>
    public void Until(string text, int max = 3000)
    {
        for (int i = 0; i < max && !Log.Contains(text); i++)
        {
            Engine.Step();
        }
        Assert.True(Log.Contains(text), "not in the log: " + text + "\n" + Tail());
    }

    public string Tail(int lines = 40)
    {
        var all = Log.Split('\n');
        return string.Join("\n", all.Skip(Math.Max(0, all.Length - lines)));
    }

    public void Dispose()
    {
        Engine.Reset();
    }
}
