// Walking and room travel in chapter 1 (INCLUDEd by Ch1Intro): the knots that Town's and Limbic's
// rooms, lift and interactibles fire while Ch1Intro is the current quest.

=== enter_Town_Shop ===
{ enter_Town_Shop == 1:
    Tris: *The shop. Smells of dust and peppermint.*
}
-> DONE

=== read_timetable ===
Tris: *"Night train to the Council. Doors open when it stops."*
-> DONE

=== use_lift ===
~ sound("effects/lift")
-> DONE

=== enter_Limbic_CouncilLounge ===
{ enter_Limbic_CouncilLounge > 1:
    Brain: Back again? The Council still waits.
- else:
    Brain: {use_lift:Up the lift and here we are:|Here we are:} the Council Lounge.
}
-> DONE
