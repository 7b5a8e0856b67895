// Chapter 1, the first story point's quest (Settings: Town/StreetStart, Ch1Intro/start).
// Knots named enter_SCENE_ROOM and use_phone are triggers; the functions below are Cutscene's.
INCLUDE Ch1Intro_Travel.ink
INCLUDE Ch1Intro_Fight.ink
INCLUDE Ch1Intro_Quests.ink
EXTERNAL fadeIn()
EXTERNAL fadeOut()
EXTERNAL show(entity)
EXTERNAL hide(entity)
EXTERNAL play(entity, animation)
EXTERNAL moveCam(point)
EXTERNAL panCam(point, speed)
EXTERNAL shakeCam(duration)
EXTERNAL wait(time)
EXTERNAL move(entity, point)
EXTERNAL parent(entity, parentName)
EXTERNAL walk(entity, targets, anims)
EXTERNAL goto(scene, portal)
EXTERNAL dress(dressName)
EXTERNAL music(musicName)
EXTERNAL sound(soundName)
EXTERNAL startQuest(name)
EXTERNAL getSetting(name)

-> DONE

=== start ===
~ music("intro")
~ moveCam("CamIntro")
~ wait(1)
<pass>
~ fadeIn()
Tris: *Another Monday. Where is Luka?*
~ walk("Luka", "LukaSpot", "2:A_walk,idle")
<pass>
~ walk("Player", "look:Luka", "")
Luka: Tris! Over here! #ding
Luka: Ready for the big day?
* Born ready.
* [Five more minutes...] Tris: Five more minutes...
    Luka: No more minutes! #shake
- Luka: Then put on something nice.
~ dress("party")
Luka: There. Now you look like a star. #portrait(Luka) #happy
~ play("Luka", "A_wave")
<pass>
~ panCam("ShopDoorPoint", 2)
~ show("ShopSign")
~ play("ShopDoor", "open")
~ sound("cutscene/door")
<pass>
Luka: Look, the shop is open again! #texttop
~ shakeCam(0.5)
~ move("Crate", "CratePoint")
~ parent("Bag", "Luka")
~ walk("Luka", "LukaShopSpot", "A_walk,idle")
<pass>
~ parent("Bag", "")
~ hide("ShopSign")
{ getSetting("HARDMODE") == "1":
    Luka: Hard mode today? Stay sharp!
- else:
    Luka: Take it easy today.
}
~ music("")
Task: Meet Luka at the shop.
Tris: Okay, okay. I'm coming. #hint_move
~ fadeOut()
~ wait(1)
<pass>
~ goto("Town", "StreetEast")
-> DONE

=== enter_Town_Street ===
~ music("param_intensity_1")
Cat: Meow.
<pass> #press_A
Tris: Press [tasks] for the task, [call] to call Luka.
~ play("trigger", "side_hello")
-> DONE

=== use_phone ===
Tris: Luka? I'm on my way. #portrait(Tris)
Luka: Hurry, the shop closes at noon! #taskdone
~ startQuest("Ch1Shop")
-> DONE
