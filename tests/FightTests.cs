// The fights in Town's Ring (Masta: an EnemyConfig, smak talk) and Yard (Thug: a
// CombatPatternConfig, orb spawners), then the rules a fight rests on. Each test loads its fight
// room as the debug menu would (a story point) and plays it with keys.
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static GameRun;
using Direction = CombatAction.CombatActionDirection;

public class FightTests
{
    /// <summary>Loads Town/ROOMStart with Ch1Intro current; returns once the room's Combat woke.</summary>
    static GameRun Load(string room)
    {
        var run = StartAt("Town/" + room + "Start", "Ch1Intro");
        run.Until(() => Combat.Instance != null);
        return run;
    }

    /// <summary>A strike from above on tile, the parry key pressed just before or not; its dagger clip lands it.</summary>
    static void Strike(GameRun run, bool parry, int tile)
    {
        if (parry) run.Press(KeyCode.Q, 1);
        Combat.Instance.SpawnAttacks(new List<int> { tile }, null, 10, "attackAbove", CombatEnemy.State.ATTACK_STAB, false, Direction.Above);
        run.Frames(40);
    }

    [Fact]
    public void RingIsWonByParriesAGuardBreakAttacksAndTheUltra()
    {
        using var run = Load("Ring");
        // A room dialogue without the smak talk's triggers leaves them to the Combat's smak talk.
        RoomList.currentRoom.m_Dialogues.Add(Make.Dialogue("RingTalk", RoomList.currentRoom.gameObject, "Shopkeeper"));
        var combat = Combat.Instance;
        var player = combat.player;
        var enemy = combat.enemy;
        int striking = 0, combo = 0, wait = 0;
        // Parry each strike, dodge the ultimate, attack on the player's turn (Up, Up, A first), ultra when full.
        run.Until(() => player.state == CombatPlayer.State.VICTORY, 6000, () =>
        {
            striking = enemy.state == CombatEnemy.State.ATTACK_STAB || enemy.state == CombatEnemy.State.ATTACK_STAB_HEAVY
                || enemy.state == CombatEnemy.State.ATTACK_FRENZY ? striking + 1 : 0;
            if (Game.cutscene.IsDialoguePlaying() || player.state != CombatPlayer.State.IDLE || wait-- > 0) return;
            if (combat.state == Combat.State.PLAYER_TURN)
            {
                Engine.Press(combo < 2 ? KeyCode.UpArrow : combo == 2 ? KeyCode.A : KeyCode.S);
                combo++;
                wait = 3;
            }
            else if (combat.state == Combat.State.ENEMY_TURN && combat.special >= 100) Engine.Press(KeyCode.D);
            else if (striking == 6) Engine.Press(KeyCode.Q);
            else if (enemy.IsDoingUltra() && combat.arena.tiles[player.currentTile].m_Animation.currentAnimation.m_Name == "red")
                Engine.Press(player.currentTile == 0 ? KeyCode.DownArrow : KeyCode.UpArrow);
        });
        var log = run.Log;
        foreach (var line in new[] { "TRIGGER smak_start", "SMAK MOD: smakmod_good", "TRIGGER after_smak_talk", "PARRY SUCCESS", "PLAYER MOVE",
            "COMBAT PLAYER_MOVE_TO_ENEMY", "TRIGGER enemy_guard_broken", "COMBAT PLAYER_TURN", "PLAYER ATTACK_BACKSTAB",
            "PLAYER ATTACK_OVERHEAD", "STARTING STAGE 1", "TRIGGER combat_enemy_frenzy", "PLAYER ATTACK_SPECIAL", "ENEMY DEFEAT" })
            Assert.True(log.Contains(line), line);
        Assert.DoesNotContain("PLAYER PAIN", log);
        Assert.Equal(0, enemy.HP);
        Assert.Equal(60, player.hp);
        Assert.Equal("wrap", Game.UI.m_CombatUI.smakTalkWord.sprite.name);

        var victory = Game.UI.m_CombatUI.m_CombatVictory;
        run.Until(() => victory.Continue.activeSelf, 400);
        Assert.Equal("victory_masta", victory.m_VictoryImage.sprite.name);
        run.Press(KeyCode.Space, 5);
        Assert.Contains("TRIGGER combat_win", run.Log);
        Assert.False(Game.UI.m_CombatUI.gameObject.activeSelf);
    }

    [Fact]
    public void RingIsLostAfterTheUltimateRetryReloadsItTitleLeaves()
    {
        using var run = Load("Ring");
        var combat = Combat.Instance;
        run.Until(() => combat.enemy.state == CombatEnemy.State.ATTACK_ULT);
        run.Until(() => combat.player.state == CombatPlayer.State.PAIN);
        Assert.Equal(1, combat.player.hp);
        Assert.Contains(Game.UI.m_CombatUI.m_DamagePopupContainer.GetComponentsInChildren<Popup>(), p => p.Textfield.text.Length > 0);
        var over = Game.UI.m_CombatUI.m_CombatGameOver;
        run.Until(() => over.MenuContents.activeInHierarchy, 1000);
        Assert.Contains("TRIGGER combat_lost", run.Log);
        run.Press(KeyCode.RightArrow, 5);
        Assert.Equal(over.m_MenuOptions[1].rectTransform.anchoredPosition, over.m_MenuFocus.rectTransform.anchoredPosition);
        run.Press(KeyCode.LeftArrow, 5);
        run.Press(KeyCode.Space, 1);
        run.Until(() => Combat.Instance != null && !ReferenceEquals(Combat.Instance, combat), 200);
        Assert.Contains("COMBAT RETRY", run.Log);
        Assert.Equal("Ring", RoomList.currentRoom.name);

        Game.SaveData.healthBonus = -90;    // 6 HP: the first strike ends the retried fight
        run.Until(() => over.MenuContents.activeInHierarchy, 2000);
        run.Press(KeyCode.RightArrow, 5);
        run.Press(KeyCode.Space, 5);
        Assert.Equal("Title", Scene);
    }

