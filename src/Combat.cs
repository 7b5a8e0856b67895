/*
 * Runs one turn-based fight as a per-frame state machine that alternates enemy turns, where the
 * player parries attacks on the arena tiles, with player turns reached by breaking the enemy's
 * guard. The momentum value is the guard meter: in enemy turns parries and passive decay lower it,
 * and reaching zero sends the player leaping to the enemy; in player turns it refills to 100 and
 * sends the player back. The enemy calls SpawnAttacks to place daggers on red tiles and
 * onEnemyAttackHit to arm them, and Update then tests the player's tile and state against them
 * each frame to resolve a parry or a hit. Alongside this it tracks the ultra meter, lane
 * infections that debuff the player, music pitch from health, and the victory sequence.
 */
using System.Collections.Generic;
using UnityEngine;

public class Combat : MonoBehaviour
{
	/// <summary>
	/// Set in Awake to the most recently awakened combat, so other scripts reach the active fight
	/// through it.
	/// </summary>
	public static Combat Instance;

	public CombatPlayer player;
	public CombatArena arena;
	public CombatEnemy enemy;
	public CombatConfig config;

	public bool challengeMode;

	public Dialogue m_SmakTalk;

	public string WinTrigger;

	/// <summary>
	/// Found in Awake by searching up the hierarchy; it is null if no Room component is above this
	/// object.
	/// </summary>
	public Room CombatRoom { get; private set; }
	/// <summary>
	/// Filled by RegisterObjectSpawner. SetSpawnersEnabled toggles all of them at turn changes, and
	/// SetInfected looks one up by lane.
	/// </summary>
	public List<EnemyObjectSpawner> spawners { get; private set; }

	public GameObject GameOverTargetRoom;
	public GameObject PreviousCombatRoom;

	public bool MusicSlowerWhenHurt;

	public Animator AltSmack;

	public bool PlayVictorySound = true;

	void Awake()
	{
		Instance = this;

		// The player and enemy components get a back reference to this combat, so both fields must
		// be assigned before Awake runs.
		player.Combat = this;
		enemy.Combat = this;

		spawners = new List<EnemyObjectSpawner>();

		currentEnemyProjectiles = new List<GameObject>();

		CombatRoom = GetComponentInParent<Room>();
		
		Debug.Log("COMBAT AWAKE -------------------------------- ");

		// The hit template is only a source for copies made by showHit, so the template itself
		// stays hidden.
		arena.hitTemplate.gameObject.SetActive(false);

		m_RedTiles = new List<int>();

		// All three arrays are indexed by lane 0 to 3, matching the fixed loops in
		// UpdateTileInfection and ClearTileInfection.
		tilesInfected = new float[4];
		tilesInfectionEffects = new GameObject[4];
		tilesInfectedType = new TileInfection[4];

		if (m_SmakTalk != null)
		{
			m_SmakTalk.DisableSave = true;
		}

		if (arena.TileSkin != null)
		{
			SkinTiles(arena.TileSkin);
		}
	}

	List<GameObject> currentEnemyProjectiles;

	void Start()
	{
		// A full meter of 100 means the enemy's guard is intact. In damage buff mode the meter
		// instead charges toward a buff, so it starts at 0.
		m_Momentum = 100;

		if (enemy.GuardMeterChargeGivesDamageBuff)
		{
			m_Momentum = 0;
		}

		m_Special = 0;

		Game.Instance.m_Player.gameObject.SetActive(false);

		Game.UI.m_CombatUI.Show(this);

		Game.Instance.m_CameraController.setZoom(0.870f);
		Game.Instance.m_CameraController.Follow(arena.playerCamPosition, 1);

		Game.UI.m_CombatUI.Reset();

		// Only this player variant carries ultra charge between fights: it is loaded here and
		// written back in OnCombatWin.
		if (player.Subris && player.m_AllowUltraAttack)
		{
			m_Special = Game.SaveData.specialCharge;

			Debug.Log("Loading Subris special charge " + m_Special);
		}

		// The fight opens on the enemy's turn. Because firstTurn is still true, switchState passes
		// false as the second argument of the turn transition.
		switchState(State.ENEMY_TURN);
	}


	/// <summary>
	/// In a tutorial arena this is true while a quest or dialogue is playing. In any arena it is
	/// also true while the move hints panel is open or the taunt sequence is in progress. While it
	/// holds, the meter refill and decay rates drop to zero.
	/// </summary>
	public bool combatPaused
	{
		get
		{
			return (arena.tutorial && ((RoomList.currentRoom.m_Quest && RoomList.currentRoom.m_Quest.isPlaying)
			                           || Game.cutscene.IsDialoguePlaying()))
			       || Game.UI.m_CombatUI.m_MoveHints.activeSelf
			       || Game.Instance.smakTalk.IsInProgress;
		}
	}

	public void ShowUltraAttack(bool tris)
	{
		if (tris)
		{
			Game.Instance.m_CameraController.UltraAttackAnimation.Play("ultraAttackPortraitTris");
		}
		else
		{
			Game.Instance.m_CameraController.UltraAttackAnimation.Play("ultraAttackPortraitSubris");
		}
	}

	public void RegisterObjectSpawner(EnemyObjectSpawner spawner)
	{
		spawners.Add(spawner);
	}

