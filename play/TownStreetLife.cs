// Town/Street, quest triggers and street life: the triggers stand on the pavement
// west of StreetEast (y -58..18, x -150..150, east of the railing), off the line y = -20 that the ways
// from StreetStart and StreetEast to the hops, the shop and the ring take, and fire Ch1Intro's
// street_ knots (Ch1Intro_Quests.ink); walkers, cars, the skyline and posters live around them.
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>Adds the quest triggers and the street life to Street (called by TownStreet).</summary>
    static void TownStreetLife(GameObject go)
    {
        // A Dialogue of the scene on Ch1Intro's story, which the TestQuests' actions start.
        var talk = Make.Dialogue("StreetTalk", go, "Ch1Intro");

        // The step counter and the timer count from the player's step into the puddle.
        var wetShoes = StreetTest(Make.Obj("WetShoes", go), "Ch1Intro/street_puddle");
        var steps = Make.Obj("StepCounter", wetShoes.gameObject, 0, 0, false).AddComponent<QuestStepCounter>();
        steps.Trigger = "street_steps";
        steps.AfterWalkedSteps = 50;
        var timer = Make.Obj("LunchTimer", wetShoes.gameObject, 0, 0, false).AddComponent<QuestTimer>();
        timer.m_Time = 30;
        timer.m_OnTimer = "street_timer";

        var lamp = Make.Sprite("Lamppost", go, "lamppost", 40, -40).gameObject;
        var bump = lamp.AddComponent<QuestCollider>();
        bump.m_Trigger = "street_lamppost";
        bump.m_EnterOnly = true;
        bump.m_Once = false;
        Make.Trigger(lamp, 0, 0, 6, 16);
        var puddle = Make.Sprite("Puddle", go, "puddle", -40, -40).gameObject;
        puddle.AddComponent<QuestCollider>().m_Trigger = "street_puddle";
        Make.Trigger(puddle, 0, 0, 24, 12);

        // The cafe door: crossing y -5 in front of it rings its bell.
        var bell = Make.Sprite("CafeBell", go, "cafe_bell", 0, 16).gameObject;
        bell.AddComponent<AnimationEventListener>();
        var bellAnim = bell.AddComponent<Animator>();
        bellAnim.AddClip(Make.Clip("still", 1, true));
        var ring = Make.Clip("ring", 0.5f);
        ring.AddEvent(0, "Sound", "street/cafe_bell");
        bellAnim.AddClip(ring);
        var doormat = Make.Obj("CafeDoormat", go, 0, -5).AddComponent<QuestEdgeTrigger>();
        doormat.Width = 12;
        doormat.Trigger = "street_cafe";
        doormat.TriggerAnimator = bellAnim;
        doormat.TriggerAnimatorState = "ring";

        // The bench: walking onto it once starts street_bench and sends the pigeons up.
        var bench = Make.Sprite("Bench", go, "bench", -75, 10).gameObject;
        var sit = StreetTest(bench);
        sit.m_TestCollider = sit.m_TestColliderEnterOnly = sit.m_Once = true;
        Make.Trigger(bench, 0, -5, 20, 16);
        var benchTalk = bench.AddComponent<ActionStartDialogue>();
        benchTalk.m_Dialogue = talk;
        benchTalk.m_Knot = "street_bench";
        sit.m_Actions = new IQuestAction[] { benchTalk };
        sit.m_Visible = new[] { Make.Sprite("PigeonsFlying", go, "pigeons_flying", -75, 40).gameObject };
        var perched = StreetTest(Make.Obj("BenchPigeons", go, -75, 14), "Ch1Intro/street_bench");
        perched.m_Inverse = true;
        for (int i = 0; i < 2; i++) StreetAnimated(Make.Sprite("Pigeon" + i, perched.gameObject, "pigeon", i * 10 - 5, 0).gameObject, "peck");

        // The corner by the railing: standing there, the drummer plays and the flyer man gives a flyer once.
        var corner = StreetTest(Make.Obj("Corner", go, -135, -45));
        corner.m_TestCollider = true;
        Make.Trigger(corner.gameObject, 0, 0, 20, 20);
        var drummer = Make.Sprite("Drummer", corner.gameObject, "drummer", -5, 6, false).gameObject;
        drummer.AddComponent<AnimationEventListener>();
        var drum = Make.Clip("drum", 1);
        drum.AddEvent(0, "Sound", "street/drum");
        StreetAnimated(drummer, "idle").AddClip(drum);
        drummer.AddComponent<PlayOnEnabled>().stateName = "drum";
        drummer.AddComponent<ScreenShake>().duration = 0.4f;
        var flyerMan = StreetTest(Make.Sprite("FlyerMan", corner.gameObject, "flyer_man", 7, 6, false).gameObject, "Ch1Intro/street_flyer");
        flyerMan.m_Once = true;
        var offer = flyerMan.gameObject.AddComponent<ActionStartDialogue>();
        offer.m_Dialogue = talk;
        offer.m_Knot = "street_flyer";
        flyerMan.m_NotActions = new IQuestAction[] { offer };
        flyerMan.m_Visible = new[] { Make.Sprite("Flyer", go, "flyer", -130, -52, false).gameObject };

        // The bus stop on the curb side: waiting there starts the quest at street_busstop.
        var stop = StreetTest(Make.Sprite("BusStop", go, "bus_stop", -100, -50).gameObject);
        stop.m_TestCollider = true;
        Make.Trigger(stop.gameObject, 0, -3, 30, 8);
        var wait = Make.Obj("BusStopStart", stop.gameObject, 0, 0, false).AddComponent<QuestAutoStart>();
        wait.m_QuestName = "Ch1Intro";
        wait.m_KnotName = "street_busstop";

        // The TV shop window: while the player stands in front, its tile wall (TransitionWall, at the
        // scale its scripts are written for: about 460 x 520 units with the scroll) fills the view.
        var window = StreetTest(Make.Sprite("TVShop", go, "tv_shop", 150, 12).gameObject);
        window.m_TestCollider = true;
        Make.Trigger(window.gameObject, 0, -17, 24, 10);
        var wall = Make.Obj("TVWall", window.gameObject, -215, -115, false);
        var row = Make.Obj("Row", wall, 0, 0, false).AddComponent<TransitionRow>();
        row.TilePrefab = Make.Sprite("Tile", row.gameObject, "tv_tile_0", 0, 0, false).gameObject;
        row.TilesSprites = Make.Sprites("tv_tile_0", "tv_tile_1");
        wall.AddComponent<TransitionWall>().RowPrefab = row;

        // Posters by chapter and by story rules ("N:" only in chapter N, "!" not, "a|b" either).
        StreetFilter("SalePoster", go, -120, 40, 1, 1);
        StreetFilter("ElectionPoster", go, -60, 40, 2, 1000);
        StreetFilter("LukaBike", go, 180, 14, 1, 1000, "!Ch1Intro/use_phone");
        StreetFilter("ConcertPoster", go, 0, 40, 1, 1000, "Ch1Intro/street_timer|SideQuest/side_hello");
        StreetFilter("Graffiti", go, 60, 40, 1, 1000, "13:Ch1Intro/street_busstop");

        var skyline = Make.Sprite("Skyline", go, "skyline", 0, 60);
        skyline.sortingOrder = -1100;
        skyline.gameObject.AddComponent<ParallaxScroll>();
        Make.Sprite("Scooter", go, "scooter", 100, 5).gameObject.AddComponent<RandomSprite>().Sprites =
            Make.Sprites("scooter_red", "scooter_mint", "scooter_black").ToArray();
        var cat = Make.Sprite("StreetCat", go, "cat_tabby", 80, 14).gameObject;
        StreetAnimated(cat, "sleep").AddClip(Make.Clip("groom", 1, true));
        cat.AddComponent<RandomSprite>().AnimatorStates = new[] { "sleep", "groom" };

        // Cafe guests at two or three of its tables, each in another skin.
        var guests = Make.Obj("CafeGuests", go).AddComponent<StaticNPCSpawner>();
        guests.Skins = Make.Sprites("guest_ana", "guest_bo", "guest_cy", "guest_dee");
        guests.SpawnPoints = new List<Transform>
        {
            Make.Obj("Table0", guests.gameObject, -30, 8).transform, Make.Obj("Table1", guests.gameObject, 25, 8).transform,
            Make.Obj("Table2", guests.gameObject, 45, 8).transform,
        };
        var prefabs = Make.Obj("Prefabs", go, 0, 0, false);
        guests.Prefab = Make.Sprite("Guest", prefabs, "guest_ana").gameObject;
        guests.Prefab.AddComponent<UpdateDepth>();
        guests.MinCount = 2;
        guests.MaxCount = 3;

        // Walkers on the pavement (two at a time out of four), in and out at the railing and the east end;
        // the roadworks turn those on the curb side back.
        var walkers = Make.Obj("Walkers", go, 70, -40).AddComponent<NPCSpawner>();
        Make.Trigger(walkers.gameObject, 0, 0, 440, 16);
        walkers.m_Prefabs = new List<GameObject>();
        foreach (var name in new[] { "Jogger", "Granny", "Postman", "Tourist" }) walkers.m_Prefabs.Add(StreetWalker(name, prefabs));
        walkers.m_SpawnOnStart = 2;
        walkers.m_SpawnZoneLeft = Make.Trigger(Make.Obj("WalkersWest", go, -155, -40), 0, 0, 4, 16);
        walkers.m_SpawnZoneRight = Make.Trigger(Make.Obj("WalkersEast", go, 290, -40), 0, 0, 4, 16);
        StreetDespawner("DespawnWest", go, -160, -40, 20, true).m_Spawner = walkers;
        StreetDespawner("DespawnEast", go, 295, -40, 20, false).m_Spawner = walkers;
        Make.Trigger(Make.Sprite("Roadworks", go, "roadworks", -20, -46).gameObject, 0, 0, 8, 6).gameObject.AddComponent<NPCFlip>();

        // Cars on the road below the curb, driving west; the road's west end sends them back east.
        var traffic = Make.Obj("Traffic", go, 330, -72).AddComponent<CarSpawner>();
        traffic.m_SpawnZone = Make.Trigger(traffic.gameObject, 0, 0, 20, 8);
        StreetDespawner("RoadEnd", go, -310, -72, 20, true).m_CarSpawner = traffic;
        StreetCar("Van", go, 120, -68, true);
        StreetCar("Taxi", go, 260, -76, false).gameObject.AddComponent<SpriteGhosting>().rate = 0.25f;
    }

    /// <summary>A TestQuest on go that needs the knots ("Quest/knot"); empty lists as a scene file has them.</summary>
    static TestQuest StreetTest(GameObject go, params string[] knots)
    {
        var test = go.AddComponent<TestQuest>();
        test.m_KnotsTriggered = knots;
        test.m_Actions = test.m_NotActions = new IQuestAction[0];
        test.m_Visible = new GameObject[0];
        return test;
    }

    /// <summary>An Animator on go whose first (default) state is a looping clip, started at a random point.</summary>
    static Animator StreetAnimated(GameObject go, string state)
    {
        var animator = go.AddComponent<Animator>();
        animator.AddClip(Make.Clip(state, 1, true));
        go.AddComponent<RandomAnimationOffset>().RandomizeSpeed = true;
        return animator;
    }

    /// <summary>A ChapterFilter with one poster (a sprite) under it.</summary>
    static void StreetFilter(string name, GameObject parent, float x, float y, int from, int last, params string[] rules)
    {
        var filter = Make.Obj(name, parent, x, y).AddComponent<ChapterFilter>();
        filter.FromChapter = from;
        filter.LastInChapter = last;
        filter.KnotsVisited = rules;
        Make.Sprite(name + "Art", filter.gameObject, name.ToLower());
    }

    /// <summary>A walker prefab: its walk frames, a collider at its feet and a bobbing head (an Animator).</summary>
    static GameObject StreetWalker(string name, GameObject prefabs)
    {
        string prefix = name.ToLower();
        var npc = Make.Sprite(name, prefabs, prefix + "_walk_0").gameObject.AddComponent<NPC>();
        npc.walkSound = "event:/street/footstep";
        npc.m_Animation = npc.gameObject.AddComponent<AnimatedSprite>();
        npc.m_Animation.m_Animations = new[] { Make.Frames(prefix, "idle"), Make.Frames(prefix, "walk", 3) };
        npc.m_Frames = npc.m_Animation.m_Animations[1].m_Frames;
        npc.gameObject.AddComponent<UpdateDepth>();
        Make.Trigger(npc.gameObject, 0, 0, 10, 4);
        npc.gameObject.AddComponent<Rigidbody2D>();
        StreetAnimated(Make.Obj("Head", npc.gameObject, 0, 20), "bob");
        return npc.gameObject;
    }

    static NPCDespawner StreetDespawner(string name, GameObject parent, float x, float y, float h, bool left)
    {
        var despawner = Make.Trigger(Make.Obj(name, parent, x, y), 0, 0, 10, h).gameObject.AddComponent<NPCDespawner>();
        despawner.m_LeftSide = left;
        return despawner;
    }

    static Car StreetCar(string name, GameObject parent, float x, float y, bool topLane)
    {
        var sprite = Make.Sprite(name, parent, "car_red", x, y);
        // The engine starts with its object, before the Car's Start sets its pitch.
        var engine = Make.Obj("Engine", sprite.gameObject).AddComponent<StudioEventEmitter>();
        engine.Event = "event:/street/car_engine";
        engine.PlayEvent = EmitterGameEvent.ObjectStart;
        var car = sprite.gameObject.AddComponent<Car>();
        car.m_Sprite = sprite;
        car.m_TopLane = topLane;
        sprite.gameObject.AddComponent<UpdateDepth>();
        Make.Trigger(sprite.gameObject, 0, 0, 40, 6);
        sprite.gameObject.AddComponent<Rigidbody2D>();
        return car;
    }
}
