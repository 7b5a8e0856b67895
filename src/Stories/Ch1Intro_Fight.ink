// Ch1Intro's fights (play/TownRing.cs). Entering the Ring starts ring_fight (its QuestAutoStart);
// the fight fires enemy_guard_broken, combat_enemy_frenzy and combat_win (the Yard: yard_win).
// The smak talk's own knots are in SmakTalk.ink (Combat.m_SmakTalk).

=== ring_fight ===
Masta: So you're the new kid on this street. Let's see what you've got. #shake
~ show("smakTalk")
-> DONE

=== enemy_guard_broken ===
{ enemy_guard_broken == 1:
    Tris: His guard is down! A, S, or a combo: Up, Up, A. #texttop
}
-> DONE

=== combat_enemy_frenzy ===
Tris: *Uh-oh. Now he's furious.* #shake
-> DONE

=== combat_win ===
Tris: Phew. The Ring is mine.
~ play("achievement", "DEFEAT_THE_MASTA")
~ goto("Limbic", "CouncilLounge")
~ startQuest("Ch13Ending")
-> DONE

=== yard_win ===
Tris: That one's done. Roll the credits!
~ goto("ShortCredits", "CreditsStart")
-> DONE
