/*
 * Scene-persistent singleton at the root of the game; other code reaches the player, audio, UI,
 * camera, cutscene, save data, stats and input through its static properties, all of which read
 * Instance. Awake builds input and options, claims Instance, disables quest saving and starts a
 * fresh save. _trigger routes a trigger id to the first dialogue owner that contains it. Static
 * flags for debug mode and a pending New Game Plus live on the class rather than on any instance.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class Game : MonoBehaviour
{
    public enum Difficulty
    {
        Easy,
        Normal,
        Hard
    }
    public static Game Instance;

    public Camera m_MainCamera;
    public Player m_Player;
    public AudioManager m_AudioManager;
    public EventSystem m_EventSystem;
    public Sprite[] m_CarSkins;

    public PlayerActions PlayerActions { get; private set; }

    public static PlayerActions Input
    {
        get { return Instance.PlayerActions; }
    }

    public static GameUI UI
    {
        get
        {
            return Instance.ui;
        }
    }
    public GameUI ui;

    public static SaveData SaveData
    {
        get
        {
            // Returns null rather than throwing when there is no instance or save component yet.
            if (Instance != null && Instance.m_Save != null)
            {
                return Instance.m_Save.saveData;
            }
            return null;
        }
    }

    public static Camera sceneCamera
    {
        get { return Instance.m_MainCamera; }
    }
    public Cutscene m_Cutscene;

    public static Cutscene cutscene
    {
        get { return Instance.m_Cutscene; }
    }

    public CameraController m_CameraController;
    public SaveGame m_Save;

    public Stats stats;
    public static Stats Stats
    {
        get { return Instance.stats; }
    }

    public static AudioManager Audio
    {
        get { return Instance.m_AudioManager; }
    }

    public static Player player
    {
        get { return Instance.m_Player; }
    }

    public SmakTalk smakTalk;

    public static int CurrentChapter
    {
        get { return Instance.m_Cutscene.CurrentChapter; }
    }

    public TMP_SpriteAsset inputSpriteAsset;
    public Settings settings;
    public InControl.InControlInputModule InputModule;
    OptionsData options;
    public static OptionsData Options
    {
        get
        {
            return Instance.options;
        }
    }
    void Awake()
    {
        // The object already held in Instance wins. Destroy only takes effect at the end of the
        // frame, so deactivating first keeps this copy's Start and Update from running in the
        // meantime.
        if (Instance != null)
        {
            Debug.Log("DESTROYING GAME DUPLICATE");
            // destory duplicat for new game restart
            gameObject.SetActive(false);
            Destroy(gameObject);
            return;
        }
        options = OptionsData.Load();
        this.PlayerActions = new PlayerActions(inputSpriteAsset, InputModule);
        Debug.Log("GAME INSTANCE AWAKE ===========");
        Application.targetFrameRate = 60;        
        Cursor.visible = false;
        // This must come before the quest loops and the UI call below, because the static cutscene
        // and UI properties read Instance.
        Instance = this;
        m_EventSystem.gameObject.SetActive(true);
        // Keeps this object and its children across scene loads.
        DontDestroyOnLoad(gameObject);

        // disable save on new game
        for (int i = 0; i < cutscene.m_Quests.Count; i++)
        {
            cutscene.m_Quests[i].DisableSave = true;
        }
        
        for (int i = 0; i < cutscene.m_SideQuests.Count; i++)
        {
            cutscene.m_SideQuests[i].DisableSave = true;
        }

        m_Save.NewGame();
        // A static request made before this instance awakes is applied once to the fresh save and
        // then cleared, so a later instance starts a normal game.
        if (PendingNewGamePlus)
        {
            m_Save.SetNewGamePlus();
            PendingNewGamePlus = false;
        }
        UI.m_Effects.SetBlack();
    }

    public static void trigger(string id)
    {
        Instance._trigger(id);
    }

    public void _trigger(string id)
    {
        Debug.Log("? TRIGGER " + id);
        // Owners are tried in priority order and only the first match starts a dialogue: the
        // current quest, then the first matching side quest, the current room's quest, the first
        // matching room dialogue (null entries skipped), and finally the combat smak talk. An id
        // that no owner contains is only logged.
        if (cutscene.currentQuest != null && cutscene.currentQuest.containsTrigger(id))
        {
            Debug.Log("trigger STEP " + id);
            cutscene.currentQuest.StartDialogue(id);
        }
        else
        {
            var dialogue = cutscene.m_SideQuests.Find(x => x.containsTrigger(id));
            if (dialogue != null)
            {
                dialogue.StartDialogue(id);
            }
            else
            {
                if (RoomList.currentRoom && RoomList.currentRoom.m_Quest 
                    && RoomList.currentRoom.m_Quest.containsTrigger(id))
                {
                    RoomList.currentRoom.m_Quest.StartDialogue(id);
                }
                else if (RoomList.currentRoom && 
                    RoomList.currentRoom.m_Dialogues != null &&
                    RoomList.currentRoom.m_Dialogues.Exists(x => x!=null && x.containsTrigger(id)))
                {
                    var dialogueInRoom = RoomList.currentRoom.m_Dialogues.Find(
                        x => x!=null && x.containsTrigger(id));
                    if(dialogueInRoom!=null)
                    {
                        dialogueInRoom.StartDialogue(id);
                    }
                }
                else if(Combat.Instance!=null && 
                    Combat.Instance.m_SmakTalk!=null &&
                    Combat.Instance.m_SmakTalk.containsTrigger(id))
                {
                    Combat.Instance.m_SmakTalk.StartDialogue(id);
                }
            }
        }
    }

    public static bool FirstRun = true;
    public static bool debugMode = false;
    public static bool debugEnabled = false;
    public static int debugKeys = 3;
    void Update()
    {
        // F5 toggles the debug label only when debugEnabled has already been set.
        if(debugEnabled && UnityEngine.Input.GetKeyDown(KeyCode.F5))
        {
            debugMode = !debugMode;
        }
    }

    void OnGUI()
    {
        if(Game.debugMode)
        {
            GUI.Label(new Rect(10, 10, 100, 20), "DEBUG MODE");
        }
    }

    public static bool PendingNewGamePlus = false;
}