	/// <summary>
	/// Hides the combat UI and fires WinTrigger, or combat_win when that is empty. Passing false
	/// skips the trigger but still saves the ultra charge.
	/// </summary>
	public void OnCombatWin(bool triggerCombatWin = true)
	{
		Game.UI.m_CombatUI.gameObject.SetActive(false);

		if (player.Subris && player.m_AllowUltraAttack)
		{
			Debug.Log("Subris saving ultra charge");

			Game.SaveData.specialCharge = special;
		}

		if (triggerCombatWin)
		{
			if (!string.IsNullOrEmpty(WinTrigger))
			{
				Game.trigger(WinTrigger);
			}
			else
			{
				Game.trigger("combat_win");
			}
		}
	}


	public enum State
	{
		PLAYER_TURN,
		ENEMY_TURN,
		PLAYER_MOVE_TO_ENEMY,
		PLAYER_MOVE_FROM_ENEMY,
		COMBAT_OVER,
		ENTRANCE,
	}

	/// <summary>
	/// Cleared by the first switch to ENEMY_TURN.
	/// </summary>
	private bool firstTurn = true;

	public State state
	{
		get { return m_State; }
	}

	/// <summary>
	/// Called once per unpaused frame from Update and advances the current state. COMBAT_OVER and
	/// ENTRANCE have no case here, so in those states only the cheat sheet handling below runs.
	/// </summary>
	void updateState()
	{
		switch (state)
		{
			//////////////////////////////////////////////////////////////////////
			//////////////////////////////////////////////////////////////////////
			//////////////////////////////////////////////////////////////////////
			case State.PLAYER_MOVE_TO_ENEMY:
				// The target is a camera anchor placed 30 units left of the enemy when the guard
				// broke, unless the arena fixes its position. The leap ends once the player is
				// within 1 unit of it.
				Vector3 enemyTargetPosition = arena.enemyCamPosition.position;


				updatePlayerMoveTo(enemyTargetPosition);

				if (Vector3.Distance(enemyTargetPosition, player.transform.position) < 1)
				{
					switchState(State.PLAYER_TURN);
				}

				break;

			//////////////////////////////
			case State.PLAYER_TURN:

				// Once this is set, every later entry into ENEMY_TURN marks the enemy as just
				// recovered.
				wasGuardBrokenAlready = true;
				
				// Refill example: with SmakModValue 1, the player at full health, RecoverySpeed 1
				// and no config, the rate is 15 x 0.75 = 11.25 per second, so the meter goes from
				// 0 to 100 in about 8.9 seconds. RecoverySpeed is reset to 1 on each guard break.
				float refillRate = 15 * enemy.SmakModValue;
				
				if (player.hpRatio >= 1f) refillRate *= 0.75f;
				if (combatPaused) refillRate = 0;
				
				refillRate *= enemy.RecoverySpeed;
				
				if (enemy.config) refillRate *= (enemy.isFrenzy ? enemy.config.guardMeterRage : enemy.config.guardMeterNormal);
			
				m_Momentum = Mathf.MoveTowards(m_Momentum, 100f, Time.deltaTime * refillRate);

				// The player turn ends only when the meter is full and the player is idle, so an
				// attack already in progress finishes first.
				if (m_Momentum >= 100 && player.state == CombatPlayer.State.IDLE)
				{
					switchState(State.PLAYER_MOVE_FROM_ENEMY);
				}

				if (!player.isCombatInProgress)
				{
					switchState(State.COMBAT_OVER);
				}

				break;

			//////////////////////////////
			case State.PLAYER_MOVE_FROM_ENEMY:
				Vector3 defTargetPosition = m_PlayerDefensePosition;

				updatePlayerMoveTo(defTargetPosition);

				if (Vector3.Distance(defTargetPosition, player.transform.position) < 1)
				{
					// On Hard, the enemy config can debuff the player on landing back, just before
					// the next enemy turn starts.
					if (Game.Options.GetDifficulty() == Game.Difficulty.Hard && enemy.config)
					{
						if (enemy.config.plusAnxietyAfterBreak) CastAnxiety();
						if (enemy.config.plusDepressAfterBreak) CastDepress();
					}

					switchState(State.ENEMY_TURN);
				}

				break;

			//////////////////////////////
			case State.ENEMY_TURN:

				if (player.isCombatInProgress)
				{
					Game.Instance.m_Player.gameObject.SetActive(false);
				}

				// Decay is faster when SmakModValue is below 1; for example, 0.5 gives 16 per
				// second. Decay only goes down to the threshold of 1, not 0, so a guard break
				// below needs a parry or some other outside reduction.
				float decayRate = 8f / enemy.SmakModValue;
				if (combatPaused) decayRate = 0;

				var momentumDowntimeThreshold = 1f;

				if (enemy.GuardMeterChargeGivesDamageBuff)
				{
					if (!combatPaused)
					{
						// Buff mode: the meter charges at 3 per second plus a bonus that each
						// parry raises by 1. With no parries, going from 0 to 100 takes about 33
						// seconds.
						var rechargeSpeed = 3f + enemy.MeterRechargeSpeedBonus;

						m_Momentum = Mathf.MoveTowards(m_Momentum, 100f, Time.deltaTime * rechargeSpeed);
					}
				}
				else
				{
					// An enemy with an alternate guard that is not active refills quickly, at 15
					// per second.
					if (enemy.altGuard != null && !enemy.AltGuardActive)
					{
						m_Momentum = Mathf.MoveTowards(m_Momentum, 100f, Time.deltaTime * 15f);
					}
					else
					{

						// Regen rates are 1, 2, 2.5 and 3 per second for None, Slow, Medium and
						// Fast. Regen waits while the meter is below 1 unless guard break is
						// disabled, so a meter driven to zero stays there for the break check
						// below.
						if (enemy.HasGuardRegen())
						{
							var regenSpeed = 1f;

							switch (enemy.regenSpeed)
							{
								case CombatEnemy.RegenSpeed.None:
									break;
								case CombatEnemy.RegenSpeed.Slow:
									regenSpeed = 2f;
									break;
								case CombatEnemy.RegenSpeed.Medium:
									regenSpeed = 2.5f;
									break;
								case CombatEnemy.RegenSpeed.Fast:
									regenSpeed = 3f;
									break;
							}

							if (!combatPaused)
							{
								if (enemy.GuardBreakDisabled || m_Momentum >= momentumDowntimeThreshold)
								{
									m_Momentum = Mathf.MoveTowards(m_Momentum, 100f, Time.deltaTime * regenSpeed);
								}
							}
						}
						else if (m_Momentum > momentumDowntimeThreshold && !enemy.GuardBreakDisabled && enemy.altGuard == null)
						{
							m_Momentum = Mathf.MoveTowards(m_Momentum, momentumDowntimeThreshold, Time.deltaTime * decayRate);
						}
					}
				}

				if (enemy.GuardMeterChargeGivesDamageBuff)
				{
					// MoveTowards lands exactly on its target, so this equality does fire when the
					// meter fills. Each fill adds 0.1 to the enemy damage multiplier, empties the
					// ultra meter, and restarts the charge from 0 with no bonus.
					if (m_Momentum == 100)
					{
						var buff = 0.1f;

						enemy.DamageBuff += buff;

						enemy.MeterRechargeSpeedBonus = 0;

						m_Special = 0;

						// POPUP
						Debug.Log("DMG BUFF!! " + enemy.DamageBuff);
						m_Momentum = 0;
						
						var drainPopup = Utils.duplicate(config.UltraDrainPopup, transform);
						drainPopup.transform.position = enemy.transform.position;
						
						Game.Audio.PlaySound("combat/ultra_meter_drain");
						Object.Destroy(drainPopup, 4);
					}
				}
				else
				{
					// A guard break needs an empty meter, an idle player, no armed danger zone,
					// and an enemy that is neither doing its ultra nor away near the player. With
					// an alternate guard, only the sound plays and the state stays the same.
					if (momentum == 0 && player.state == CombatPlayer.State.IDLE && !m_DangerZonesActive && !enemy.GuardBreakDisabled && !enemy.IsDoingUltra() && !enemy.IsAwayNearPlayer())
					{
						Game.Audio.PlaySound("combat/guard break");

						if (enemy.altGuard == null)
						{
							hideDaggers();
							switchState(State.PLAYER_MOVE_TO_ENEMY);
						}
					}
				}

				if (!player.isCombatInProgress)
				{
					switchState(State.COMBAT_OVER);
				}

				break;
		}

		// The input state is cleared so one press toggles the hints only once. The toggle is
		// ignored while a message box is showing.
		if (!Game.UI.m_Message.isVisible && Game.Input.combatHints.WasPressed && player.AllowCheatSheet)
		{
			Game.Input.combatHints.ClearInputState();
			Game.UI.m_CombatUI.showMoveHints(!Game.UI.m_CombatUI.moveHintsVisible);
		}

		Game.UI.m_CombatUI.SetCheatSheetIconVisible(!Game.UI.m_Message.isVisible && player.AllowCheatSheet);
	}

