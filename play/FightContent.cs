// The fights' assets (what a Unity project keeps as ScriptableObject files): the combat rules, the
// Ring enemy's EnemyConfig and the Yard enemy's CombatPatternConfig with its CombatActions.
using System.Collections.Generic;
using UnityEngine;
using static EnemyConfig;

public static class FightContent
{
    /// <summary>SmakTalk.wordSprites: the story shows "smak_NAME"; "wrap" ends a smak talk.</summary>
    public static readonly string[] SmakWords = { "wrap", "round1", "burn", "weak" };

    /// <summary>The rules of a fight; its effect templates (prefabs) are set by the room.</summary>
    public static CombatConfig Config()
    {
        var config = ScriptableObject.CreateInstance<CombatConfig>();
        config.name = "CombatConfig";
        config.playerHP = 60;
        // One fixed rest between sequences, so a fight's timing does not depend on chance.
        config.enemyIdleDurationMin = config.enemyIdleDurationMax = 2;
        return config;
    }

    /// <summary>
    /// Masta (Ring): stage 1 strikes the player's tile from above, then every tile from the front
    /// (parry), then an ultimate from below (dodge it); in rage, a heavy strike and every tile again.
    /// Every step follows the player or covers all tiles, so where a strike lands is never chance.
    /// </summary>
    public static EnemyConfig Masta()
    {
        var config = ScriptableObject.CreateInstance<EnemyConfig>();
        config.name = "Masta";
        config.shuffleSequences = false;
        config.plusAnxietyAfterBreak = true;
        config.plusAdditionalIdle = true;
        config.stages = new List<Stage>
        {
            new Stage { HP = 50, Sequences = new List<Sequence> { Seq(Strike(Direction.Above, 1, Style.Follow)),
                Seq(Strike(Direction.Front, 3)), Seq(Strike(Direction.Below, 1, Style.Follow, Damage.Ult)) } },
            new Stage { HP = 50, Sequences = new List<Sequence> { Seq(Strike(Direction.Above, 1, Style.Follow, Damage.Heavy)),
                Seq(Strike(Direction.Front, 3)) } },
        };
        return config;
    }

    static Sequence Seq(params Step[] steps) => new Sequence { Steps = new List<Step>(steps) };

    static Step Strike(Direction direction, int tiles, Style style = Style.Normal, Damage damage = Damage.Normal)
        => new Step { Direction = direction, Tiles = tiles, Style = style, Damage = damage };

    /// <summary>
    /// Thug (Yard): stage 1 signals two tiles from above, waits, then follows the player twice from
    /// the front; then a linked heavy strike from below. In rage, frenzy strikes follow the player.
    /// </summary>
    public static CombatPatternConfig Thug()
    {
        var config = ScriptableObject.CreateInstance<CombatPatternConfig>();
        config.name = "Thug";
        config.patternShuffle = false;
        config.stages = new List<CombatPatternConfig.CombatStage>
        {
            new CombatPatternConfig.CombatStage { HP = 30, patterns = new List<CombatPatternConfig.CombatPattern>
            {
                Pattern(Action(CombatAction.CombatActionType.SignalAttack, CombatAction.CombatActionDirection.Above, 2),
                    Action(CombatAction.CombatActionType.Wait, CombatAction.CombatActionDirection.Above, 0),
                    Action(CombatAction.CombatActionType.AttackNormal, CombatAction.CombatActionDirection.Front, 2, follow: true)),
                Pattern(Action(CombatAction.CombatActionType.AttackHeavy, CombatAction.CombatActionDirection.Below, 2, linked: true)),
            } },
            new CombatPatternConfig.CombatStage { HP = 30, patterns = new List<CombatPatternConfig.CombatPattern>
            {
                Pattern(Action(CombatAction.CombatActionType.AttackFrenzy, CombatAction.CombatActionDirection.Above, 2, follow: true)),
            } },
        };
        return config;
    }

    static CombatPatternConfig.CombatPattern Pattern(params CombatAction[] actions)
        => new CombatPatternConfig.CombatPattern { actions = new List<CombatAction>(actions) };

    static CombatAction Action(CombatAction.CombatActionType type, CombatAction.CombatActionDirection direction, int tiles,
        bool follow = false, bool linked = false)
    {
        var action = ScriptableObject.CreateInstance<CombatAction>();
        action.name = type + "_" + direction;
        action.action = type;
        action.direction = direction;
        action.tiles = tiles;
        action.follow = follow;
        action.linked = linked;
        return action;
    }
}
