// Chapter 1, after the intro: the errand to the shop (started by Ch1Intro's use_phone).
// Its root runs when startQuest starts it with no knot.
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

-> start

=== start ===
Tris: *The shop is east of here.*
Task: Go to the shop.
-> DONE

=== use_phone ===
Tris: *No need to call. The shop is right there.*
-> DONE
