// The stand-in renderer: what the screen would show, one line per drawn object.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class ScreenDump
{
    /// <summary>
    /// Each active object with a SpriteRenderer, Image, TMP_Text or Text: sprites by sorting order
    /// (then creation order), then the UI over them in hierarchy order (the Game
    /// object's UI over the scene's). Its path, position, and its
    /// sprite's name [in brackets] or its visible text "in quotes" (maxVisibleCharacters applied).
    /// </summary>
    public static List<string> Lines()
    {
        var all = Engine.AllObjects().ToList();
        var lines = all.Select(go => go.GetComponent<SpriteRenderer>())
            .Where(r => r != null && r.enabled && r.gameObject.activeInHierarchy)
            .OrderBy(r => r.sortingOrder)
            .Select(r => Line(r.gameObject, "[" + r.sprite?.name + "]", r.color.a)).ToList();
        var game = Game.Instance != null ? Game.Instance.gameObject : null;
        foreach (var root in all.Where(go => go.transform.parent == null).OrderBy(go => go == game)) AddUI(root.transform, lines);
        return lines;
    }

    static void AddUI(Transform t, List<string> lines)
    {
        if (!t.gameObject.activeSelf) return;
        var g = t.GetComponent<Graphic>();
        if (g != null && g.enabled)
        {
            if (g is Image image) lines.Add(Line(t.gameObject, "[" + image.sprite?.name + "]", g.color.a));
            else if (g is TMP_Text tmp) lines.Add(Line(t.gameObject, "\"" + Visible(tmp.text, tmp.maxVisibleCharacters) + "\"", g.color.a));
            else if (g is Text text) lines.Add(Line(t.gameObject, "\"" + text.text + "\"", g.color.a));
        }
        for (int i = 0; i < t.childCount; i++) AddUI(t.GetChild(i), lines);
    }

    static string Line(GameObject go, string what, float alpha)
    {
        string path = go.name;
        for (var p = go.transform.parent; p != null; p = p.parent) path = p.gameObject.name + "/" + path;
        var pos = go.transform.position;
        string line = string.Format(CultureInfo.InvariantCulture, "{0} ({1:0.##}, {2:0.##}) {3}", path, pos.x, pos.y, what);
        return alpha < 1 ? line + string.Format(CultureInfo.InvariantCulture, " alpha {0:0.##}", alpha) : line;
    }

    /// <summary>Rich text as shown: tags dropped, a sprite tag shown as [sprite N], the first max characters.</summary>
    public static string Visible(string text, int max)
    {
        var sb = new StringBuilder();
        int shown = 0;
        for (int i = 0; i < text.Length && shown < max; i++)
        {
            int end = text[i] == '<' ? text.IndexOf('>', i) : -1;
            if (end < 0) { sb.Append(text[i]); shown++; continue; }
            string tag = text.Substring(i + 1, end - i - 1);
            if (tag.StartsWith("sprite")) { sb.Append("[sprite " + tag.Substring(6).TrimStart('=') + "]"); shown++; }
            i = end;
        }
        return sb.ToString();
    }
}
