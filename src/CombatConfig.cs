/*
 * Asset holding combat tuning values: effect and popup prefabs, player health and dodge values,
 * and enemy timing and damage. The defaults below apply only to newly created assets.
 */
using UnityEngine;

public class CombatConfig : ScriptableObject
{
	public GameObject infectionAnxietyEffect;

	public GameObject infectionDepressEffect;

	public GameObject infectionDepressImpactEffect;

	public GameObject characterPopupDepress;

	public GameObject characterPopupAnxiety;

	public GameObject SubrisUltraLanceImpact;

	public GameObject UltraDrainPopup;

	public float playerHP = 100f;

	public float playerDodgeSpeedFull = 30f;

	public float playerPainDuration = 1f;

	public float playerMomentumMax = 100f;

	public float playerExhaustedRate = 0.5f;

	public float enemyIdleDurationMin = 2f;

	public float enemyIdleDurationMax = 3f;

	/// <summary>
	/// Frenzy attacks use the shorter enemySignalDurationFrenzy instead.
	/// </summary>
	public float enemySignalDuration = 1.6f;

	public float enemySignalDurationFrenzy = 0.8f;

	public float enemyAttackDuration = 0.8f;

	public float enemyAttackHeavyDuration = 1f;

	public float enemyAttackFrenzyDuration = 0.8f;

	public float enemyAttackWaitDuration = 0.6f;

	public float enemyDizzyDuration = 4f;

	public float enemyAttackDamage = 10f;

	public float enemyAttackHeavyDamage = 20f;

	public float enemyAttackFrenzyDamage = 30f;

	/// <summary>
	/// CombatAnimationListener.OnEnemyHit passes this value as the damage to the player's
	/// OnEnemyHit.
	/// </summary>
	public float haruSpecialDamage = 120f;

	public float infectionMaxSlowdown = 0.5f;
}
