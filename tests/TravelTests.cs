// Walking, interacting, room travel (portals, Door, Elevator,
// HopTrigger, Train), the rooms' and the story's music, saving on the way, Continue, pause. Each starts
// at a story point of Ch1Intro, as the debug menu would, then walks with the arrows.
using UnityEngine;
using Xunit;
using static GameRun;

/// <summary>
/// Starts Town and Limbic rooms at story points of Ch1Intro, then walks, hops and travels the
/// player with held keys. Each test checks positions, animation, camera, room names and the log
/// lines for triggers, music and saves. Each test reuses one run for several moves, so every move
/// depends on the previous one ending where it was asserted. Talk is called after a step that opens
/// dialogue and before the next input. Saves are read back from PlayerPrefs through
/// SaveGame.Decrypt. The Continue test shares one prefs value between two runs, so the second run
/// loads the first run's save.
/// </summary>
public class TravelTests
{
    /// <summary>Starts at sceneRoom with Ch1Intro current, once the room has faded in.</summary>
    static GameRun Start(string sceneRoom, string prefs = null)
    {
        // The part after the slash is a portal, not a room: "Limbic/CouncilLoungeEntry" lands in
        // the CouncilLounge room, as the Continue test checks.
        var run = StartAt(sceneRoom, "Ch1Intro", prefs);
        run.Frames(40);
        return run;
    }

    /// <summary>
    /// Read fresh on every access, so each assert sees the player's current position.
    /// </summary>
    static Vector3 Pos => Game.player.transform.position;

    [Fact]
    public void ArrowsWalkShiftRunsWallsStopTheStepAndTheCameraStaysInTheRoom()
    {
        using (var run = Start("Limbic/CouncilLoungeEntry"))
        {
            var camera = Game.sceneCamera.transform;
            var skin = Game.player.m_Depth.GetComponent<SpriteRenderer>();
            // Twenty frames of RightArrow stop the player at x 30 facing right (scale x 1), while
            // the camera halts at 22 instead of following to 30.
            run.Hold(KeyCode.RightArrow, 20);
            Assert.Equal(30, Pos.x, 2);
            Assert.Equal(1, Game.player.transform.localScale.x);
            Assert.Equal("walk", Game.player.CurrentAnimationName);
            Assert.Contains("FMOD start event:/player/footstep", run.Log);
            Assert.Equal(22, camera.position.x, 2);
            // Sorting order is minus the rounded y, so a start at y -20 gives 20, and y 17.5 later
            // gives -18, since RoundToInt(17.5) is 18.
            Assert.Equal(20, skin.sortingOrder);

            // With LeftShift pressed, the walk left plays "run" and ends at -30, mirroring the
            // right side, with scale x -1 flipping the sprite.
            Engine.Press(KeyCode.LeftShift, 20);
            run.Hold(KeyCode.LeftArrow, 20);
            Assert.Equal(-30, Pos.x, 2);
            Assert.Equal(-1, Game.player.transform.localScale.x);
            Assert.Equal("run", Game.player.CurrentAnimationName);
            Assert.Equal(-22, camera.position.x, 2);

            run.Hold(KeyCode.UpArrow, 40);
            Assert.Equal(17.5, Pos.y, 2);
            Assert.Equal(-Mathf.RoundToInt(17.5f), skin.sortingOrder);
        }
    }

    [Fact]
    public void SpaceFiresTheTriggerOrTheQuestActionsOfTheInteractibleInReach()
    {
        using (var run = Start("Town/ShopEntry"))
        {
            // These moves bring the shopkeeper into reach, so Space fires its trigger; the
            // dialogue that follows sets the task.
            run.Hold(KeyCode.LeftArrow, 27);
            run.Hold(KeyCode.UpArrow, 40);
            run.Press(KeyCode.Space);
            Assert.Contains("? TRIGGER talk_shopkeeper", run.Log);
            Assert.Contains("Shopkeeper Dialogue Shopkeeper: Welcome!", run.Log);
            run.Talk();
            Assert.Equal("Take the lift to the Council.", Game.SaveData.task);

            // Space in front of the assistant plays its line, and 60 frames later the player is in
            // the Street near (270, -20).
            run.Hold(KeyCode.RightArrow, 67);
            run.Hold(KeyCode.UpArrow, 20);
            run.Press(KeyCode.Space, 60);
            Assert.Contains("ShopAssistant Dialogue Assistant: Staff only!", run.Log);
            Assert.Equal("Street", RoomList.currentRoom.name);
            Near(Game.player.gameObject, 270, -20);
        }
    }

