// The room dialogue of Town/Shop (Room.Inks): Game.trigger finds its knots when the quests have none.
-> DONE

=== talk_shopkeeper ===
{ talk_shopkeeper == 1:
    Shopkeeper: Welcome! Looking for Luka? Gone up to the Council already.
}
Shopkeeper: The lift by the window goes right up to the Council Lounge.
{ talk_shopkeeper == 1:
    Task: Take the lift to the Council.
}
-> DONE
