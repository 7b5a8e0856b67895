// Jobs 14 (quest triggers) and 15 (street life) in Town/Street, and the rules they rest on:
// QuestCollider's message wait, TestQuest's once / inverse / not-actions, ChapterFilter's rules,
// the walkers' despawn side.
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class StreetTests
{
    /// <summary>From the title, opens Street at StreetEast as its story point after the intro does, and closes its lines.</summary>
    static GameRun AtStreet()
    {
        var run = new GameRun();
        Loading.LoadFromPoint(new Settings.StoryPoint { sceneRoom = "Town/StreetEast", questKnot = "Ch1Intro/enter_Town_Street" });
        run.Frames(40);
        Close(run);
        return run;
    }

    /// <summary>Presses Space (and A where the story waits for it) until no dialogue runs.</summary>
    static void Close(GameRun run)
    {
        for (int i = 0; i < 30 && (Game.cutscene.currentDialogue != null || Game.UI.m_Message.isVisible); i++)
        {
            run.Press(Game.cutscene.pendingPressA ? KeyCode.A : KeyCode.Space, 25);
        }
    }

    /// <summary>Holds key for frames (1.5 units a frame), then closes what it fired.</summary>
    static void Walk(GameRun run, KeyCode key, int frames)
    {
        run.Press(key, frames + 2, frames);
        Close(run);
    }

    static int Count(GameRun run, string text) => Regex.Matches(run.Log, Regex.Escape(text)).Count;

    static GameObject Find(string path) => GameObject.Find("Rooms/Street").transform.Find(path).gameObject;

    static void Place(float x, float y) => Game.player.transform.position = new Vector3(x, y, 0);

    [Fact]
    public void TriggersFireAsSetWhileThePlayerWalksTheStreet()
    {
        using (var run = AtStreet())
        {
            Walk(run, KeyCode.DownArrow, 14);
            Walk(run, KeyCode.LeftArrow, 80);   // lamppost: enter-only, not once
            Walk(run, KeyCode.LeftArrow, 45);   // puddle: standing in, once; starts WetShoes
            Walk(run, KeyCode.LeftArrow, 40);   // 50 steps
            Walk(run, KeyCode.UpArrow, 30);     // bench: TestQuest enter-only, once, its action
            Assert.False(Find("BenchPigeons/Pigeon0").activeSelf);
            Assert.True(Find("PigeonsFlying").activeSelf);
            Walk(run, KeyCode.DownArrow, 24);
            Walk(run, KeyCode.LeftArrow, 34);   // corner: the flyer man's not-action starts street_flyer
            Assert.True(Find("Flyer").activeSelf);
            Walk(run, KeyCode.DownArrow, 10);
            Walk(run, KeyCode.RightArrow, 10);  // bus stop: QuestAutoStart
            Walk(run, KeyCode.RightArrow, 75);
            Walk(run, KeyCode.UpArrow, 40);     // the cafe's edge, up
            Walk(run, KeyCode.DownArrow, 20);   // and down
            Walk(run, KeyCode.DownArrow, 24);
            Walk(run, KeyCode.RightArrow, 40);  // lamppost again
            Walk(run, KeyCode.LeftArrow, 60);   // lamppost, puddle again
            Walk(run, KeyCode.LeftArrow, 30);
            Walk(run, KeyCode.UpArrow, 40);     // bench again
            run.Until("trigger STEP street_timer", 2400);
            Close(run);

            Assert.Equal(3, Count(run, "trigger STEP street_lamppost"));
            Assert.Equal(1, Count(run, "trigger STEP street_steps"));
            Assert.Equal(1, Count(run, "trigger STEP street_puddle"));
            Assert.Equal(1, Count(run, "Bench TRIGGERED"));
            Assert.Equal(1, Count(run, "StreetTalk Dialogue Tris: *No time to sit."));
            Assert.Equal(1, Count(run, "FlyerMan TRIGGERED"));
            Assert.Equal(1, Count(run, "StreetTalk Dialogue Man: Concert tonight!"));
            Assert.Equal(1, Count(run, "BusStopStart trigger Ch1Intro street_busstop"));
            Assert.Equal(2, Count(run, "trigger STEP street_cafe"));
            Assert.Equal(2, Count(run, "FMOD start event:/street/cafe_bell"));
            Assert.Contains("Ch1Intro Dialogue Luka: Tris! The shop won't wait forever!", run.Log);
            Assert.DoesNotContain("Exception", run.Log);
        }
    }

    [Fact]
    public void StreetLifeKeepsWalkersCarsAndScenery()
    {
        using (var run = AtStreet())
        {
            var van = Find("Van");
            bool recycled = false;
            for (int i = 0; i < 600; i++)
            {
                float x = van.transform.position.x;
                run.Frames(1);
                recycled |= x < -250 && van.transform.position.x > 300;
            }
            Assert.True(recycled);
            Assert.Contains(van.GetComponent<SpriteRenderer>().sprite, Game.Instance.m_CarSkins);
            Assert.Contains("DESPAWN Walkers", run.Log);
            Assert.Equal(2, Find("Walkers").transform.GetComponentsInChildren<NPC>().Length);
            Assert.Contains(Engine.AllObjects(), o => o.name.StartsWith("Taxi_") && o.GetComponent<SpriteRenderer>().color.a < 0.5f);

            Assert.Equal(-0.2f * Game.sceneCamera.transform.position.x, Find("Skyline").transform.position.x, 2);
            var guests = Find("CafeGuests").transform.GetComponentsInChildren<SpriteRenderer>();
            Assert.InRange(guests.Length, 2, 3);
            Assert.Equal(guests.Length, guests.Select(g => g.sprite.name).Distinct().Count());
            Assert.Equal(guests.Length, guests.Select(g => g.transform.position).Distinct().Count());
            Assert.Contains(Find("Scooter").GetComponent<SpriteRenderer>().sprite.name, new[] { "scooter_red", "scooter_mint", "scooter_black" });

            Place(150, -20);
            Walk(run, KeyCode.UpArrow, 12);   // in front of the TV shop: its wall of ten scrolling rows
            var rows = Find("TVShop/TVWall").transform.GetComponentsInChildren<TransitionRow>();
            Assert.Equal(10, rows.Length);
            Assert.Equal(12, rows[0].GetComponentsInChildren<SpriteRenderer>().Length);
        }
    }

    [Fact]
    public void TheCornerShowsWhatItHoldsOnlyWhileThePlayerStandsThere()
    {
        using (var run = AtStreet())
        {
            Place(-110, -41);
            Walk(run, KeyCode.LeftArrow, 14);
            Assert.True(Find("Corner/Drummer").activeSelf);
            Assert.Equal(1, Count(run, "FMOD start event:/street/drum"));
            Walk(run, KeyCode.RightArrow, 20);
            Assert.False(Find("Corner/Drummer").activeSelf);
            Walk(run, KeyCode.LeftArrow, 24);
            Assert.Equal(2, Count(run, "FMOD start event:/street/drum"));   // PlayOnEnabled each time
            Assert.Equal(1, Count(run, "StreetTalk Dialogue Man: Concert tonight!"));   // the not-action once
            Assert.True(Find("Flyer").activeSelf);
        }
    }

    [Fact]
    public void DuringAMessageStandingInWaitsAndEnterOnlyIsLost()
    {
        using (var run = AtStreet())
        {
            Game.trigger("street_steps");
            run.Frames(5);
            Place(40, -40);       // into the lamppost while the line shows
            run.Frames(5);
            Place(-40, -40);      // into the puddle
            run.Frames(30);
            Assert.DoesNotContain("street_puddle", run.Log);
            Close(run);
            Assert.Contains("trigger STEP street_puddle", run.Log);
            Assert.DoesNotContain("street_lamppost", run.Log);
        }
    }

    [Fact]
    public void ChapterFiltersFollowChapterNegationAlternativesAndChapterRules()
    {
        using (var run = AtStreet())
        {
            bool Shown(string filter)
            {
                Find(filter).SetActive(false);
                Find(filter).SetActive(true);   // a filter checks again when enabled
                return Find(filter).transform.GetChild(0).gameObject.activeSelf;
            }
            Assert.True(Shown("SalePoster"));
            Assert.False(Shown("ElectionPoster"));
            Assert.True(Shown("LukaBike"));        // !use_phone
            Assert.True(Shown("ConcertPoster"));   // street_timer|side_hello: the intro's side quest
            Assert.True(Shown("Graffiti"));        // its "13:street_busstop" rule is skipped in chapter 1

            Game.trigger("use_phone");
            Close(run);
            Assert.False(Shown("LukaBike"));

            Game.cutscene.startQuest("Ch13Ending", null, false);
            Assert.False(Shown("SalePoster"));
            Assert.True(Shown("ElectionPoster"));
            Assert.False(Shown("Graffiti"));       // chapter 13: the rule applies
            Game.cutscene.startQuest("Ch1Intro", "street_busstop");
            Close(run);
            Game.cutscene.startQuest("Ch13Ending", null, false);
            Assert.True(Shown("Graffiti"));
        }
    }

    [Fact]
    public void WalkersDespawnOnlyWhenWalkingOutAtTheirSide()
    {
        using (var run = AtStreet())
        {
            var walkers = Find("Walkers").transform.GetComponentsInChildren<NPC>();
            var inward = walkers[0];
            inward.Spawn(1, false);   // walking east from the west edge, as a west respawn does
            inward.transform.position = new Vector3(-158, -40, 0);
            int despawns = Count(run, "DESPAWN Walkers");
            var outward = walkers[1];
            outward.Spawn(-1, false);
            outward.transform.position = new Vector3(-120, -40, 0);
            run.Frames(150);
            Assert.True(inward != null);
            Assert.True(outward == null);
            Assert.Equal(despawns + 1, Count(run, "DESPAWN Walkers"));
            Assert.Equal(2, Find("Walkers").transform.GetComponentsInChildren<NPC>().Length);
        }
    }
}