    [Fact]
    public void TheLiftAndThePortalsMoveThePlayerBetweenRoomsAndFireTheEnterTrigger()
    {
        using (var run = Start("Town/PlatformLift"))
        {
            // The lift trigger takes controls away for the trip, and they return once the player
            // is in the Shop.
            run.Press(KeyCode.Space, 10);
            Assert.Contains("? TRIGGER use_lift", run.Log);
            Assert.False(Game.player.ControlsEnabled);
            run.Frames(60);
            Assert.True(Game.player.ControlsEnabled);
            Assert.Equal("Shop", RoomList.currentRoom.name);
            Near(Game.player.gameObject, 1075, -30);
            Assert.Contains("? TRIGGER enter_Town_Shop", run.Log);
            // (?s) lets . span newlines, so this checks the order: enter trigger, then room music
            // stopped, then shop music started.
            Assert.Matches("(?s)TRIGGER enter_Town_Shop.*STOP MUSIC.*FMOD start event:/music/shop", run.Log);
            run.Talk();

            run.Hold(KeyCode.LeftArrow, 50);
            run.Hold(KeyCode.DownArrow, 22);
            run.Frames(30);
            Assert.Equal("Street", RoomList.currentRoom.name);
            Near(Game.player.gameObject, 220, -8);
            Assert.NotNull(GameObject.Find("ShopDoorOpen"));
            // The first enter_Town_Street came from the start point, which is in the Street; the
            // second came from walking back through the door.
            Assert.Equal(2, run.Count("TRIGGER enter_Town_Street"));
        }
    }

    [Fact]
    public void HopsCrossTheRailingAndTheTrainDoorLeadsToLimbicOnlyWhileOpen()
    {
        using (var run = Start("Town/PlatformLift"))
        {
            run.Hold(KeyCode.RightArrow, 27);
            run.Hold(KeyCode.UpArrow, 20);
            // Walking up at this spot must not enable portals or leave the Street.
            Assert.DoesNotContain("PORTALS True", run.Log);
            Assert.Equal("Street", RoomList.currentRoom.name);
            run.Hold(KeyCode.DownArrow, 20);

            // Walking right into the railing starts a hop, with controls off and a sprite named
            // "_hop". The hop lands near x -145, and the hop back lands near x -195.
            run.Hold(KeyCode.RightArrow, 40);
            Assert.False(Game.player.ControlsEnabled);
            Assert.EndsWith("_hop", Game.player.m_Depth.GetComponent<SpriteRenderer>().sprite.name);
            run.Frames(60);
            Near(Game.player.gameObject, -145, -20);
            run.Talk();
            run.Hold(KeyCode.LeftArrow, 10);
            run.Frames(60);
            Near(Game.player.gameObject, -195, -20);

            run.Hold(KeyCode.LeftArrow, 10);
            run.Press(KeyCode.Space);
            // Assert.Contains matches literally, so the asterisk and the escaped quote are plain
            // characters of the logged line.
            Assert.Contains("Ch1Intro Dialogue Tris: *\"Night train", run.Log);
            run.Talk();
            run.Hold(KeyCode.LeftArrow, 20);
            var door = RoomList.currentRoom.transform.Find("TrainPortal").gameObject;
            // TrainPortal exists but stays inactive until the story opens it. The run waits for
            // that, then waits 12 more frames before walking up into it.
            run.Until(() => door.activeSelf, 1100);
            run.Frames(12);
            run.Hold(KeyCode.UpArrow, 20);
            run.Until("? TRIGGER enter_Limbic_CouncilLounge");
            Assert.Equal("Limbic", Scene);
        }
    }

    [Fact]
    public void TheStorysCutsceneMusicStopsTheRoomsMusic()
    {
        // This starts directly at the story point, without Start's 40 frames, so the room's music
        // and the story's music begin together.
        using (var run = StartAt("Town/StreetStart", "Ch1Intro/start"))   // music("intro") over the Street's
        {
            run.Until("FMOD start event:/music/intro");
            Assert.Matches("(?s)PLAY MUSIC event:/music/town.*STOP MUSIC.*PLAY MUSIC event:/music/intro", run.Log);
        }
    }

