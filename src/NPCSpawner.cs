/*
 * Keeps a steady crowd of pedestrians. Awake shuffles the prefabs into a queue and spawns
 * m_SpawnOnStart of them, scattered across its own zone and walking at once. Each despawn destroys
 * the instance, puts its prefab back into the later part of the queue, and spawns the queue's
 * front prefab at a random edge zone after a wait.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class NPCSpawner : MonoBehaviour
{
    public List<GameObject> m_Prefabs;
    public int m_SpawnOnStart;
    public BoxCollider2D m_SpawnZoneLeft;
    public BoxCollider2D m_SpawnZoneRight;

    private List<GameObject> m_PrefabsNotSpawned;
    public BoxCollider2D m_SpawnZone;

    void Awake()
    {
        m_PrefabsNotSpawned = new List<GameObject>();
        List<GameObject> tempPrefabs = new List<GameObject>(m_Prefabs);
        // Drawing random items without replacement leaves m_PrefabsNotSpawned as a shuffled copy
        // of m_Prefabs.
        while (tempPrefabs.Count > 0)
        {
            GameObject randomItem = tempPrefabs.ToArray().randomItem();
            tempPrefabs.Remove(randomItem);
            m_PrefabsNotSpawned.Add(randomItem);
        }

        m_SpawnZone = GetComponent<BoxCollider2D>();
        for (int i = 0; i < m_SpawnOnStart; ++i)
        {
            Spawn(m_SpawnZone);
        }
    }

    public void OnReachDespawnZone(GameObject spawn)
    {
        if (spawn.GetComponentInChildren<Animator>() != null)
        {
            Debug.Log("DESPAWN " + name);
        }

        // Matching by name works because Spawn renames each instance to its prefab's name.
        GameObject prefab = m_Prefabs.Find(x => x.name == spawn.name);
        Destroy(spawn);
        // With 6 queued, the integer Range(3, 5) gives 3 or 4. The returned prefab lands in the
        // back half, but not at the very end.
        int randomIndex = UnityEngine.Random.Range(m_PrefabsNotSpawned.Count / 2, m_PrefabsNotSpawned.Count - 1);
        m_PrefabsNotSpawned.Insert(randomIndex, prefab);
        Spawn(null);
    }

    private void Spawn(BoxCollider2D spawnZone)
    {
        // A left start walks with direction +1, toward the right.
        bool isLeft = UnityEngine.Random.value > 0.5f;
        bool scatterAcrossZone = true;
        bool waitOnSpawn = true;
        // A null zone means a replacement: it is centred in x on an edge zone and waits 2 to 4 s.
        // A given zone scatters the start-up crowd in x with no wait.
        if (spawnZone == null)
        {
            scatterAcrossZone = false;
            spawnZone = isLeft ? m_SpawnZoneLeft : m_SpawnZoneRight;
        }
        else
        {
            waitOnSpawn = false;
        }
        GameObject nextPrefab = m_PrefabsNotSpawned[0];
        m_PrefabsNotSpawned.Remove(nextPrefab);
        GameObject spawned = GameObject.Instantiate(nextPrefab);
        spawned.name = nextPrefab.name;
        spawned.transform.position = new Vector3(spawnZone.transform.position.x + (scatterAcrossZone ? UnityEngine.Random.Range(-1.0f, 1.0f) * (spawnZone.size.x / 2.0f) : 0),
            spawnZone.transform.position.y + UnityEngine.Random.Range(-1.0f, 1.0f) * (spawnZone.size.y / 2.0f), spawnZone.transform.position.z);
        spawned.transform.SetParent(transform);
        NPC npc = spawned.GetComponent<NPC>();
        npc.Spawn(isLeft ? 1 : -1, waitOnSpawn);
    }

}
