// New Game plays Ch1Intro in Town/Street (lines, a choice, the task, tags, the
// cutscene commands), and after a finished run Left Control fast-forwards it.
using System.Globalization;
using UnityEngine;
using Xunit;
using static GameRun;

/// <summary>
/// xUnit makes a new instance for each test and calls Dispose after it, so every test's run is
/// reset and checked for logged exceptions without a using block.
/// </summary>
public class NewGameStoryTests : System.IDisposable
{
    /// <summary>
    /// Set only by Start, so each test must call Start before stepping, reading the log or
    /// disposing.
    /// </summary>
    GameRun run;
    (int frame, KeyCode key, int held)[] keys;

    // New Game at 200; Space closes each line; Down picks the second choice; A ends the press_A hold;
    // Tab shows and hides the phone; C calls (use_phone).
    static readonly (int, KeyCode, int)[] NewGameKeys =
    {
        (200, KeyCode.Return, 1), (460, KeyCode.Space, 1), (620, KeyCode.Space, 1), (640, KeyCode.DownArrow, 1),
        (660, KeyCode.Space, 1), (700, KeyCode.Space, 1), (740, KeyCode.Space, 1), (820, KeyCode.Space, 1),
        (900, KeyCode.Space, 1), (1100, KeyCode.Space, 1), (1140, KeyCode.Space, 1), (1260, KeyCode.Space, 1),
        (1340, KeyCode.Space, 1), (1460, KeyCode.Space, 1), (1500, KeyCode.A, 1), (1580, KeyCode.Space, 1),
        (1620, KeyCode.Space, 1), (1660, KeyCode.Space, 1), (1700, KeyCode.Space, 1),
        (1900, KeyCode.Tab, 1), (2000, KeyCode.Tab, 1), (2060, KeyCode.C, 1), (2100, KeyCode.Space, 1),
        (2140, KeyCode.Space, 1), (2180, KeyCode.Space, 1), (2220, KeyCode.Space, 1), (2260, KeyCode.Space, 1),
    };

    /// <summary>
    /// Builds a fresh GameRun from the first scene with the given prefs file, and keeps the key
    /// table that StepTo replays.
    /// </summary>
    void Start((int, KeyCode, int)[] presses, string prefs = null)
    {
        run = new GameRun(prefs);
        keys = presses;
    }

    public void Dispose() => run.Dispose();

    /// <summary>Runs to frame, pressing the keys of the table on their frames.</summary>
    void StepTo(int frame)
    {
        // Advances one frame at a time. Before each step it presses every table key whose frame is
        // the next frame number, so a key listed at 200 goes down as frame 200 is stepped. If the
        // target frame has already passed, nothing runs and earlier table keys are not replayed.
        while (Engine.Frame < frame)
        {
            foreach (var k in keys) if (k.frame == Engine.Frame + 1) Engine.Press(k.key, k.held);
            run.Frames(1);
        }
    }

    [Fact]
    public void NewGameLoadsFirstStoryPointAndShowsItsFirstLine()
    {
        // The table presses Return at frame 200 for New Game. At 300 the scene is still Title, and
        // by 400 the first story point has loaded.
        Start(NewGameKeys);
        StepTo(300);
        Assert.Equal("Title", Scene);
        StepTo(400);
        Assert.Equal("Town", Scene);
        Assert.Equal("Street", RoomList.currentRoom.name);
        Near(Game.player.gameObject, 0, -20, 1);
        Assert.Equal("Ch1Intro", Game.cutscene.currentQuest.name);
        Assert.Contains("LOADING FIXED POINT Town/StreetStart", run.Log);
        Assert.True(Game.UI.m_Message.isVisible);
        Assert.Equal("Tris", Game.UI.m_Message.m_CharacterName.text);
        Assert.Equal("Brain_base", Game.UI.m_Message.FullPortrait.sprite.name);
    }

    [Fact]
    public void DialogueShowsLinesChoiceTagsTaskPhoneAndCall()
    {
        Start(NewGameKeys);
        // Frame 650 is ten frames after Down at 640 and before the Space at 660, so the choice is
        // still open with its second option selected.
        StepTo(650);
        Assert.True(Game.UI.m_Message.AreOptionsVisible);
        Assert.Equal(1, Game.UI.m_Message.selectedOption);
        StepTo(1290);
        var text = run.Log;
        Assert.Contains("Ch1Intro Dialogue Tris: Five more minutes...", text);
        Assert.Contains("FMOD start event:/cutscene/ding", text);
        Assert.Equal("Meet Luka at the shop.", Game.SaveData.task);
        Assert.True(Game.UI.m_Hints.transform.Find("move").gameObject.activeSelf);
        Assert.Equal("Tris_Party_base", Game.UI.m_Message.FullPortrait.sprite.name);
        // Stops one frame before the Space at 1580, so the hint line is still on screen and fully
        // typed.
        StepTo(1579);
        Assert.StartsWith("Press <color=#00ffffff>TAB</color> for the task", Game.UI.m_Message.m_Label.text);
        Assert.True(Game.UI.m_Message.textType.shownFullText());
        // Tab at 1900 has opened the task panel, and the next Tab at 2000 has not yet closed it.
        StepTo(1990);
        Assert.Contains("SideQuest Dialogue Stranger:", run.Log);
        Assert.True(Game.UI.m_TaskUI.visible);
        Assert.Equal("Meet Luka at the shop.", Game.UI.m_TaskUI.taskTextType.m_TMTextField.text);
        StepTo(2300);
        Assert.Contains("Ch1Intro Dialogue Luka: Hurry", run.Log);
        Assert.Equal("Ch1Shop", Game.cutscene.currentQuest.name);
        Assert.Equal("Go to the shop.", Game.SaveData.task);
    }

