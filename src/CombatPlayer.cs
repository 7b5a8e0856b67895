/*
 * Runs the player fighter in turn-based combat as a state machine that advances once per frame.
 * Update counts down debuff timers, calls updateState, then applies second wind and the buff
 * colour pulse. updateState reads input according to whose turn Combat reports. On the enemy turn
 * it handles dodges between four tiles and defensive attacks; on the player turn it handles
 * direction combos and melee attacks. Attack states poll animation frames or timers to land hits
 * and then return to IDLE. switchState is the only place m_State changes: it clears the combo and
 * starts the new state's animation, sound, projectile or coroutine, while damage comes in through
 * onHit and goes out through OnEnemyHit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using InControl;

public class CombatPlayer : MonoBehaviour
{
    /// <summary>
    /// Sprite skin; when assigned it takes priority over m_SkinAnimator in PlayAnim, TestAnimFrame,
    /// testAnim and GetTransform.
    /// </summary>
    public AnimatedSprite m_Skin;
    /// <summary>
    /// Animator used when m_Skin is absent; GetTransform falls through to it, so at least one of
    /// the two skins has to be set.
    /// </summary>
    public Animator m_SkinAnimator;
    public CombatProjectile m_EnergyBlastTemplate;
    /// <summary>
    /// Duplicated at the player's position on a Subris upswing and destroyed after half a second.
    /// </summary>
    public GameObject m_EnergyBlastUpclose;
    /// <summary>
    /// Spawned as a projectile once a Subris blast animation passes frame 10.
    /// </summary>
    public CombatProjectile m_HeavyEnergyBlastTemplate;
    [FMODUnity.EventRef]
    public string audioEnergy;
    [FMODUnity.EventRef]
    public string audioEnergyPower;
    [FMODUnity.EventRef]
    public string audioUpcloseLightAttack;

    /// <summary>
    /// Separate Animation that plays the pogo, special particle, blade and Subris cast; ATTACK_POGO
    /// and the special intro wait on its isPlaying before moving on.
    /// </summary>
    public Animation m_SpecialAnimation;
    [FMODUnity.EventRef]
    public string audioParryDeflect;

    public Animator smakTalkPlayer;
    /// <summary>
    /// Routes the ultra to the AscendedUltra coroutine and turns off the colour pulse in Update.
    /// </summary>
    public bool Invincible;
    /// <summary>
    /// When set, taking a hit removes 8 special instead of adding 5.
    /// </summary>
    public bool AttacksReduceSpecial;
    /// <summary>
    /// Variant switch: the blast becomes a heavy projectile, the overhead becomes a sidekick, the
    /// upswing adds a close blast, the ultra runs SubrisUltra, and defeat clears the saved special
    /// charge.
    /// </summary>
    public bool Subris;
    /// <summary>
    /// Gates the ultra input and whether the special meter is shown in Start.
    /// </summary>
    public bool m_AllowUltraAttack = true;
    /// <summary>
    /// Allows the 40% knockup roll on upswing hits in OnEnemyHit.
    /// </summary>
    public bool m_AllowEnemyKnockup = true;
    /// <summary>
    /// When off, every combo suffix is ignored and the plain attack variants are always used.
    /// </summary>
    public bool m_AllowCombos = true;
    public bool AllowCheatSheet = true;

    private State m_State;
    private int m_CurrentTileIndex;
    /// <summary>
    /// Countdown for PAIN, PARRY and VICTORY, and also set by the special intro; it is only
    /// decremented through testTimer.
    /// </summary>
    private float m_Timer;
    private float m_HP;
    /// <summary>
    /// Progress through the standard special intro; every switchState resets it to 0.
    /// </summary>
    private int m_SubStep;
    /// <summary>
    /// Set when an attack state starts and cleared once OnEnemyHit resolves it. TestAnimFrame stays
    /// true on every frame past the chosen one, so this flag is what limits each attack to one hit.
    /// </summary>
    private bool m_PendingEnemyHit;
    /// <summary>
    /// Latches the one-off end-of-fight work in VICTORY, DEFEAT and STOP so it runs a single time.
    /// </summary>
    private bool m_CombatOver;
    /// <summary>
    /// Stays true once second wind has fired, so it fires at most once per fight.
    /// </summary>
    private bool m_SecondWindTriggered;
    private bool m_SecondWindActive;
    /// <summary>
    /// -1 means no dodge is in progress; otherwise it is an index into Combat.arena.tiles that
    /// updateMovement moves toward.
    /// </summary>
    private int m_TargetTile = -1;
    /// <summary>
    /// Seconds since the last combo direction; past 0.5 the combo is discarded.
    /// </summary>
    private float m_TimeSinceLastKeypress;
    /// <summary>
    /// Concatenated "up"/"down" presses, matched against attacks by suffix, e.g. "upupdown" ends
    /// with "down".
    /// </summary>
    private string m_CurrentCombo = string.Empty;
    /// <summary>
    /// Sawtooth phase from 0 to 1 that drives the buff tint.
    /// </summary>
    private float m_ColorPulse;
    private SpriteRenderer m_SkinSpriteRenderer;
    private bool flipControls;
    /// <summary>
    /// Seconds of slowdown remaining; while positive it scales dodge speed and IsDepressed reports
    /// true.
    /// </summary>
    private float infection;
    /// <summary>
    /// Seconds until a flip with a cooldown lifts itself; zero means the flip has no expiry.
    /// </summary>
    private float controlsFlipCooldown;
    /// <summary>
    /// Tiles the player may occupy; Start opens all four. If the current tile is removed, IDLE
    /// reads entry 0, so the list cannot be empty at that point.
    /// </summary>
    public List<int> AvailableTiles;

    public Combat Combat { get; set; }
    public bool HasAnxiety{ get; set; }
    public bool InputOff { get; set; }
    public Color buffColor { get; set; }
    public bool GodMode { get; set;}
    /// <summary>
    /// Max HP is recomputed on every read, e.g. 45 HP of 150 max gives 0.3.
    /// </summary>
    public float hpRatio
    {
        get
        {
            return m_HP / GetMaxHP();
        }
    }
    public float hp
    {
        get
        {
            return m_HP;
        }
    }
    public State state
    {
        get
        {
            return m_State;
        }
    }
    public bool secondWindActive
    {
        get
        {
            return m_SecondWindActive;
        }
    }
    public bool alive
    {
        // Only DEFEAT counts as dead, so VICTORY and STOP still report alive.
        get
        {
            return state != State.DEFEAT;
        }
    }

    /// <summary>
    /// Inverts both movement axes and sets HasAnxiety. With a positive cooldown, Update lifts the
    /// flip when the cooldown reaches zero. With zero, the flip stays until this is called again,
    /// and only that case plays the debuff sound.
    /// </summary>
    public void SetFlippedControls(bool flipped, float cooldown = 0)
    {
        flipControls = flipped;
        controlsFlipCooldown = cooldown;
        HasAnxiety = flipped;
        if(flipped && controlsFlipCooldown == 0)
        {
            Game.Audio.PlaySound("combat/debuffed");
        }
    }

    public int currentTile
    {
        get
        {
            return m_CurrentTileIndex;
        }
    }

    /// <summary>
    /// Treats the saved health bonus as a percentage on top of 100: a bonus of 25 gives 125/100, so
    /// 80 base HP becomes 100. Without save data the base HP is used as is.
    /// </summary>
    float GetMaxHP()
    {
        float bonus = 100f;

        if (Game.SaveData)
        {
            bonus += Game.SaveData.healthBonus;
        }

        return Combat.config.playerHP * (bonus / 100f);
    }

    /// <summary>
    /// HP starts at max and is then possibly replaced by the HP carried over from an earlier fight.
    /// </summary>
    void Start()
    {
        m_HP = GetMaxHP();

        Debug.Log("COMBAT PLAYER START HP " + m_HP);

        Combat combatToCheck = null;
        // checking last combat component to carry over the hp of the player
        if (Combat.GameOverTargetRoom)
        {
            combatToCheck = Combat.GameOverTargetRoom.GetComponentInChildren<Combat>();
        }
        // Checked after GameOverTargetRoom, so when both rooms exist the previous combat room is
        // the one used.
        if (Combat.PreviousCombatRoom)
        {
            combatToCheck = Combat.PreviousCombatRoom.GetComponentInChildren<Combat>();
        }

        // A previous player at 0 HP is ignored, so losing does not carry over as an empty health
        // bar.
        if (combatToCheck && combatToCheck.player && combatToCheck.player.hp > 0f)
        {
            m_HP = combatToCheck.player.hp;
            Debug.Log("LOADED PREVIOUS HP " + m_HP);
        }
        Game.UI.m_CombatUI.SetSpecialMeterVisible(m_AllowUltraAttack);
        buffColor = Color.white;
        m_SkinSpriteRenderer = GetTransform().GetComponent<SpriteRenderer>();

        // During smak talk the player starts on tile 2; switchState(IDLE) below snaps the
        // transform onto it unless combat is in its entrance.
        if (Combat.Instance.m_SmakTalk != null)
        {
            m_CurrentTileIndex = 2;
            updateMovement(false);
        }

        AvailableTiles = new List<int> { 0, 1, 2, 3};
        switchState(State.IDLE);
    }

    /// <summary>
    /// The whole update, debuff timers included, is frozen while the pause menu is visible.
    /// </summary>
    void Update()
    {
        // do not update the player when the game is paused
        if (Game.UI.pause.IsVisible) return;

        // MoveTowards lands exactly on 0, so the equality test is reached and the flip is lifted
        // on that frame.
        if (controlsFlipCooldown > 0f)
        {
            controlsFlipCooldown = Mathf.MoveTowards(controlsFlipCooldown, 0f, Time.deltaTime);
            if (controlsFlipCooldown == 0f && flipControls)
            {
                SetFlippedControls(false, 0f);
            }
        }
        if (infection > 0f)
        {
            infection = Mathf.MoveTowards(infection, 0f, Time.deltaTime);
        }

        updateState();

        if (Game.debugMode && Input.GetKeyDown(KeyCode.O))
        {
            m_HP = 0;
        }

        // Second wind - reduce incoming damage once health first drops to 60%
        if (hpRatio <= 0.6f && !m_SecondWindTriggered){
            // Fires the first time HP reaches 60% of max, e.g. 60 of 100. OnPlayerTurnStarted
            // clears the active flag while the triggered flag stays set, so the 0.7 damage factor
            // only covers hits until the next player turn.
            m_SecondWindTriggered = true;
            m_SecondWindActive = true;
        }

        if (!Invincible && !GodMode)
        {
            // The phase climbs at 2 per second, giving a half-second cycle. |p−0.5|×2 runs 1→0→1,
            // so the sprite is white at the cycle ends and fully buffColor at the middle.
            m_ColorPulse = Mathf.MoveTowards(m_ColorPulse, 1f, Time.deltaTime * 2f);
            if (m_ColorPulse >= 1f)
            {
                m_ColorPulse = 0f;
            }

            m_SkinSpriteRenderer.color = Color.Lerp(buffColor, Color.white, Mathf.Abs(m_ColorPulse - 0.5f) * 2f);
        }
    }

    public void OnPlayerTurnStarted()
    {
        m_SecondWindActive = false;
    }

    /// <summary>
    /// Decrements m_Timer and switches state on the frame it crosses zero. A timer already at or
    /// below zero never fires, so states relying on this set a positive m_Timer in switchState.
    /// </summary>
    void testTimer(State onTimerDone)
    {
        if (m_Timer > 0f)
        {
            m_Timer -= Time.deltaTime;
            if (m_Timer <= 0f)
            {
                switchState(onTimerDone);
            }
        }
    }

    public bool IsDepressed()
    {
        return infection > 0f;
    }

    /// <summary>
    /// Same countdown, but it returns true on the crossing frame instead of switching state.
    /// </summary>
    bool testTimer()
    {
        if (m_Timer > 0f)
        {
            m_Timer -= Time.deltaTime;
            if (m_Timer <= 0f)
            {
                return true;
            }
        }
        return false;
    }

    public void clearCombo()
    {
        m_TimeSinceLastKeypress = 0f;
        m_CurrentCombo = string.Empty;
    }

    /// <summary>
    /// Each case handles one state's per-frame logic, and updateMovement runs after the switch for
    /// every state. States that return early also skip that movement step.
    /// </summary>
    void updateState()
    {
        switch (state)
        {
            case State.IDLE:
            {
                // End checks run in order: stop-on-win, enemy defeat, then player defeat. Only one
                // can switch state in a frame.
                if (Combat.enemy.state == CombatEnemy.State.STOP && Combat.arena.stopOnWin)
                {
                    switchState(State.STOP);
                    return;
                }
                // If the enemy has a homerun animation, victory waits until it has stopped
                // playing.
                if(!Combat.enemy.alive){
                    if(!Combat.enemy.HasHomerunAnimation() || !Combat.enemy.IsHomerunPlaying()) {
                        switchState(State.VICTORY);
                        return;
                    }
                }
                // An exact zero test is enough because onHit lowers HP with MoveTowards, which
                // stops at 0.
                if (m_HP == 0)
                {
                    Game.Audio.PlaySound("combat/defeat");
                    Game.Audio.PlaySound("combat/tris_defeat");
                    switchState(State.DEFEAT);
                    return;
                }

                m_SpecialAnimation.gameObject.SetActive(false);
                Combat.enemy.m_AnimationSpecial.gameObject.SetActive(false);

                // Flipped controls negate both axes, so up dodges to the down tile and so on.
                float moveX = Game.Input.moveHorizontal * (flipControls ? -1 : 1);
                float moveY = Game.Input.moveVertical * (flipControls ? -1 : 1);

                // The dominant axis picks the tile: right→1, left→3, up→0, down→2. Diagonals,
                // where one axis passes 0.7 and the other passes 0.3, pick nothing. For example,
                // (0.8, 0.2) gives tile 1, but (0.8, 0.4) gives -1.
                int desiredTileIndex = -1;
                float thres = 0.7f;
                float thresOpp = 0.3f;

                if ((Mathf.Abs(moveX) > thres && Mathf.Abs(moveY) > thresOpp) || (Mathf.Abs(moveY) > thres && Mathf.Abs(moveX) > thresOpp))
                {
                    desiredTileIndex = -1;
                }
                else if (moveX > thres)
                {
                    desiredTileIndex = 1;
                }
                else if (moveX < -thres)
                {
                    desiredTileIndex = 3;
                }
                else if (moveY > thres)
                {
                    desiredTileIndex = 0;
                }
                else if (moveY < -thres)
                {
                    desiredTileIndex = 2;
                }

                if (desiredTileIndex >= 0 && !AvailableTiles.Contains(desiredTileIndex))
                {
                    desiredTileIndex = -1;
                }

                // If the player stands on a tile that has been removed, input is overridden and
                // the player is sent to the first available tile. That move still only starts on
                // the enemy turn.
                if (m_CurrentTileIndex >= 0 && !AvailableTiles.Contains(m_CurrentTileIndex))
                {
                    desiredTileIndex = AvailableTiles[0];
                }

                if (Game.UI.m_Message.AreOptionsVisible)
                {
                    desiredTileIndex = -1;
                }

                // A dodge takes priority over attacks in the same frame because the attack branch
                // is the else of this test.
                if (desiredTileIndex != -1 && m_CurrentTileIndex != desiredTileIndex && Combat.state == Combat.State.ENEMY_TURN)
                {
                    bool canDodge = !Game.Instance.smakTalk.IsInProgress && !InputOff;
                    if (canDodge)
                    {
                        Debug.Log("TARGET TILE " + m_TargetTile);
                        m_TargetTile = desiredTileIndex;
                        Game.Audio.PlaySound("combat/dodge");
                        // The horizontal dodge animation is used whenever moveX is non-zero at
                        // all; otherwise the vertical one plays.
                        PlayAnim(moveX != 0 ? "dodgehorizontal" : "dodgevertical");
                        switchState(State.MOVE);
                    }
                }

                else if (!Combat.combatPaused && !InputOff &&
                    !(RoomList.currentRoom.m_Quest != null && RoomList.currentRoom.m_Quest.isPlaying)
                    && !Game.cutscene.IsDialoguePlaying()
                    && Combat.enemy.state != CombatEnemy.State.DEFEAT)
                {
                    // On the player turn, up/down presses build the combo, and the attack buttons
                    // choose a variant from its suffix.
                    if (Combat.state == Combat.State.PLAYER_TURN)
                    {
                        m_TimeSinceLastKeypress += Time.deltaTime;

                        // The timer keeps running between presses, so a gap over 0.5 s throws away
                        // any partial sequence.
                        if (!string.IsNullOrEmpty(m_CurrentCombo) && m_TimeSinceLastKeypress > 0.5f)
                        {
                            Debug.Log("COMBO BREAK ---");
                            clearCombo();
                        }

                        string newDir = string.Empty;
                        if (Game.Input.comboUp.WasPressed)
                        {
                            newDir = "up";
                        }
                        else if (Game.Input.comboDown.WasPressed)
                        {
                            newDir = "down";
                        }

                        if (!string.IsNullOrEmpty(newDir))
                        {
                            m_TimeSinceLastKeypress = 0f;
                            m_CurrentCombo += newDir;
                            Debug.Log("COMBO " + m_CurrentCombo);
                        }

                        // Parry on the player turn launches the pogo only after up, down, up,
                        // down; otherwise it just resets the combo.
                        if (Game.Input.parry.WasPressed)
                        {
                            if (m_AllowCombos && m_CurrentCombo.EndsWith("updownupdown"))
                            {
                                switchState(State.ATTACK_POGO);
                            }
                            clearCombo();
                        }

                        // Two ups before the light attack give a backstab; anything else gives an
                        // upswing.
                        if (Game.Input.attackSmall.WasPressed && !Game.UI.m_Message.isVisible)
                        {
                            if (m_AllowCombos && m_CurrentCombo.EndsWith("upup"))
                            {
                                switchState(State.ATTACK_BACKSTAB);
                            }
                            else
                            {
                                switchState(State.ATTACK_UPSWING);
                            }
                            clearCombo();
                        }

                        // A trailing down gives a knockup only while the enemy still has HP, e.g.
                        // "updown" then heavy attack.
                        if (Game.Input.attackLarge.WasPressed)
                        {
                            if (m_AllowCombos && m_CurrentCombo.EndsWith("down") && Combat.enemy.HP > 0f)
                            {
                                switchState(State.ATTACK_KNOCKUP);
                            }
                            else
                            {
                                switchState(State.ATTACK_OVERHEAD);
                            }
                            clearCombo();
                        }
                    }
                    // On the enemy turn the inputs are defensive: light swing projectile, heavy
                    // blast, ultra and parry.
                    if (Combat.state == Combat.State.ENEMY_TURN)
                    {
                        if (Game.Input.attackSmall.WasPressed && !Game.UI.m_Message.isVisible)
                        {
                            switchState(State.ATTACK_SWING);
                        }

                        if (Game.Input.attackLarge.WasPressed)
                        {
                            switchState(State.ATTACK_BLAST);
                        }

                        // The ultra needs a full meter of 100, the ultra allowed, and the enemy
                        // not in reduced damage. It is also refused while the enemy is performing
                        // its own ultra.
                        if ((Game.Input.attackUltra.WasPressed && m_AllowUltraAttack &&
                            Combat.special >= 100f && !Combat.enemy.ReducedDamage) || (Game.debugMode && Input.GetKeyDown(KeyCode.U)))
                        {
                            if (!Combat.enemy.IsDoingUltra())
                            {
                                switchState(State.ATTACK_SPECIAL_INTRO);
                            }
                        }

                        // Debug-only shortcuts: M adds 30 special and G sets GodMode.
                        if (Game.debugMode && Input.GetKeyDown(KeyCode.M))
                        {
                            Combat.addSpecial(30);
                        }

                        if (Game.debugMode && Input.GetKeyDown(KeyCode.G))
                        {
                            GodMode = true;
                        }
                        if (Game.Input.parry.WasPressed)
                        {
                            switchState(State.PARRY);
                        }
                    }
                }

                break;
            }

            // updateMovement does the actual sliding; this only ends the dodge once the player is
            // within 1 unit of the target tile.
            case State.MOVE:
            {
                if (Vector3.Distance(transform.position, Combat.arena.tiles[m_TargetTile].transform.position) < 1)
                {
                    m_TargetTile = -1; 
                    switchState(State.IDLE);
                }
                break;
            }

            // A normal blast deals 21 heavy, lane-checked damage after frame 16. A Subris blast
            // instead clears the flag itself after frame 10 and spawns the heavy projectile.
            case State.ATTACK_BLAST:
            {
                if (!Subris && m_PendingEnemyHit && TestAnimFrame(16))
                {
                    OnEnemyHit(21f, true, true, false, true);
                }

                if (Subris && m_PendingEnemyHit && TestAnimFrame(10))
                {
                    m_PendingEnemyHit = false;
                    Combat.spawnProjectile(transform.position, m_HeavyEnergyBlastTemplate, true, true);
                }

                // Each attack returns to IDLE when its skin animation finishes.
                testAnim(State.IDLE);
                break;
            }
            case State.ATTACK_SWING:
            {
                testAnim(State.IDLE);
                break;
            }
            // Overhead deals 5 heavy damage after frame 8 without a lane check.
            case State.ATTACK_OVERHEAD:
            {
                if (m_PendingEnemyHit && TestAnimFrame(8))
                {
                    OnEnemyHit(5f, false, true, false, true);
                }

                testAnim(State.IDLE);
                break;
            }
            // Upswing deals 2 regular damage after frame 4, and OnEnemyHit may roll a knockup for
            // it.
            case State.ATTACK_UPSWING:
            {
                if (!Subris && m_PendingEnemyHit && TestAnimFrame(4))
                {
                    OnEnemyHit(2f, false, true, true);
                }

                if (Subris && m_PendingEnemyHit && TestAnimFrame(4))
                {
                    OnEnemyHit(2f, false, true, true);
                }

                testAnim(State.IDLE);
                break;
            }
            // Backstab deals 8 and knockup deals 7 heavy damage after frame 8; neither checks the
            // lane.
            case State.ATTACK_BACKSTAB:
            {
                if (m_PendingEnemyHit && TestAnimFrame(8))
                {
                    OnEnemyHit(8f, false, true, false, true);
                }

                testAnim(State.IDLE);
                break;
            }
            case State.ATTACK_KNOCKUP:
            {
                if (m_PendingEnemyHit && TestAnimFrame(8))
                {
                    OnEnemyHit(7f, false, true, false, true);
                }

                testAnim(State.IDLE);
                break;
            }
            // The pogo hides the skin while m_SpecialAnimation plays; once that ends, the skin is
            // shown again before returning to IDLE.
            case State.ATTACK_POGO:
            {
                if (!m_SpecialAnimation.isPlaying)
                {
                    m_Skin.gameObject.SetActive(true);
                    m_SpecialAnimation.gameObject.SetActive(false);
                    switchState(State.IDLE);
                }

                break;
            }

            // Only the standard variant advances here. It waits for the special_start skin
            // animation, then plays the particle animation, then enters ATTACK_SPECIAL. The other
            // variants are driven by their coroutines.
            case State.ATTACK_SPECIAL_INTRO:
            {
                if (Invincible)
                {
                }
                else if (Subris)
                {
                }
                else
                {
                    switch (m_SubStep)
                    {
                        case 0:
                            if (!m_Skin.isPlaying)
                            {
                                ++m_SubStep;
                                m_SpecialAnimation.gameObject.SetActive(true);
                                m_SpecialAnimation.Play("combatSpecialParticle");
                            }
                            break;
                        case 1:
                            if (!m_SpecialAnimation.isPlaying)
                            {
                                switchState(State.ATTACK_SPECIAL);
                            }
                            break;
                    }
                }
                break;
            }
            // This state is left through OnSpecialEvent when the blade animation raises haruDone.
            case State.ATTACK_SPECIAL:
            {
                break;
            }

            case State.PAIN:
            {
                testTimer(State.IDLE);
                break;
            }

            // m_SpecialAnimation is hidden once its animation ends.
            case State.VICTORY:
            {
                if (m_SpecialAnimation.gameObject.activeSelf && !m_SpecialAnimation.isPlaying)
                {
                    m_SpecialAnimation.gameObject.SetActive(false);
                }

                // The 3 s victory timer only counts down while the victory panel is hidden; on
                // expiry m_CombatOver is latched.
                if (!Game.UI.m_CombatUI.m_CombatVictory.gameObject.activeSelf && !m_CombatOver)
                {
                    if(testTimer()){
                        m_CombatOver = true;
                    }
                }
                break;
            }
            case State.DEFEAT:
            {
                // Runs once, after the defeat skin animation has finished and while the game-over
                // panel is not yet shown.
                if (!Game.UI.m_CombatUI.m_CombatGameOver.gameObject.activeSelf && !m_CombatOver && !m_Skin.isPlaying)
                {
                    m_CombatOver = true;
                    if (Subris && m_AllowUltraAttack)
                    {
                        Debug.Log("Subris reset ultra charge");
                        Game.SaveData.specialCharge = 0f;
                    }

                    // Depending on the arena, either the game-over panel opens or the overworld
                    // player object is reactivated.
                    Game.trigger("combat_lost");

                    if (Combat.arena.showGameOver)
                    {
                        Game.UI.m_CombatUI.ShowGameOver(Combat.arena.showGameOverOptions); 
                    }
                    else
                    {
                        Game.Instance.m_Player.gameObject.SetActive(true);
                    }
                }
                break;
            }
            // Reports a win to Combat on the first frame in STOP; m_CombatOver prevents repeats.
            case State.STOP:
            {
                if (!m_CombatOver)
                {
                    m_CombatOver = true;
                    Combat.OnCombatWin(true);
                }
                break;
            }
            case State.PARRY:
            {
                testTimer(State.IDLE);
                break;
            }
        }
        updateMovement();
    }

    /// <summary>
    /// With the sprite skin, any name is passed straight through. The Animator path skips names
    /// with no state on layer 0.
    /// </summary>
    void PlayAnim(string animation)
    {
        if (m_Skin)
        {
            m_Skin.Play(animation, 1f);
        }
        else if(m_SkinAnimator != null && m_SkinAnimator.HasState(0, Animator.StringToHash(animation)))
        {
            m_SkinAnimator.Play(animation, 0);
        }
    }

    /// <summary>
    /// True once the current frame is past frameIndex, so TestAnimFrame(8) first holds on frame 9.
    /// With only an Animator it is always true, so the hit lands on the state's first update.
    /// </summary>
    bool TestAnimFrame(int frameIndex)
    {
        return m_Skin ? m_Skin.currentFrameIndex > frameIndex : true;
    }

    public Transform GetTransform()
    {
        if(m_Skin)
            return m_Skin.transform;
        else
            return m_SkinAnimator.transform;
    }

    /// <summary>
    /// Overwrites rather than adds: a 3 s infection applied while 5 s remain leaves 3 s.
    /// </summary>
    public void AddSlowdownInfection(float duration)
    {
        infection = duration;
    }

    /// <summary>
    /// The popup is parented to the player and destroyed after 4 seconds.
    /// </summary>
    public void AddPopup(GameObject popupPrefab)
    {
        var popup = Utils.duplicate(popupPrefab, transform);
        Destroy(popup, 4f);
    }

    /// <summary>
    /// False in STOP, VICTORY and DEFEAT; true in every other state.
    /// </summary>
    public bool isCombatInProgress
    {
        get
        {
            return state != State.STOP && state != State.VICTORY && state != State.DEFEAT;
        }
    }

    /// <summary>
    /// Only runs on the enemy turn with a target set. Each frame it covers a deltaTime×speed
    /// fraction of the remaining distance, so the approach slows near the tile. Infection
    /// multiplies speed by config.infectionMaxSlowdown.
    /// </summary>
    void updateMovement(bool instant = false)
    {
        if (m_TargetTile != -1 && Combat.state == Combat.State.ENEMY_TURN)
        {
            var speed = Combat.config.playerDodgeSpeedFull;
            if (infection > 0f)
            {
                speed *= Combat.config.infectionMaxSlowdown;
            }
            transform.position = Vector3.Lerp(transform.position, Combat.arena.tiles[m_TargetTile].transform.position, Time.deltaTime * speed);

            if(instant)
            {
                transform.position = Combat.arena.tiles[m_TargetTile].transform.position;
            }

            // currentTile switches to the target within 30 units, well before MOVE ends at 1 unit,
            // so the lane reported by currentTile changes before the move finishes.
            if (Vector3.Distance(transform.position, Combat.arena.tiles[m_TargetTile].transform.position) < 30)
            {
                m_CurrentTileIndex = m_TargetTile;
            }
        }
    }

    /// <summary>
    /// Hits outside the enemy turn or after defeat are ignored, including the strike count and
    /// special change. The second-wind factor is applied before that check.
    /// </summary>
    public void onHit(float damage, bool allowSecondWind = true, bool useFixedDamage = false)
    {
        if(allowSecondWind && secondWindActive)
        {
            damage *= .7f;
        }
        if (alive && Combat.state == Combat.State.ENEMY_TURN)
        {
            Combat.enemy.PlayerStrikes++;
            var diffDamageModifier = 1f;
            // Order of scaling is second wind first, then difficulty, unless the damage is fixed.
            // For example, 10 damage with second wind on Hard gives 10×0.7=7, then ×2=14. On Easy
            // it would be 7×0.2=1.4.
            switch(Game.Options.GetDifficulty()){
                case Game.Difficulty.Easy:
                    diffDamageModifier = 0.2f;
                    break;
                case Game.Difficulty.Normal:
                    diffDamageModifier = 1f;
                    break;
                case Game.Difficulty.Hard:
                    diffDamageModifier = 2f;
                    break;
            }
            if (!useFixedDamage)
            {
                damage *= diffDamageModifier;
            }
            // MoveTowards stops at 0, which the exact zero test in IDLE relies on.
            m_HP = Mathf.MoveTowards(m_HP, 0f, damage);
            if(AttacksReduceSpecial){
                Combat.addSpecial(-8);
            }
            else
            {
                Combat.addSpecial(5);
            }
            // Entering PAIN interrupts any current state, and its timer returns to IDLE after
            // config.playerPainDuration.
            switchState(State.PAIN);
        }
    }

    /// <summary>
    /// With onlyPending false, callers can force a hit without a pending attack. In either case the
    /// pending flag is cleared at the end, hit or miss.
    /// </summary>
    public void OnEnemyHit(float damage, bool checkEnemyPosition, bool onlyPending = true, bool regular = true, bool heavy = false, bool ultra = false )
    {
        if (m_PendingEnemyHit || !onlyPending)
        {
            bool isHit = true;

            if(checkEnemyPosition)
            {
                // Spawner logic
                int lanePosition = 1;
                // Tile 0 maps to lane 0 and tile 2 to lane 2; tiles 1 and 3 both map to lane 1.
                if (currentTile == 0)
                {
                    lanePosition = 0;
                }
                else if (currentTile == 2)
                {
                    lanePosition = 2;
                }
                // if enemy is not in the currently attacked line DONT HIT
                if (lanePosition != Combat.enemy.currentPosition)
                {
                    isHit = false;
                }

                // Spawned objects in the player's lane take the damage even when the enemy itself
                // is missed.
                foreach(EnemyObjectSpawner spawner in Combat.spawners)
                {
                    if(spawner.SpawnedObjectHittable == null)
                    {
                        continue;
                    }
                    if(lanePosition == spawner.LanePosition)
                    {
                        // hit the spawned object
                        spawner.ObjectHit(damage);
                    }
                }
            }

            // An enemy flagged unhittable on the central tile ignores hits while standing at
            // position 1, lane or not.
            if (isHit && Combat.enemy.UnhittableOnCentralTile && Combat.enemy.currentPosition == 1)
            {
                isHit = false;
            }

            if (isHit && !Combat.enemy.Unhittable)
            {
                // Knockups only come from upswing hits, at 40% chance, and only if allowed.
                bool doesKnockup = state == State.ATTACK_UPSWING && 
                                   Random.value < 0.4f &&
                                   m_AllowEnemyKnockup;

                Combat.showHit(Combat.enemy.transform.position);
                Combat.enemy.onHit(damage, true, doesKnockup, regular, heavy, ultra);
                Game.Audio.PlaySound("combat/impact");
            }

            m_PendingEnemyHit = false;
        }
    }

    /// <summary>
    /// For the Animator, the state ends when normalized time passes 1 and no transition is running.
    /// </summary>
    void testAnim(State onAnimDone)
    {
        if (m_Skin != null && !m_Skin.isPlaying)
        {
            switchState(onAnimDone);
        }
        if (m_SkinAnimator != null)
        {
            if(m_SkinAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime > 1f && !m_SkinAnimator.IsInTransition(0))
            {
                switchState(onAnimDone);
            }
        }
    }

    /// <summary>
    /// Every change, even to the same state, clears the combo, resets m_SubStep and replays the
    /// entry effects below.
    /// </summary>
    public void switchState(State newState)
    {
        clearCombo();

        Debug.Log("PLAYER " + newState);

        m_State = newState;
        m_SubStep = 0;
        switch (state)
        {
            case State.IDLE:
            case State.STOP:
            {
                // Below config.playerExhaustedRate of max HP the tired idle plays. During the
                // entrance the swirl idle plays and the transform is left where it is; otherwise
                // it snaps onto the current tile.
                bool isExhausted = hpRatio < Combat.config.playerExhaustedRate;
                string idleAnim = isExhausted ? "idleexhausted" : "idle";
                if(Combat.state == Combat.State.ENTRANCE)
                {
                    idleAnim = "idle_swirl";
                }
                PlayAnim(idleAnim);

                if(Combat.state != Combat.State.ENTRANCE)
                    transform.position = Combat.arena.tiles[m_CurrentTileIndex].transform.position;
                break;
            }

            case State.MOVE:
            {
                break;
            }

            // The swing sets no pending hit; its effect comes from the spawned projectile.
            case State.ATTACK_SWING:
            {
                Game.Audio.PlaySound(audioEnergy);

                PlayAnim("swing");
                Combat.spawnProjectile(transform.position, m_EnergyBlastTemplate, true, false);
                break;
            }
            case State.ATTACK_OVERHEAD:
            {
                Game.Audio.PlaySound(audioEnergyPower);

                PlayAnim(Subris ? "sidekick" : "overhead");

                if (Subris)
                {
                    m_PendingEnemyHit = true;
                }

                m_PendingEnemyHit = true;
                break;
            }
            case State.ATTACK_UPSWING:
            {
                PlayAnim("upswing");
                m_PendingEnemyHit = true;
                // Subris upswings add the close-range blast prefab and the energy sound on top of
                // the normal upswing.
                if(Subris){
                    Game.Audio.PlaySound(audioEnergy);
                    var upclose = Utils.duplicate(m_EnergyBlastUpclose, Combat.transform);
                    upclose.transform.position = transform.position;
                    GameObject.Destroy(upclose, 0.5f);
                }
                break;
            }
            case State.ATTACK_BACKSTAB:
            {
                Game.Audio.PlaySound(audioEnergy);

                PlayAnim("backstab");
                m_PendingEnemyHit = true;
                break;
            }
            case State.ATTACK_KNOCKUP:
            {
                Game.Audio.PlaySound(audioEnergy);

                PlayAnim("knockup");
                m_PendingEnemyHit = true;
                break;
            }
            case State.ATTACK_BLAST:
            {
                Game.Audio.PlaySound(audioEnergyPower);
                PlayAnim(Subris ? "energyShot" : "smash");
                m_PendingEnemyHit = true;
                break;
            }
            case State.ATTACK_POGO:
            {
                Game.Audio.PlaySound(audioEnergy);

                m_Skin.gameObject.SetActive(false);
                m_SpecialAnimation.gameObject.SetActive(true);
                m_SpecialAnimation.Play("combatPogo");
                m_PendingEnemyHit = true;
                break;
            }
            // Subtracts 1000 special, hides the daggers and sets a 2 s timer, then starts the
            // variant: the Invincible coroutine, the Subris coroutine, or the standard intro
            // animation.
            case State.ATTACK_SPECIAL_INTRO:
            {
                Combat.addSpecial(-1000);
                m_Timer = 2f;
                Combat.hideDaggers();
                if(Invincible)
                {
                    StartCoroutine(AscendedUltra());
                }
                else if(Subris)
                {
                    StartCoroutine(SubrisUltra());
                }
                else
                {
                    PlayAnim("special_start");
                    Combat.ShowUltraAttack(!Subris);
                }
                break;
            }
            // Plays the player's blade and the enemy's special animation together and marks dust
            // to play.
            case State.ATTACK_SPECIAL:
            {
                Game.Audio.PlaySound(audioEnergyPower);
                PlayAnim("special");
                m_SpecialAnimation.gameObject.SetActive(true);
                Combat.enemy.m_AnimationSpecial.gameObject.SetActive(true);
                m_SpecialAnimation.Play("combatHaruBlade");

                // Event wiring: haruDone on the player's animation returns to IDLE, and discharge
                // on the enemy's animation switches its charged sprites to discharge.
                m_SpecialAnimation.GetComponent<CombatAnimationListener>().onEventCallback = OnSpecialEvent;

                Combat.enemy.m_AnimationSpecial.Play();

                Combat.enemy.m_AnimationSpecial.GetComponent<CombatAnimationListener>().onEventCallback = OnSwordDownEvent;

                var anims = Combat.enemy.m_AnimationSpecial.GetComponentsInChildren<AnimatedSprite>();
                foreach(var anim in anims)
                {
                    if(anim.HasAnim("charged"))
                    {
                        anim.Play("charged", 1f);
                    }
                }

                Combat.enemy.m_AnimationSpecialDust.pendingPlay = true;

                m_PendingEnemyHit = true;
                break;
            }

            case State.PAIN:
            {
                Game.Audio.PlaySound("combat/damage");

                PlayAnim("pain");
                m_Timer = Combat.config.playerPainDuration;
                break;
            }

            case State.VICTORY:
            {
                PlayAnim("victory");
                m_Timer = 3f;
                break;
            }
            // Besides the defeat animation, any legacy Animation on the sprite skin is stopped.
            case State.DEFEAT:
            {
                PlayAnim("defeat");

                Animation anim = m_Skin ? m_Skin.GetComponent<Animation>() : null;
                if (anim)
                {
                    anim.Stop();
                }
                break;
            }
            // Parry holds for 0.6 s, then testTimer returns to IDLE.
            case State.PARRY:
            {
                PlayAnim("parry");
                m_Timer = 0.6f;

                break;
            }
            // updateState has no case for LEAP, so it lasts until something else calls
            // switchState.
            case State.LEAP:
            {
                PlayAnim("leap");
                break;
            }
        }
    }

    private void OnSpecialEvent(string eventName)
    {
        switch(eventName)
        {
            case "haruDone":
                switchState(State.IDLE);
                break;
        }
    }
    
    /// <summary>
    /// Timeline: cast at 0 s, lance animation at 0.5 s, pending hit and impact effect on the enemy
    /// at 1.5 s, then back to IDLE at 2.5 s.
    /// </summary>
    IEnumerator SubrisUltra()
    {
        Combat.ShowUltraAttack(false);
        PlayAnim("ultraCast");
        yield return new WaitForSeconds(0.5f);

        Game.Audio.PlaySound(audioEnergyPower);
        m_SpecialAnimation.gameObject.SetActive(true);
        m_SpecialAnimation.Play("SubrisUltraCast");

        yield return new WaitForSeconds(1f);
        // The flag is set here, but this coroutine makes no OnEnemyHit call.
        m_PendingEnemyHit = true;

        var enemyImpactLance = Utils.duplicate(Combat.config.SubrisUltraLanceImpact, Combat.transform);
        enemyImpactLance.transform.position = Combat.enemy.transform.position;
        Destroy(enemyImpactLance, 4f);

        yield return new WaitForSeconds(1f);
        switchState(State.IDLE);
    }

    /// <summary>
    /// Scripted ultra that ends in STOP, which reports the win through updateState.
    /// </summary>
    IEnumerator AscendedUltra()
    {
        // Setting the target makes updateMovement slide the player to tile 1 while the enemy turn
        // lasts.
        m_TargetTile = 1;
        yield return new WaitForSeconds(1f);
        PlayAnim("weaveStart");
        yield return new WaitForSeconds(2f);
        Combat.enemy.SetTargetPosition(true, Combat.arena.enemyPositions[1].position);
        Combat.enemy.playAnim("dizzy");
        Game.cutscene.play("swordAnimated", "ozmeusRaise");
        PlayAnim("weaveDrop");
        Combat.enemy.Stop();
        Combat.enemy.SetTargetPosition(true, Combat.arena.enemyPositions[1].position);
        yield return new WaitForSeconds(1f);
        
        // Stop enemy from auto-moving
        Combat.enemy.AutoPositionDisabled = true;
        yield return new WaitForSeconds(5f);
        Combat.PlayerJumpToEnemy();

        var timer = 0f;
        // For 0.8 s, Combat.updatePlayerMoveTo is called once per frame with the enemy's position.
        while(timer < 0.8f)
        {
            Combat.updatePlayerMoveTo(Combat.enemy.transform.position);
            timer += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        m_SkinAnimator.gameObject.SetActive(false);

        // The 13 s wait after STOP does nothing further.
        switchState(State.STOP);
        yield return new WaitForSeconds(13f);
    }

    /// <summary>
    /// Switches every enemy special sprite that has a charged animation over to discharge.
    /// </summary>
    private void OnSwordDownEvent(string eventName)
    {
        switch(eventName)
        {
            case "discharge":
                {
                    var anims = Combat.enemy.m_AnimationSpecial.GetComponentsInChildren<AnimatedSprite>();
                    foreach(var anim in anims)
                    {
                        if(anim.HasAnim("charged"))
                        {
                            anim.Play("discharge", 1f);
                        }
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Values are stored as numbers; ATTACK_POGO is pinned to 17, so 16 is unused.
    /// </summary>
    public enum State
    {
        IDLE,
        MOVE,
        ATTACK_SWING,
        ATTACK_BLAST,
        PAIN,
        ATTACK_SPECIAL,
        VICTORY,
        DEFEAT,
        STOP,
        ATTACK_SPECIAL_INTRO,
        PARRY,
        ATTACK_OVERHEAD,
        LEAP,
        ATTACK_UPSWING,
        ATTACK_BACKSTAB,
        ATTACK_KNOCKUP,
        ATTACK_POGO = 17
    }
}
