// Jobs 4, 8, 9, 10, 13 and 19: walking, interacting, room travel (portals, Door, Elevator, HopTrigger,
// Train), saving on the way, Continue, pause. Each starts at a story point of Ch1Intro, as the debug
// menu would, then walks with the arrows.
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class TravelTests
{
    static GameRun Start(string sceneRoom, string prefs = null)
    {
        var run = new GameRun(prefs);
        Loading.LoadFromPoint(new Settings.StoryPoint { sceneRoom = sceneRoom, questKnot = "Ch1Intro" });
        run.Until("STORYPOINT START");
        run.Frames(40);
        return run;
    }

    static void Walk(GameRun run, KeyCode key, int frames) => run.Press(key, frames, frames);

    /// <summary>Presses Space (and A, for a "press A" wait) until the dialogue running ends.</summary>
    static void Talk(GameRun run)
    {
        for (int i = 0; i < 20 && Game.cutscene.currentDialogue != null; i++)
        {
            run.Press(KeyCode.Space, 15);
            run.Press(KeyCode.A, 15);
        }
    }

    static Vector3 Pos => Game.player.transform.position;
    static void Near(float x, float y) => Assert.InRange(Vector2.Distance(new Vector2(x, y), Pos), 0, 0.01f);
    static string Scene => SceneManager.GetActiveScene().name;
    static string Prefs() => Path.Combine(Path.GetTempPath(), "travel-" + Path.GetRandomFileName() + ".json");

    [Fact]
    public void ArrowsWalkShiftRunsWallsStopTheStepAndTheCameraStaysInTheRoom()
    {
        using (var run = Start("Limbic/CouncilLoungeEntry"))
        {
            var camera = Game.sceneCamera.transform;
            var skin = Game.player.m_Depth.GetComponent<SpriteRenderer>();
            Walk(run, KeyCode.RightArrow, 20);
            Assert.Equal(30, Pos.x, 2);
            Assert.Equal(1, Game.player.transform.localScale.x);
            Assert.Equal("walk", Game.player.CurrentAnimationName);
            Assert.Contains("FMOD start event:/player/footstep", run.Log);
            Assert.Equal(22, camera.position.x, 2);
            Assert.Equal(20, skin.sortingOrder);

            Engine.Press(KeyCode.LeftShift, 20);
            Walk(run, KeyCode.LeftArrow, 20);
            Assert.Equal(-30, Pos.x, 2);
            Assert.Equal(-1, Game.player.transform.localScale.x);
            Assert.Equal("run", Game.player.CurrentAnimationName);
            Assert.Equal(-22, camera.position.x, 2);

            Walk(run, KeyCode.UpArrow, 40);
            Assert.Equal(17.5, Pos.y, 2);
            Assert.Equal(-Mathf.RoundToInt(17.5f), skin.sortingOrder);
        }
    }

    [Fact]
    public void SpaceFiresTheTriggerOrTheQuestActionsOfTheInteractibleInReach()
    {
        using (var run = Start("Town/ShopEntry"))
        {
            Walk(run, KeyCode.LeftArrow, 27);
            Walk(run, KeyCode.UpArrow, 40);
            run.Press(KeyCode.Space);
            Assert.Contains("? TRIGGER talk_shopkeeper", run.Log);
            Assert.Contains("Shopkeeper Dialogue Shopkeeper: Welcome!", run.Log);
            Talk(run);
            Assert.Equal("Take the lift to the Council.", Game.SaveData.task);

            Walk(run, KeyCode.RightArrow, 67);
            Walk(run, KeyCode.UpArrow, 20);
            run.Press(KeyCode.Space, 60);
            Assert.Contains("ShopAssistant Dialogue Assistant: Staff only!", run.Log);
            Assert.Equal("Street", RoomList.currentRoom.name);
            Near(270, -20);
        }
    }

    [Fact]
    public void TheLiftAndThePortalsMoveThePlayerBetweenRoomsAndFireTheEnterTrigger()
    {
        using (var run = Start("Town/PlatformLift"))
        {
            run.Press(KeyCode.Space, 10);
            Assert.Contains("? TRIGGER use_lift", run.Log);
            Assert.False(Game.player.ControlsEnabled);
            run.Frames(60);
            Assert.True(Game.player.ControlsEnabled);
            Assert.Equal("Shop", RoomList.currentRoom.name);
            Near(1075, -30);
            Assert.Contains("? TRIGGER enter_Town_Shop", run.Log);
            Talk(run);

            Walk(run, KeyCode.LeftArrow, 50);
            Walk(run, KeyCode.DownArrow, 22);
            run.Frames(30);
            Assert.Equal("Street", RoomList.currentRoom.name);
            Near(220, -8);
            Assert.NotNull(GameObject.Find("ShopDoorOpen"));
            Assert.Equal(2, Regex.Matches(run.Log, "TRIGGER enter_Town_Street").Count);
        }
    }

    [Fact]
    public void HopsCrossTheRailingAndTheTrainDoorLeadsToLimbicOnlyWhileOpen()
    {
        using (var run = Start("Town/PlatformLift"))
        {
            Walk(run, KeyCode.RightArrow, 27);
            Walk(run, KeyCode.UpArrow, 20);
            Assert.DoesNotContain("PORTALS True", run.Log);
            Assert.Equal("Street", RoomList.currentRoom.name);
            Walk(run, KeyCode.DownArrow, 20);

            Walk(run, KeyCode.RightArrow, 40);
            Assert.False(Game.player.ControlsEnabled);
            run.Frames(60);
            Near(-145, -20);
            Talk(run);
            Walk(run, KeyCode.LeftArrow, 10);
            run.Frames(60);
            Near(-195, -20);

            Walk(run, KeyCode.LeftArrow, 10);
            run.Press(KeyCode.Space);
            Assert.Contains("Ch1Intro Dialogue Tris: *\"Night train", run.Log);
            Talk(run);
            Walk(run, KeyCode.LeftArrow, 20);
            var door = RoomList.currentRoom.transform.Find("TrainPortal").gameObject;
            for (int i = 0; i < 1100 && !door.activeSelf; i++) run.Frames(1);
            run.Frames(12);
            Walk(run, KeyCode.UpArrow, 20);
            run.Until("? TRIGGER enter_Limbic_CouncilLounge");
            Assert.Equal("Limbic", Scene);
        }
    }

    [Fact]
    public void ForceSavePortalsAndRemoteTravelSaveEncryptedAndNewGameErasesTheSave()
    {
        string prefs = Prefs();
        using (var run = Start("Town/StreetShopDoor", prefs))
        {
            Walk(run, KeyCode.UpArrow, 14);
            run.Until("GAME SAVED Town / ShopEntry");
            string save = PlayerPrefs.GetString("Save");
            Assert.DoesNotContain("Town", save);
            Assert.Equal("ShopEntry", JsonUtility.FromJson<SaveData>(SaveGame.Decrypt(save, false)).targetPortal);
            Talk(run);

            Walk(run, KeyCode.RightArrow, 50);
            Walk(run, KeyCode.UpArrow, 13);
            run.Press(KeyCode.Space);
            run.Until("GAME SAVED Limbic / CouncilLoungeEntry");
            Assert.Contains("\"Save\"", File.ReadAllText(prefs));
            Assert.DoesNotContain("CouncilLoungeEntry", File.ReadAllText(prefs));
            run.Frames(30);
            Talk(run);
            Walk(run, KeyCode.LeftArrow, 75);
            run.Press(KeyCode.Space);
            run.Until("? TRIGGER enter_Town_Street");
            Assert.Equal(2, Regex.Matches(run.Log, "GAME SAVED").Count);

            Loading.LoadTitle();
            run.Frames(200);
            run.Press(KeyCode.Return);
            Assert.Equal("Erase saved progress?", Game.UI.ModalWindow.MessageLabel.text);
            run.Press(KeyCode.LeftArrow);
            run.Press(KeyCode.Return);
            Assert.Contains("SAVE ERASED", run.Log);
            Assert.False(Game.Instance.m_Save.HasSave(false));
        }
    }

    [Fact]
    public void ContinueOpensTheSavedSceneAndPortalWithTheSavedQuestDressTaskAndInkState()
    {
        string prefs = Prefs();
        using (var run = Start("Town/ShopEntry", prefs))
        {
            Game.player.setDress("party");
            Walk(run, KeyCode.LeftArrow, 27);
            Walk(run, KeyCode.UpArrow, 40);
            run.Press(KeyCode.Space);
            Talk(run);
            Walk(run, KeyCode.RightArrow, 77);
            Walk(run, KeyCode.DownArrow, 16);
            run.Press(KeyCode.Space);
            run.Until("GAME SAVED Limbic / CouncilLoungeEntry");
        }
        using (var run = new GameRun(prefs))
        {
            run.Frames(160);
            run.Press(KeyCode.DownArrow);
            run.Press(KeyCode.Return);
            run.Until("LOADING GAME Limbic / CouncilLoungeEntry");
            run.Frames(30);
            Assert.Equal("CouncilLounge", RoomList.currentRoom.name);
            Near(0, -20);
            Assert.Equal("Ch1Intro", Game.cutscene.currentQuest.name);
            Assert.Equal("party", Game.player.CurrentDressName);
            Assert.Equal("Take the lift to the Council.", Game.SaveData.task);
            Assert.Contains("Ch1Intro Dialogue Brain: Up the lift and here we are", run.Log);
        }
    }

    [Fact]
    public void EscapePausesAGameSceneAndQuitAsksBeforeGoingToTheTitle()
    {
        using (var run = Start("Limbic/CouncilLoungeEntry"))
        {
            run.Press(KeyCode.Escape, 5);
            Assert.True(Game.UI.pause.IsVisible);
            Assert.Equal(0, Time.timeScale);
            Walk(run, KeyCode.RightArrow, 20);
            Assert.Equal(0, Pos.x);
            run.Press(KeyCode.Return);
            Assert.False(Game.UI.pause.IsVisible);
            Assert.Equal(1, Time.timeScale);

            run.Press(KeyCode.Escape);
            run.Press(KeyCode.DownArrow);
            run.Press(KeyCode.Return);
            Assert.True(Game.UI.Options.Visible);
            run.Press(KeyCode.Backspace);
            Assert.False(Game.UI.Options.Visible);
            Assert.True(Game.UI.pause.IsVisible);
            run.Press(KeyCode.DownArrow);
            run.Press(KeyCode.Return);
            Assert.Equal("Quit to title?", Game.UI.ModalWindow.MessageLabel.text);
            run.Press(KeyCode.Return);
            Assert.False(Game.UI.ModalWindow.Visible);
            Assert.Equal("Limbic", Scene);
            run.Press(KeyCode.Return);
            run.Press(KeyCode.LeftArrow);
            run.Press(KeyCode.Return);
            Assert.Equal("Title", Scene);
            run.Press(KeyCode.Escape);
            Assert.False(Game.UI.pause.IsVisible);
        }
    }
}
