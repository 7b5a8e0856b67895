/*
 * Relays calls, such as animation events, to the Combat singleton. The three hit methods pass the
 * enemy's current attack effect and a damage value to onEnemyAttackHit. The player-hit methods
 * report damage to the player. The rest play sounds or child animations, move or animate the
 * enemy, toggle whether it can be hit, or infect the lane under this object.
 */
using UnityEngine;

public class CombatAnimationListener : MonoBehaviour
{
	public delegate void EventHandler(string eventName);

	/// <summary>
	/// Optional subscriber that OnEvent passes its event name to; it stays unset unless other code
	/// assigns it.
	/// </summary>
	public EventHandler onEventCallback { get; set; }

	/// <summary>
	/// Looks up Combat.Instance on every access, so this listener never holds its own reference.
	/// </summary>
	private Combat Combat
	{
		get
		{
			return Combat.Instance;
		}
	}

	public void Hit()
	{
		// Only the hit methods and DangerOff check for a missing or inactive instance, so late
		// events after combat ends do nothing.
		if (!Combat || !Combat.gameObject.activeSelf)
		{
			return;
		}
		Combat.onEnemyAttackHit(Combat.enemy.currentAttackEffectPrefab, 0f, true);
	}

	public void HitUnblockable(float damage)
	{
		if (!Combat || !Combat.gameObject.activeSelf)
		{
			return;
		}
		// HitUnblockable is the only hit method that passes false as the last argument.
		Combat.onEnemyAttackHit(Combat.enemy.currentAttackEffectPrefab, damage, false);
	}

	public void HitDamage(float damage)
	{
		if (!Combat || !Combat.gameObject.activeSelf)
		{
			return;
		}
		Combat.onEnemyAttackHit(Combat.enemy.currentAttackEffectPrefab, damage, true);
	}

	public void OnEnemyHit()
	{
		Combat.player.OnEnemyHit(Combat.config.haruSpecialDamage, false, true, false, false, true);
	}

	/// <summary>
	/// attackName is never read, and the damage is always 5.
	/// </summary>
	public void OnEnemyHitNamed(string attackName)
	{
		Combat.player.OnEnemyHit(5f, false, false, false, true, false);
	}

	public void Sound(string soundName)
	{
		Game.Audio.PlaySound(soundName);
	}

	public void PlayAnim(int childIndex)
	{
		// The child must have an AnimatedSprite, and it is activated first so it can play.
		transform.GetChild(childIndex).gameObject.SetActive(true);
		transform.GetChild(childIndex).GetComponent<AnimatedSprite>().Play(null, 1f);
	}

	public void OnEvent(string eventName)
	{
		if (onEventCallback != null)
		{
			onEventCallback(eventName);
		}
	}

	public void EnemyComeNear()
	{
		// The target is 30 units right of this object, so the enemy moves to wherever the
		// animation is.
		Combat.enemy.SetTargetPosition(true, transform.position + 30f * Vector3.right);
	}

	public void EnemyAnimation(string animation)
	{
		Combat.enemy.playAnim(animation);
	}

	public void EnemyReturn()
	{
		Combat.enemy.SetTargetPosition(false, Vector3.zero);
	}

	public void DangerOff()
	{
		if (Combat.Instance && Combat.Instance.gameObject.activeInHierarchy)
		{
			Combat.Instance.DangerOff();
		}
	}

	/// <summary>
	/// Any y above enemyPositions[1] gives index 0, and any y at or below it gives 2, so 1 is never
	/// returned. For example, with the divider at y 0, y 5 gives 0 and y 0 gives 2.
	/// </summary>
	private int GetTileIndex(Vector3 position)
	{
		if (position.y > Combat.Instance.arena.enemyPositions[1].position.y)
		{
			return 0;
		}
		return 2;
	}

	public void SetTileConfuse()
	{
		int tileIndex = GetTileIndex(transform.position);
		// The spawner in the matching lane is told it arrived before that tile is infected.
		Combat.spawners.Find(x => x.LanePosition == tileIndex).ReachedDestination();
		Combat.SetInfected(tileIndex, true, Combat.TileInfection.Anxiety);
	}

	public void SetTileDepress()
	{
		int tileIndex = GetTileIndex(transform.position);
		Combat.spawners.Find(x => x.LanePosition == tileIndex).ReachedDestination();
		Combat.SetInfected(tileIndex, true, Combat.TileInfection.Depress);
	}

	public void SetHittable()
	{
		Combat.enemy.Unhittable = false;
	}

	public void SetUnhittable()
	{
		Combat.enemy.Unhittable = true;
	}
}
