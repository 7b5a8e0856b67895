/*
 * Scene component holding one arena's tiles, camera anchors, enemy positions, hit effects and
 * switches for end-of-combat screens.
 */
using UnityEngine;

public class CombatArena : MonoBehaviour
{
	public bool showVictory = true;

	public bool showGameOver = true;

	public bool showGameOverOptions = true;

	public CombatTile[] tiles;

	public bool tutorial;

	public bool playerMoveInDialogue = true;

	public Transform playerCamPosition;

	public Transform enemyCamPosition;

	public Sprite TileSkin;

	/// <summary>
	/// Element 1 is the height CombatAnimationListener uses to choose the upper or lower lane.
	/// </summary>
	public Transform[] enemyPositions;

	public ParticleSystem hitTemplate;

	public ParticleSystem impactTemplate;

	public bool stopOnWin;

	public bool FixedPositionNearEnemy;
}
