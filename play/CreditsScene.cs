// Scene "Credits": the Game object (the one kept from the game scene drops this copy), a room whose
// quest is the credits' Dialogue (Game.trigger finds newGamePlusUnlocked / hardmodeFinished there;
// RoomList also fades the screen in), and Credits with its roll: an Animation whose clip calls
// AnimationEventListener.OnEvent("end") at its end.
using UnityEngine;

public static partial class Scenes
{
    public static void Credits() => CreditsRoll();

    /// <summary>Scene "ShortCredits", after the Yard's win: the same roll, counting no run, with mastery.</summary>
    public static void ShortCredits()
    {
        var credits = CreditsRoll();
        credits.FullRunCompleted = false;
        credits.GotMastery = true;
    }

    static Credits CreditsRoll()
    {
        GameBuilder.Build();
        var rooms = Make.Obj("Rooms");
        var room = MakeRoom("CreditsRoom", rooms, "event:/music/credits", -160, 160);
        room.m_Portals = new[] { Make.Obj("CreditsStart", room.gameObject).transform };
        room.m_Quest = Make.Dialogue("Credits", room.gameObject);
        rooms.AddComponent<RoomList>().m_Rooms = new[] { room };

        var credits = Make.Rect("CreditsScreen", null, 960, 540).gameObject.AddComponent<Credits>();
        credits.Dialogue = room.m_Quest;
        var roll = Make.Text("Roll", credits.gameObject, "THE END\n\nA story game with turn-based fights\n\nThanks for playing!");
        var clip = Make.Clip("creditRoll", 20f);
        clip.AddEvent(clip.length, "OnEvent", "end");
        roll.gameObject.AddComponent<Animation>().AddClip(clip);
        credits.CreditRollAnimation = roll.gameObject.AddComponent<AnimationEventListener>();
        return credits;
    }
}
