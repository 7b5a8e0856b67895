/*
 * On Start, places a random number of Prefab copies, each with a different skin at a different
 * spawn point. The count is capped by the number of skins and of points.
 */
using System.Collections.Generic;
using UnityEngine;

public class StaticNPCSpawner : MonoBehaviour
{
    public List<Sprite> Skins;
    public List<Transform> SpawnPoints;
    public GameObject Prefab;
    public int MinCount;
    public int MaxCount = 10000;

    // Use this for initialization
    void Start()
    {
        Spawn();
    }

    private void Spawn()
    {
        // The integer Range excludes its upper bound, so the +1 makes MaxCount reachable. Example:
        // MinCount 2, MaxCount 5, 4 skins and 6 points give a count of 2 to 5, capped to 4.
        int count = Random.Range(MinCount, MaxCount + 1);
        if (count > Skins.Count)
        {
            count = Skins.Count;
        }
        if (count > SpawnPoints.Count)
        {
            count = SpawnPoints.Count;
        }

        List<Sprite> randomSkins = new List<Sprite>(Skins);
        randomSkins = Utils.Shuffle(randomSkins);
        randomSkins = randomSkins.GetRange(0, count);

        // SpawnPoints itself is replaced by the shuffled, shortened list.
        SpawnPoints = Utils.Shuffle(SpawnPoints);
        SpawnPoints = SpawnPoints.GetRange(0, count);

        for (int i = 0; i < count; ++i)
        {
            GameObject spawned = Utils.duplicate(Prefab, null);
            spawned.transform.SetParent(transform);
            spawned.GetComponent<SpriteRenderer>().sprite = randomSkins[i];
            spawned.name = randomSkins[i].name;
            spawned.transform.position = SpawnPoints[i].position;
            spawned.GetComponentInChildren<UpdateDepth>().updateDepth();
        }
    }
}
