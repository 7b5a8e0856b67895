/*
 * Coordinates scene and room transitions, passing targets across scene loads in static fields.
 * LoadLocal fades out, switches to a portal in the current scene and fades back in. LoadRemote
 * fades out and then loads the Loading scene, whose Start loads TargetScene. LoadFromPoint
 * destroys Game first and carries a story point, which becomes PendingStoryPointLoad for RoomList.
 * Pending saves and save loads run inside the Loading scene, before the target scene loads.
 */
using FMOD.Studio;
using FMODUnity;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Loading : MonoBehaviour
{
    public static string TargetScene = string.Empty;
    public static string TargetPortal = string.Empty;
    /// <summary>
    /// When false, both LoadLocal and LoadRemote drop the autosave request.
    /// </summary>
    public static bool SaveEnabled = true;
    private static Transform s_PendingPortal;
    private static IQuestAction s_ActionAfterLoad;
    public static bool PendingSave;
    public static bool PendingLoad;
    public static bool FadeToBlackInProgress = false;
    protected static Settings.StoryPoint LoadingStoryPoint;
    public static Settings.StoryPoint PendingStoryPointLoad;

    public static void LoadFromSave()
    {
        PendingLoad = true;
        SceneManager.LoadScene("Loading");
    }

    public static void LoadTitle()
    {
        // The master bus is muted during teardown. The stop and volume restore after LoadScene
        // still run before the new scene starts, because LoadScene completes on the next frame.
        RuntimeManager.GetBus("bus:/").setVolume(0f);

        // Deactivating first stops Game at once, since Destroy only takes effect at the end of the
        // frame.
        Game.Instance.gameObject.SetActive(false);
        Destroy(Game.Instance.gameObject);

        SceneManager.LoadScene(0);

        RuntimeManager.GetBus("bus:/").stopAllEvents(STOP_MODE.ALLOWFADEOUT);
        RuntimeManager.GetBus("bus:/").setVolume(1f);

    }
    public static void LoadRemote(string scene, string portal, bool autosave = false, bool whiteFade = false)
    {
        TargetScene = scene;
        TargetPortal = portal;
        PendingSave = autosave;

        if(!SaveEnabled)
        {
            PendingSave = false;
        }

        if (autosave)
        {
            Game.UI.ShowSaving();
        }

        // resetting zoom in prevision of single char script interruption.
        // otherwise it looks weird that the camera is still zoomed in, if the character is not on the field, but in the menu for instance
        Game.Instance.m_CameraController.setZoom(1f);

        FadeToBlackInProgress = true;

        Game.UI.m_Effects.FadeToBlack(OnFadeFinishedRemote, 3f, whiteFade);
    }

    public static void LoadFromPoint(Settings.StoryPoint point)
    {
        Dialogue.SetSaveLoad(false);

        RuntimeManager.GetBus("bus:/").setVolume(0f);

        // Starting a coroutine on an inactive GameObject throws an error so we kill it
        Game.Instance.StartCoroutine(LoadFromPointAsync(point));
    }

    static protected IEnumerator LoadFromPointAsync(Settings.StoryPoint point)
    {
        yield return new WaitForEndOfFrame();

        // Scaled time stays frozen until StartLoadingNextScene restores it, which is why that
        // method's wait uses real time.
        Time.timeScale = 0;

        //make sure we destroy Game for good, otherwise we could have two on load scene
        if (Game.Instance != null)
        {
            DestroyImmediate(Game.Instance.gameObject);
            Game.Instance = null;
        }

        Debug.Log("LOADING FIXED POINT " + point.sceneRoom);

        // sceneRoom must hold the scene and the portal separated by a slash, so "Town/Gate" gives
        // scene "Town" and portal "Gate". Without a slash, parts[1] throws.
        string[] parts = point.sceneRoom.Split('/');
        TargetScene = parts[0];
        TargetPortal = parts[1];


        LoadingStoryPoint = point;

        SceneManager.LoadScene("Loading");

        RuntimeManager.GetBus("bus:/").stopAllEvents(STOP_MODE.ALLOWFADEOUT);
        RuntimeManager.GetBus("bus:/").setVolume(1f);
    }

    public static void LoadLocal(Transform portal, IQuestAction afterLoad = null, bool autosave = false)
    {
        Transform parent = portal.transform.parent;

        s_ActionAfterLoad = afterLoad;
        s_PendingPortal = portal;
        PendingSave = autosave;

        if (!SaveEnabled)
        {
            PendingSave = false;
        }

        if (autosave)
        {
            Game.UI.ShowSaving();
        }

        Game.UI.m_Effects.FadeToBlack(OnFadeFinishedLocal, 3f);
    }

    private static void OnFadeFinishedLocal()
    {
        // The fade back in starts before the room switch, which happens later in this same call.
        Game.UI.m_Effects.FadeFromBlack(null, 3f);

        if(PendingSave)
        {
            PendingSave = false;
            // Saves the active scene with the destination portal, so loading that save restores
            // this room.
            Game.Instance.m_Save.Save(SceneManager.GetActiveScene().name, s_PendingPortal.name);
        }

        RoomList.Instance.LoadPortal(s_PendingPortal);

        if (s_ActionAfterLoad != null)
        {
            s_ActionAfterLoad.startAction();
        }
    }

    private static void OnFadeFinishedRemote()
    {
        SceneManager.LoadScene("Loading");
    }

    void Start()
    {
        StartCoroutine(StartLoadingNextScene());
        Loading.FadeToBlackInProgress = false;
    }

    private IEnumerator StartLoadingNextScene()
    {
        // A story point means LoadFromPoint destroyed Game. The real-time wait still runs while
        // timeScale is 0.
        bool gameWasDestroyed = LoadingStoryPoint != null;

        if (gameWasDestroyed)
        {
            //make 'er wait for game to be destroyed completely
            yield return new WaitForSecondsRealtime(0.1f);
        }

        PendingStoryPointLoad = LoadingStoryPoint;
        LoadingStoryPoint = null;

        if (PendingLoad)
        {
            PendingLoad = false;
            // The save is loaded before the target scene, so its data is in place when that scene
            // starts.
            Game.Instance.m_Save.Load();
            Debug.Log("LOADING GAME " + TargetScene + " / " + TargetPortal + " ===========");
        }

        if (PendingSave)
        {
            PendingSave = false;

            Game.Instance.m_Save.Save(TargetScene, TargetPortal);
        }

        SceneManager.LoadScene(TargetScene);

        Time.timeScale = 1;

    }

}