	/// <summary>
	/// Slows the player for the enemy's debuff duration, plus 3 seconds on Hard.
	/// </summary>
	public void CastDepress()
	{
		var duration = enemy.DebuffDuration;
		if (Game.Options.GetDifficulty() == Game.Difficulty.Hard) duration += 3;
		player.AddSlowdownInfection(duration);
		player.AddPopup(config.characterPopupDepress);
	}

	/// <summary>
	/// Flips the player's controls for the enemy's debuff duration, plus 3 seconds on Hard.
	/// </summary>
	public void CastAnxiety()
	{
		var duration = enemy.DebuffDuration;
		if (Game.Options.GetDifficulty() == Game.Difficulty.Hard) duration += 3;
		player.SetFlippedControls(true, duration);
		player.AddPopup(config.characterPopupAnxiety);
	}

	/// <summary>
	/// Each infected lane counts down in real frame time from the 10 seconds set by SetInfected. At
	/// expiry the infection clears with no effect. If the player stands on the lane before then, it
	/// clears and applies its debuff, so one infection triggers at most once.
	/// </summary>
	void UpdateTileInfection()
	{
		for (var i = 0; i < 4; i++)
		{
			if (tilesInfected[i] > 0)
			{
				tilesInfected[i] = Mathf.MoveTowards(tilesInfected[i], 0, Time.deltaTime);

				if (tilesInfected[i] == 0)
				{
					SetInfected(i, false);
				}
				else if (player.currentTile == i)
				{
					SetInfected(i, false);

					if (tilesInfectedType[i] == TileInfection.Depress)
					{
						CastDepress();
					}
					else
					{
						CastAnxiety();
					}
				}
			}
		}
	}

	void ClearTileInfection()
	{
		for (var i = 0; i < 4; i++)
		{
			SetInfected(i, false);
		}
	}

	/// <summary>
	/// Starts a leap from the player's current position, with the same resets that switchState does
	/// for its leap states.
	/// </summary>
	public void PlayerJumpToEnemy()
	{
		player.switchState(CombatPlayer.State.LEAP);

		m_PlayerJumpOrigin = player.transform.position;
		m_PlayerMoveSpeed = 0f;
		m_PlayerJump = 0;
	}