    [Fact]
    public void CutsceneCommandsActOnTheNamedObjectsAndHoldTheStory()
    {
        Start(NewGameKeys);
        // Frame 380 comes before the first Space at 460. The story is held by a cutscene command
        // and shows no message.
        StepTo(380);
        Assert.True(Game.cutscene.isWaiting);
        Assert.False(Game.UI.m_Message.isVisible);
        Assert.Equal("music/intro", Game.SaveData.cutsceneMusic);
        StepTo(500);
        // This A is pressed at frame 500 on top of the table's keys; the table's own A comes much
        // later, at 1500.
        Engine.Press(KeyCode.A);
        StepTo(520);
        Assert.True(Game.cutscene.isWaiting);
        Assert.Contains("FMOD start event:/oldApt/doit_pop", run.Log);
        StepTo(600);
        Near(GameObject.Find("Luka"), -30, -10, 1);
        StepTo(850);
        Assert.Equal("party", Game.player.CurrentDressName);
        StepTo(1090);
        Assert.Equal(172, Game.sceneCamera.transform.position.x, 1);
        Assert.True(GameObject.Find("ShopDoorOpen").activeSelf);
        Assert.True(GameObject.Find("ShopSignLit").activeSelf);
        var shake = Game.Instance.m_CameraController.m_ShakeUIRectTransform;
        float left = 0, right = 0;
        // Steps one frame at a time up to 1170, keeping the smallest and largest shake offsets.
        // Both start at 0, so the check passes only if the shake moved to both sides of its rest
        // position.
        while (Engine.Frame < 1170)
        {
            StepTo(Engine.Frame + 1);
            (left, right) = (Mathf.Min(left, shake.anchoredPosition.x), Mathf.Max(right, shake.anchoredPosition.x));
        }
        Assert.True(left < 0 && right > 0);
        Assert.Equal("Luka", GameObject.Find("Bag").transform.parent.name);
        StepTo(1290);
        Near(GameObject.Find("Luka"), 200, 0, 1);
        Assert.Null(GameObject.Find("Bag").transform.parent);
        Near(GameObject.Find("Crate"), 90, -50, 1);
        Assert.False(GameObject.Find("ShopSign").transform.GetChild(0).gameObject.activeSelf);
        Assert.True(string.IsNullOrEmpty(Game.SaveData.cutsceneMusic));
        StepTo(1420);
        Near(Game.player.gameObject, 120, -20, 1);
        Assert.Contains("SET MUSIC intensity = 1", run.Log);

        // On a system whose decimal separator is a comma, the story's numbers still read with a dot.
        var culture = CultureInfo.CurrentCulture;
        // Under de-DE the decimal separator is a comma, so a culture-bound parse of "0.5" would
        // read the dot as a group separator and give 5. The finally block restores the culture
        // even when an assertion fails, so later tests in the same process keep their own culture.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            float bonus = Game.SaveData.healthBonus;
            Game.cutscene.play("healthBonus", "0.5");
            Game.cutscene.play("scaleY", "Crate_0.5");
            Game.cutscene.music("volumeFade_0.5");
            Game.cutscene.music("param_intensity_0.5");
            Assert.Equal(bonus + 0.5f, Game.SaveData.healthBonus);
            Assert.Equal(0.5f, GameObject.Find("Crate").transform.localScale.y);
            Assert.Equal(0.5f, Game.Audio.PendingMusicVolume);
            // The log line is formatted in the current culture, so here it shows a comma, while
            // the values above were read with a dot.
            Assert.Contains("SET MUSIC intensity = 0,5", run.Log);   // logged in the system's culture
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void LeftControlFastForwardsAfterAFinishedRun()
    {
        // Prefs writes a prefs file that records one finished run. Left Control is held for 600
        // frames from 400, so by 1000 the log holds lines that the plain New Game table reaches
        // only later.
        Start(new[] { (200, KeyCode.Return, 1), (400, KeyCode.LeftControl, 600), (560, KeyCode.Space, 1), (900, KeyCode.A, 1) }, Prefs(runsCompleted: 1));
        StepTo(1000);
        Assert.Contains("Ch1Intro Dialogue Born ready.", run.Log);
        Assert.Contains("SideQuest Dialogue Tris: *Who was that?*", run.Log);
        // Escape, Down and Return lead to the Options screen, where the scrub note shows the skip
        // key only after a finished run.
        run.Press(KeyCode.Escape);
        run.Press(KeyCode.DownArrow);
        run.Press(KeyCode.Return);
        Assert.True(Game.UI.Options.ScrubNote.gameObject.activeSelf);
        Assert.Equal("LEFT CONTROL to skip dialogue", Game.UI.Options.ScrubNote.text);
    }
}
