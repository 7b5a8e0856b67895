// Town's fights. A room holding Combat is a fight, which starts when the room is entered (the room
// is inactive until then, so its Combat wakes on entry). Ring: Masta (an EnemyConfig, sprite skins
// with a rage skin) and smak talk, reached by the RingGate at the east end of Street; entering it
// starts Ch1Intro at ring_fight. Yard: Thug (a CombatPatternConfig, an Animator skin) and orb
// spawners, reached by the YardGate at the Shop's west wall; winning it fires Ch1Intro's yard_win.
// A Unity prefab is a template under the inactive "Prefabs".
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>An enemy skin's animations: looping ones, then ones played once ("name:frames").</summary>
    const string EnemyLoops = "idle idlefrenzy twirl stab stabfrenzy dizzy pain_knockup ultraStart";
    const string EnemyOnce = "opening:4 pain:4 defeat:6";

    /// <summary>Adds the rooms Ring and Yard to the list, and their gates: RingGate to Street, YardGate to Shop.</summary>
    public static void TownRing(RoomList list)
    {
        var (ringRoom, ring) = FightRoom("Ring", list.gameObject, 2000, FightEnemy("Masta", false));
        ring.enemy.config = FightContent.Masta();
        var rage = Make.Sprite("SkinRage", ring.enemy.gameObject, "masta_rage_idle", 0, 0, false);
        ring.enemy.rageSkin = rage.gameObject;
        EnemySkin(rage.gameObject, "masta_rage");
        ring.enemy.knockUpSpriteRenderer = Make.Sprite("KnockUp", ring.enemy.gameObject, "masta_knockup", 0, 10, false);
        ring.enemy.rageSpriteDamaged = new Sprite("masta_rage_knockup");
        ring.enemy.regenSpeed = CombatEnemy.RegenSpeed.Slow;
        ring.arena.tutorial = true;
        ring.m_SmakTalk = Make.Dialogue("SmakTalk", ring.gameObject);
        var story = Make.Obj("RingStory", ringRoom.gameObject).AddComponent<QuestAutoStart>();
        story.m_QuestName = "Ch1Intro";
        story.m_KnotName = "ring_fight";

        var (yardRoom, yard) = FightRoom("Yard", list.gameObject, 3000, FightEnemy("Thug", true));
        yard.enemy.patternConfig = FightContent.Thug();
        yard.enemy.regenSpeed = CombatEnemy.RegenSpeed.Medium;
        yard.WinTrigger = "yard_win";
        // Entering it makes Ch1Intro, whose knots answer the fight, the current quest (no dialogue).
        var yardStory = Make.Obj("YardStory", yardRoom.gameObject).AddComponent<QuestAutoStart>();
        yardStory.m_QuestName = "Ch1Intro";
        yardStory.m_TriggerDialogue = false;
        var prefabs = yard.transform.Find("Prefabs").gameObject;
        var orbs = new[] { Orb("OrbConfuse", prefabs, "SetTileConfuse"), Orb("OrbDepress", prefabs, "SetTileDepress") };
        foreach (int lane in new[] { 0, 2 })
        {
            var spawner = Make.Obj("Spawner" + lane, yard.gameObject, 20, lane == 0 ? 10 : -50).AddComponent<EnemyObjectSpawner>();
            spawner.LanePosition = lane;
            spawner.SpawnCycle = 6;
            spawner.timerOffset = lane == 0 ? 0 : 3;
            spawner.spawnPrefabConfuse = orbs[0];
            spawner.spawnPrefabDepression = orbs[1];
        }
        list.m_Rooms = list.m_Rooms.Concat(new[] { ringRoom, yardRoom }).ToArray();
        Gate(list, "Street", 285, ringRoom);
        Gate(list, "Shop", 915, yardRoom);
    }

    /// <summary>The gate to a fight room: a wall-high portal at (x, -20) in the room named from, saving.</summary>
    static void Gate(RoomList list, string from, float x, Room fight)
    {
        var room = list.m_Rooms.First(r => r.name == from).gameObject;
        var gate = Make.Sprite(fight.name + "Gate", room, fight.name.ToLower() + "_gate", x, -20).gameObject;
        Make.Trigger(gate, 0, 0, 10, 80);
        var portal = gate.AddComponent<RoomTrigger>();
        portal.m_TargetPortal = fight.m_Portals[0];
        portal.ForceSave = true;
        portal.m_DoorSound = true;
    }

    /// <summary>
    /// Room NAME at x (inactive, portal NAMEStart) holding Combat: its config and the effect templates
    /// the config names, the arena, the player and the enemy (made by enemy under the Combat).
    /// </summary>
    static (Room, Combat) FightRoom(string name, GameObject rooms, float x, System.Func<GameObject, GameObject, CombatEnemy> enemy)
    {
        var room = MakeRoom(name, rooms, "event:/music/fight", -150, 150);
        room.transform.position = new Vector3(x, 0, 0);
        room.gameObject.SetActive(false);
        room.m_Portals = new[] { Make.Obj(name + "Start", room.gameObject, -60, -20).transform };
        Make.Sprite(name + "Background", room.gameObject, name.ToLower() + "_background").sortingOrder = -1000;

        var go = Make.Obj("Combat", room.gameObject);
        var combat = go.AddComponent<Combat>();
        var prefabs = Make.Obj("Prefabs", go, active: false);
        var config = combat.config = FightContent.Config();
        config.infectionAnxietyEffect = Make.Sprite("InfectionAnxiety", prefabs, "infection_anxiety").gameObject;
        config.infectionDepressEffect = Make.Sprite("InfectionDepress", prefabs, "infection_depress").gameObject;
        config.characterPopupAnxiety = Make.Sprite("PopupAnxiety", prefabs, "popup_anxiety", 0, 30).gameObject;
        config.characterPopupDepress = Make.Sprite("PopupDepress", prefabs, "popup_depress", 0, 30).gameObject;
        combat.arena = Arena(go);
        combat.player = FightPlayer(go, prefabs);
        combat.enemy = enemy(go, prefabs);
        return (room, combat);
    }

    /// <summary>Tiles 0 up, 1 front, 2 down, 3 back around the player; the enemy's lanes 0, 1, 2.</summary>
    static CombatArena Arena(GameObject combat)
    {
        var go = Make.Obj("Arena", combat);
        var arena = go.AddComponent<CombatArena>();
        var at = new[] { new Vector2(-60, 10), new Vector2(-30, -20), new Vector2(-60, -50), new Vector2(-90, -20) };
        arena.tiles = at.Select((p, i) =>
        {
            var tile = Make.Sprite("Tile" + i, go, "tile_idle", p.x, p.y);
            tile.sortingOrder = -500;
            var combatTile = tile.gameObject.AddComponent<CombatTile>();
            combatTile.m_Animation = Make.AnimSprite(tile.gameObject, "tile", "idle", "red", "blue");
            return combatTile;
        }).ToArray();
        arena.playerCamPosition = Make.Obj("PlayerCam", go, 0, -20).transform;
        arena.enemyCamPosition = Make.Obj("EnemyCam", go, 40, -20).transform;
        arena.enemyPositions = new[] { 10f, -20f, -50f }.Select((y, i) => Make.Obj("EnemyPos" + i, go, 70, y).transform).ToArray();
        arena.hitTemplate = Make.Sprite("Hit", go, "hit_splash", 0, 0, false).gameObject.AddComponent<ParticleSystem>();
        arena.impactTemplate = Make.Sprite("Impact", go, "impact", 0, 0, false).gameObject.AddComponent<ParticleSystem>();
        return arena;
    }

    /// <summary>Tris: her skin's animations (attacks land on their frames), the ultra and pogo
    /// clips, the smak talk pose and the energy blast she shoots on the enemy's turn.</summary>
    static CombatPlayer FightPlayer(GameObject combat, GameObject prefabs)
    {
        var go = Make.Obj("Tris", combat, -60, -20);
        var player = go.AddComponent<CombatPlayer>();
        player.m_Skin = Skin(Make.Sprite("Skin", go, "tris_fight_idle").gameObject, "tris_fight",
            "idle idleexhausted leap victory special pain",
            "dodgehorizontal:3 dodgevertical:3 swing:6 smash:18 overhead:10 upswing:6 backstab:10 knockup:10 special_start:6 parry:3 defeat:6");

        var special = Make.Sprite("Special", go, "haru_blade", 0, 0, false).gameObject;
        special.AddComponent<CombatAnimationListener>();
        var blade = Make.Clip("combatHaruBlade", 1.5f);
        blade.AddEvent(0.5f, "OnEnemyHit");
        blade.AddEvent(1.5f, "OnEvent", "haruDone");
        var pogo = Make.Clip("combatPogo", 0.8f);
        pogo.AddEvent(0.4f, "OnEnemyHitNamed", "pogo");
        player.m_SpecialAnimation = Make.Anim(special, Make.Clip("combatSpecialParticle", 1f), blade, pogo);

        player.smakTalkPlayer = Make.Sprite("TrisSmak", go, "tris_smak", 0, 0, false).gameObject.AddComponent<Animator>();
        player.smakTalkPlayer.AddClip(Make.Clip("leapGrab", 1f, true));

        var blast = Make.Sprite("EnergyBlast", prefabs, "energy_blast").gameObject;
        blast.AddComponent<UpdateDepth>();
        player.m_EnergyBlastTemplate = blast.AddComponent<CombatProjectile>();
        player.m_EnergyBlastTemplate.m_Damage = 2;
        player.audioEnergy = "event:/combat/energy";
        player.audioEnergyPower = "event:/combat/energy_power";
        player.audioParryDeflect = "event:/combat/parry";
        return player;
    }

    /// <summary>An enemy: its skin (sprite frames, or an Animator), the dagger template whose clips
    /// strike (Hit), and what the player's ultra, a knock-up and its defeat play on it.</summary>
    static System.Func<GameObject, GameObject, CombatEnemy> FightEnemy(string name, bool animator) => (combat, prefabs) =>
    {
        string low = name.ToLower();
        var go = Make.Obj(name, combat, 70, -20);
        var enemy = go.AddComponent<CombatEnemy>();
        var skin = Make.Sprite("Skin", go, low + "_idle").gameObject;
        if (animator)
        {
            enemy.m_SkinAnimator = skin.AddComponent<Animator>();
            foreach (var n in EnemyLoops.Split(' ')) enemy.m_SkinAnimator.AddClip(Make.Clip(n, 0.5f, true));
            foreach (var n in EnemyOnce.Split(' ')) enemy.m_SkinAnimator.AddClip(Make.Clip(n.Split(':')[0], 0.5f));
        }
        else
        {
            enemy.m_Skin = EnemySkin(skin, low);
        }
        go.AddComponent<UpdateDepth>();
        enemy.m_AnimationHit = Make.Anim(go, "combatEnemyKnockup", "combatEnemyHitShake");
        enemy.audioKnife = "event:/combat/knife";
        enemy.audioAttackHit = "event:/combat/dagger_hit";
        enemy.audioAttackImpact = "event:/combat/dagger_impact";
        enemy.audioHurt = "event:/combat/enemy_hurt";
        enemy.audioDefeat = "event:/combat/enemy_defeat";
        enemy.victoryImage = new Sprite("victory_" + low);
        enemy.enemyLostAnimation = Make.Anim(Make.Sprite("Lost", go, low + "_lost", 0, 0, false).gameObject, Make.Clip("enemyLost", 1f));
        enemy.m_Buff = Make.Sprite("Buff", go, "buff", 0, 40, false);

        var sword = Make.Obj("SwordDown", go, 0, 0, false);
        sword.AddComponent<CombatAnimationListener>();
        var down = Make.Clip("swordDown", 1.5f);
        down.AddEvent(1f, "OnEvent", "discharge");
        enemy.m_AnimationSpecial = Make.Anim(sword, down);
        Make.AnimSprite(Make.Sprite("Charge", sword, "charge_charged").gameObject, "charge", "charged", "discharge");
        // The dust shows only while it plays: its first and last frames are empty.
        enemy.m_AnimationSpecialDust = Make.Sprite("Dust", go, "dust").gameObject.AddComponent<AnimatedSprite>();
        enemy.m_AnimationSpecialDust.m_Animations = new[] { new AnimatedSprite.AnimatedSpriteAnimation { m_Name = "dust", m_Frames = new[] { null, new Sprite("dust"), null }, m_FPS = 8 } };

        enemy.m_DaggerNormal = new Sprite("dagger");
        enemy.m_DaggerSkull = new Sprite("dagger_skull");
        enemy.m_DaggerSkullRed = new Sprite("dagger_skull_red");
        var dagger = Make.Sprite("Dagger", prefabs, "dagger").gameObject;
        dagger.AddComponent<CombatAnimationListener>();
        var strikes = new[] { "attackAbove", "attackFront", "attackBelow", "attackBack" }.Select(n =>
        {
            var clip = Make.Clip(n, 0.8f);
            clip.AddEvent(0.3f, "Hit");
            return clip;
        });
        enemy.attackTemplate = Make.Anim(dagger, strikes.Append(Make.Clip("combatDaggerDeflect", 0.3f)).ToArray());
        return enemy;
    };

    static AnimatedSprite EnemySkin(GameObject go, string prefix) => Skin(go, prefix, EnemyLoops, EnemyOnce);

    /// <summary>Looping one-frame animations, then ones played once ("name:frames", 20 fps).</summary>
    static AnimatedSprite Skin(GameObject go, string prefix, string loops, string once)
    {
        var sprite = go.AddComponent<AnimatedSprite>();
        sprite.m_Animations = loops.Split(' ').Select(n => Make.Frames(prefix, n)).Concat(once.Split(' ').Select(s =>
        {
            var part = s.Split(':');
            var animation = Make.Frames(prefix, part[0], int.Parse(part[1]), false);
            animation.m_FPS = 20;
            return animation;
        })).ToArray();
        return sprite;
    }

    /// <summary>An orb the spawners send: it lands on its lane's tile after 3 s (infecting it) and
    /// goes; a projectile in its lane hits the child "orb" first.</summary>
    static GameObject Orb(string name, GameObject prefabs, string landing)
    {
        var go = Make.Obj(name, prefabs);
        Make.Sprite("orb", go, name.ToLower());
        go.AddComponent<CombatAnimationListener>();
        var fly = Make.Clip("orbFly", 3f);
        fly.AddEvent(3f, landing);
        Make.Anim(go, Make.Shows(go, fly, go)).playAutomatically = true;
        return go;
    }
}
