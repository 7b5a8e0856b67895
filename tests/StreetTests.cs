// Quest triggers and street life in Town/Street, and the rules they rest on:
// QuestCollider's message wait, TestQuest's once / inverse / not-actions, ChapterFilter's rules,
// the walkers' despawn side.
using System.Linq;
using UnityEngine;
using Xunit;
using static GameRun;

public class StreetTests
{
    /// <summary>Opens Street at StreetEast as its story point after the intro does, and closes its lines.</summary>
    static GameRun AtStreet()
    {
        var run = StartAt("Town/StreetEast", "Ch1Intro/enter_Town_Street");
        run.Talk();
        return run;
    }

    static GameObject Find(string path) => GameObject.Find("Rooms/Street").transform.Find(path).gameObject;

    static void Place(float x, float y) => Game.player.transform.position = new Vector3(x, y, 0);

    // The walks below hold an arrow (1.5 units a frame), then close the lines it fired.
    [Fact]
    public void TriggersFireAsSetWhileThePlayerWalksTheStreet()
    {
        using (var run = AtStreet())
        {
            run.Hold(KeyCode.DownArrow, 14).Talk();
            run.Hold(KeyCode.LeftArrow, 80).Talk();   // lamppost: enter-only, not once
            run.Hold(KeyCode.LeftArrow, 45).Talk();   // puddle: standing in, once; starts WetShoes
            run.Hold(KeyCode.LeftArrow, 40).Talk();   // 50 steps
            run.Hold(KeyCode.UpArrow, 30).Talk();     // bench: TestQuest enter-only, once, its action
            Assert.False(Find("BenchPigeons/Pigeon0").activeSelf);
            Assert.True(Find("PigeonsFlying").activeSelf);
            run.Hold(KeyCode.DownArrow, 34).Talk();
            run.Hold(KeyCode.LeftArrow, 24).Talk();   // bus stop: QuestAutoStart; its line stops the walk
            run.Hold(KeyCode.RightArrow, 56).Talk();
            run.Hold(KeyCode.UpArrow, 40).Talk();     // the cafe's edge, up
            run.Hold(KeyCode.DownArrow, 20).Talk();   // and down
            run.Hold(KeyCode.DownArrow, 24).Talk();
            run.Hold(KeyCode.RightArrow, 40).Talk();  // lamppost again
            run.Hold(KeyCode.LeftArrow, 60).Talk();   // lamppost, puddle again
            run.Hold(KeyCode.LeftArrow, 30).Talk();
            run.Hold(KeyCode.UpArrow, 40).Talk();     // bench again
            run.Until("trigger STEP street_timer", 2400);
            run.Talk();

            Assert.Equal(3, run.Count("trigger STEP street_lamppost"));
            Assert.Equal(1, run.Count("trigger STEP street_steps"));
            Assert.Equal(1, run.Count("trigger STEP street_puddle"));
            Assert.Equal(1, run.Count("Bench TRIGGERED"));
            Assert.Equal(1, run.Count("StreetTalk Dialogue Tris: *No time to sit."));
            Assert.Equal(1, run.Count("BusStopStart trigger Ch1Intro street_busstop"));
            Assert.Equal(2, run.Count("trigger STEP street_cafe"));
            Assert.Equal(2, run.Count("FMOD start event:/street/cafe_bell"));
            Assert.Contains("Ch1Intro Dialogue Luka: Tris! The shop won't wait forever!", run.Log);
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
            Assert.Equal(2, run.Count("FMOD start event:/street/car_engine"));
            van.GetComponentInChildren<FMODUnity.StudioEventEmitter>().EventInstance.getPitch(out float pitch, out _);
            Assert.InRange(pitch, 1.3f, 1.7f);
            Assert.Contains("FMOD start event:/street/footstep", run.Log);
            Assert.Contains(van.GetComponent<SpriteRenderer>().sprite, Game.Instance.m_CarSkins);
            // Cars respawned together set off 3 seconds (180 frames) apart.
            int Waits(GameObject car)
            {
                float x = car.transform.position.x;
                int frames = 0;
                for (; frames < 400 && car.transform.position.x == x; frames++) run.Frames(1);
                return frames;
            }
            var taxi = Find("Taxi");
            var traffic = Find("Traffic").GetComponent<CarSpawner>();
            traffic.RespawnCar(van.GetComponent<Car>());
            traffic.RespawnCar(taxi.GetComponent<Car>());
            Waits(van);
            Assert.InRange(Waits(taxi), 175, 185);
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
            run.Hold(KeyCode.UpArrow, 12).Talk();   // in front of the TV shop: its wall of ten scrolling rows
            var rows = Find("TVShop/TVWall").transform.GetComponentsInChildren<TransitionRow>();
            Assert.Equal(10, rows.Length);
            Assert.Equal(12, rows[0].GetComponentsInChildren<SpriteRenderer>().Length);
            var start = rows.Select(r => r.transform.localPosition).ToArray();
            for (int i = 0; i < 30; i++, run.Frames(1))   // in the wall's own units, rows scroll two tiles (8 x 33) and wrap
            {
                Assert.All(rows, (r, n) => Assert.InRange(Vector3.Distance(r.transform.localPosition, start[n]), 0, 75));
            }
            Assert.NotEqual(start[0], rows[0].transform.localPosition);
        }
    }

    [Fact]
    public void TheCornerShowsWhatItHoldsOnlyWhileThePlayerStandsThere()
    {
        using (var run = AtStreet())
        {
            Place(-110, -41);
            run.Hold(KeyCode.LeftArrow, 14).Talk();
            Assert.True(Find("Corner/Drummer").activeSelf);
            Assert.Equal(1, run.Count("FMOD start event:/street/drum"));
            run.Hold(KeyCode.RightArrow, 20).Talk();
            Assert.False(Find("Corner/Drummer").activeSelf);
            run.Hold(KeyCode.LeftArrow, 24).Talk();
            Assert.Equal(2, run.Count("FMOD start event:/street/drum"));   // PlayOnEnabled each time
            Assert.Equal(1, run.Count("StreetTalk Dialogue Man: Concert tonight!"));   // the not-action once
            Assert.Equal(1, run.Count("FlyerMan TRIGGERED"));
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
            run.Talk();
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
            run.Talk();
            Assert.False(Shown("LukaBike"));

            Game.cutscene.startQuest("Ch13Ending", null, false);
            Assert.False(Shown("SalePoster"));
            Assert.True(Shown("ElectionPoster"));
            Assert.False(Shown("Graffiti"));       // chapter 13: the rule applies
            Game.cutscene.startQuest("Ch1Intro", "street_busstop");
            run.Talk();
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
            int despawns = run.Count("DESPAWN Walkers");
            var outward = walkers[1];
            outward.Spawn(-1, false);
            outward.transform.position = new Vector3(-120, -40, 0);
            run.Frames(150);
            Assert.True(inward != null);
            Assert.True(outward == null);
            Assert.Equal(despawns + 1, run.Count("DESPAWN Walkers"));
            Assert.Equal(2, Find("Walkers").transform.GetComponentsInChildren<NPC>().Length);

            // A walker with no animation stands while its dialogue plays, and walks on after it.
            var talker = Make.Dialogue("Talker", Find("Walkers").transform.parent.gameObject, "Shopkeeper");
            talker.gameObject.AddComponent<NPC>();
            run.Frames(1);
            talker.StartDialogue("talk_shopkeeper");
            float x = talker.transform.position.x;
            run.Frames(5);
            Assert.Equal(x, talker.transform.position.x);
            run.Talk();
            Assert.NotEqual(x, talker.transform.position.x);
        }
    }
}
