/*
 * Keeps a scene's rooms, shows one at a time and moves the player between them through portals.
 * Start picks the entry portal from Loading.TargetPortal, or else the first portal of the active
 * room. LoadPortal activates that portal's room, places the player and sets up the camera. Update
 * then fires the room's enter trigger once no dialogue is running and the room quest is loaded. It
 * also starts any story point handed over by Loading.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class RoomList : MonoBehaviour
{
    /// <summary>
    /// Set in Start, so before that currentRoom is null.
    /// </summary>
    public static RoomList Instance;

    public Room[] m_Rooms;
    private Room m_CurrentRoom;
    private string m_PendingTrigger = string.Empty;

    public static Room currentRoom { get { return Instance != null ? Instance.room : null; } }

    void Start()
    {
        Instance = this;

        List<Room> rooms = new List<Room>(m_Rooms);

        if (!string.IsNullOrEmpty(Loading.TargetPortal))
        {
            Transform portal = GetPortal(Loading.TargetPortal);

            if(portal == null)
            {
                Debug.LogError("Portal " + Loading.TargetPortal + " not found in room " + Loading.TargetPortal);
                return;
            }

            LoadPortal(portal);
        }
        else
        {
            // Fall back on the active room
            Room room = rooms.Find(x => x.gameObject.activeSelf);

            // At least one room must be active in the scene for this fallback.
            LoadPortal(room.m_Portals[0]);
        }

        StartCoroutine(FadeOut());
    }

    IEnumerator FadeOut()
    {
        yield return new WaitForSeconds(0.2f);
        Game.UI.m_Effects.FadeFromBlack(null, 3f);
    }

    /// <summary>
    /// Portals are matched by name across rooms in array order, and the first hit wins. Failing
    /// that, a room with the given name yields its first portal, and otherwise the result is null.
    /// </summary>
    public Transform GetPortal(string portalName)
    {
        List<Transform> ports;
        Transform portal = null;

        for (int r = 0; r < m_Rooms.Length; r++)
        {
            ports = new List<Transform>(m_Rooms[r].m_Portals);
            portal = ports.Find(x => x != null && x.name == portalName);

            if (portal != null)
            {
                return portal;
            }
        }

        List<Room> rooms = new List<Room>(m_Rooms);
        Room roomByName = rooms.Find(x => x != null && x.name == portalName);

        if (roomByName != null)
        {
            return roomByName.m_Portals[0];
        }

        return null;
    }


    public Room room { get { return m_CurrentRoom; } }

    public void LoadPortal(Transform portal)
    {
        Transform parent = portal.transform.parent;

        Room parentRoom = null;

        // Walks up the ancestors to the nearest Room, so portals may be nested deeper than one
        // level.
        while (parent != null && parentRoom == null)
        {
            parentRoom = parent.GetComponent<Room>();
            parent = parent.transform.parent;
        }

        if (parentRoom == null)
        {
            Debug.LogError("Parent room not found for portal " + portal);
            return;
        }

        // Deactivating every listed room before activating the portal's room leaves that room the
        // only one shown.
        for (int r = 0; r < m_Rooms.Length; r++)
        {
            m_Rooms[r].gameObject.SetActive(false);
        }

        m_CurrentRoom = parentRoom;
        m_CurrentRoom.gameObject.SetActive(true);

        Game.Instance.m_Player.gameObject.SetActive(true);

        Game.Instance.m_Player.transform.position = new Vector3(portal.transform.position.x, portal.transform.position.y, Game.Instance.m_Player.transform.position.z);
        Debug.Log(name + " moving player to  " + portal.transform.position);
        Game.Instance.m_Player.UpdateDepth();
        bool faceDown = true;
        BoxCollider2D doorTrigger = portal.GetComponent<BoxCollider2D>();

        // Passes false only when the door trigger sits mostly below the portal. An offset of (0.2,
        // -1) passes false, while (1, -0.5) or no collider passes true.
        if (doorTrigger != null)
        {
            if (doorTrigger.offset.y < 0)
            {
                if (Mathf.Abs(doorTrigger.offset.y) > Mathf.Abs(doorTrigger.offset.x))
                {
                    faceDown = false;
                }
            }
        }
        
        Game.Instance.m_Player.LeftDoor(faceDown);

        // Snapping first and then following at speed 10000 keeps the camera on the player with no
        // pan.
        Game.Instance.m_CameraController.MoveTo(Game.Instance.m_Player.transform);
        Game.Instance.m_CameraController.Follow(Game.Instance.m_Player.transform, 10000);
        Game.Instance.m_CameraController.setZoom(m_CurrentRoom.Zoom);

        // Scene "Town" and room "Inn" give "enter_Town_Inn".
        m_PendingTrigger = "enter_" + SceneManager.GetActiveScene().name + "_" + m_CurrentRoom.name;
    }

    void Update()
    {
        if (!string.IsNullOrEmpty(m_PendingTrigger))
        {
            // Retried every frame until no dialogue runs and the room has either no quest or a
            // loaded one, so the trigger fires once.
            if (Game.cutscene.currentDialogue == null)
            {
                if (room.m_Quest == null || room.m_Quest.loaded)
                {
                    Game.trigger(m_PendingTrigger);
                    m_PendingTrigger = string.Empty;
                }
            }
        }

        if (Loading.PendingStoryPointLoad != null)
        {
            // Activate story point
            Settings.StoryPoint storyPoint = Loading.PendingStoryPointLoad;

            // questKnot holds the quest, optionally followed by a slash and a knot, so "intro"
            // gives a null knot.
            string[] questKnotParts = storyPoint.questKnot.Split('/');

            string quest = questKnotParts[0];
            string knot = null;
            if (questKnotParts.Length > 1)
            {
                knot = questKnotParts[1];
            }

            // Cleared before starting the quest so it runs once, even when the quest name is
            // empty.
            Loading.PendingStoryPointLoad = null;

            Dialogue.SetSaveLoad(true);

            Debug.Log("STORYPOINT START " + storyPoint.questKnot);
            if (!string.IsNullOrEmpty(quest))
            {
                Game.cutscene.startQuest(quest, knot, true);
            }
        }
    }
}
