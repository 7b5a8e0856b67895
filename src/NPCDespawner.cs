/*
 * A trigger at a street edge. An NPC walking toward this side (negative speed for the left side)
 * is handed to the spawner to be replaced. Any car that enters is respawned by the car spawner.
 */
using UnityEngine;

public class NPCDespawner : MonoBehaviour
{
    public NPCSpawner m_Spawner;
    public CarSpawner m_CarSpawner;
    public bool m_LeftSide = true;

    private void OnTriggerEnter2D(Collider2D collider)
    {
        NPC npc = collider.GetComponent<NPC>();
        if (m_Spawner && npc != null && ((npc.m_WalkSpeed < 0) == m_LeftSide))
        {
            m_Spawner.OnReachDespawnZone(npc.gameObject);
        }

        Car car = collider.GetComponent<Car>();
        if (car && m_CarSpawner)
        {
            m_CarSpawner.RespawnCar(car);
        }

    }
}
