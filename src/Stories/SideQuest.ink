// A side quest: Game.trigger tries its knots when the current quest has no knot of that name.
EXTERNAL sound(soundName)

-> DONE

=== side_hello ===
~ sound("cutscene/oop")
Stranger: Lovely day for shopping, isn't it?
Tris: *Who was that?*
-> DONE
