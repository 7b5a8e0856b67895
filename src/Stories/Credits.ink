// The credits' Dialogue (the quest of the Credits room, where Game.trigger finds it): Credits
// triggers newGamePlusUnlocked after the first counted run, hardmodeFinished after a New Game+ run.
EXTERNAL goto(scene, portal)

-> DONE

=== newGamePlusUnlocked ===
NEW GAME+ unlocked! Play again on Hard from the title.
~ goto("title", "")
-> DONE

=== hardmodeFinished ===
You finished NEW GAME+ on Hard. Nothing can stop you now.
~ goto("title", "")
-> DONE