    [Fact]
    public void ForceSavePortalsAndRemoteTravelSaveEncrypted()
    {
        using (var run = Start("Town/StreetShopDoor"))
        {
            // Walking up from StreetShopDoor enters a portal that saves on the way, and the log
            // names scene and portal.
            run.Hold(KeyCode.UpArrow, 14);
            run.Until("GAME SAVED Town / ShopEntry");
            string save = PlayerPrefs.GetString("Save");
            Assert.DoesNotContain("Town", save);
            // Create supplies defaults, and FromJsonOverwrite replaces only the fields present in
            // the decrypted JSON.
            var data = SaveData.Create();
            JsonUtility.FromJsonOverwrite(SaveGame.Decrypt(save, false), data);
            Assert.Equal("ShopEntry", data.targetPortal);
            run.Talk();

            run.Hold(KeyCode.RightArrow, 50);
            run.Hold(KeyCode.UpArrow, 13);
            run.Press(KeyCode.Space);
            // Remote travel to Limbic also saves, but the walk back to Town does not, so two saves
            // are counted in total.
            run.Until("GAME SAVED Limbic / CouncilLoungeEntry");
            run.Frames(30);
            run.Talk();
            run.Hold(KeyCode.LeftArrow, 75);
            run.Press(KeyCode.Space);
            run.Until("? TRIGGER enter_Town_Street");
            Assert.Equal(2, run.Count("GAME SAVED"));
        }
    }

    [Fact]
    public void ContinueOpensTheSavedSceneAndPortalWithTheSavedQuestDressTaskAndInkState()
    {
        string prefs = Prefs();
        using (var run = Start("Town/ShopEntry", prefs))
        {
            // The state is set by direct calls instead of walking, and gotoRoom's arrival writes
            // the save to the shared prefs.
            Game.player.setDress("party");
            Game.trigger("talk_shopkeeper");   // sets the task
            run.Talk();
            Game.trigger("use_lift");
            Game.cutscene.gotoRoom("Limbic", "CouncilLoungeEntry");
            run.Until("GAME SAVED Limbic / CouncilLoungeEntry");
        }
        using (var run = new GameRun(prefs))
        {
            run.Frames(MenuShown);
            // Continue is visible with a save, so one DownArrow moves from NewGame to it.
            run.Press(KeyCode.DownArrow);
            run.Press(KeyCode.Return);
            run.Until("LOADING GAME Limbic / CouncilLoungeEntry");
            run.Frames(30);
            Assert.Equal("CouncilLounge", RoomList.currentRoom.name);
            Near(Game.player.gameObject, 0, -20);
            Assert.Equal("Ch1Intro", Game.cutscene.currentQuest.name);
            Assert.Equal("party", Game.player.CurrentDressName);
            Assert.Equal("Take the lift to the Council.", Game.SaveData.task);
            // The Limbic arrival dialogue replays, so the ink state was restored along with quest,
            // dress and task.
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
            // At timeScale 0, held arrows do not move the player.
            Assert.Equal(0, Time.timeScale);
            run.Hold(KeyCode.RightArrow, 20);
            Assert.Equal(0, Pos.x);
            // Return resumes from the pause menu's first item, and the key must not reach an
            // interactible.
            run.Press(KeyCode.Return);
            Assert.False(Game.UI.pause.IsVisible);
            Assert.Equal(1, Time.timeScale);
            Assert.DoesNotContain("interactible", run.Log);

            run.Press(KeyCode.Escape);
            run.Press(KeyCode.DownArrow);
            run.Press(KeyCode.Return);
            Assert.True(Game.UI.Options.Visible);
            // Backspace from Options returns to the pause menu, not to the game.
            run.Press(KeyCode.Backspace);
            Assert.False(Game.UI.Options.Visible);
            Assert.True(Game.UI.pause.IsVisible);
            run.Press(KeyCode.DownArrow);
            run.Press(KeyCode.Return);
            Assert.Equal("Quit to title?", Game.UI.ModalWindow.MessageLabel.text);
            // The prompt's focus starts on No, so this Return cancels and stays in Limbic; the
            // next Return reopens it, and LeftArrow picks Yes.
            run.Press(KeyCode.Return);
            Assert.False(Game.UI.ModalWindow.Visible);
            Assert.Equal("Limbic", Scene);
            run.Press(KeyCode.Return);
            run.Press(KeyCode.LeftArrow);
            run.Press(KeyCode.Return);
            Assert.Equal("Title", Scene);
            // Escape on the title screen does not open the pause menu.
            run.Press(KeyCode.Escape);
            Assert.False(Game.UI.pause.IsVisible);
        }
    }
}