    [Fact]
    public void YardOrbsInfectTilesBlastsBreakThemHintsStopTime()
    {
        using var run = Load("Yard");
        var combat = Combat.Instance;
        var player = combat.player;
        run.Frames(2);
        var lane0 = combat.spawners.Find(s => s.LanePosition == 0);
        run.Until(() => combat.transform.Find("InfectionDepress") != null, 600);   // the lane-2 orb landed on tile 2
        run.Until(() => lane0.SpawnedObjectHittable != null);
        for (int i = 0; i < 2; i++)
        {
            run.Until(() => player.state == CombatPlayer.State.IDLE);
            run.Press(KeyCode.A, 40);     // an energy blast down lane 0: 2 damage, the orb has 3 HP
        }
        Assert.Contains("HIT OrbDepress", run.Log);
        Assert.Contains("DESTROYED OrbDepress", run.Log);
        run.Until(() => player.state == CombatPlayer.State.IDLE);
        run.Press(KeyCode.DownArrow, 20); // onto the infected tile
        Assert.True(player.IsDepressed());
        Assert.Null(combat.transform.Find("InfectionDepress"));

        run.Press(KeyCode.Y, 5);
        Assert.True(Game.UI.m_CombatUI.m_MoveHints.activeSelf);
        Assert.Equal(0, Time.timeScale);
        Assert.Equal("q", ScreenDump.Visible(Game.UI.m_CombatUI.CheatHintParry.text, 99));
        run.Press(KeyCode.Y, 5);
        Assert.False(Game.UI.m_CombatUI.m_MoveHints.activeSelf);
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void ParryIsCountedFromTheStruckTileAndFromTile3OnlyAgainstAFrontStrike()
    {
        using var run = Load("Yard");
        run.Frames(2);
        Combat.Instance.enemy.Stop();
        run.Press(KeyCode.LeftArrow, 20);
        Assert.Equal(3, Combat.Instance.player.currentTile);
        Strike(run, true, 1);
        Assert.DoesNotContain("PARRY SUCCESS", run.Log);
        run.Press(KeyCode.Q, 1);
        Combat.Instance.SpawnAttacks(new List<int> { 1 }, null, 10, "attackFront", CombatEnemy.State.ATTACK_STAB, true, Direction.Front);
        Combat.Instance.onEnemyAttackHit(null);    // the front dagger on tile 1 is not drawn, so no clip lands it
        run.Frames(40);
        Assert.Contains("STAT PARRY 1", run.Log);
        Strike(run, true, 3);
        Assert.Contains("STAT PARRY 2", run.Log);
    }

    [Fact]
    public void TheNextStageStartsOnceDamagePassesTheStageHP()
    {
        using var run = Load("Yard");
        var enemy = Combat.Instance.enemy;
        run.Until(() => enemy.state == CombatEnemy.State.IDLE && enemy.StageIndex == 0);
        enemy.onHit(20);    // 20, or 28 as a critical: under stage 1's 30
        run.Frames(1);
        Assert.Equal(0, enemy.StageIndex);
        enemy.onHit(20);
        run.Frames(1);
        Assert.Equal(1, enemy.StageIndex);
        Assert.True(enemy.isFrenzy);
        Assert.Contains("TRIGGER combat_enemy_frenzy", run.Log);
    }

    [Fact]
    public void TheGuardDecaysToOneOnlyAParryBreaksItAndItsTurnRefillsIt()
    {
        using var run = Load("Yard");
        var combat = Combat.Instance;
        run.Frames(2);
        combat.enemy.Stop();
        run.Frames(800);                   // 100 decays at 8 a second to 1, never to 0
        Assert.Equal(1, combat.momentum);
        Assert.Equal(Combat.State.ENEMY_TURN, combat.state);
        Strike(run, true, 0);
        Assert.Contains("TRIGGER enemy_guard_broken", run.Log);
        run.Until(() => combat.state == Combat.State.PLAYER_TURN, 100);
        run.Until(() => combat.state == Combat.State.ENEMY_TURN, 1000);
        Assert.Equal(100, combat.momentum);
    }

    [Fact]
    public void HardHalvesDamageToTheEnemyDoublesItToThePlayerAndRegensTheGuard()
    {
        using var run = Load("Yard");
        Game.SaveData.newGamePlus = true;   // New Game+ plays on Hard
        var combat = Combat.Instance;
        run.Frames(2);
        combat.enemy.Stop();
        combat.addMomentum(-60);
        run.Frames(60);
        Assert.Equal(42.5f, combat.momentum, 1);
        combat.enemy.onHit(10);
        Assert.Contains(combat.enemy.HP, new[] { 55f, 53f });   // 10 halved, or 14 as a critical
        Assert.Equal(32.5f, combat.momentum, 1);                // a hit on the enemy's turn wears the guard
        Strike(run, false, 0);
        Assert.Equal(60 - 10 * 0.8f * 2, combat.player.hp, 1);  // 10, less a fifth at a low guard, doubled
    }
}