	/// <summary>
	/// Called each frame during a leap. Progress eases toward 1 with SmoothDamp over about 0.2
	/// seconds and positions the player by Lerp from the recorded origin. The model rises on a
	/// triangle arc: (0.5 - abs(0.5 - p)) x 40 is 0 at both ends and peaks at 20 when p is 0.5.
	/// Origin, speed and progress must be reset before each leap.
	/// </summary>
	public void updatePlayerMoveTo(Vector3 targetPosition)
	{
		m_PlayerJump = Mathf.SmoothDamp(m_PlayerJump, 1f,
			ref m_PlayerMoveSpeed,
			0.2f);

		player.transform.position = Vector3.Lerp(m_PlayerJumpOrigin,
			targetPosition,
			m_PlayerJump);

		// jump height
		var playerModelPosition = player.GetTransform().localPosition;
		playerModelPosition.y = (0.5f - Mathf.Abs(0.5f - m_PlayerJump)) * 40f;
		player.GetTransform().localPosition = playerModelPosition;
	}


	State m_State;

	float m_PlayerMoveSpeed;
	Vector3 m_PlayerJumpOrigin;
	float m_PlayerJump;

	/// <summary>
	/// Where the player stood when the guard broke; the leap back after the player turn lands here.
	/// </summary>
	Vector3 m_PlayerDefensePosition;


	/// <summary>
	/// Every transition first resets the tile animations and the player's combo, then runs the
	/// entry actions of the new state.
	/// </summary>
	void switchState(State newState)
	{
		Debug.Log("COMBAT " + newState);

		m_State = newState;

		resetTiles();
		player.clearCombo();

		switch (state)
		{
			case State.PLAYER_MOVE_TO_ENEMY:

				SetSpawnersEnabled(false);

				enemy.RecoverySpeed = 1f;
				setTilesVisible(false);

				Game.UI.m_CombatUI.showPopupGuardBreak();
				// Each guard break adds 30 to the ultra meter.
				addSpecial(30);

				if (!arena.FixedPositionNearEnemy)
				{
					arena.enemyCamPosition.position = enemy.transform.position + Vector3.left * 30f;
				}

				Game.Instance.m_CameraController.Follow(arena.enemyCamPosition, 1);

				m_PlayerDefensePosition = player.transform.position;

				player.switchState(CombatPlayer.State.LEAP);
				m_PlayerJumpOrigin = player.transform.position;
				m_PlayerMoveSpeed = 0f;
				m_PlayerJump = 0f;

				Game.trigger("enemy_guard_broken");

				break;

			case State.PLAYER_TURN:
				m_Momentum = 0;
				player.OnPlayerTurnStarted();

				Game.UI.m_CombatUI.ShowTurnTransition(true, true);

				player.switchState(CombatPlayer.State.IDLE);

				break;

			case State.PLAYER_MOVE_FROM_ENEMY:

				SetSpawnersEnabled(true);

				Game.Instance.m_CameraController.Follow(arena.playerCamPosition, 1);

				player.switchState(CombatPlayer.State.LEAP);

				setTilesVisible(true);

				m_PlayerJumpOrigin = player.transform.position;
				m_PlayerMoveSpeed = 0f;
				m_PlayerJump = 0f;

				break;

			case State.ENEMY_TURN:

				if (!enemy.GuardMeterChargeGivesDamageBuff)
				{
					// Outside buff mode, each enemy turn begins with the guard fully restored.
					m_Momentum = 100;
				}

				Game.UI.m_CombatUI.ShowTurnTransition(false, !firstTurn);

				firstTurn = false;

				if (enemy.altGuard == null)
				{
					enemy.AltAttack = false;
				}

				if (wasGuardBrokenAlready)
				{
					enemy.JustRecovered = true;
					enemy.JustAfterRageTrigger = false;
				}

				player.switchState(CombatPlayer.State.IDLE);

				break;

			case State.COMBAT_OVER:
				Game.UI.m_CombatUI.SetStatsVisible(false);
				break;
		}
	}

	private bool wasGuardBrokenAlready = false;

	void Update()
	{
		// While the pause menu is showing, nothing advances, including infection timers and hit
		// tests.
		if (Game.UI.pause.IsVisible)
			return;

		updateState();
		UpdateTileInfection();

		// Runs once when the player enters the victory state. It plays the sound and silences the
		// room music if enabled, then plays the enemy's lost animation at the enemy's position.
		if (!m_Victory && player.state == CombatPlayer.State.VICTORY)
		{
			m_Victory = true;

			if (PlayVictorySound)
			{
				Game.Audio.PlaySound("combat/victory");
			
				RoomList.currentRoom.MusicOverrideFixed = "music/silence";
			}

			if (enemy.enemyLostAnimation != null)
			{
				enemy.enemyLostAnimation.transform.position = enemy.transform.position;
				enemy.enemyLostAnimation.gameObject.SetActive(true);
				enemy.enemyLostAnimation.Play();
			}
		}

		// The victory screen, or the win itself, comes only after the lost animation stops and
		// while the victory panel is not already active. m_ShownVictory makes this happen only
		// once.
		if (m_Victory && !m_ShownVictory && !Game.UI.m_CombatUI.m_CombatVictory.gameObject.activeSelf)
		{
			if (enemy.enemyLostAnimation == null || !enemy.enemyLostAnimation.isPlaying)
			{
				m_ShownVictory = true;

				if (arena.showVictory)
				{
					Game.UI.m_CombatUI.ShowVictory(enemy.victoryImage);
				}
				else
				{
					Game.UI.m_CombatUI.combat.OnCombatWin();
				}
			}
		}

		// Hit tests stop after one hit until SpawnAttacks clears playerWasHit, so each volley
		// hurts the player at most once.
		if (m_DangerZonesActive && !playerWasHit)
		{
			testPlayerDangerZones();
		}
	}

