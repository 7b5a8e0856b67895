/*
 * Writes its music into the current room's MusicOverride every frame, because Room clears that
 * override after each LateUpdate.
 */
using UnityEngine;

public class SceneMusic : MonoBehaviour
{
    [FMODUnity.EventRef]
    public string music;

    void Start()
    {
        UpdateMusic();
    }

    void OnEnable()
    {
        UpdateMusic();
    }

    void Update()
    {
        UpdateMusic();
    }

    void UpdateMusic()
    {
        if (RoomList.Instance != null && RoomList.Instance.room != null)
        {
            RoomList.Instance.room.MusicOverride = music;
        }
    }
}
