/*
 * ScriptableObject asset describing one enemy combat step: its action kind, direction, tile count,
 * and follow, linked and infected flags.
 */
using UnityEngine;

public class CombatAction : ScriptableObject
{
	public enum CombatActionType
	{
		Wait,
		SignalAttack,
		AttackNormal,
		AttackHeavy,
		AttackFrenzy
	}
	public CombatActionType action;

	public enum CombatActionDirection
	{
		Above,
		Below,
		Front,
		Back
	}

	public CombatActionDirection direction;

	public int tiles;

	public bool follow;

	public bool linked;

	public bool infected;
}