	void LateUpdate()
	{
		// Pitch examples: with MusicSlowerWhenHurt at half health, Lerp(0.6, 0.95, 0.5) gives
		// 0.775. Otherwise pitch stays at 1 down to 70% health and then rises; 35% health gives t
		// = 0.5 and a pitch of 1.125, reaching 1.25 at zero health.
		float musicPitch = 1f;

		if (MusicSlowerWhenHurt)
		{
			musicPitch = Mathf.Lerp(0.6f, 0.95f, player.hpRatio);
		}
		else
		{
			if (player.hpRatio < 0.7f)
			{
				musicPitch = Mathf.Lerp(1.25f, 1f, player.hpRatio / 0.7f);
			}
		}

		Game.Audio.musicPitch = musicPitch;
	}

	/// <summary>
	/// A parry counts when the player stands on one of the current red tiles.
	/// </summary>
	bool HasParried(int playerCurrentTile)
	{
		if (m_RedTiles.Contains(playerCurrentTile)) return true;
		
		// A frontal attack on tile 1 can also be parried from tile 3
		if (lastAttackDirection == CombatAction.CombatActionDirection.Front && playerCurrentTile == 3 && m_RedTiles.Contains(1)) 
			return true;
		
		return false;
	}
	
	void testPlayerDangerZones()
	{
		// An attack cannot be parried during the enemy's ultra, when the enemy has parrying
		// disabled, or when onEnemyAttackHit marked it unblockable. It also cannot be parried
		// during an alternate guard's alternate attack, or on Hard in rage stages past the first
		// when plusRageNoParry is set.
		var parryable = enemy.state != CombatEnemy.State.ATTACK_ULT && enemy.ParryEnabled && !m_DangerUnblockable;

		if (enemy.altGuard && enemy.AltAttack)
		{
			parryable = false;
		}

		if (enemy.config && enemy.config.plusRageNoParry && Game.Options.GetDifficulty() == Game.Difficulty.Hard &&
		    enemy.StageIndex > 0)
		{
			parryable = false;
		}

		// A successful parry disarms the danger zone without the impact sound, so no later frame
		// of this volley can hit.
		if (player.state == CombatPlayer.State.PARRY && parryable && HasParried(player.currentTile))
		{
			Debug.Log("PARRY SUCCESS! =================");
			setDangerZoneOff(false);

			Game.Audio.PlaySound(player.audioParryDeflect);
			Game.Stats.AddStat(Stats.Stat.PARRY, 1);

			if (!enemy.IsDoingUltra() && (!enemy.IsAwayNearPlayer()))
			{
				// Each ordinary parry takes 10 off the guard meter. addMomentum clamps at 0 and
				// ignores the call when guard break is disabled.
				addMomentum(-10);
			}

			if (enemy.GuardMeterChargeGivesDamageBuff)
			{
				enemy.MeterRechargeSpeedBonus += 1;
			}
			
			addSpecial(8);

			var tile = player.currentTile;

			// When a front attack is parried from tile 3, the deflect animation plays on the tile
			// 1 dagger, matching the rule in HasParried.
			if (lastAttackDirection == CombatAction.CombatActionDirection.Front && tile == 3 && m_RedTiles.Contains(1)) 
			{
				tile = 1;
			}
			
			showDaggerDeflect(tile);
		}
		else
		{
			// A hit needs the player on a red tile and not already in pain, defeated, or in a
			// special attack; those states make the player immune.
			if (m_RedTiles.Contains(player.currentTile)
			    && player.state != CombatPlayer.State.PAIN
			    && player.state != CombatPlayer.State.DEFEAT
			    && player.state != CombatPlayer.State.ATTACK_SPECIAL
			    && player.state != CombatPlayer.State.ATTACK_SPECIAL_INTRO
			   )
			{
				if (string.IsNullOrEmpty(enemy.audioAttackImpact))
				{
					Game.Audio.PlaySound("combat/impact");
				}

				playerWasHit = true;

				Debug.Log("PLAYER PAIN");
				float damage = m_AttacksDamage;

				if (player.Invincible || player.GodMode)
				{
					damage = 0;
				}

				// The ultra leaves the player at 1 health: 5 health takes 4 damage, but 1 health
				// still takes 1. Only GodMode cancels it here.
				if (enemy.IsDoingUltra())
				{
					damage = player.hp - 1;
					damage = Mathf.Max(1, damage);

					if (player.GodMode)
					{
						damage = 0;
					}

					player.onHit(damage, false, true);
				}
				else
				{
					// Damage example: a base of 10 with the meter below 50 and reduced damage
					// gives 10 x 0.8 x 0.75 = 6. A below-direction crit doubles that, and a 0.2
					// buff multiplies it by 1.2.
					if (momentum < 50)
					{
						damage *= 0.8f;
					}

					if (enemy.config && enemy.config.belowAttackCrit && enemy.CurrentStep.Direction == EnemyConfig.Direction.Below)
					{
						damage *= 2f;
					}

					if (enemy.ReducedDamage)
					{
						damage *= 0.75f;
					}

					if (enemy.GuardMeterChargeGivesDamageBuff)
					{
						damage *= 1 + enemy.DamageBuff;
					}

					player.onHit(damage);
				}

				Game.UI.m_CombatUI.ShowDamage(player.transform.position, damage);

				showHit(player.transform.position);

				if (enemy.config && enemy.config.belowAttackConfusion && enemy.CurrentStep.Direction == EnemyConfig.Direction.Below)
				{
					CastAnxiety();
				}

				if (enemy.config && enemy.config.attacksDepress)
				{
					CastDepress();
				}
			}
		}
	}

