/*
 * A room inside a scene, holding its portals, camera-limit box, dialogues and music. Awake adds a
 * Dialogue object for each ink asset, and LateUpdate picks the music every frame and hands it to
 * AudioManager.
 */
using System.Collections.Generic;
using UnityEngine;

public class Room : MonoBehaviour
{
    public Transform[] m_Portals;
    public BoxCollider2D m_CameraLimit;
    [FMODUnity.EventRef]
    public string music;
    public Dialogue m_Quest;

    public string MusicOverride { get; set; }
    public string MusicOverrideFixed { get; set; }
    public List<Dialogue> m_Dialogues;
    public List<TextAsset> Inks;
    [FMODUnity.EventRef]
    public string walkSound;
    public float MusicMuted;
    public float Zoom = 1f;

    void Awake()
    {
        if(Inks != null)
        {
            foreach(TextAsset t in Inks)
            {
                GameObject go = new GameObject(t.name);
                go.transform.SetParent(this.transform);
                // Each new Dialogue object becomes the room's first child, and m_Dialogues must
                // exist for it to be added.
                go.transform.SetSiblingIndex(0);
                Dialogue d = go.AddComponent<Dialogue>();
                d.m_InkJSONAsset = t;
                m_Dialogues.Add(d);
            }
        }
    }

    void Start()
    {
        if(m_CameraLimit != null)
        {
            // CameraController uses this collider only for its bounds.
            m_CameraLimit.enabled = false;
        }
    }

    void OnEnable()
    {
        MusicOverrideFixed = string.Empty;
    }

    void LateUpdate()
    {
        // Priority, lowest first: music, then the one-frame MusicOverride, then
        // MusicOverrideFixed, then cutscene music. MusicOverride is cleared after use.
        string musicName = music;
        if (!string.IsNullOrEmpty(MusicOverride))
        {
            musicName = MusicOverride;
            MusicOverride = null;
        }

        if(!string.IsNullOrEmpty(MusicOverrideFixed))
        {
            musicName = MusicOverrideFixed;
        }

        if (Game.Instance != null && Game.SaveData != null && !string.IsNullOrEmpty(Game.SaveData.cutsceneMusic))
        {
            musicName = Game.SaveData.cutsceneMusic;
            Game.Audio.musicPitch = Game.Instance.m_Cutscene.CurrentMusicPitch;
        }

        Game.Audio.Music = musicName;
        Game.Audio.PendingMusicMuted = MusicMuted;
    }
}
