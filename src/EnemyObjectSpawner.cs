/*
 * Periodically spawns an orb in one combat lane, alternating between the confuse and depression
 * prefabs. It registers with Combat on Start. CombatProjectile then checks SpawnedObjectHittable
 * in its lane and calls ObjectHit, which destroys the spawn once its HP runs out. Pausing combat
 * removes a live spawn and rewinds the timer.
 */
using UnityEngine;

public class EnemyObjectSpawner : MonoBehaviour
{
    public GameObject spawnPrefabConfuse;
    public GameObject spawnPrefabDepression;
    public float ObjectHP = 3f;
    public int LanePosition = 0;
    public float SpawnCycle = 8f;
    public float timerOffset = 0;
    public bool castConfuse = false;
    float timer;
    GameObject spawnedObjectContainer;
    float currentObjectHp;
    public GameObject SpawnedObjectHittable { get; private set; }
    void Start()
    {
        Combat.Instance.RegisterObjectSpawner(this);
        // Starting at timerOffset shortens only the first wait. With SpawnCycle 8 and offset 3,
        // the first spawn comes after 5 seconds; later ones come every 8, since Spawn resets the
        // timer to 0.
        timer = timerOffset;
    }

    void Update()
    {
        timer += Time.deltaTime;
        if (timer > SpawnCycle)
        {
            // While combat is paused the timer keeps counting, so a spawn can follow on the first
            // unpaused frame.
            if (!Combat.Instance.combatPaused)
                Spawn();
        }
        if (spawnedObjectContainer != null)
        {
            if (Combat.Instance.combatPaused)
                Clear();
        }
    }

    public void Clear()
    {
        if (spawnedObjectContainer)
            Destroy(spawnedObjectContainer);
        timer = timerOffset;
    }

    public void ReachedDestination()
    {
        // This only stops further hits; the spawned object itself is left in place.
        SpawnedObjectHittable = null;
    }

    public void ObjectHit(float damage)
    {
        Debug.Log("HIT " + spawnedObjectContainer);
        currentObjectHp -= damage;
        Combat.Instance.showHit(SpawnedObjectHittable.transform.position);
        Game.Audio.PlaySound("combat/impact");
        // With the defaults, 3 HP against 20 damage, one projectile is enough.
        if (currentObjectHp <= 0)
        {
            Debug.Log("DESTROYED " + spawnedObjectContainer);
            Destroy(spawnedObjectContainer);
            SpawnedObjectHittable = null;
            spawnedObjectContainer = null;
        }
    }
    void Spawn()
    {
        timer = 0;
        var spawn = castConfuse ? spawnPrefabConfuse : spawnPrefabDepression;
        spawnedObjectContainer = Utils.duplicate(spawn, null);
        spawnedObjectContainer.transform.position = transform.position;
        SpawnedObjectHittable = spawnedObjectContainer.transform.Find("orb").gameObject;
        currentObjectHp = ObjectHP;
        castConfuse = !castConfuse;

        Debug.Log(name+ " SPAWNED " + spawnedObjectContainer);

    }
}
