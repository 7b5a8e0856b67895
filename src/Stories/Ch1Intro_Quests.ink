// Street triggers of chapter 1 (INCLUDEd by Ch1Intro): the knots that Street's QuestColliders,
// QuestEdgeTrigger, QuestStepCounter, QuestTimer and QuestAutoStart fire while Ch1Intro is the
// current quest, and those that its TestQuests' actions start (StreetTalk).

=== street_lamppost ===
~ sound("street/lamp_bonk")
-> DONE

=== street_steps ===
Tris: *Squelch. Squelch. My shoes are soaked.*
-> DONE

=== street_puddle ===
~ sound("street/splash")
Tris: *Ugh. New shoes.*
-> DONE

=== street_cafe ===
Tris: *Mmm, fresh coffee.*
-> DONE

=== street_bench ===
Tris: *No time to sit. Luka is waiting.*
-> DONE

=== street_flyer ===
Man: Concert tonight! Take a flyer!
-> DONE

=== street_busstop ===
Tris: *The 14 again. Late as always.*
-> DONE

=== street_timer ===
Luka: Tris! The shop won't wait forever! #shake
-> DONE
