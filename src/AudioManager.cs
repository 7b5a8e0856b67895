/*
 * Plays FMOD one-shot sounds, keeps one music event instance and sets the music and SFX bus
 * volumes from the options. Callers request music by writing Music, PendingMusicMuted,
 * PendingMusicVolume and musicPitch. Update applies these each frame and starts a new instance
 * only when the requested name differs from the track already started. At its end Update clears
 * the request and resets musicPitch to 1, so a pitch must be written again every frame to hold. A
 * cleared request just leaves the current track playing, and Room.LateUpdate writes its choice
 * every frame.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// When false, Update drives the music volume to 0 and ignores any PendingMusicVolume fade.
    /// </summary>
    public static bool MUSIC_ON = true;

    EventInstance musicEvent;

    string pendingMusic;
    string currentMusic;
    public float PendingMusicMuted { get; set; }
    float currentMusicMuted;

    /// <summary>
    /// A negative value means no fade. Otherwise Update moves the volume toward it at 0.25 per
    /// second, so going from 1 to 0.5 takes two seconds.
    /// </summary>
    public float PendingMusicVolume { get; set; }
    public float musicPitch = 1;
    float musicVolume = 1; // actual volume of currentMusic as fmod reports

    void Awake()
    {
        PendingMusicVolume = -1;
    }

    void Start()
    {
        UpdateFromOptions();
    }

    public void UpdateFromOptions()
    {
        if(Game.Options != null)
        {
            SetBusVolume("bus:/Music", Game.Options.MusicVolume);
            SetBusVolume("bus:/SFX", Game.Options.SoundVolume);
        }
    }

    private void SetBusVolume(string busName, float volume)
    {
        FMOD.Studio.Bus bus = RuntimeManager.GetBus(busName);
        // Option volumes are 0 to 200 (100 is full); FMOD expects 0 to 1, so 80 becomes 0.8.
        bus.setVolume(volume / 100f);
    }

    public void PlaySound(string soundName)
    {
        if (string.IsNullOrEmpty(soundName))
            return;

        // Short names get the event prefix, so "ui/click" becomes "event:/ui/click".
        // PlaySoundInstance and PlayMusic do the same.
        if (!soundName.StartsWith("event:"))
        {
            soundName = "event:/" + soundName;
        }

        RuntimeManager.PlayOneShot(soundName, Vector3.zero);
    }

    public FMOD.Studio.EventInstance PlaySoundInstance(string soundName)
    {

        if (!soundName.StartsWith("event:"))
        {
            soundName = "event:/" + soundName;
        }

        EventInstance sound = FMODUnity.RuntimeManager.CreateInstance(
        RuntimeManager.PathToGUID(soundName));
        sound.set3DAttributes(RuntimeUtils.To3DAttributes(Vector3.zero));
        sound.start();
        // Releasing right after start leaves the sound playing and lets FMOD free the instance
        // once it stops.
        sound.release();

        return sound;
    }

    void PlayMusic(string musicName)
    {
        PLAYBACK_STATE pbState = PLAYBACK_STATE.PLAYING;
        musicEvent.getPlaybackState(out pbState);
        // Any non-stopped state counts as playing, so the old track fades out. The old instance,
        // also one that ended by itself, is released before the new one starts.
        if (pbState != PLAYBACK_STATE.STOPPED)
        {
            Debug.Log("STOP MUSIC");
            musicEvent.stop(STOP_MODE.ALLOWFADEOUT);
        }
        musicEvent.release();

        string path = musicName;
        if (!path.StartsWith("event:"))
        {
            path = "event:/" + path;
        }
            
        Debug.Log("PLAY MUSIC " + path);

        musicEvent = RuntimeManager.CreateInstance(path);
        musicEvent.start();
    }

    public string Music
    {
        // Returns the pending request, not the playing track, and it is null again after each
        // Update.
        get { return pendingMusic; }
        set
        {
            pendingMusic = value;
        }
    }


    public void SetMusicParam(string paramName, float value)
    {
        musicEvent.setParameterValue(paramName, value);
        Debug.Log("SET MUSIC " + paramName + " = " + value);
    }

    void Update()
    {
        // A null request, or the name already started, keeps the current track playing instead of
        // restarting it.
        if (!string.IsNullOrEmpty(pendingMusic) && pendingMusic != currentMusic)
        {
            Debug.Log("MUSIC " + pendingMusic);

            currentMusic = pendingMusic;
            PlayMusic(currentMusic);
            // A new track cancels any fade target. Its starting volume becomes the level Update
            // restores while MUSIC_ON is true.
            PendingMusicVolume = -1;

            float volume, finalVolume;
            musicEvent.getVolume(out volume, out finalVolume);
            musicVolume = volume;
        }
        // Cleared every frame, whether or not a new track started.
        pendingMusic = null;

        // The muted parameter is sent to FMOD only when the requested value changes.
        if (PendingMusicMuted != currentMusicMuted)
        {
            currentMusicMuted = PendingMusicMuted;
            musicEvent.setParameterValue("muted", currentMusicMuted);
        }

        if (!string.IsNullOrEmpty(currentMusic))
        {
            float currentPitch, currentDestPitch;
            musicEvent.getPitch(out currentPitch, out currentDestPitch);
            if (currentPitch != musicPitch)
            {
                musicEvent.setPitch(musicPitch);
            }

            float targetVolume = MUSIC_ON ? musicVolume : 0;

            // Each frame steps at most deltaTime × 0.25 toward the target, which at 60 frames per
            // second is about 0.004.
            if (MUSIC_ON && PendingMusicVolume >= 0)
            {
                float currentVolume, currentFinalVolume;
                musicEvent.getVolume(out currentVolume, out currentFinalVolume);
                targetVolume = Mathf.MoveTowards(currentVolume, PendingMusicVolume, Time.deltaTime * 0.25f);
            }

            float volume, finalvolume;
            musicEvent.getVolume(out volume, out finalvolume);

            // setVolume is only called when the value differs from what FMOD reports.
            if (targetVolume != volume)
            {
                musicEvent.setVolume(targetVolume);
            }
        }

        // A pitch other than 1 holds only while someone sets it again every frame.
        musicPitch = 1;
    }
}
