// Helpers for the scene builders: what a Unity scene file holds (objects, components, placeholder
// art, UI wiring), made in code.
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public static class Make
{
    /// <summary>A GameObject under parent (null: a root) at local (x, y).</summary>
    public static GameObject Obj(string name, GameObject parent = null, float x = 0, float y = 0, bool active = true)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = new Vector3(x, y, 0);
        if (!active) go.SetActive(false);
        return go;
    }

    /// <summary>Obj with a RectTransform (a UI object).</summary>
    public static RectTransform Rect(string name, GameObject parent, float x = 0, float y = 0, bool active = true)
    {
        var rt = Obj(name, parent, 0, 0, active).AddComponent<RectTransform>();
        rt.anchoredPosition = new Vector2(x, y);
        return rt;
    }

    public static Image Image(string name, GameObject parent, string sprite, float x = 0, float y = 0, bool active = true)
    {
        var image = Rect(name, parent, x, y, active).gameObject.AddComponent<Image>();
        image.sprite = sprite == null ? null : new Sprite(sprite);
        return image;
    }

    public static TMP_Text Text(string name, GameObject parent, string text = "", float x = 0, float y = 0, bool active = true)
    {
        var label = Rect(name, parent, x, y, active).gameObject.AddComponent<TMP_Text>();
        label.text = text;
        return label;
    }

    public static SpriteRenderer Sprite(string name, GameObject parent, string sprite, float x = 0, float y = 0, bool active = true)
    {
        var renderer = Obj(name, parent, x, y, active).AddComponent<SpriteRenderer>();
        renderer.sprite = new Sprite(sprite);
        return renderer;
    }

    /// <summary>A trigger collider on go (centre offset x, y; size w x h).</summary>
    public static BoxCollider2D Trigger(GameObject go, float x, float y, float w, float h)
    {
        var box = go.AddComponent<BoxCollider2D>();
        box.offset = new Vector2(x, y);
        box.size = new Vector2(w, h);
        box.isTrigger = true;
        return box;
    }

    /// <summary>A button with its label text, wired to onClick.</summary>
    public static Button Button(string name, GameObject parent, string label, float x, float y, UnityAction onClick)
    {
        var button = Text(name, parent, label, x, y).gameObject.AddComponent<Button>();
        button.onClick.AddListener(onClick);
        return button;
    }

    /// <summary>An EventTrigger whose move listener is handler (OptionsMenu's On...Moved).</summary>
    public static void OnMove(Selectable target, Action<BaseEventData> handler)
    {
        target.gameObject.AddComponent<EventTrigger>().AddMoveListener(handler);
    }

    /// <summary>Explicit navigation: Up/Down (or Left/Right) between neighbours, in order.</summary>
    public static void Nav(bool vertical, params Selectable[] items)
    {
        for (int i = 0; i < items.Length; i++)
        {
            var prev = i > 0 ? items[i - 1] : null;
            var next = i < items.Length - 1 ? items[i + 1] : null;
            if (vertical) { items[i].selectOnUp = prev; items[i].selectOnDown = next; }
            else { items[i].selectOnLeft = prev; items[i].selectOnRight = next; }
        }
    }

    public static AnimationClip Clip(string name, float length = 0.5f, bool loop = false)
    {
        return new AnimationClip(name, length, loop);
    }

    /// <summary>A legacy Animation holding clips of 0.5 s by name; plays only when told.</summary>
    public static Animation Anim(GameObject go, params string[] clips) => Anim(go, Array.ConvertAll(clips, c => Clip(c)));

    /// <summary>A legacy Animation holding clips; plays only when told.</summary>
    public static Animation Anim(GameObject go, params AnimationClip[] clips)
    {
        var anim = go.AddComponent<Animation>();
        anim.playAutomatically = false;
        foreach (var c in clips) anim.AddClip(c);
        return anim;
    }

    /// <summary>The clip with one more event: function(target) at time (e.g. an AnimationActivator's Activate).</summary>
    public static AnimationClip Event(AnimationClip clip, float time, string function, string target)
    {
        clip.AddEvent(time, function, target);
        return clip;
    }

    /// <summary>The clip shows target at its start and hides it at its end (go: the object it animates).</summary>
    public static AnimationClip Shows(GameObject go, AnimationClip clip, GameObject target)
    {
        Activator(go, target);
        return Event(Event(clip, 0, "Activate", target.name), clip.length, "Deactivate", target.name);
    }

    /// <summary>go's AnimationActivator (added once) with more targets, which its clips' events turn on and off.</summary>
    public static AnimationActivator Activator(GameObject go, params GameObject[] targets)
    {
        var activator = go.GetComponent<AnimationActivator>() ?? go.AddComponent<AnimationActivator>();
        activator.targets.AddRange(targets);
        return activator;
    }

    /// <summary>An AnimatedSprite animation of count placeholder frames "prefix_name_i" (one: "prefix_name") at 8 fps.</summary>
    public static AnimatedSprite.AnimatedSpriteAnimation Frames(string prefix, string name, int count = 1, bool loop = true)
    {
        var frames = new Sprite[count];
        for (int i = 0; i < count; i++) frames[i] = new Sprite(prefix + "_" + name + (count == 1 ? "" : "_" + i));
        return new AnimatedSprite.AnimatedSpriteAnimation { m_Name = name, m_Frames = frames, m_Loop = loop, m_FPS = 8 };
    }

    /// <summary>An AnimatedSprite on go with a looping one-frame animation per name.</summary>
    public static AnimatedSprite AnimSprite(GameObject go, string prefix, params string[] names)
    {
        var sprite = go.AddComponent<AnimatedSprite>();
        sprite.m_Animations = Array.ConvertAll(names, n => Frames(prefix, n));
        return sprite;
    }

    public static List<Sprite> Sprites(params string[] names) => new List<Sprite>(Array.ConvertAll(names, n => new Sprite(n)));

    /// <summary>The compiled ink story Stories/NAME.json as a TextAsset named NAME, or null.</summary>
    public static TextAsset Story(string name)
    {
        string path = Path.Combine(AppContext.BaseDirectory, "Stories", name + ".json");
        return File.Exists(path) ? new TextAsset(File.ReadAllText(path)) { name = name } : null;
    }

    /// <summary>A Dialogue named name under parent, on the story Stories/STORY.json (story: name if not given).</summary>
    public static Dialogue Dialogue(string name, GameObject parent, string story = null)
    {
        var dialogue = Obj(name, parent).AddComponent<Dialogue>();
        dialogue.m_InkJSONAsset = Story(story ?? name);
        return dialogue;
    }
}

/// <summary>
/// Stands in for what the Unity clips animate on their objects: an animation event Activate(name) or
/// Deactivate(name) turns the named target on or off.
/// </summary>
public class AnimationActivator : MonoBehaviour
{
    public List<GameObject> targets = new List<GameObject>();

    void Activate(string name) => targets.Find(t => t.name == name).SetActive(true);
    void Deactivate(string name) => targets.Find(t => t.name == name).SetActive(false);
}

/// <summary>
/// Stands in for Unity's automatic vertical navigation: Up/Down step between the items that are
/// shown, in order.
/// </summary>
public class MenuNavigation : MonoBehaviour
{
    public List<Selectable> items = new List<Selectable>();

    void Start() => LateUpdate();

    void LateUpdate() => Make.Nav(true, items.FindAll(s => s.gameObject.activeSelf).ToArray());
}
