// Town/Shop, behind Street's shop door: walls and the counter, the entry portal back to the street,
// the shopkeeper (an Interactible whose trigger the room dialogue Shopkeeper answers), the staff door
// (quest actions: the assistant's line, then out the back way between fades) and the lift up to
// Limbic's Council Lounge. Built after Street, whose portals it links to its own. TownRing adds the
// YardGate (to the Yard fight) on its west wall.
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
    static Room TownShop(GameObject rooms)
    {
        var room = MakeRoom("Shop", rooms, "event:/music/shop", 900, 1100);
        var go = room.gameObject;
        room.walkSound = "event:/player/footstep_wood";
        room.Inks = new List<TextAsset> { Make.Story("Shopkeeper") };
        Make.Sprite("ShopBackground", go, "shop_background", 1000, 0).sortingOrder = -1000;
        Wall("WallWest", go, 905, 0, 10, 144);
        Wall("WallEast", go, 1095, 0, 10, 144);
        Wall("WallNorth", go, 1000, 28, 200, 8);
        Wall("WallSouth", go, 1000, -72, 200, 8);
        Wall("Counter", go, 960, 0, 60, 8);

        var keeper = Make.Sprite("Shopkeeper", go, "shopkeeper", 960, 12).gameObject;
        keeper.AddComponent<UpdateDepth>();
        keeper.AddComponent<Interactible>().m_Trigger = "talk_shopkeeper";
        Make.Trigger(keeper, 0, -10, 20, 20);

        // The assistant's dialogue sits outside the rooms, so it goes on after the room changes.
        Make.Sprite("Assistant", go, "assistant", 1040, 12).gameObject.AddComponent<UpdateDepth>();
        var assistant = Make.Dialogue("ShopAssistant", rooms);
        var staff = Make.Sprite("StaffDoor", go, "staff_door", 1060, 18).gameObject;
        Make.Trigger(staff, 0, 0, 16, 12);
        var say = staff.AddComponent<ActionStartDialogue>();
        say.m_Dialogue = assistant;
        say.m_Knot = "back_way";
        var street = rooms.transform.Find("Street");
        var backWay = staff.AddComponent<ActionGotoRoom>();
        backWay.m_LocalPortal = street.Find("StreetBackDoor");
        var fades = staff.AddComponent<ActionBetweenFades>();
        fades.m_QuestActions = new IQuestAction[] { backWay };
        var both = staff.AddComponent<ActionMultiple>();
        both.m_Actions = new IQuestAction[] { say, fades };
        staff.AddComponent<Interactible>().m_QuestActions = new IQuestAction[] { both };

        // A bottom door: its trigger is below the arrival point.
        var entry = Portal("ShopEntry", go, 1000, -50, 0, -14);
        entry.m_DoorSound = true;
        var streetDoor = street.Find("StreetShopDoor");
        entry.m_TargetPortal = streetDoor;
        streetDoor.GetComponent<RoomTrigger>().m_TargetPortal = entry.transform;

        // The lift goes up to Limbic (a remote portal: it saves); the platform's lift comes up here.
        var lift = Lift("ShopLift", go, 1075, -30);
        lift.m_Trigger.m_TargetScene = "Limbic";
        lift.m_Trigger.m_TargetPortalName = "CouncilLoungeEntry";
        street.Find("PlatformLift").GetComponent<Elevator>().m_Trigger.m_TargetPortal = lift.transform;
        room.m_Portals = new[] { entry.transform, lift.transform };
        return room;
    }
}
