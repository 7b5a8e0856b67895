// Scene "Limbic": the Game object, then its room CouncilLounge, reached from Town by the train door
// (a remote portal to CouncilLoungeEntry). The lounge door (quest action: ActionGotoRoom to another
// scene) goes back to Town's west platform.
using UnityEngine;

public static partial class Scenes
{
    public static void Limbic()
    {
        GameBuilder.Build();
        var rooms = Make.Obj("Rooms");
        rooms.AddComponent<RoomList>().m_Rooms = new[] { CouncilLounge(rooms) };
    }

    static Room CouncilLounge(GameObject rooms)
    {
        var room = MakeRoom("CouncilLounge", rooms, "event:/music/limbic", -150, 150);
        var go = room.gameObject;
        room.m_Portals = new[] { Make.Obj("CouncilLoungeEntry", go, 0, -20).transform };
        Make.Sprite("LoungeBackground", go, "lounge_background").sortingOrder = -1000;
        Wall("WallWest", go, -145, 0, 10, 144);
        Wall("WallEast", go, 145, 0, 10, 144);
        Wall("WallNorth", go, 0, 24, 300, 8);
        Wall("WallSouth", go, 0, -64, 300, 8);

        var door = Make.Sprite("LoungeDoor", go, "lounge_door", -120, -20).gameObject;
        Make.Trigger(door, 0, 0, 12, 20);
        var back = door.AddComponent<ActionGotoRoom>();
        back.m_Scene = "Town";
        back.m_Entry = "PlatformLift";
        door.AddComponent<Interactible>().m_QuestActions = new IQuestAction[] { back };
        return room;
    }
}
