// Town/Street, what walking and travel need: the curb and facades (walls), the shop's Door and its
// portal, the west platform behind a railing crossed by two HopTriggers, the train and its door
// portal to Limbic, the platform lift up to the shop (an Elevator), the timetable (an Interactible
// with a trigger) and StreetBackDoor, where the shop's back way comes out. TownShop links the
// portals to the shop's.
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>Adds the travel objects to Street (called by TownStreet).</summary>
    static void TownStreetTravel(Room room)
    {
        var go = room.gameObject;
        Wall("Facades", go, 0, 24, 600, 8);
        Wall("Curb", go, 0, -64, 600, 8);
        Wall("Railing", go, -170, -20, 4, 88);

        // The shop door opens as the player comes near; the portal above its step leads in (and saves).
        var door = go.transform.Find("ShopDoor").gameObject;
        var animator = door.AddComponent<Animator>();
        animator.AddClip(Make.Event(Make.Clip("close", 0.3f), 0.3f, "Deactivate", "ShopDoorOpen"));
        animator.AddClip(Make.Event(Make.Clip("open", 0.3f), 0, "Activate", "ShopDoorOpen"));
        door.AddComponent<Door>();
        Make.Trigger(door, 0, -10, 40, 24);
        var shopDoor = Portal("StreetShopDoor", go, 220, -8, 0, 14);
        shopDoor.m_DoorSound = true;
        shopDoor.ForceSave = true;

        Hop("HopWest", go, -195, 35);
        Hop("HopEast", go, -145, -35);
        var timetable = Make.Sprite("Timetable", go, "timetable", -215, -10).gameObject;
        timetable.AddComponent<Interactible>().m_Trigger = "read_timetable";
        Make.Trigger(timetable, 0, 0, 8, 20);

        // The train: it comes, opens its door (the portal to Limbic is live while it is open), leaves.
        var train = Make.Obj("Train", go, -240, 10).AddComponent<Train>();
        train.doorAudio = "event:/effects/train_door";
        var car = Make.Obj("TrainCar", train.gameObject);
        train.m_TrainAnimation = Make.Anim(car, Make.Event(Make.Clip("trainTopCome", 1), 0, "Activate", "TrainBody"),
            Make.Event(Make.Clip("trainTopLeave", 1), 1, "Deactivate", "TrainBody"));
        Make.Activator(car, Make.Sprite("TrainBody", car, "train", 0, 0, false).gameObject);
        var trainDoor = Make.Obj("TrainDoor", train.gameObject);
        train.m_DoorAnimations = new[] { Make.Anim(trainDoor, Make.Event(Make.Clip("trainDoorOpen", 0.3f), 0.3f, "Activate", "TrainDoorOpen"),
            Make.Event(Make.Clip("trainDoorClose", 0.3f), 0.3f, "Deactivate", "TrainDoorOpen")) };
        Make.Activator(trainDoor, Make.Sprite("TrainDoorOpen", trainDoor, "train_door_open", 0, 0, false).gameObject);
        var toLimbic = Portal("TrainPortal", go, -240, -8, 0, 14);
        toLimbic.m_TargetScene = "Limbic";
        toLimbic.m_TargetPortalName = "CouncilLoungeEntry";
        train.m_Portals = new[] { toLimbic.gameObject };

        var lift = Lift("PlatformLift", go, -280, -20);
        var portals = new List<Transform>(room.m_Portals) { shopDoor.transform, lift.transform, Make.Obj("StreetBackDoor", go, 270, -20).transform };
        room.m_Portals = portals.ToArray();
    }

    /// <summary>
    /// A portal at (x, y): the player arrives there; its trigger (offset dx, dy) is one step away, so
    /// walking into it travels. The target is set by the caller.
    /// </summary>
    static RoomTrigger Portal(string name, GameObject room, float x, float y, float dx, float dy)
    {
        var portal = Make.Obj(name, room, x, y);
        Make.Trigger(portal, dx, dy, 20, 6);
        return portal.AddComponent<RoomTrigger>();
    }

    /// <summary>A HopTrigger landing at (x, -20), entered dx away from it.</summary>
    static void Hop(string name, GameObject room, float x, float dx)
    {
        Make.Trigger(Make.Obj(name, room, x, -20), dx, 0, 6, 88).gameObject.AddComponent<HopTrigger>();
    }

    /// <summary>
    /// A lift at (x, y), also the portal where the player arrives: Space opens it (an Interactible
    /// the Elevator answers) and, after use_lift, its RoomTrigger (target set by the caller) travels.
    /// </summary>
    static Elevator Lift(string name, GameObject room, float x, float y)
    {
        var go = Make.Sprite(name, room, "lift", x, y).gameObject;
        var lift = go.AddComponent<Elevator>();
        lift.m_Animation = Make.Anim(go, "liftOpen", "liftClose");
        lift.m_AnimationOpen = "liftOpen";
        lift.m_AnimationClose = "liftClose";
        lift.m_Interactible = go.AddComponent<Interactible>();
        Make.Trigger(go, 0, 10, 16, 20);
        lift.m_Trigger = Make.Obj(name + "Trigger", go).AddComponent<RoomTrigger>();
        lift.m_OnTriggered = "use_lift";
        lift.m_CloseOnTrigger = lift;
        return lift;
    }
}