	/// <summary>
	/// Disabling also clears each spawner, so nothing it spawned carries over into the player turn.
	/// </summary>
	void SetSpawnersEnabled(bool enabled)
	{
		foreach (var spawner in spawners)
		{
			spawner.gameObject.SetActive(enabled);

			if (!enabled)
			{
				spawner.Clear();
			}
		}
	}

	void SkinTiles(Sprite tileSkin)
	{
		for (int i = 0; i < arena.tiles.Length; i++)
		{
			arena.tiles[i].SetSkin(tileSkin);
		}
	}

	/// <summary>
	/// Copies the hidden hit template under the template's own parent and destroys the copy after 2
	/// seconds.
	/// </summary>
	public void showHit(Vector2 position)
	{
		GameObject hit = Instantiate(arena.hitTemplate.gameObject);
		hit.gameObject.SetActive(true);
		hit.transform.SetParent(arena.hitTemplate.transform.parent);
		hit.transform.position = position;

		ModifySplashParticles(hit);

		Destroy(hit.gameObject, 2f);
	}

	public void addMomentum(float value)
	{
		if (enemy.GuardBreakDisabled) return;

		// Clamped between 0 and config.playerMomentumMax.
		m_Momentum = Mathf.Clamp(m_Momentum + value, 0, config.playerMomentumMax);
	}
	
	/// <summary>
	/// Unlike addMomentum, this is not blocked by GuardBreakDisabled; it only lowers the meter and
	/// stops at 0.
	/// </summary>
	public void reduceMomentum(float value)
	{
		m_Momentum = Mathf.MoveTowards(m_Momentum, 0, value);
	}

	/// <summary>
	/// A broken tile is hidden and removed from the player's AvailableTiles.
	/// </summary>
	public void BreakTile(int tileIndex)
	{
		Debug.Log("BREAK TILE " + tileIndex);

		arena.tiles[tileIndex].gameObject.SetActive(false);
		player.AvailableTiles.Remove(tileIndex);
	}


	public float momentum
	{
		get { return m_Momentum; }
	}

	public float special
	{
		get { return m_Special; }
	}

	/// <summary>
	/// Clamped to 0 to 100. The ready sound plays only on the call that takes the meter from below
	/// 100 to exactly 100.
	/// </summary>
	public void addSpecial(float value)
	{
		if (!player.m_AllowUltraAttack) return;

		var wasFull = m_Special == 100;
		m_Special = Mathf.Clamp(m_Special + value, 0, 100);

		var isFullNow = m_Special == 100;

		if (!wasFull && isFullNow && player.m_AllowUltraAttack)
		{
			Game.Audio.PlaySound("combat/ultra_meter");
		}
	}

	/// <summary>
	/// Template precedence: the arena impact template, overridden by the enemy's alternate impact
	/// during an alternate attack, which is in turn overridden by the enemy's current attack
	/// effect.
	/// </summary>
	public void showImpact(Vector2 position)
	{
		GameObject impactTemplate = null;

		if (arena.impactTemplate)
		{
			impactTemplate = arena.impactTemplate.gameObject;
		}

		if (enemy.altImpact != null && enemy.AltAttack)
		{
			impactTemplate = enemy.altImpact;
		}

		if (enemy.currentAttackEffectPrefab != null)
		{
			impactTemplate = enemy.currentAttackEffectPrefab;
		}

		GameObject impact = Instantiate(impactTemplate);
		impact.gameObject.SetActive(true);
		impact.transform.SetParent(impactTemplate.transform.parent);
		impact.transform.position = position;

		ModifySplashParticles(impact);

		Destroy(impact.gameObject, 2f);
	}

	/// <summary>
	/// Sets the first child particle system to start at a random size between 6 and 10.
	/// </summary>
	private void ModifySplashParticles(GameObject splashes)
	{
		var particles = splashes.GetComponentInChildren<ParticleSystem>();

		if (particles)
		{
			var main = particles.main;
			main.startSize = new ParticleSystem.MinMaxCurve(6, 10);
		}
	}

	/// <summary>
	/// Hiding the tiles also clears every lane infection and resets the tile animations.
	/// </summary>
	void setTilesVisible(bool visible)
	{
		for (int i = 0; i < arena.tiles.Length; i++)
		{
			arena.tiles[i].gameObject.SetActive(visible);
		}

		if (!visible)
		{
			ClearTileInfection();
			resetTiles();
		}
	}

	/// <summary>
	/// Ignored outside the enemy turn. Tiles listed in redTiles play red and the rest play blue.
	/// </summary>
	public void flashTiles(List<int> redTiles, float speed = 1)
	{
		if (state != State.ENEMY_TURN)
		{
			return;
		}

		for (int i = 0; i < arena.tiles.Length; i++)
		{
			arena.tiles[i].m_Animation.Play(redTiles.Contains(i) ? "red" : "blue", speed);
		}
	}

	public void resetTiles()
	{
		for (int i = 0; i < arena.tiles.Length; i++)
		{
			arena.tiles[i].m_Animation.Play("idle", 1);
		}
	}

	List<int> m_RedTiles;

	float m_AttacksDamage;
	float m_Momentum;
	float m_Special;

	bool m_DangerZonesActive = false;
	bool m_DangerUnblockable = false;

