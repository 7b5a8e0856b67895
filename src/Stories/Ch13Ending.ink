// Chapter 13, the last quest: the fight's combat_win starts it and goes to Limbic/CouncilLounge,
// whose entry fires enter_Limbic_CouncilLounge. Credits counts a run only if that knot was visited.
EXTERNAL hide(entity)
EXTERNAL play(entity, animation)
EXTERNAL wait(time)
EXTERNAL goto(scene, portal)

-> DONE

=== enter_Limbic_CouncilLounge ===
Tris: *The council lounge. Everyone made it.*
Tris: The city is quiet again. We did it. #tasksoff
~ play("achievement", "FINISH_THE_GAME")
~ hide("Player")
~ wait(1)
<pass>
~ goto("Credits", "CreditsStart")
-> DONE
