// The Game object that every scene a player can be in holds (Game.Awake drops a second copy): the
// game's services, its quests, the camera, the player and its skins, the event system and the UI.
using System.Collections.Generic;
using InControl;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

public static class GameBuilder
{
    /// <summary>Quests and side quests: Dialogues on the stories Stories/NAME.json; a missing story is left out.</summary>
    public static readonly List<string> Quests = new List<string> { "Ch1Intro", "Ch1Shop", "Ch13Ending" };
    public static readonly List<string> SideQuests = new List<string> { "SideQuest" };

    /// <summary>Settings' story points; the first is where a new game starts.</summary>
    public static readonly List<Settings.StoryPoint> StoryPoints = new List<Settings.StoryPoint>
    {
        new Settings.StoryPoint { name = "Chapter 1", sceneRoom = "Town/StreetStart", questKnot = "Ch1Intro/start" },
    };

    /// <summary>The player's skins (Player finds them by name) and each one's animations.</summary>
    public static readonly string[] Skins = { "normal", "party", "drunk", "drunkFrown", "office", "officedrunk", "subris" };
    static readonly string[] SkinAnims = { "idle", "walk", "run", "back", "wait", "bounce", "hop" };

    public static Settings CreateSettings()
    {
        var settings = ScriptableObject.CreateInstance<Settings>();
        settings.name = "Settings";
        settings.points = new List<Settings.StoryPoint>(StoryPoints);
        return settings;
    }

    /// <summary>Builds the Game object (a root, so first in the scene: it wakes first).</summary>
    public static Game Build()
    {
        var root = Make.Obj("Game");
        var game = root.AddComponent<Game>();
        var cutscene = game.m_Cutscene = root.AddComponent<Cutscene>();
        game.m_Save = root.AddComponent<SaveGame>();
        game.stats = root.AddComponent<Stats>();
        game.smakTalk = root.AddComponent<SmakTalk>();
        game.smakTalk.wordSprites = Make.Sprites(FightContent.SmakWords);
        game.m_AudioManager = root.AddComponent<AudioManager>();
        root.AddComponent<DebugMenu>();

        game.settings = CreateSettings();
        var symbols = ScriptableObject.CreateInstance<TMP_SpriteAsset>();
        symbols.name = "InputSymbols";
        symbols.spriteNames.Add("Keyboard_Space");   // the one symbol PlayerActions shows for the keyboard's bindings
        game.inputSpriteAsset = symbols;
        game.m_CarSkins = new[] { new Sprite("car_red"), new Sprite("car_blue") };

        cutscene.m_Quests = Dialogues(root, Quests);
        cutscene.m_SideQuests = Dialogues(root, SideQuests);

        // Inactive until Game.Awake turns it on, so a dropped second copy never runs it.
        var events = Make.Obj("EventSystem", root, active: false);
        game.m_EventSystem = events.AddComponent<EventSystem>();
        game.InputModule = events.AddComponent<InControlInputModule>();

        var ui = GameUIBuilder.Build(root);
        game.ui = ui;

        var cam = Make.Obj("Main Camera", root);
        cam.transform.position = new Vector3(0, 0, -10);
        game.m_MainCamera = cam.AddComponent<Camera>();
        game.m_MainCamera.orthographicSize = 72;
        var controller = game.m_CameraController = cam.AddComponent<CameraController>();
        controller.GrayScale = cam.AddComponent<Grayscale>();
        controller.GrayScale.enabled = false;
        controller.m_ShakeUIRectTransform = ui.transform.Find("Shake") as RectTransform;
        controller.UltraAttackAnimation = ui.transform.Find("UltraAttack").GetComponent<Animation>();

        game.m_Player = BuildPlayer(root);
        return game;
    }

    static List<Dialogue> Dialogues(GameObject root, List<string> names)
    {
        var list = new List<Dialogue>();
        foreach (var name in names)
            if (Make.Story(name) != null) list.Add(Make.Dialogue(name, root));
        return list;
    }

    static Player BuildPlayer(GameObject root)
    {
        var go = Make.Obj("Player", root);
        var player = go.AddComponent<Player>();
        player.walkEvent = "event:/player/footstep";
        Make.Trigger(go, 0, 0, 12, 4);
        go.AddComponent<Rigidbody2D>();
        foreach (var skin in Skins)
        {
            // Inactive: setDress turns the worn one on (and wakes it).
            var renderer = Make.Sprite(skin, go, skin + "_idle", active: false);
            var names = skin == "normal" ? SkinAnims : skin == "subris" ? new[] { "idle", "run", "back", "hop" } : new[] { "idle", "walk", "run", "back", "hop" };
            Make.AnimSprite(renderer.gameObject, skin, names);
            renderer.gameObject.AddComponent<UpdateDepth>();
            player.Skins.Add(renderer.gameObject);
        }
        return player;
    }
}
