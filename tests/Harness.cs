// Runs the game inside a test as the start does: the start's own scene builders, keys pressed on
// frames, and the log kept for the test to read. Tests run one at a time (the engine is global).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class GameRun : IDisposable
{
    /// <summary>Frames from the start until the title's menu is up and its fade-in done.</summary>
    public const int MenuShown = 170;

    // The game's static fields as they were before any game code ran; each run starts from them,
    // as a new start of the program would.
    static List<(FieldInfo field, object value)> s_Statics;

    readonly StringWriter m_Log = new StringWriter();

    /// <summary>Starts the program from its first scene, with prefs as its PlayerPrefs file.</summary>
    public GameRun(string prefs = null)
    {
        Engine.Reset();
        if (s_Statics == null)
        {
            s_Statics = typeof(Game).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters)
                .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(f => !f.IsLiteral && !f.IsInitOnly).Select(f => (f, f.GetValue(null))).ToList();
        }
        s_Statics.ForEach(s => s.field.SetValue(null, s.value));
        Program.Start(m_Log, prefs);
        Frames(1);
    }

    /// <summary>From the title, loads a story point as the debug menu does (newGamePlus: its "Next
    /// Hardmode"), and runs until its story starts.</summary>
    public static GameRun StartAt(string sceneRoom, string questKnot, string prefs = null, bool newGamePlus = false)
    {
        var run = new GameRun(prefs);
        Game.PendingNewGamePlus = newGamePlus;
        Loading.LoadFromPoint(new Settings.StoryPoint { sceneRoom = sceneRoom, questKnot = questKnot });
        run.Until("STORYPOINT START");
        return run;
    }

    /// <summary>A prefs file, as an earlier run of the game left it: finished runs and maybe a save.</summary>
    public static string Prefs(bool save = false, int runsCompleted = 0)
    {
        string path = Path.Combine(Path.GetTempPath(), "prefs-" + Path.GetRandomFileName() + ".json");
        using (new GameRun(path))
        {
            Game.Options.RunCompleted = runsCompleted;
            Game.Options.Save();
            if (save)
            {
                Game.Instance.m_Save.Save("Town", "StreetStart");
            }
        }
        return path;
    }

    public string Log => m_Log.ToString();

    public int Count(string text) => Regex.Matches(Log, Regex.Escape(text)).Count;

    public static string Scene => SceneManager.GetActiveScene().name;

    public static GameObject Selected => EventSystem.current.currentSelectedGameObject;

    public static void Near(GameObject go, float x, float y, float within = 0.01f) =>
        Assert.InRange(Vector2.Distance(new Vector2(x, y), go.transform.position), 0, within);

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

    /// <summary>Holds key for frames, stepping them.</summary>
    public GameRun Hold(KeyCode key, int frames)
    {
        Press(key, frames, frames);
        return this;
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

    /// <summary>Runs frames until done, failing past max frames; before each, closes a line shown
    /// in full as a player would, or else calls each.</summary>
    public void Until(Func<bool> done, int max = 3000, Action each = null)
    {
        for (int i = 0; i < max && !done(); i++)
        {
            if (!CloseLine()) each?.Invoke();
            Frames(1);
        }
        Assert.True(done(), Tail());
    }

    /// <summary>Closes the lines shown until no dialogue has run for 25 frames, or with text until
    /// it is logged.</summary>
    public void Talk(string text = null, int max = 3000)
    {
        int from = Log.Length, quiet = 0;
        bool Quiet() => (quiet = Game.cutscene.currentDialogue == null && !Game.UI.m_Message.isVisible ? quiet + 1 : 0) > 25;
        Until(() => text == null ? Quiet() : Log.IndexOf(text, from) >= 0, max);
    }

    /// <summary>Presses A where the story waits for it, or Space on a line shown in full.</summary>
    bool CloseLine()
    {
        if (Game.Instance == null) return false;
        if (Game.cutscene.pendingPressA) Engine.Press(KeyCode.A);
        else if (Game.UI.m_Message.isVisible && Game.UI.m_Message.textType.shownFullText()) Engine.Press(KeyCode.Space);
        else return false;
        return true;
    }

    public string Tail(int lines = 40)
    {
        var all = Log.Split('\n');
        return string.Join("\n", all.Skip(Math.Max(0, all.Length - lines)));
    }

    /// <summary>Ends the run; no run may have logged an exception.</summary>
    public void Dispose()
    {
        Engine.Reset();
        Assert.DoesNotContain("Exception", Log);
    }
}
