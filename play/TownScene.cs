// Scene "Town": the Game object, then the RoomList and its rooms, one builder method a room (a room
// builder returns its Room; add it to the list in Town()). Street is where a new game starts.
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
    public static void Town()
    {
        GameBuilder.Build();
        var rooms = Make.Obj("Rooms");
        var list = rooms.AddComponent<RoomList>();
        list.m_Rooms = new List<Room> { TownStreet(rooms), TownShop(rooms) }.ToArray();
        TownRing(list);
    }

    /// <summary>A room under parent with its music and camera limit (x0..x1); its portals are set after.</summary>
    public static Room MakeRoom(string name, GameObject parent, string music, float x0, float x1)
    {
        var room = Make.Obj(name, parent).AddComponent<Room>();
        room.music = music;
        room.m_Dialogues = new List<Dialogue>();
        room.m_CameraLimit = Make.Trigger(Make.Obj("CameraLimit", room.gameObject, (x0 + x1) / 2), 0, 0, x1 - x0, 144);
        return room;
    }

    /// <summary>A solid wall (a collider that stops the player's step).</summary>
    public static void Wall(string name, GameObject parent, float x, float y, float w, float h)
    {
        Make.Obj(name, parent, x, y).AddComponent<BoxCollider2D>().size = new Vector2(w, h);
    }

    /// <summary>
    /// Town/Street: portals StreetStart (new game) and StreetEast; what Ch1Intro names: Luka (walks,
    /// waves), the points LukaSpot, LukaShopSpot, CratePoint, CamIntro, ShopDoorPoint, ShopSign (shown,
    /// hidden), ShopDoor (plays "open", its Animator's state: TownStreetTravel), Crate (moved), Bag
    /// (parented to Luka and back), particlesKillable (A pops its particles while Luka walks).
    /// </summary>
    static Room TownStreet(GameObject rooms)
    {
        var room = MakeRoom("Street", rooms, "event:/music/town", -300, 300);
        var go = room.gameObject;
        room.m_Portals = new[] { Make.Obj("StreetStart", go, 0, -20).transform, Make.Obj("StreetEast", go, 120, -20).transform };
        Wall("WallWest", go, -295, 0, 10, 144);
        Wall("WallEast", go, 295, 0, 10, 144);
        Make.Sprite("StreetBackground", go, "street_background").sortingOrder = -1000;

        var luka = Make.Sprite("Luka", go, "luka_idle", -200, -10);
        luka.gameObject.AddComponent<AnimatedSprite>().m_Animations =
            new[] { Make.Frames("luka", "idle"), Make.Frames("luka", "walk", 4), Make.Frames("luka", "wave", 8, false) };
        luka.gameObject.AddComponent<UpdateDepth>();
        Make.Obj("LukaSpot", go, -30, -10);
        Make.Obj("LukaShopSpot", go, 200, 0);
        Make.Obj("CamIntro", go, -100, 0);
        Make.Obj("ShopDoorPoint", go, 220, 0);

        var sign = Make.Obj("ShopSign", go, 220, 40);
        Make.Sprite("ShopSignLit", sign, "shop_sign_lit", 0, 0, false);
        var door = Make.Sprite("ShopDoor", go, "shop_door", 220, 10).gameObject;
        Make.Activator(door, Make.Sprite("ShopDoorOpen", door, "shop_door_open", 0, 0, false).gameObject);

        Make.Sprite("Crate", go, "crate", 60, -40).gameObject.AddComponent<UpdateDepth>();
        Make.Obj("CratePoint", go, 90, -50);
        Make.Sprite("Bag", go, "bag", -25, -12);
        Make.Obj("particlesKillable", go).AddComponent<ParticleSystem>();
        TownStreetTravel(room);
        TownStreetLife(go);
        return room;
    }
}
