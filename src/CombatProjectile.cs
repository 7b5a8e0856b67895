/*
 * Moves a projectile rightward each frame and resolves what it hits in its target lane. Once it
 * passes the enemy's hittable x, it deals m_Damage only if the enemy stands in targetEnemyPosition
 * and is hittable, and it is destroyed either way. Before that, a spawner's orb in the same lane
 * can stop it.
 */
using UnityEngine;

public class CombatProjectile : MonoBehaviour
{	
	public float m_Damage = 20;
	public float m_Speed = 160;
	
	public Combat combat { get; set; }
    public bool Regular { get; set; }
    public bool Heavy { get; set; }
    public int targetEnemyPosition { get; set; }
	
	void Update ()
	{
		// Speed is in units per second along local x; at 60 fps, 160 × 0.016 gives about 2.6 units
		// per frame.
		transform.Translate(Time.deltaTime * m_Speed, 0, 0);
        if (transform.position.x > combat.enemy.GetHittablePosition().x)
        {
            if (targetEnemyPosition == combat.enemy.currentPosition && !combat.enemy.Unhittable)
            {
                // Lane 1 is treated as the central tile: enemies flagged UnhittableOnCentralTile
                // take no damage there, but the projectile is still destroyed.
                if (combat.enemy.UnhittableOnCentralTile && combat.enemy.currentPosition == 1)
                {
                    // central tile safety
                }
                else
                {
                    combat.showHit(combat.enemy.GetHittablePosition());
                    combat.enemy.onHit(
                        m_Damage,
                        false,
                        false,
                        Regular,
                        Heavy,
                        false);
                    Game.Audio.PlaySound("combat/impact");
                }
            }
            Destroy(gameObject);
        } else
        {
            foreach (var spawner in combat.spawners)
            {
                if (spawner.SpawnedObjectHittable == null)
                    continue;
                if (targetEnemyPosition == spawner.LanePosition)
                {
                    if (transform.position.x > spawner.SpawnedObjectHittable.transform.position.x)
                    {
                        spawner.ObjectHit(m_Damage);
                        Destroy(gameObject);
                        return;
                    }
                }                
            }
        }
	}
}
