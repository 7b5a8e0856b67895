using UnityEngine;

/// <summary>
/// Places a recycled car at the top or bottom edge of the spawn zone.
/// </summary>
public class CarSpawner : MonoBehaviour
{
    public BoxCollider2D m_SpawnZone;

    private float m_LastSpawnTime;

    public void RespawnCar(Car car)
    {
        car.m_TopLane = Random.value > 0.5f;

        car.transform.position = new Vector3(m_SpawnZone.transform.position.x,
            m_SpawnZone.transform.position.y + (car.m_TopLane ? 1 : -1) * (m_SpawnZone.size.y / 2.0f),
            m_SpawnZone.transform.position.z);

        // m_LastSpawnTime is when the last respawned car sets off. A respawn within 3 seconds of
        // it sets off 3 seconds after it, so close respawns are spaced; a later one sets off now.
        const float MIN_TIME = 3.0f;
        if ((Time.time - m_LastSpawnTime) < MIN_TIME)
        {
            m_LastSpawnTime += MIN_TIME;
        }
        else
        {
            m_LastSpawnTime = Time.time;
        }

        car.Respawn(m_LastSpawnTime - Time.time);
    }

}
