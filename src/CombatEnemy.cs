/*
 * Runs one combat opponent as a per-frame state machine. Update counts down the shared timers and
 * calls updateState, which polls the current State and moves on through switchState; switchState
 * runs the entry work for the new state, such as animation, timer length, lane and tile choice and
 * attack spawning. Attacks come from an EnemyConfig (stages, sequences, steps) when config is set,
 * and otherwise from a CombatPatternConfig (stages, patterns, actions). stageIndex, patternIndex
 * and actionIndex index into whichever source is in use and are advanced by NextStage, NextPattern
 * and NextAction. Damage from onHit lowers HP, and IDLE advances the stage whenever the damage
 * taken passes the cumulative HP of the stages so far. An optional alt guard object soaks hits in
 * front of the enemy. Combat must be assigned before Start, because Start already reads Combat
 * through NextStage and switchState.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class CombatEnemy : MonoBehaviour
{
    /// <summary>
    /// updateState handles the per-frame work of each state and switchState handles its entry.
    /// DEFEAT has no per-frame work and STOP has no case at all, so both last until something
    /// outside calls switchState.
    /// </summary>
    public enum State
    {
        IDLE,
        SIGNAL_ATTACK,
        ATTACK_STAB,
        ATTACK_STAB_HEAVY,
        OPENING,
        ATTACK_WAIT,
        SELECT_PATTERN,
        PAIN,
        DIZZY,
        ATTACK_FRENZY,
        DEFEAT,
        STOP,
        EXHAUSTED,
        PAIN_KNOCKUP,
        FAST_LINK,
        ATTACK_ULT
    }

    /// <summary>
    /// Only compared with None in HasGuardRegen, so any value above None turns guard regen on in
    /// Hard difficulty.
    /// </summary>
    public enum RegenSpeed {
        None = 0,
        Slow = 1,
        Medium = 2,
        Fast = 3
    }

    public Animation attackTemplate;
    public GameObject attackTemplateGameObject;
    public Animation altAttackTemplate;
    public Animation attackHeavyTemplate;
    public Animation attackRageTemplate;
    public Animation attackUltTemplate;
    [FMODUnity.EventRef] public string audioAttackImpact;
    [FMODUnity.EventRef] public string audioAttackHit;

    public Transform poisonEffectTemplate;

    public Sprite victoryImage;
    public Animation enemyLostAnimation;

    public GameObject rageSkin;
    public Sprite rageSpriteDamaged;
    public SpriteRenderer knockUpSpriteRenderer;

    public bool allowCustomDaggerSkins = true;

    public AnimatedSprite m_Skin;
    public Animator m_SkinAnimator;
    public Animator m_AltSkinAnimator;
    public Sprite  m_DaggerNormal;
    public Sprite  m_DaggerSkull;
    public Sprite  m_DaggerSkullRed;

    public Animation m_AnimationSpecial;
    public AnimatedSprite m_AnimationSpecialDust;

    [FMODUnity.EventRef] public string audioHurt;
    [FMODUnity.EventRef] public string audioDefeat;
    [FMODUnity.EventRef] public string audioKnife;
    public Animation m_AnimationHit;
    public GameObject m_AttackLowEffectPrefab;
    public GameObject m_AttackMidEffectPrefab;
    public GameObject m_AttackHighEffectPrefab;

    public SpriteRenderer m_Buff;

    public bool m_Invincible;

    public bool DefeatByUlt;
    public bool GuardBreakDisabled;
    public bool HitBoostingRecovery;
    public bool UnhittableOnCentralTile;
    public bool GuardMeterChargeGivesDamageBuff;

    /// <summary>
    /// attackDuration is added to the per-grade attack duration from Combat.config. openingDuration
    /// above zero makes OPENING end on a timer instead of waiting for the opening animation to
    /// finish.
    /// </summary>
    public float attackDuration = 0f;
    public float openingDuration = 0f;
    /// <summary>
    /// When not empty, this animation replaces "stab" on heavy attacks.
    /// </summary>
    public string attachHeavyAnimation;
    public RegenSpeed regenSpeed;
    /// <summary>
    /// In Hard difficulty this keeps the HP damage multiplier in onHit at 1 instead of 0.5.
    /// </summary>
    public bool PlusKeepNormalHealth;

    /// <summary>
    /// Set to 1 in Start and raised by 0.5 on each hit when HitBoostingRecovery is set; it is not
    /// read in this class.
    /// </summary>
    public float RecoverySpeed { get; set; }

    /// <summary>
    /// The indices start at -1 so that the first NextStage, NextPattern or NextAction increments
    /// them to 0. When config is set, patternIndex and actionIndex index sequences and steps.
    /// </summary>
    private int stageIndex = -1;
    private int patternIndex = -1;
    private int actionIndex = -1;

    private State m_State;
    private float m_Timer;
    public bool m_AllowRage = true;

    public bool AutoPositionDisabled { get; set; }
    public bool ReducedDamage { get; set; }

    public bool Unhittable { get; set; }
    public float DamageBuff { get; set; }

    /// <summary>
    /// Index into Combat.arena.enemyPositions. Lane 1 is the lane that rageLockToCentralLane and
    /// the alt attack force.
    /// </summary>
    private int m_CurrentPosition = 1;
    public int currentPosition { get { return m_CurrentPosition; } }

    /// <summary>
    /// Tiles that are flashed during a signal and attacked by SpawnAttacks. Rebuilt by
    /// SelectRandomTiles and AddPlayerFollowTiles, but kept across repeats of the same step.
    /// </summary>
    private List<int> m_TargetTiles;

    /// <summary>
    /// Placeholder only; Start overwrites it with the sum of all stage HP.
    /// </summary>
    private float m_HP = 200f;

    /// <summary>
    /// False only in DEFEAT, so an enemy halted in STOP still counts as alive.
    /// </summary>
    public bool alive { get { return m_State != State.DEFEAT; } }
    public Combat Combat { get; set; }
    public CombatPatternConfig patternConfig;
    public EnemyConfig config;
    public EnemyConfig altConfig;

    public GameObject altGuard;

    public GameObject altImpact;
    public bool ParryEnabled = true;
    /// <summary>
    /// A modifier clamped to 0.5–1.5 that updateState eases back toward 1. AddSmakMod maps it to
    /// SmakModName.
    /// </summary>
    public float SmakModValue { get; set; }
    public string SmakModName { get; set; }
    public float MeterRechargeSpeedBonus { get; set; }
    public bool JustRecovered { get; set; }

    public float IdleDuration = 1.0f;

    public float DebuffDuration = 5.0f;

    /// <summary>
    /// Counts the follow signals of the current action in pattern mode; StartAction resets it and
    /// each follow signal increments it.
    /// </summary>
    private int followCount = 0;

    /// <summary>
    /// Counts the signals already played for the current step's Repeat; StartStep resets it to 0.
    /// </summary>
    private int sameTilesRepeat = 0;

    private float m_MaxHP = 0;

    private UpdateDepth m_UpdateDepth;

    private FMOD.Studio.EventInstance knockupSoundInstance;

    public bool AltGuardActive { get; private set; }
    public bool AltAttack { get; set; }
    /// <summary>
    /// Seconds of charge the guard gathers in IDLE before it starts a pattern. onHit resets the
    /// charge to zero.
    /// </summary>
    public float AltGuardCharge = 7;

    /// <summary>
    /// Set when a rage stage begins or a guard break triggers rage. NextPattern consumes it to
    /// force the rage sequence.
    /// </summary>
    private bool pendingRageTrigger = false;
    /// <summary>
    /// Set after a rage sequence when config.returnAfterRageTrigger is on. The next IDLE frame then
    /// restarts at stage 0.
    /// </summary>
    private bool pendingNormalReturn = false;

    /// <summary>
    /// Read on IDLE entry: once it exceeds 9 it is reset and 1.6 is added to the idle multiplier,
    /// when config.extraDelayAfterStrikes is set.
    /// </summary>
    public int PlayerStrikes { get; set; }
    /// <summary>
    /// Seconds left in which hits deal no HP damage. Update counts it down, and NextStage sets it
    /// when rage begins.
    /// </summary>
    private float invincibleTimer = 0;
    /// <summary>
    /// Records the game triggers already fired by this instance, so each stage and frenzy trigger
    /// fires at most once, even after a return to stage 0.
    /// </summary>
    private List<string> stageTriggersUsed;

    /// <summary>
    /// While targetPositionActive is set, updatePosition eases toward targetPosition instead of the
    /// current lane. hasChangedTargetPosition turns on easing for every unpaused frame once any
    /// target has been set.
    /// </summary>
    private bool targetPositionActive;
    private bool hasChangedTargetPosition;
    private Vector3 targetPosition;

    /// <summary>
    /// Starts at 100 and each hit on the active guard removes 10, so ten hits bring it to 0. IDLE
    /// then breaks the guard.
    /// </summary>
    private float altGuardHP = 100;
    private bool altGuardPendingEnter;
    /// <summary>
    /// The charge timer counts up while the guard waits. The return timer counts down while the
    /// guard is down, and the guard comes back when it runs out.
    /// </summary>
    private float altGuardChargeTimer;
    private float altGuardReturnChargeTimer;

    private float AudioHurtCooldown = 0;
    private bool homerunPlaying;

    public bool JustAfterRageTrigger { get; set; }

    public State state {
        get {
            return m_State;
        }
    }

    public float HP {
        get {
            return m_HP;
        }
    }

    /// <summary>
    /// Any stage after the first is frenzy, but only while m_AllowRage is set.
    /// </summary>
    public bool isFrenzy {
        get {
            return stageIndex > 0 && m_AllowRage;
        }
    }

    public GameObject currentAttackEffectPrefab { get; set; }

    private bool HasAlt() {
        return altConfig != null;
    }

    /// <summary>
    /// AddSmakMod(0) runs the name mapping for the starting value of 1, which leaves SmakModName
    /// empty.
    /// </summary>
    private void Awake() {
        m_UpdateDepth = GetComponent<UpdateDepth>();
        SmakModValue = 1;
        stageTriggersUsed = new List<string>();
        ReducedDamage = false;

        AddSmakMod(0);
    }

    /// <summary>
    /// HP starts at the sum of all stage HP; for example, stages of 100 and 150 give 250. NextStage
    /// moves stageIndex from -1 to 0 and enters IDLE, and the final switch to OPENING replaces that
    /// state.
    /// </summary>
    private void Start() {
        if (config) {
            m_HP = GetStageHPSum(config.stages.Count);
        } else {
            m_HP = GetStageHPSum(patternConfig.stages.Count);
        }

        m_MaxHP = m_HP;
        m_TargetTiles = new List<int>();
        RecoverySpeed = 1;

        NextStage();

        if (altGuard) {
            SetAltGuardActive(true);
            // SetAltGuardActive(true) marks the enemy Unhittable; this clears the flag again, so
            // the guard can be hit from the opening onward.
            this.Unhittable = false;
        }


        switchState(State.OPENING);
    }

    void Update() {
        if (Game.debugMode && Input.GetKeyDown(KeyCode.I)) {
            m_HP = 0;
        }
        if (Game.debugMode && Input.GetKeyDown(KeyCode.K)) {
            onHit(40, false, false, false, false, false);
            Debug.Log(name+" HP "+m_HP);
        }

        if (invincibleTimer > 0) {
            invincibleTimer = Mathf.MoveTowards(invincibleTimer, 0, Time.deltaTime);
        }

        // Limits the hurt sound that onHit plays to one per cooldown; MoveTowards stops at 0, so
        // the equality check in onHit can be met.
        AudioHurtCooldown = Mathf.MoveTowards(AudioHurtCooldown, 0, Time.deltaTime);

        updateState();
    }

    /// <summary>
    /// Returns true only on the frame the countdown crosses zero. A timer that is already at or
    /// below zero gives false and is not counted down.
    /// </summary>
    private bool testTimer() {
        if (m_Timer > 0) {
            m_Timer -= Time.deltaTime;
            if (m_Timer <= 0) {
                return true;
            }
        }
        return false;
    }

    private void testTimer(State onTimerDone) {
        if (testTimer()) {
            switchState(onTimerDone);
        }
    }

    /// <summary>
    /// Checks both skin types. For an Animator, a normalizedTime above 1 outside a transition means
    /// the current clip has played through once.
    /// </summary>
    private void testAnim(State onAnimDone) {
        if (m_Skin != null && !m_Skin.isPlaying) {
            switchState(onAnimDone);
        }

        if (m_SkinAnimator != null) {
            if (m_SkinAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime > 1 && !m_SkinAnimator.IsInTransition(0)) {
                switchState(onAnimDone);
            }
        }
    }

    /// <summary>
    /// Cumulative HP of the first stageCount stages. With stages of 100, 150 and 200, a count of 1
    /// gives 100 and a count of 2 gives 250; IDLE uses these sums as stage thresholds.
    /// </summary>
    private float GetStageHPSum(int stageCount) {
        float sum = 0;
        for (int i = 0; i < stageCount; i++) {
            if (config) {
                sum += config.stages[i].HP;
            } else {
                sum += patternConfig.stages[i].HP;
            }
        }
        return sum;
    }

    /// <summary>
    /// Hides the old skin before swapping, so only the new one shows, and points the depth sorter
    /// at the new sprite renderer.
    /// </summary>
    private void SetSkin(GameObject skin) {
        HideSkin();
        m_Skin = skin.GetComponent<AnimatedSprite>();
        m_SkinAnimator = skin.GetComponent<Animator>();
        ShowSkin();
        m_UpdateDepth.m_SpriteRenderer = skin.GetComponent<SpriteRenderer>();
        m_UpdateDepth.updateDepth();
    }

    public void ShowSkin() {
        SetSkinVisible(true);
    }

    public void HideSkin() {
        SetSkinVisible(false);
    }

    private void SetSkinVisible(bool visible) {
        if (m_Skin != null) {
            m_Skin.gameObject.SetActive(visible);
        }
        if (m_SkinAnimator != null) {
            m_SkinAnimator.gameObject.SetActive(visible);
        }
    }

    /// <summary>
    /// Clamps before naming, so only the listed ranges can occur. For example, 0.6 gives DEFLATED,
    /// 0.9 gives DISTRACTED, 1.2 gives INSPIRED and 1.4 gives UNSTOPPABLE; exactly 1 gives an empty
    /// name.
    /// </summary>
    public void AddSmakMod(float step) {
        SmakModValue += step;
        SmakModValue = Mathf.Clamp(SmakModValue, 0.5f, 1.5f);

        if (SmakModValue == 1) {
            SmakModName = string.Empty;
        } else if (SmakModValue < 0.75f) {
            SmakModName = "DEFLATED";
        } else if (SmakModValue < 1) {
            SmakModName = "DISTRACTED";
        } else if (SmakModValue <= 1.25f) {
            SmakModName = "INSPIRED";
        } else if (SmakModValue <= 1.5f) {
            SmakModName = "UNSTOPPABLE";
        }
    }

    /// <summary>
    /// While the guard is up, damage numbers and hit placement use the guard's position instead of
    /// the enemy's.
    /// </summary>
    public Vector3 GetHittablePosition() {
        if (AltGuardActive) {
            return altGuard.transform.position;
        } else {
            return transform.position;
        }
    }

    public bool HasGuardRegen() {
        return Game.Options.GetDifficulty() == Game.Difficulty.Hard && regenSpeed > RegenSpeed.None;
    }


    /// <summary>
    /// The movement and modifier work is skipped while combat is paused, but the state switch below
    /// still runs every frame.
    /// </summary>
    private void updateState() {
        if (!Combat.combatPaused) {
            float recoveryTime = 20f;

            // Eases the modifier back by 1/20 per second, so a value of 1.5 returns to 1 after 10
            // seconds. AddSmakMod(0) then refreshes the name.
            SmakModValue = Mathf.MoveTowards(SmakModValue, 1, Time.deltaTime / recoveryTime);
            AddSmakMod(0);

            if (hasChangedTargetPosition) {
                updatePosition();
            }
        }

        // With a guard object present, the position is eased every frame, even while paused.
        if (altGuard) {
            updatePosition();
        }

        switch (state) {
        case State.OPENING:
            if (openingDuration > 0) {
                testTimer(State.IDLE);
            } else {
                testAnim(State.IDLE);
            }
            break;
        case State.IDLE:
            if (Combat.player.state == CombatPlayer.State.ATTACK_SPECIAL_INTRO) {
                updatePosition();
            }

            // Counted from the maximum, so the total damage taken decides the stage, not the HP
            // left in the current stage.
            float damageTaken = m_MaxHP - m_HP;
            int totalStageCount;
            if (config) {
                totalStageCount = config.stages.Count;
            } else {
                totalStageCount = patternConfig.stages.Count;
            }

            // The guard is down and its return timer is running. Once the timer runs out, the
            // guard is raised again and IDLE is re-entered, which plays its enter animation.
            if (altGuard && !AltGuardActive && altGuardReturnChargeTimer > 0) {
                altGuardReturnChargeTimer -= Time.deltaTime;
                if (altGuardReturnChargeTimer <= 0) {
                    playAnim("idle");
                    SetAltGuardActive(true);
                    switchState(State.IDLE);
                }
            } else if (config && config.guardBreakTriggersRage && JustRecovered && stageIndex == 0) {
                Debug.Log("GUARD BREAK TRIGGERING RAGE");
                pendingRageTrigger = true;
                NextStage();
            } else if(pendingNormalReturn) {
                Debug.Log("RETURNED TO NORMAL");
                pendingNormalReturn = false;
                stageIndex = -1;
                NextStage();
            } else if (m_HP > 0 && stageIndex < totalStageCount - 1) {
                float nextStageDamage = GetStageHPSum(stageIndex + 1);

                if (damageTaken > nextStageDamage) {
                    Debug.Log("STAGE "+stageIndex+" LOST HP "+damageTaken + " NEXT STAGE "+nextStageDamage);
                    NextStage();
                }
            }

            // During the player's side of the turn, the enemy waits in EXHAUSTED until EXHAUSTED
            // sees the enemy turn again.
            if (Combat.state == Combat.State.PLAYER_TURN || Combat.state == Combat.State.PLAYER_MOVE_TO_ENEMY) {
                switchState(State.EXHAUSTED);
                return;
            }

            // Nothing further happens while the player is dead or performing a special.
            if (Combat.player.alive && Combat.player.state != CombatPlayer.State.ATTACK_SPECIAL_INTRO && Combat.player.state != CombatPlayer.State.ATTACK_SPECIAL) {
                if (m_HP == 0 && Combat.arena.stopOnWin) {
                    switchState(State.STOP);
                } else if (m_HP == 0) {
                    switchState(State.DEFEAT);
                } else {
                    // Neither branch's timer runs while both conditions hold, so the enemy stays
                    // in IDLE until JustAfterRageTrigger is cleared; NextPattern clears it, and it
                    // also has a public setter.
                    if (config && config.exhaustedAfterRageTrigger && JustAfterRageTrigger) {

                    } else {
                        if (!Combat.combatPaused) {
                            // With the guard up, the idle timer becomes a one-second step loop:
                            // after the first wait it is reset to 1 and the enemy moves lane each
                            // time it expires. Meanwhile the charge grows toward AltGuardCharge,
                            // and then a pattern is selected.
                            if (AltGuardActive) {
                                altGuardChargeTimer += Time.deltaTime;
                                if (testTimer()) {
                                    m_Timer = 1f;
                                    doRandomStep();
                                }

                                if (altGuardChargeTimer > AltGuardCharge) {
                                    altGuardChargeTimer = 0;
                                    switchState(State.SELECT_PATTERN);
                                } else if (altGuardHP == 0) {
                                    Game.Audio.PlaySound("combat/guard break");
                                    SetAltGuardActive(false);
                                }
                                // The guard becomes hittable once it has charged for more than a
                                // second after entering IDLE or after the last hit.
                                if (altGuardChargeTimer > 1) {
                                    if (Unhittable) {
                                        Unhittable = false;
                                    }
                                }
                            } else {
                                testTimer(State.SELECT_PATTERN);
                            }
                        }
                    }
                }
            }
            break;
        // Both signal states pick their follow-up attack every frame and enter it when the signal
        // timer expires. In config mode an Ult damage step wins over Heavy, and Heavy wins over
        // frenzy.
        case State.SIGNAL_ATTACK:
        case State.FAST_LINK:
            if (Combat.state == Combat.State.PLAYER_TURN || Combat.state == Combat.State.PLAYER_MOVE_TO_ENEMY) {
                switchState(State.EXHAUSTED);
                return;
            }

            updatePosition();

            State nextState = State.ATTACK_STAB;

            if (config) {
                if (CurrentStep.Damage == EnemyConfig.Damage.Ult || CurrentStep.Damage == EnemyConfig.Damage.UltFinal) {
                    nextState = State.ATTACK_ULT;
                } else if (CurrentStep.Damage == EnemyConfig.Damage.Heavy) {
                    nextState = State.ATTACK_STAB_HEAVY;
                }
                else if (isFrenzy) {
                    nextState = State.ATTACK_FRENZY;
                }
            } else if (Action.action == CombatAction.CombatActionType.AttackHeavy) {
                nextState = State.ATTACK_STAB_HEAVY;
            } else if (Action.action == CombatAction.CombatActionType.AttackFrenzy) {
                nextState = State.ATTACK_FRENZY;
            }


            testTimer(nextState);
            break;
        case State.ATTACK_STAB:
        case State.ATTACK_STAB_HEAVY:
        case State.ATTACK_FRENZY:
        case State.ATTACK_ULT:
            if (Combat.state == Combat.State.PLAYER_TURN || Combat.state == Combat.State.PLAYER_MOVE_TO_ENEMY) {
                switchState(State.EXHAUSTED);
                return;
            }

            // When the attack timer expires, the daggers are removed and the code chooses between
            // a linked follow-up signal (FAST_LINK), a return to IDLE for the guard, or the next
            // action.
            if (testTimer()) {
                Combat.hideDaggers();

                bool doFollow = false;

                if (config) {
                    // Example with Repeat 3: StartStep sets the counter to 0 and each signal adds
                    // 1. After the first and second attacks the counter is 1 and then 2, both
                    // under 3, so the step follows on the same tiles. After the third attack it is
                    // 3 and the code moves on.
                    if (CurrentStep.Repeat > 1) {
                        if (sameTilesRepeat < CurrentStep.Repeat && sameTilesRepeat > 0) {
                            doFollow = true;
                        }
                    }

                    // True when an alt config exists but no guard object does.
                    bool altNotAvailableNow = HasAlt() && altGuard == null;

                    // With a guard object, AltAttack is driven by SetAltGuardActive instead of the
                    // alternation below.
                    if (altGuard) {
                        // don't do anything here
                    } else {
                        // Each normal attack is followed by a linked alt version of the same step,
                        // read from altConfig at the same indices, and the alt attack then clears
                        // the flag. altConfig must therefore mirror config's stage, sequence and
                        // step layout.
                        if (HasAlt() && !AltAttack) {
                            // this is the next attack, we go to alt
                            if (!isFrenzy || altNotAvailableNow) {
                                doFollow = true;
                                Debug.Log("DO ALT ATTACK NEXT!");
                                AltAttack = true;
                            }
                        } else if (HasAlt() && AltAttack) {
                            AltAttack = false;
                            Debug.Log("ALT ATTACK DONE!");
                        }
                    }
                } else {
                    // In pattern mode a follow action signals up to Action.tiles times; for
                    // example, tiles of 3 gives three follow signals before the next action.
                    doFollow = Action.follow && followCount < Action.tiles;
                }

                if (doFollow) {
                    Debug.Log("FOLLOW "+followCount);
                    switchState(State.FAST_LINK);
                } else {

                    // While the guard is up, one attack ends its charge turn and the enemy goes
                    // back to IDLE to charge again.
                    if (AltGuardActive) {
                        switchState(State.IDLE);
                    } else {
                        NextAction();
                    }
                }
            }
            break;
        case State.ATTACK_WAIT:
            // HP is checked before the timer, so a defeat during a wait ends the sequence at once.
            if (m_HP == 0 && Combat.arena.stopOnWin) {
                switchState(State.STOP);
                return;
            }
            if (m_HP == 0) {
                switchState(State.DEFEAT);
                return;
            }


            if (testTimer()) {
                NextAction();
            }
            break;
        // Matches the entry logic: with knockup allowed the pain animation sets the length, and
        // otherwise the 1.6 s timer set on entry does.
        case State.PAIN:
            if (Combat.player.m_AllowEnemyKnockup) {
                testAnim(State.EXHAUSTED);
            } else {
                testTimer(State.EXHAUSTED);
            }

            break;
        // Stays knocked up for the 3 seconds set on entry; leaving this state stops the knockup
        // sound in switchState.
        case State.PAIN_KNOCKUP:
            testTimer(State.EXHAUSTED);

            break;
        case State.DIZZY:
            if (testTimer()) {
                switchState(State.IDLE);
            }
            break;
        // Exhaustion lasts through the player's turn and ends when the player moves back or the
        // enemy turn begins; reaching 0 HP during it means defeat.
        case State.EXHAUSTED:
            if (m_HP == 0) {
                switchState(State.DEFEAT);
                return;
            }
            if (Combat.state == Combat.State.PLAYER_MOVE_FROM_ENEMY || Combat.state == Combat.State.ENEMY_TURN) {
                switchState(State.IDLE);
                return;
            }
            break;
        case State.DEFEAT:
            break;
        }
    }

    /// <summary>
    /// m_CurrentPosition must be a valid index into Combat.arena.enemyPositions.
    /// </summary>
    private void updatePosition() {
        if (AutoPositionDisabled) {
            return;
        }
        Vector3 tp = Combat.arena.enemyPositions[m_CurrentPosition].position;
        if (targetPositionActive) {
            tp = targetPosition;
        }

        // Moves 30*deltaTime of the remaining distance toward the target. At 60 fps that is half
        // the gap each frame, and at 30 fps or less it is at least the full gap, so it snaps.
        tp = Vector3.Lerp(transform.position, tp, Time.deltaTime * 30);
        transform.position = tp;
        if (m_UpdateDepth != null) {
            m_UpdateDepth.updateDepth();
        }

        // The guard always eases toward the current lane and ignores the target-position override
        // that moves the enemy body.
        if (AltGuardActive) {
            Vector3 agp = Combat.arena.enemyPositions[m_CurrentPosition].position;

            agp = Vector3.Lerp(altGuard.transform.position, agp, Time.deltaTime * 30);
            altGuard.transform.position = agp;
        }
    }

    /// <summary>
    /// Passing false returns the body to its lane. The change flag keeps easing active on every
    /// unpaused frame from then on.
    /// </summary>
    public void SetTargetPosition(bool active, Vector3 position) {
        targetPositionActive = active;
        targetPosition = position;
        hasChangedTargetPosition = true;
    }

    /// <summary>
    /// True while the body is moved to a target position and no alt config exists.
    /// </summary>
    public bool IsAwayNearPlayer() {
        return targetPositionActive && !HasAlt();
    }

    /// <summary>
    /// In config rage stages with rageLockToCentralLane set, the enemy is held in lane 1.
    /// </summary>
    private void doRandomStep() {
        if (config && config.rageLockToCentralLane && stageIndex > 0) {
            m_CurrentPosition = 1;
            return;
        }

        int totalPositions = Combat.arena.enemyPositions.Length;
        // Adds 1 to n-1 lanes, so the enemy always ends up in a different lane. With 3 lanes,
        // starting in lane 1, Random.Range(1, 3) gives 1 or 2 and the enemy lands in lane 2 or 0.
        m_CurrentPosition = (m_CurrentPosition + Random.Range(1, totalPositions)) % totalPositions;
    }

    /// <summary>
    /// m_TargetTiles must not be empty. Tile 3 has no lane of its own and maps to lane 1, the tile
    /// it is always paired with for horizontal attacks.
    /// </summary>
    private void alignPositionWithAttack() {
        m_CurrentPosition = m_TargetTiles[0];
        if (m_CurrentPosition == 3) {
            m_CurrentPosition = 1;
        }
    }

    /// <summary>
    /// During an alt attack, only the alt animator is used. Otherwise an AnimatedSprite skin takes
    /// priority, and the Animator plays only states it actually has.
    /// </summary>
    public void playAnim(string animation) {
        if (AltAttack) {
            if (m_AltSkinAnimator.HasState(0, Animator.StringToHash(animation))) {
                m_AltSkinAnimator.Play(animation, 0);
            }
        }
        else if (m_Skin != null) {
            m_Skin.Play(animation, 1);
            return;

        } else if (m_SkinAnimator != null && m_SkinAnimator.HasState(0, Animator.StringToHash(animation))) {
            m_SkinAnimator.Play(animation, 0);
            return;

        }
    }

    /// <summary>
    /// Checks the main skin only, not the alt animator.
    /// </summary>
    private bool HasAnim(string animation) {
        if (m_Skin != null) {
            return m_Skin.HasAnim(animation);
        }
        if (m_SkinAnimator != null) {
            return m_SkinAnimator.HasState(0, Animator.StringToHash(animation));
        }
        return false;
    }

    public void Stop() {
        switchState(State.STOP);
    }

    /// <summary>
    /// Sets the new state first and then runs its entry work. Some entries call switchState again,
    /// such as OPENING without an opening animation going to IDLE, so the nested state ends up
    /// final.
    /// </summary>
    private void switchState(State newState) {
        // The knockup sound lasts only as long as the knockup state; it fades out on any exit.
        if (m_State == State.PAIN_KNOCKUP) {
            knockupSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }

        Debug.Log("ENEMY "+newState);

        // Any state change drops the target-position override unless the guard is up.
        if (!AltGuardActive) {
            targetPositionActive = false;
        }
        m_State = newState;

        switch (state) {
        // openingDuration also decides, in updateState, whether OPENING ends on this timer or on
        // the animation.
        case State.OPENING:
            if (HasAnim("opening")) {
                m_Timer = openingDuration;
                playAnim("opening");
            } else {
                switchState(State.IDLE);
            }
            break;
        case State.STOP:
            playAnim(isFrenzy ? "idlefrenzy" : "idle");
            break;
        // The animation choice gives priority to a pending guard entrance, then to the guard-down
        // laugh while the return timer runs, then to the normal idle.
        case State.IDLE:
            if (AltGuardActive) {
                altGuardChargeTimer = 0;
            }

            if (AltGuardActive && altGuardPendingEnter) {
                altGuardPendingEnter = false;
                playAnim("enter");
            } else if (altGuard && !AltGuardActive && altGuardReturnChargeTimer > 0) {
                playAnim("laugh");
            } else {
                playAnim(isFrenzy ? "idlefrenzy" : "idle");
            }

            // Example: enemyIdleDurationMin 1 and Max 2 with IdleDuration 1, in Hard difficulty
            // with plusAdditionalIdle in stage 1, give a multiplier of 3.6 and a wait of 3.6–7.2
            // s, halved to 1.8–3.6 s in frenzy.
            float idleDurationTotal = IdleDuration;

            if (Game.Options.GetDifficulty() == Game.Difficulty.Hard) {
                bool plusAdditional = false;
                if (config) {
                    plusAdditional = config.plusAdditionalIdle;
                }

                if (plusAdditional) {
                    if (stageIndex > 0) {
                        idleDurationTotal += 2.6f;
                    }
                }
            }

            if (config) {
                if (config.extraDelayAfterStrikes) {
                    if (PlayerStrikes > 9) {
                        PlayerStrikes = 0;
                        idleDurationTotal += 1.6f;
                    }
                }
            }

            m_Timer = UnityEngine.Random.Range(Combat.config.enemyIdleDurationMin, Combat.config.enemyIdleDurationMax) * idleDurationTotal;

            if (isFrenzy) {
                m_Timer *= 0.5f;
            }
            break;

        case State.SELECT_PATTERN:
            NextPattern();
            break;
        // Each signal moves lane, picks and flashes the target tiles, plays the windup and sets
        // how long the signal lasts. The alt attack with a guard object is held in lane 1.
        case State.SIGNAL_ATTACK:
        case State.FAST_LINK:
            if (altGuard && AltAttack) {
                m_CurrentPosition = 1;
            } else {
                doRandomStep();
            }

            float flashSpeed = 1f;

            // FAST_LINK cuts the signal to a 0.25 s wait unless the step settings below replace
            // it.
            float flashSignalWaitDuration = 0;
            if (state == State.FAST_LINK) {
                flashSignalWaitDuration = 0.25f;
            }

            float flashSignalDuration;
            if (isFrenzy) {
                flashSignalDuration = Combat.config.enemySignalDurationFrenzy;
            } else {
                flashSignalDuration = Combat.config.enemySignalDuration;
            }

            if (config) {
                bool followPlayer = false;
                bool pickNewTiles = true;
                // Instant flashes at 3x speed with a 0.2 s wait. Fast flashes at 2x and waits half
                // the signal duration. Pierce flashes at 4x with a 0.2 s wait. Consecutive steps
                // then shorten the wait to 0.1 s.
                if (CurrentStep.Speed == EnemyConfig.Speed.Instant) {
                    flashSpeed = 3f;
                    flashSignalWaitDuration = 0.2f;
                }
                else if (CurrentStep.Speed == EnemyConfig.Speed.Fast) {
                    flashSpeed = 2f;
                    flashSignalWaitDuration = flashSignalDuration * 0.5f;
                } else if (CurrentStep.Speed == EnemyConfig.Speed.Pierce) {
                    flashSpeed = 4f;
                    flashSignalWaitDuration = 0.2f;
                }

                if (CurrentStep.Style == EnemyConfig.Style.Consecutive) {
                    flashSignalWaitDuration = 0.1f;
                }

                // Only the first signal of a repeating step picks tiles; the later repeats attack
                // the same tiles.
                if (CurrentStep.Repeat > 1) {
                    if (sameTilesRepeat > 0) {
                        pickNewTiles = false;
                    }

                    sameTilesRepeat++;
                }

                if (pickNewTiles) {
                    SelectRandomTiles(CurrentStep.Tiles, (CombatAction.CombatActionDirection)CurrentStep.Direction);
                    followPlayer = CurrentStep.Style == EnemyConfig.Style.Follow;
                }

                // Example: a Front step picks tiles {0, 2} while the player stands on tile 1. Tile
                // 0 is dropped and the player's tile is added, and pairing then gives {2, 1, 3}. A
                // one-tile step is replaced entirely.
                if (followPlayer && !m_TargetTiles.Contains(Combat.player.currentTile)) {

                    if (CurrentStep.Tiles == 1) {
                        m_TargetTiles.Clear();
                    }

                    if (m_TargetTiles.Count > 0) {
                        m_TargetTiles.RemoveAt(0);
                    }

                    AddPlayerFollowTiles((CombatAction.CombatActionDirection)CurrentStep.Direction);
                }
            } else {
                // In pattern mode, follow actions always target the player's tile and count the
                // signal toward Action.tiles.
                if (Action.follow) {
                    m_TargetTiles.Clear();
                    AddPlayerFollowTiles(Action.direction);
                    followCount++;
                } else {
                    SelectRandomTiles(Action.tiles, Action.direction);
                }
            }


            // Moves the enemy's lane to match the first attacked tile, except in rage when it is
            // locked to the central lane.
            if (config && config.copyAttackPosition) {
                if (!isFrenzy || !config.rageLockToCentralLane) {
                    alignPositionWithAttack();
                }
            }
            Combat.flashTiles(m_TargetTiles, flashSpeed);
            playAnim(isFrenzy ? "stabfrenzy" : "twirl");

            // A positive wait duration replaces the full signal duration.
            if (flashSignalWaitDuration > 0) {
                m_Timer = flashSignalWaitDuration;
            } else {
                m_Timer = flashSignalDuration;
            }
            break;
        // Example: attackDuration 0.5 plus enemyAttackDuration 1.2 gives 1.7 s, which a
        // Consecutive step caps at 1.5 s.
        case State.ATTACK_STAB:
            Game.Audio.PlaySound(audioKnife);

            currentAttackEffectPrefab = m_AttackLowEffectPrefab;
            SpawnAttacks(m_DaggerNormal, Combat.config.enemyAttackDamage, state);

            playAnim("stab");
            m_Timer = attackDuration + Combat.config.enemyAttackDuration;
            if (config) {
                if (CurrentStep.Style == EnemyConfig.Style.Consecutive) {
                    m_Timer = Mathf.Min(1.5f, m_Timer);
                }
            }
            break;
        case State.ATTACK_STAB_HEAVY:
            Game.Audio.PlaySound(audioKnife);

            currentAttackEffectPrefab = m_AttackMidEffectPrefab;
            SpawnAttacks(m_DaggerSkull, Combat.config.enemyAttackHeavyDamage, state);

            if (!string.IsNullOrEmpty(attachHeavyAnimation)) {
                playAnim(attachHeavyAnimation);
            } else {
                playAnim("stab");
            }

            m_Timer = attackDuration + Combat.config.enemyAttackHeavyDuration;

            if (config) {
                if (CurrentStep.Style == EnemyConfig.Style.Consecutive) {
                    m_Timer = Mathf.Min(1.5f, m_Timer);
                }
            }
            break;
        case State.ATTACK_FRENZY:
            Game.Audio.PlaySound(audioKnife);

            currentAttackEffectPrefab = m_AttackHighEffectPrefab;
            SpawnAttacks(m_DaggerSkullRed, Combat.config.enemyAttackFrenzyDamage, state);
            playAnim("stabfrenzy");
            m_Timer = attackDuration + Combat.config.enemyAttackFrenzyDuration;
            if (config) {
                if (CurrentStep.Style == EnemyConfig.Style.Consecutive) {
                    m_Timer = Mathf.Min(1.5f, m_Timer);
                }
            }
            break;
        // Uses frenzy damage, the red skull dagger and a fixed 3.5 s duration, and keeps whatever
        // effect prefab the last attack set.
        case State.ATTACK_ULT:
            Game.Audio.PlaySound(audioKnife);

            SpawnAttacks(m_DaggerSkullRed, Combat.config.enemyAttackFrenzyDamage, state);
            playAnim("ultraStart");
            m_Timer = 3.5f;
            break;
        case State.ATTACK_WAIT:
            playAnim("idle");
            m_Timer = Combat.config.enemyAttackWaitDuration;
            break;
        // The timer is set only when knockup is disallowed, because updateState otherwise waits
        // for the pain animation.
        case State.PAIN:
            playAnim("pain");
            if (!Combat.player.m_AllowEnemyKnockup) {
                m_Timer = 1.6f;
            }

            break;
        case State.PAIN_KNOCKUP:
            playAnim("pain_knockup");
            knockupSoundInstance = Game.Audio.PlaySoundInstance("combat/knock_up");
            m_Timer = 3;
            break;
        case State.DIZZY:
            playAnim("dizzy");
            m_Timer = Combat.config.enemyDizzyDuration;
            break;
        // With a homerun clip, the flag stays set for 3 seconds through StopHomerunCoroutine, for
        // callers of IsHomerunPlaying.
        case State.DEFEAT:
            Game.Audio.PlaySound(audioDefeat);

            playAnim("defeat");
            if (HasHomerunAnimation()) {
                Game.Audio.PlaySound("combat/homerun_defeat");
                m_AnimationHit.Play("combatEnemyHomerun");
                homerunPlaying = true;
                StartCoroutine(StopHomerunCoroutine());
            }
            break;
        case State.EXHAUSTED:
            playAnim("dizzy");
            break;
        }

    }

    public int StageIndex {
        get {
            return stageIndex;
        }
    }

    IEnumerator StopHomerunCoroutine() {
        yield return new WaitForSeconds(3);
        homerunPlaying = false;
    }

    /// <summary>
    /// Appends the player's tile. For horizontal attacks, tiles 1 and 3 are moved to the end as a
    /// pair: List.Remove drops one copy of each, and both are added again. For example, {2} with
    /// the player on 3 becomes {2, 1, 3}.
    /// </summary>
    private void AddPlayerFollowTiles(CombatAction.CombatActionDirection direction) {
        m_TargetTiles.Add(Combat.player.currentTile);

        if (Combat.player.currentTile == 1 || Combat.player.currentTile == 3) {
            if (direction == CombatAction.CombatActionDirection.Front || direction == CombatAction.CombatActionDirection.Back) {
                m_TargetTiles.Remove(1);
                m_TargetTiles.Remove(3);
                m_TargetTiles.Add(1);
                m_TargetTiles.Add(3);
            }
        }
    }

    /// <summary>
    /// direction must be one of the four handled values, or tilePool stays null. count must not
    /// exceed the pool, which has 4 tiles vertically and 3 horizontally. The pool has no tile 3;
    /// choosing tile 1 adds tile 3 as its pair.
    /// </summary>
    private void SelectRandomTiles(int count, CombatAction.CombatActionDirection direction) {
        m_TargetTiles.Clear();

        List<int> tilePool = null;

        bool pairTiles1And3 = false;

        switch (direction) {
        case CombatAction.CombatActionDirection.Above:
        case CombatAction.CombatActionDirection.Below:
            tilePool = new List<int>{0, 1, 2, 3};
            break;
        case CombatAction.CombatActionDirection.Front:
        case CombatAction.CombatActionDirection.Back:
            tilePool = new List<int>{0, 1, 2};
            pairTiles1And3 = true;
            break;
        }

        // Each draw removes the tile from the pool, so the tiles within one selection are all
        // different.
        for (int i = 0; i < count; i++) {
            int tile = Utils.randomItem(tilePool.ToArray());
            tilePool.Remove(tile);
            m_TargetTiles.Add(tile);
        }

        if (pairTiles1And3) {
            if (m_TargetTiles.Contains(1) || m_TargetTiles.Contains(3)) {
                m_TargetTiles.Remove(1);
                m_TargetTiles.Remove(3);
                m_TargetTiles.Add(1);
                m_TargetTiles.Add(3);
            }
        }
    }

    /// <summary>
    /// Also true during the signal of an Ult step, so onHit ignores ordinary hits from the windup
    /// onward.
    /// </summary>
    public bool IsDoingUltra() {
        if (this.state == State.ATTACK_ULT) {
            return true;
        } else {
            if (config) {
                if (this.state == State.SIGNAL_ATTACK || this.state == State.FAST_LINK) {
                    if (CurrentStep.Damage == EnemyConfig.Damage.Ult || CurrentStep.Damage == EnemyConfig.Damage.UltFinal) {
                        return true;
                    }
                }
            }
        }
        return false;
    }


    /// <summary>
    /// Order matters: damage multipliers and immunities, then momentum and special gain, then
    /// invincibility, criticals, the damage number, and finally the guard or HP. Example: 40 damage
    /// with the player at 0.2 HP ratio and momentum 0.5 gives a multiplier of 1.55 and 62 damage, a
    /// critical makes it 86.8, and Hard difficulty halves the HP loss to 43.4.
    /// </summary>
    public void onHit(float damage, bool pain = false, bool knockup = false, bool regular = false, bool heavy = false, bool ultra = false) {
        float damageMult = 1;

        if (HitBoostingRecovery) {
            this.RecoverySpeed += 0.5f;
        }

        // Any hit restarts the guard's charge toward its next pattern.
        altGuardChargeTimer = 0;

        // Ultra hits skip the low-HP and momentum bonuses and bypass ignoreRegularAttacks,
        // ignoreRemoteAttacks and the ult-windup immunity.
        if (!ultra) {
            if (Combat.player.hpRatio <= 0.25f) {
                damageMult += 0.25f;
            }

            if (config && config.ignoreRegularAttacks && regular) {
                damage = 0;
            }

            if (IsDoingUltra()) {
                damage = 0;
            }

            if (config && config.ignoreRemoteAttacks && Combat.state != Combat.State.PLAYER_TURN) {
                damage = 0;
            }

            if (Combat.momentum < 1) {
                damageMult += 0.3f;
            }

            damage *= damageMult;
        }

        // Only one momentum branch runs. A pause with player input enabled voids the damage, the
        // damage-buff mode drains 7 momentum, and otherwise guard damage reduces momentum when
        // allowed.
        if (Combat.combatPaused && !Combat.player.InputOff) {
            damage = 0;
        }
        else if (GuardMeterChargeGivesDamageBuff) {
            Combat.reduceMomentum(7);
        }
        else if (!config || !config.guardBreakOnlyByParry || Combat.state == Combat.State.PLAYER_TURN) {
            if (HasGuardRegen() && Combat.state == Combat.State.ENEMY_TURN) {
                // Guard regen caps the momentum loss per hit at 21.
                float guardDamageDone = Mathf.Min(21f, damage);
                Combat.reduceMomentum(guardDamageDone);
            } else if (Combat.momentum <= 1) {
                Combat.addMomentum(-5);
            }
        }

        // Special meter gain happens even when the damage was zeroed above or is zeroed by
        // invincibility below.
        if (Combat.player.AttacksReduceSpecial) {
            Combat.addSpecial(6);
        }
        else {
            Combat.addSpecial(3);
        }

        if (m_Invincible || invincibleTimer > 0) {
            damage = 0;
        }

        // Heavy hits crit 15% of the time and others 5%, at 1.4x damage; ultra hits never crit.
        float criticalChance = heavy ? 0.15f : 0.05f;
        float activationRoll = UnityEngine.Random.value;
        bool critical = activationRoll < criticalChance;

        if (ultra) {
            critical = false;
        }

        if (critical) {
            damage *= 1.4f;
        }

        // The number shown is taken before the difficulty multiplier is applied to HP.
        Game.UI.m_CombatUI.ShowDamage(GetHittablePosition(), damage, critical);

        bool wasHealthy = m_HP > m_MaxHP * 0.75f;

        // The guard loses a flat 10 per hit whatever the damage, and enemy HP is untouched while
        // the guard is up.
        if (AltGuardActive) {
            altGuardHP = Mathf.MoveTowards(altGuardHP, 0, 10);
        } else {
            float multiplier = 1;
            switch (Game.Options.GetDifficulty()) {
            case Game.Difficulty.Easy:
                multiplier = 2f;
                break;
            case Game.Difficulty.Normal:
                multiplier = 1f;
                break;
            case Game.Difficulty.Hard:
                if (PlusKeepNormalHealth) {
                    multiplier = 1f;
                } else {
                    multiplier = 0.5f;
                }
                break;
            }

            damage *= multiplier;

            // MoveTowards stops at 0, so HP never goes negative, and the checks for exactly 0
            // elsewhere can match.
            m_HP = Mathf.MoveTowards(m_HP, 0, damage);

            // A DefeatByUlt enemy keeps at least 1 HP from hits; NextAction zeroes HP in the
            // "Vezel2" case.
            if (DefeatByUlt) {
                m_HP = Mathf.Max(m_HP, 1);
            }

            if (m_HP > 0 && !string.IsNullOrEmpty(audioHurt) && AudioHurtCooldown == 0) {
                Game.Audio.PlaySound(audioHurt);
                AudioHurtCooldown = 3;
            }

            bool stillHealthy = m_HP > m_MaxHP * 0.75f;

            // Fires only on the hit that crosses 75% of max HP, not on later hits.
            if (wasHealthy && !stillHealthy) {
                Game.trigger("combat_enemy_75");
            }

            // While exhausted, a lethal hit with a homerun clip defeats at once; otherwise a
            // knockup hit launches the enemy, and a pain hit only shakes it.
            if (state == State.EXHAUSTED) {
                if (m_HP == 0 && HasHomerunAnimation() && !Combat.arena.stopOnWin) {
                    switchState(State.DEFEAT);
                } else if (knockup) {
                    m_AnimationHit.Play("combatEnemyKnockup");
                    switchState(State.PAIN_KNOCKUP);
                } else if (pain) {
                    m_AnimationHit.Play("combatEnemyHitShake");
                }
            }
            else if (m_HP == 0 && HasHomerunAnimation() && !Combat.arena.stopOnWin) {
                switchState(State.DEFEAT);
            }
        }
    }

    public bool HasHomerunAnimation() {
        return m_AnimationHit.GetClip("combatEnemyHomerun")!=null;
    }

    public bool IsHomerunPlaying() {
        return homerunPlaying;
    }


    /// <summary>
    /// The pattern-mode accessors are Stage, Pattern and Action; the config-mode ones are
    /// CurrentStage and Sequence. Each is valid only while its indices point at an existing entry.
    /// </summary>
    private CombatPatternConfig.CombatStage Stage {
        get {
            return patternConfig.stages[stageIndex];
        }
    }

    private EnemyConfig.Stage CurrentStage {
        get {
            return config.stages[stageIndex];
        }
    }

    private CombatPatternConfig.CombatPattern Pattern {
        get {
            return Stage.patterns[patternIndex];
        }
    }

    private EnemyConfig.Sequence Sequence {
        get {
            return CurrentStage.Sequences[patternIndex];
        }
    }

    public CombatAction Action {
        get {
            return Pattern.actions[actionIndex];
        }
    }

    /// <summary>
    /// An alt attack reads the step from altConfig at the same stage, sequence and step indices.
    /// </summary>
    public EnemyConfig.Step CurrentStep {
        get {
            if (AltAttack) {
                return altConfig.stages[stageIndex].Sequences[patternIndex].Steps[actionIndex];
            } else {
                return Sequence.Steps[actionIndex];
            }
        }
    }

    /// <summary>
    /// Captures frenzy before incrementing, so the rage setup below runs only on the change into
    /// frenzy.
    /// </summary>
    private void NextStage() {
        bool wasFrenzy = isFrenzy;

        stageIndex++;
        Debug.Log("STARTING STAGE " + stageIndex);

        // On entering stage 2 with the config named "Vezel2", guard break is disabled, three tiles
        // are broken and damage is reduced.
        if (config && config.name=="Vezel2") {
            if (stageIndex == 2) {
                GuardBreakDisabled = true;
                Combat.BreakTile(3);
                Combat.BreakTile(2);
                Combat.BreakTile(0);
                ReducedDamage = true;
            }
        }

        patternIndex = -1;

        // Stage 0 fires "combat_stage_1". The used list keeps a return to stage 0 from firing it
        // again.
        string trigger = "combat_stage_" + (stageIndex + 1);
        if (!stageTriggersUsed.Contains(trigger)) {
            stageTriggersUsed.Add(trigger);
            Game.trigger(trigger);
        }

        if (!wasFrenzy && isFrenzy) {
            pendingRageTrigger = true;

            // Rage also opens an invincibility window of rageInvincibleDuration seconds, counted
            // down in Update.
            if (config && config.rageInvincibleDuration > 0) {
                invincibleTimer = config.rageInvincibleDuration;
            }
        }

        if (!wasFrenzy && isFrenzy) {
            if (rageSkin != null) {
                SetSkin(rageSkin);
                knockUpSpriteRenderer.sprite = rageSpriteDamaged;
            }

            trigger = "combat_enemy_frenzy";
            if (!stageTriggersUsed.Contains(trigger)) {
                stageTriggersUsed.Add(trigger);
                Game.trigger(trigger);
            }
        }

        switchState(State.IDLE);
    }

    /// <summary>
    /// Picks the next sequence or pattern, resets actionIndex and starts its first action through
    /// NextAction.
    /// </summary>
    private void NextPattern() {
        JustAfterRageTrigger = false;

        if (config) {
            if(config.shuffleSequences) {
                List<EnemyConfig.Sequence> sequences = CurrentStage.Sequences.FindAll(x => x.Enabled);
                Debug.Log("SELECT RANDOM SEQ =================== frenzy "+isFrenzy+" pending rage "+pendingRageTrigger+" just reco "+JustRecovered);

                bool rageTriggered = false;

                // A pending rage, or a guard break with guardBreakTriggersRage, forces sequence 0
                // on stage 1 and marks the enemy as just after rage.
                if (JustRecovered && config.guardBreakTriggersRage || pendingRageTrigger) {
                    if (isFrenzy && stageIndex == 1) {
                        Debug.Log("RAGE TRIGGER!");
                        patternIndex = 0;
                        pendingRageTrigger = false;
                        JustAfterRageTrigger = true;
                        if (config.returnAfterRageTrigger) {
                            Debug.Log("RETURN TO NORMAL AFTER");
                            pendingNormalReturn = true;
                        }
                        rageTriggered = true;
                    }
                }

                if (!rageTriggered) {
                    // Outside a rage trigger, the first enabled sequence of stage 1 is left out of
                    // the random choice.
                    if (isFrenzy && stageIndex < 2) {
                        sequences.RemoveAt(0); // remove rage for now
                    }

                    // Removes the last used sequence so the same one is not picked twice in a row.
                    // If nothing is left, patternIndex stays where it was.
                    if (sequences.Count > 0 && patternIndex != -1) {
                        sequences.Remove(Sequence);
                    }
                    Debug.Log("SEQS "+sequences.Count);

                    if(sequences.Count > 0) {
                        // Maps the random pick back to its index in the full sequence list, which
                        // is what the accessors use.
                        patternIndex = CurrentStage.Sequences.IndexOf(Utils.randomItem(sequences));
                    }
                }
            } else {
                // In order and wrapping: with 3 sequences the index goes -1, 0, 1, 2, 0.
                patternIndex = (patternIndex + 1) % CurrentStage.Sequences.Count;
            }
        } else {
            if (patternConfig.patternShuffle) {
                List<CombatPatternConfig.CombatPattern> patterns = Stage.patterns.FindAll(x => x.enabled);
                if (patternIndex != -1) {
                    patterns.Remove(Pattern); // remove last used
                }
                if (patterns.Count > 0) {
                    patternIndex = Stage.patterns.IndexOf(Utils.randomItem(patterns));
                }
            } else {
                patternIndex = (patternIndex + 1) % Stage.patterns.Count;
            }
        }
        // The guard-break rage trigger is checked only on the first selection after recovery.
        JustRecovered = false;

        Debug.Log("STARTING PATTERN " + patternIndex);
        actionIndex = -1;
        NextAction();
    }

    private void NextAction() {
        int actionCount;
        if (config) {
            actionCount = Sequence.Steps.Count;
        } else {
            actionCount = Pattern.actions.Count;
        }

        actionIndex++;

        Debug.Log("next action... (stg "+stageIndex+" pat " + patternIndex+" act "+actionIndex+")");

        // The end of the steps, a dead player or a player special ends the sequence and returns
        // the enemy to IDLE.
        if (actionIndex >= actionCount || !Combat.player.alive
            || Combat.player.state == CombatPlayer.State.ATTACK_SPECIAL
            || Combat.player.state == CombatPlayer.State.ATTACK_SPECIAL_INTRO
            ) {

            // For the config named "Vezel2", finishing a stage 2 sequence zeroes HP, and IDLE then
            // moves to DEFEAT or STOP.
            if (config && config.name == "Vezel2") {
                if (stageIndex == 2) {
                    m_HP = 0;
                }
            }

            // A downed guard starts its 2 s return countdown in IDLE, where the laugh animation
            // plays.
            if (altGuard && !AltGuardActive) {
                altGuardReturnChargeTimer = 2;
            }
            switchState(State.IDLE);

            // Replaces the idle animation that switchState just played, for the exhausted pause
            // after a rage sequence.
            if (config && config.exhaustedAfterRageTrigger && JustAfterRageTrigger) {
                playAnim("dizzy");
            }
        }
        else
        {
            if (config) {
                Debug.Log("START ACTION " + actionIndex+" "+CurrentStep + " " + (AltAttack ? "ALT" : string.Empty));
                StartStep(CurrentStep);
            } else {
                Debug.Log("START ACTION "+actionIndex+" "+Action.action.ToString());
                StartAction(Action);
            }
        }
    }

    /// <summary>
    /// Wait actions hold in ATTACK_WAIT, bare signals use SIGNAL_ATTACK, and linked attacks skip
    /// the full windup through FAST_LINK.
    /// </summary>
    private void StartAction(CombatAction action) {
        followCount = 0;
        switch (action.action)
        {
        case CombatAction.CombatActionType.Wait:
            switchState(State.ATTACK_WAIT);
            break;
        case CombatAction.CombatActionType.SignalAttack:
            switchState(State.SIGNAL_ATTACK);
            break;
        case CombatAction.CombatActionType.AttackNormal:
        case CombatAction.CombatActionType.AttackHeavy:
        case CombatAction.CombatActionType.AttackFrenzy:
            switchState(action.linked? State.FAST_LINK : State.SIGNAL_ATTACK);
            break;
        }
    }

    /// <summary>
    /// Consecutive steps enter through FAST_LINK for a short windup; resetting the repeat counter
    /// makes the first signal pick new tiles.
    /// </summary>
    private void StartStep(EnemyConfig.Step step) {
        sameTilesRepeat = 0;
        switchState(step.Style == EnemyConfig.Style.Consecutive ? State.FAST_LINK : State.SIGNAL_ATTACK);
    }

    /// <summary>
    /// AltAttack follows the guard, so with the guard up playAnim and CurrentStep use the alt
    /// animator and altConfig. Raising the guard parks the body 60 units right of lane 1 and resets
    /// the guard to 100 HP.
    /// </summary>
    public void SetAltGuardActive(bool active) {
        Debug.Log("Alt guard "+active+" ====================");
        AltGuardActive = active;
        AltAttack = active;


        if (active) {
            SetTargetPosition(true, Combat.arena.enemyPositions[1].position + Vector3.right * 60);

            m_AltSkinAnimator.Play("enter");

            altGuardHP = 100;

            altGuardPendingEnter = true;

            Unhittable = true;
        } else {
            SetTargetPosition(false, Vector3.zero);
            m_AltSkinAnimator.Play("exit");

            Unhittable = true;
        }
    }

    /// <summary>
    /// Maps the attack direction to its animation and horizontal flag, and the step speed to a
    /// projectile speed: Fast 1.5, Instant 1.7 and Pierce 2, default 1. A config minimum raises low
    /// damage, so 8 with attackMinDamage 10 becomes 10.
    /// </summary>
    private void SpawnAttacks(Sprite sprite, float damage, State attackGrade) {
        string animationName = string.Empty;
        bool horizontalAttack = false;

        CombatAction.CombatActionDirection direction;
        float speed = 1;
        if (config) {
            direction = (CombatAction.CombatActionDirection)CurrentStep.Direction;
            if (CurrentStep.Speed == EnemyConfig.Speed.Fast) {
                speed = 1.5f;
            } else if (CurrentStep.Speed == EnemyConfig.Speed.Instant) {
                speed = 1.7f;
            }
            if (CurrentStep.Speed == EnemyConfig.Speed.Pierce) {
                speed = 2f;
            }
        } else {
            direction = Action.direction;
        }

        switch(direction) {
        case CombatAction.CombatActionDirection.Above:
            animationName = "attackAbove";
            break;
        case CombatAction.CombatActionDirection.Front:
            animationName = "attackFront";
            horizontalAttack = true;
            break;
        case CombatAction.CombatActionDirection.Below:
            animationName = "attackBelow";
            break;
        case CombatAction.CombatActionDirection.Back:
            animationName = "attackBack";
            horizontalAttack = true;
            break;
        }

        if (config && config.attackMinDamage > 0) {
            damage = Mathf.Max(damage, config.attackMinDamage);
        }

        Combat.SpawnAttacks(m_TargetTiles, sprite, damage, animationName, attackGrade, horizontalAttack, direction, speed);
    }
}