	private bool m_Victory = false;
	private bool m_ShownVictory = false;
	private bool playerWasHit;

	private CombatAction.CombatActionDirection lastAttackDirection;

	/// <summary>
	/// Starts a volley: stores the damage, red tiles and direction, removes the previous volley's
	/// daggers, re-arms the single hit and the impact, and places one dagger copy per red tile. It
	/// is ignored during the player's special attack. m_RedTiles keeps a reference to the caller's
	/// list rather than a copy.
	/// </summary>
	public void SpawnAttacks(List<int> redTiles, Sprite sprite, float damage, string animationName, CombatEnemy.State attackGrade, bool horizontalAttack, CombatAction.CombatActionDirection direction, float speed = 1)
	{
		if (player.state == CombatPlayer.State.ATTACK_SPECIAL || player.state == CombatPlayer.State.ATTACK_SPECIAL_INTRO)
		{
			return;
		}

		m_AttacksDamage = damage;
		m_RedTiles = redTiles;

		PendingImpact = true;

		lastAttackDirection = direction;

		ClearEnemyProjectiles();

		playerWasHit = false;

		GameObject attackTemplateGameObject = null;

		// The template is chosen top down. The ultra gets the ultra template. Frenzy gets the rage
		// template, or the heavy template if there is no rage template. Heavy stabs get the heavy
		// template. Anything else uses the enemy's template object, then the alternate template
		// during an alternate attack, then the default.
		bool usingHeavyAttackTemplate = attackGrade == CombatEnemy.State.ATTACK_STAB_HEAVY || attackGrade == CombatEnemy.State.ATTACK_FRENZY;

		if (enemy.attackUltTemplate != null && attackGrade == CombatEnemy.State.ATTACK_ULT)
		{
			attackTemplateGameObject = enemy.attackUltTemplate.gameObject;
		}
		else if (enemy.attackRageTemplate != null && attackGrade == CombatEnemy.State.ATTACK_FRENZY)
		{
			attackTemplateGameObject = enemy.attackRageTemplate.gameObject;
		}
		else if (enemy.attackRageTemplate != null && attackGrade == CombatEnemy.State.ATTACK_STAB_HEAVY && enemy.attackHeavyTemplate != null)
		{
			attackTemplateGameObject = enemy.attackHeavyTemplate.gameObject;
		}
		else if (usingHeavyAttackTemplate && enemy.attackHeavyTemplate != null)
		{
			attackTemplateGameObject = enemy.attackHeavyTemplate.gameObject;
		}
		else if (enemy.attackTemplateGameObject != null)
		{
			attackTemplateGameObject = enemy.attackTemplateGameObject;
		}
		else if (enemy.AltAttack)
		{
			attackTemplateGameObject = enemy.altAttackTemplate.gameObject;
		}
		else
		{
			attackTemplateGameObject = enemy.attackTemplate.gameObject;
		}

		for (int i = 0; i < redTiles.Count; i++)
		{
			// Circumvent sprite collisions
			
			if (horizontalAttack && ((direction == CombatAction.CombatActionDirection.Back && redTiles[i] == 3) || (direction == CombatAction.CombatActionDirection.Front && redTiles[i] == 1)))
			{
				continue;
			}
			
			// An alternate attack from an enemy with an alternate guard places no daggers on tiles
			// 0 to 2.
			if (enemy.altGuard != null && enemy.AltAttack && (redTiles[i] == 0 || redTiles[i] == 1 || redTiles[i] == 2))
			{
				continue;
			}
			
			GameObject attack = Utils.duplicate(attackTemplateGameObject);
			attack.transform.SetParent(transform);
			attack.SetActive(true);

			if (enemy.allowCustomDaggerSkins && sprite != null)
			{
				var spr = attack.GetComponentInChildren<SpriteRenderer>();

				if (spr)
				{
					spr.sprite = sprite;
				}
			}

			attack.transform.position = arena.tiles[redTiles[i]].transform.position;

			// Animation and Animator components are each played, if present, at the given speed.
			if (attack.GetComponent<Animation>() != null)
			{
				attack.GetComponent<Animation>().Play(animationName);
				attack.GetComponent<Animation>()[animationName].speed = speed;
			}

			if (attack.GetComponent<Animator>() != null)
			{
				attack.GetComponent<Animator>().Play(animationName);
				attack.GetComponent<Animator>().speed = speed;
			}

			currentEnemyProjectiles.Add(attack);
		}
	}

	/// <summary>
	/// Looks up the tile's position in m_RedTiles, uses the dagger at that index, and plays its
	/// deflect animation. It returns early when there are not enough daggers for that index.
	/// </summary>
	void showDaggerDeflect(int tileIndex)
	{
		var currentDaggerIndex = m_RedTiles.IndexOf(tileIndex);

		if (currentEnemyProjectiles.Count <= currentDaggerIndex)
		{
			return;
		}

		var currentDagger = currentEnemyProjectiles[currentDaggerIndex];

		if (currentDagger.GetComponent<Animation>() != null)
		{
			currentDagger.GetComponent<Animation>().Play("combatDaggerDeflect");
		}

		if (currentDagger.GetComponent<Animator>() != null)
		{
			currentDagger.GetComponent<Animator>().Play("deflect");
		}
	}

