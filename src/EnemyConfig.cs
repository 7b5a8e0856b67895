/*
 * Asset holding an enemy's combat tuning: behaviour flags and guard-meter factors, plus a list of
 * stages, each with its own HP and its own list of attack sequences. Each sequence is an ordered
 * list of steps. Each step picks a direction, speed, style, damage kind, tile count and repeat
 * count. The enums define the allowed values of those step fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EnemyConfig : ScriptableObject
{
    public enum Direction
    {
        Above,
        Below,
        Front,
        Back
    }

    public enum Style
    {
        Normal,
        Follow,
        Consecutive,
    }

    public enum Speed
    {
        Normal,
        Fast,
        Instant,
        Pierce
    }

    public enum Damage
    {
        Normal,
        Heavy,
        Ult,
        UltFinal
    }

    /// <summary>
    /// Sequence shuffling defaults to on, while the other bool flags default to off.
    /// </summary>
    public bool shuffleSequences = true;
    public float guardMeterNormal = 1;
    public float guardMeterRage = 1;
    public float rageInvincibleDuration = 0;

    public bool belowAttackConfusion = false;
    public bool returnAfterRageTrigger = false;
    public bool guardBreakTriggersRage = false;
    public bool exhaustedAfterRageTrigger = false;
    public bool belowAttackCrit = false;
    public bool ignoreRegularAttacks;
    public bool ignoreRemoteAttacks;
    public bool guardBreakOnlyByParry;
    public bool copyAttackPosition;
    public bool rageTriggersUltimate;
    public bool attacksDepress;
    public bool plusDepressAfterBreak;
    public bool plusAnxietyAfterBreak;
    public bool plusAdditionalIdle;
    public bool plusRageNoParry;
    public bool rageLockToCentralLane;
    public bool extraDelayAfterStrikes;
    public float attackMinDamage;

    [Serializable]
    public class Sequence
    {
        [NamedArray(null, "Step")]
        public List<Step> Steps;

        /// <summary>
        /// New sequences start enabled.
        /// </summary>
        public bool Enabled = true;
    }

    [Serializable]
    public class Step
    {
        [EnumButtons] public Direction Direction;
        [EnumButtons("Speed (color)")] public Speed Speed;
        [EnumButtons("Style 🢔 (follow,cons...)")] public Style Style;
        [EnumButtons] public Damage Damage;

        [IntButtons(1, 4, "Tiles ○")]
        public int Tiles = 1;

        [IntButtons(1, 3, "Repeat ▽", toggleFalse:true)]
        public int Repeat = 1;


        public override string ToString()
        {
            // Style and Repeat are left out; a 2-tile Front, Fast, Normal step reads "2x Front spd
            // Fast dmg Normal".
            return Tiles + "x " + Direction + " spd " + Speed + " dmg " + Damage;
        }
    }

    [Serializable]
    public class Stage
    {
        [SerializeField]
        [NamedArray(null, "Sequence")]
        public List<Sequence> Sequences;

        [SerializeField]
        public float HP = 100;
    }

    [NamedArray(new[] { "Stage 1 - Normal", "Stage 2 - Rage", "Stage 3" }, null)]
    public List<Stage> stages;
}
