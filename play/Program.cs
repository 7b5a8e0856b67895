// The start: plays the Unity player's part. Registers the scene builders, loads the first scene
// and steps frames, pressing the keys of a keys file; prints the log.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    const string Usage = "usage: play [--frames N] [--keys FILE] [--prefs FILE]";

    public static int Main(string[] args)
    {
        int frames = 3600;
        string keysFile = null, prefs = "prefs.json";
        try
        {
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : throw new FormatException(Usage);
                switch (args[i])
                {
                    case "--frames": frames = int.Parse(value); break;
                    case "--keys": keysFile = value; break;
                    case "--prefs": prefs = value; break;
                    default: throw new FormatException(Usage);
                }
                i++;
            }
            var keys = keysFile == null ? new List<(int, string, int)>() : ReadKeys(keysFile);
            Run(frames, keys, prefs);
            return 0;
        }
        catch (Exception e) when (e is FormatException || e is IOException)
        {
            Console.Error.WriteLine(e.Message);
            return 2;
        }
    }

    /// <summary>
    /// A keys file: one line a press, "FRAME KEY [FRAMES_HELD]" (KEY a KeyCode name), or "FRAME screen"
    /// to print the screen after that frame; '#' starts a comment.
    /// </summary>
    public static List<(int frame, string key, int held)> ReadKeys(string path)
    {
        var keys = new List<(int, string, int)>();
        int n = 0;
        foreach (string raw in File.ReadAllLines(path))
        {
            n++;
            string[] parts = raw.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) continue;
            int frame = 0, held = 1;
            bool ok = parts.Length <= 3 && int.TryParse(parts[0], out frame) && parts.Length >= 2
                && (parts[1] == "screen" ? parts.Length == 2 : Enum.TryParse(parts[1], out KeyCode _))
                && (parts.Length < 3 || int.TryParse(parts[2], out held) && held > 0);
            if (!ok) throw new FormatException(path + ":" + n + ": expected 'FRAME KEY [FRAMES_HELD]' or 'FRAME screen': " + raw);
            keys.Add((frame, parts[1], held));
        }
        return keys;
    }

    /// <summary>Runs the game from the first scene for at most frames frames or until it quits.</summary>
    public static void Run(int frames, List<(int frame, string key, int held)> keys, string prefs)
    {
        Start(Console.Out, prefs);
        while (!Engine.QuitRequested && Engine.Frame < frames)
        {
            int next = Engine.Frame + 1;
            foreach (var k in keys)
                if (k.frame == next && k.key != "screen") Engine.Press(Enum.Parse<KeyCode>(k.key), k.held);
            Engine.Step();
            foreach (var k in keys)
                if (k.frame == next && k.key == "screen") PrintScreen();
        }
        Engine.SavePrefs();
        Console.Out.Flush();
    }

    /// <summary>Registers the scenes, reads prefs and asks for the first scene (it loads at the end of the next frame).</summary>
    public static void Start(TextWriter log, string prefs)
    {
        Engine.Log = log;
        Scenes.Register();
        Engine.PrefsPath = prefs;
        SceneManager.LoadScene(0);
    }

    public static void PrintScreen()
    {
        Console.WriteLine("[" + Engine.Frame + "] SCREEN");
        foreach (string line in ScreenDump.Lines()) Console.WriteLine("    " + line);
    }
}