	/// <summary>
	/// Called when an enemy attack lands. It arms the danger zone for the hit tests in Update and
	/// records whether the attack can be parried. Impacts and effect copies appear only on the
	/// first call after SpawnAttacks; later calls only re-arm the zone and update the damage if it
	/// is above 0.
	/// </summary>
	public void onEnemyAttackHit(GameObject effectPrefab, float damage = 0, bool blockable = true)
	{
		if (!string.IsNullOrEmpty(enemy.audioAttackHit))
		{
			Game.Audio.PlaySound(enemy.audioAttackHit);
		}

		m_DangerZonesActive = true;
		m_DangerUnblockable = !blockable;

		// With no effect given, the enemy's poison effect is used if it has one.
		if (effectPrefab == null && enemy.poisonEffectTemplate != null)
		{
			effectPrefab = enemy.poisonEffectTemplate.gameObject;
		}

		if (damage > 0) m_AttacksDamage = damage;

		if (!PendingImpact) return;
		PendingImpact = false;

		for (var i = 0; i < m_RedTiles.Count; i++)
		{
			showImpact(arena.tiles[m_RedTiles[i]].transform.position);
		}

		if (effectPrefab != null)
		{
			for (var i = 0; i < m_RedTiles.Count; i++)
			{
				if (effectPrefab != null)
				{
					var effect = Utils.duplicate(effectPrefab).transform;
					Destroy(effect.gameObject, 3f);

					effect.transform.position = arena.tiles[m_RedTiles[i]].transform.position;
					effect.gameObject.SetActive(true);

					var particles = effect.GetComponentInChildren<ParticleSystem>();

					if (particles)
					{
						particles.Play();
					}
				}
			}
		}
	}


	private bool PendingImpact { get; set; }

	/// <summary>
	/// Disarms the danger zone, by default playing the enemy's impact sound first.
	/// </summary>
	void setDangerZoneOff(bool impactSound = true)
	{
		if (enemy.audioAttackImpact != null && impactSound)
		{
			Game.Audio.PlaySound(enemy.audioAttackImpact);
		}

		m_DangerZonesActive = false;
	}

	public void DangerOff()
	{
		m_DangerZonesActive = false;
	}

	/// <summary>
	/// Used on guard break: disarms the zone and destroys the current volley's daggers.
	/// </summary>
	public void hideDaggers()
	{
		setDangerZoneOff();
		m_DangerZonesActive = false;
		ClearEnemyProjectiles();
	}

	private void ClearEnemyProjectiles()
	{
		foreach (var proj in currentEnemyProjectiles)
		{
			proj.gameObject.SetActive(false);
			Destroy(proj.gameObject);
		}

		currentEnemyProjectiles.Clear();
	}

	public enum TileInfection
	{
		Depress,
		Anxiety,
	}

	private float[] tilesInfected;
	private TileInfection[] tilesInfectedType;
	private GameObject[] tilesInfectionEffects;

	/// <summary>
	/// Always destroys the lane's old effect and zeroes its timer first, so reinfecting restarts
	/// the 10 second timer with the new type. Clearing a lane also clears the spawner registered
	/// for it, if there is one.
	/// </summary>
	public void SetInfected(int tile, bool infected, TileInfection infectionType = TileInfection.Depress)
	{
		if (tilesInfectionEffects[tile] != null)
		{
			Destroy(tilesInfectionEffects[tile]);
		}

		tilesInfectionEffects[tile] = null;

		tilesInfected[tile] = 0;

		var spawner = spawners.Find(x => x.LanePosition == tile);

		if (!infected && spawner)
		{
			spawner.Clear();
		}

		if (infected)
		{
			tilesInfected[tile] = 10f;
			tilesInfectedType[tile] = infectionType;

			GameObject effect = null;
			switch (infectionType)
			{
				case TileInfection.Anxiety:
					effect = config.infectionAnxietyEffect;
					break;
				case TileInfection.Depress:
					effect = config.infectionDepressEffect;
					break;
			}

			tilesInfectionEffects[tile] = Utils.duplicate(effect, transform);
			tilesInfectionEffects[tile].transform.position = arena.tiles[tile].transform.position;
		}
	}

	/// <summary>
	/// Copies the template at origin. The projectile targets enemy position 0 or 2 when the player
	/// stands on tile 0 or 2, and position 1 otherwise.
	/// </summary>
	public void spawnProjectile(Vector2 origin, CombatProjectile template, bool regular, bool heavy = false)
	{
		var go = Instantiate(template.gameObject);
		go.gameObject.SetActive(true);
		go.transform.position = origin;

		go.GetComponent<UpdateDepth>().updateDepth();

		var proj = go.GetComponent<CombatProjectile>();

		proj.combat = this;
		proj.targetEnemyPosition = 1;
		proj.Regular = regular;
		proj.Heavy = heavy;

		if (player.currentTile == 0)
		{
			proj.targetEnemyPosition = 0;
		}
		else if (player.currentTile == 2)
		{
			proj.targetEnemyPosition = 2;
		}
	}

	/// <summary>
	/// Scripted commands from cutscenes; unrecognized strings are ignored. Outside buff mode,
	/// guardBreak empties the meter so the enemy-turn check breaks the guard once its other
	/// conditions hold.
	/// </summary>
	public void CutsceneCommand(string command)
	{
		switch (command)
		{
			case "guardBreak":
				Debug.Log("SCRIPTED GUARD BREAK!");
				m_Momentum = 0;
				break;
			case "player_attack":
				Debug.Log("SCRIPTED PLAYER ATTACK!");
				player.switchState(CombatPlayer.State.ATTACK_UPSWING);
				break;
			case "end":
				Game.UI.m_CombatUI.m_CombatGameOver.Hide(); // remove the game over screen
				Game.UI.m_CombatUI.gameObject.SetActive(false);
				break;
			case "inputOff":
				player.InputOff = true;
				break;
		}
	}
}
