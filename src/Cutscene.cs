/*
 * Carries out the commands of Ink stories in the scene. setStoryHandlers binds the story's
 * external functions to the methods here. Those methods find scene objects by name and move, show,
 * animate or reparent them, and also drive the camera, music and fades, change rooms and start
 * quests. Several commands leave pending state behind: a wait timer, an A press, a stepped
 * Animator, a pump container, or a sprite or move to finish. isWaiting stays true while any of it
 * remains. Update wears that state down each frame and sends a queued trigger only once no
 * dialogue is current and the message window is hidden.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using Ink.Runtime;
using UnityEngine.SceneManagement;

public class Cutscene : MonoBehaviour
{
	/// <summary>
	/// Set by startQuest, which stops the previous quest before replacing it.
	/// </summary>
	public Dialogue currentQuest { get; set; }
	/// <summary>
	/// startQuest looks up quests by name only in m_Quests; KnotVisited falls back to m_SideQuests
	/// when the main list has no match.
	/// </summary>
	public List<Dialogue> m_Quests;
	public List<Dialogue> m_SideQuests;

	/// <summary>
	/// Parsed from quest names by GetChapterFromName, so it is 1 whenever a name carries no chapter
	/// prefix.
	/// </summary>
	public int CurrentChapter { get; private set; }

	/// <summary>
	/// Anchored at the start, so "Ch12Intro" yields group 1 = "12", while "QuestCh2" does not match
	/// and leaves the chapter at 1.
	/// </summary>
	private Regex questChapterRE = new Regex("^Ch([0-9]+).*");

	void Awake()
	{
		CurrentChapter = 1;
		CurrentMusicPitch = 1.0f;
		// A pending story point load sets the chapter from its knot name, so it is right before
		// any quest starts.
		if(Loading.PendingStoryPointLoad != null)
		{
			CurrentChapter = GetChapterFromName(Loading.PendingStoryPointLoad.questKnot);
		}
	}

	public Dialogue currentDialogue { get; set; }

	public float CurrentMusicPitch { get; set; }

	public bool pendingPressA { get; set; }

	public MoveObject pendingFinishMove { get; set; }

	public AnimatedSprite pendingFinishAnim { get; set; }

	public Animator pendingSteppedAnimator { get; set; }
	/// <summary>
	/// Object whose children are shown one at a time as A is pressed; pumpStep counts presses since
	/// play began it.
	/// </summary>
	GameObject pendingPumpContainer { get; set; }
	int pumpStep;
	/// <summary>
	/// Event name queued by play("trigger", ...) and sent by Update once dialogue is over.
	/// </summary>
	string pendingTrigger { get; set; }

	void Update()
	{
		// In debug mode, holding fast-forward runs the wait timer three times as fast and counts
		// as an A press, so wait(1.5) then lasts 0.5 s.
		var debug_ffwd = Game.debugMode && Game.Input.debug_ffwd.IsPressed;
		if (m_WaitTimer > 0.0f)
		{
			m_WaitTimer -= Time.deltaTime * (debug_ffwd ? 3.0f : 1.0f);
		}

		if(pendingPressA)
		{
			if (Game.Input.buttonA.WasPressed || debug_ffwd)
				pendingPressA = false;
		}

		// play starts a stepped animator at normalizedTime 0, and each press moves it 1/8 closer
		// to 1. After eight presses it reaches 1.0, speed returns to normal and the field clears,
		// which ends that part of isWaiting.
		if (Game.Instance.m_Cutscene.pendingSteppedAnimator)
		{
			if (Game.Input.buttonA.WasPressed || Game.Input.debug_ffwd.IsPressed)
			{
				float time = Game.Instance.m_Cutscene.pendingSteppedAnimator.GetFloat("normalizedTime");
				time = Mathf.MoveTowards(time, 1.0f, 1f / 8f);
				Game.Instance.m_Cutscene.pendingSteppedAnimator.SetFloat("normalizedTime", time);

				if(time >= 1.0f)
				{
					Game.Instance.m_Cutscene.pendingSteppedAnimator.speed = 1.0f;
					Game.Instance.m_Cutscene.pendingSteppedAnimator = null;
				}
			}
		}

		if (Game.Instance.m_Cutscene.pendingPumpContainer)
		{
			if (Game.Input.buttonA.WasPressed || Game.Input.debug_ffwd.IsPressed)
			{
				// UpdatePumpContainer clears the container once its last child is shown.
				pumpStep++;
				Debug.Log("PUMPED TO " + pumpStep);
				UpdatePumpContainer();
			}
		}

		//Only post global event when any dialog stuff is done
		if (Game.Instance.m_Cutscene.currentDialogue == null && !Game.UI.m_Message.isVisible)
		{
			if(!string.IsNullOrEmpty(pendingTrigger))
			{
				// The name is copied and cleared before Game.trigger, so if that call leads to
				// another play("trigger", ...), the new name is kept rather than wiped.
				var currentPendingTrigger = pendingTrigger;
				pendingTrigger = string.Empty;
				Game.trigger(currentPendingTrigger);
			}
		}

	}

	/// <summary>
	/// Each Ink external function name maps to the method here with the same arguments, except
	/// "goto", which maps to gotoRoom. A story must be passed through this before it calls any of
	/// them.
	/// </summary>
	public void setStoryHandlers(Story story)
	{
		story.BindExternalFunction("fadeIn", () => fadeIn());
		story.BindExternalFunction("fadeOut", () => fadeOut());
		story.BindExternalFunction<string>("show", (entity) => show(entity));
		story.BindExternalFunction<string>("hide", (entity) => hide(entity));
		story.BindExternalFunction<string, string>("play", (entity, animation) => play(entity, animation));
		story.BindExternalFunction<string>("moveCam", (pointName) => moveCam(pointName));
		story.BindExternalFunction<string, float>("panCam", (pointName, speed) => panCam(pointName, speed));
		story.BindExternalFunction<float>("shakeCam", (duration) => shakeCam(duration));
		story.BindExternalFunction<float>("wait", (time) => wait(time));
		story.BindExternalFunction<string, string>("move", (entity, pointName) => move(entity, pointName));
		story.BindExternalFunction<string, string>("parent", (entity, parentName) => parent(entity, parentName));
		story.BindExternalFunction<string, string, string>("walk", (entity, target, anims) => walk(entity, target, anims));
		story.BindExternalFunction<string, string>("goto", (sceneName, roomName) => gotoRoom(sceneName, roomName));
		story.BindExternalFunction<string>("dress", (dressName) => dress(dressName));
		story.BindExternalFunction<string>("music", (musicName) => music(musicName));
		story.BindExternalFunction<string>("sound", (soundName) => sound(soundName));
		story.BindExternalFunction<string>("startQuest", (name) => startQuest(name));
		story.BindExternalFunction<string>("getSetting", (settingName) => getSetting(settingName));
	}

	public bool isWaiting
	{
		get
		{
			// Update clears the timer, the A press, the stepped animator and the pump container;
			// this Update never clears the sprite and move fields.
			return m_WaitTimer > 0.0f || pendingPressA || pendingFinishAnim != null || pendingFinishMove != null || pendingSteppedAnimator != null || pendingPumpContainer != null;
		}
	}

	/// <summary>
	/// Speed 0.5 per second moves alpha from 1 to 0 in two seconds, with no completion callback.
	/// </summary>
	public void fadeIn()
	{
		Debug.Log("FADE IN!");
		Game.UI.m_Effects.FadeFromBlack(null, 0.5f);
	}

	public void fadeOut()
	{
		Debug.Log("FADE OUT!");
		Game.UI.m_Effects.FadeToBlack(null, 0.5f);
	}

	/// <summary>
	/// Reserved names are handled first and return, except "combatRetry". Any other name reveals an
	/// object's children through setEntityVisible.
	/// </summary>
	public void show(string entity)
	{
		if(entity == "smakTalk")
		{
			Game.Instance.smakTalk.StartSmakTalk();
			return;
		}

		if(entity == "grayscale")
		{
			Game.Instance.m_CameraController.GrayScale.enabled = true;
			return;
		}

		if(entity == "smakTalkDone")
		{
			Game.Instance.smakTalk.SmakTalkDone();
			return;
		}

		if (entity.StartsWith("smak_"))
		{
			Game.Instance.smakTalk.ShowSmakWord(entity.Substring(5));
			return;
		}

		// "smakmod_" does not start with "smak_", so the earlier check never catches it; unlike
		// "smak_", the full string is passed on.
		if (entity.StartsWith("smakmod_"))
		{
			Game.Instance.smakTalk.SetMod(entity);
			return;
		}

		if (entity == "combatRetry")
			Game.UI.m_CombatUI.m_CombatGameOver.CombatRetry();

		if (entity == "combatDepress")
		{
			Combat.Instance.CastDepress();
			return;
		}
		
		if (entity == "combatAnxiety")
		{
			Combat.Instance.CastAnxiety();
			return;
		}

		setEntityVisible(entity, true);
	}

	public void hide(string entity)
	{
		if (entity == "grayscale")
		{
			Game.Instance.m_CameraController.GrayScale.enabled = false;
			return;
		}

		setEntityVisible(entity, false);
	}

	public bool IsDialoguePlaying()
	{
		return currentDialogue != null && currentDialogue.isPlaying;
	}

	/// <summary>
	/// The second argument changes meaning with the first: a number, an achievement, a trigger, a
	/// combat command, a token value, or else an animation name. Only the last case touches the
	/// named object's components.
	/// </summary>
	public void play(string entity, string animationName)
	{
		if(entity == "healthBonus")
		{
			// The second argument carries a number here, not an animation name, with a dot
			// decimal whatever the system's culture. float.Parse throws on bad text.
			var amount = float.Parse(animationName, CultureInfo.InvariantCulture);
			Game.SaveData.healthBonus += amount;
			return;
		}

		if(entity == "achievement")
		{
			Game.Stats.AddAchievement(animationName);
			return;
		}

		if (entity == "trigger")
		{
			pendingTrigger = animationName;
			return;
		}

		if(entity == "combat")
		{
			Combat.Instance.CutsceneCommand(animationName);
			return;
		}

		if (entity == "scaleY")
		{
			// For example "Box_0.5" sets Box's y scale to 0.5. Only the first two parts are read,
			// so the entity name cannot contain '_'.
			var parts = animationName.Split('_');
			var ent = getEntity(parts[0]);
			var scale = ent.transform.localScale;
			scale.y = float.Parse(parts[1], CultureInfo.InvariantCulture);
			ent.transform.localScale = scale;
			return;
		}

		if (entity == "saveoff")
		{
			Loading.SaveEnabled = false;
			return;
		}

		// play("set:met", "1") stores token "met" as "1", which getSetting's default case can read
		// back.
		if (entity.StartsWith("set:"))
		{
			var name = entity.Substring(4);
			Game.SaveData.SetToken(name, animationName);
			return;
		}

		var entityObject = getEntity(entity);
		var sprite = entityObject.GetComponentInChildren<AnimatedSprite>();
		var player = entityObject.GetComponent<Player>();

		if (player != null)
		{
			//Yes, this is abused to force another animation to show up after the sleep
			//animation, usually to the back one.
			player.CurrentAnimationName = animationName;
		}
			
		if (sprite == null)
		{
			var anim = entityObject.GetComponent<Animation>();
			var animator = entityObject.GetComponent<Animator>();
			var particles = entityObject.GetComponentInChildren<ParticleSystem>();

			// Children are searched only when the object itself has neither component.
			if (anim == null && animator == null)
			{
				//Check child ents too
				anim = entityObject.GetComponentInChildren<Animation>();
				animator = entityObject.GetComponentInChildren<Animator>();
			}

			// "A_pump" is checked before any component, so it starts pump mode whatever the object
			// holds. pumpStep is reset and the first child is shown at once.
			if (animationName == "A_pump")
			{
				pendingPumpContainer = entityObject;
				pumpStep = 0;
				UpdatePumpContainer();
			}
			else if (anim != null)
			{
				if (string.IsNullOrEmpty(animationName))
				{
					anim.Play();
				}
				else
				{
					anim.Play(animationName);
				}
			}
			else if (animator != null)
			{
				// An "A_" prefix plays the state with the prefix removed ("A_Open" plays "Open"),
				// frozen at time 0 with speed 0, for Update to step through on A presses.
				if (animationName.StartsWith("A_"))
				{
					pendingSteppedAnimator = animator;
					animationName = animationName.Substring(2);
					animator.Play(animationName, 0, 0.0f);
					animator.speed = 0.0f;
					animator.SetFloat("normalizedTime", 0.0f);
				}
				else
				{
					animator.Play(animationName, 0);
				}
			}
			else if (particles != null)
			{
				particles.Play();
			}
			else
			{
				Debug.LogError("Missing animation " + animationName + " on " + entity);
			}

		}
		else
		{
			// An "A_" prefix marks the sprite in pendingFinishAnim, which keeps isWaiting true,
			// and plays the name without the prefix.
			if (animationName.StartsWith("A_"))
			{
				Game.Instance.m_Cutscene.pendingFinishAnim = sprite;
				animationName = animationName.Substring(2);
			}

			sprite.Play(animationName);
		}
	}

	void UpdatePumpContainer()
	{
		var count = pendingPumpContainer.transform.childCount;
		const int flashCount = 2;

		// Each child stays for two steps. With 4 children, steps 0–1 show child 0, 2–3 child 1,
		// and step 6 reaches child 3. Being last, it clears the container. One child clears on the
		// first call.
		var visibleIndex = Mathf.FloorToInt(pumpStep / (float)flashCount);
		if (visibleIndex >= count)
			visibleIndex = count - 1;

		for(var i = 0; i < count; i++)
		{
			pendingPumpContainer.transform.GetChild(i).gameObject.SetActive(i == visibleIndex);
		}

		Debug.Log("SHOW PUMP CHILD " + visibleIndex);
		if (visibleIndex == count - 1)
			pendingPumpContainer = null;
	}

	public void move(string entityName, string pointName)
	{
		var ent = getEntity(entityName);
		var point = getEntity(pointName);

		// Only x and y follow the point; z is kept. UpdateDepth then refreshes the entity's depth.
		var curPos = ent.transform.position;
		curPos.x = point.transform.position.x;
		curPos.y = point.transform.position.y;
		ent.transform.position = curPos;

		var updateDepth = ent.GetComponentInChildren<UpdateDepth>();
		if(updateDepth)
		{
			updateDepth.updateDepth();
		}
	}

	public void parent(string entityName, string parentName)
	{
		var ent = getEntity(entityName);
		Debug.Log("PARENT " + ent + " " + parentName);
		// An empty parent name detaches the entity to the scene root. Both branches keep its world
		// position.
		if (string.IsNullOrEmpty(parentName))
		{
			Debug.Log("UNPARENTING!");
			ent.transform.SetParent(null, true);
			return;
		}
		var point = getEntity(parentName);

		ent.transform.SetParent(point.transform, true);
	}

	public void walk(string entityName, string targets, string anims)
	{
		var ent = getEntity(entityName);
		if(ent == null)
		{
			Debug.LogError("MISSING WALK ENTITY " + entityName + " tgt " + targets + " anims " + anims);
			return;
		}

		// Any earlier MoveObject is destroyed, so a new walk or look replaces it instead of
		// running alongside.
		var move = ent.GetComponent<MoveObject>();
		if(move != null)
		{
			Destroy(move);
		}

		// "look:Name" only turns the entity to face Name's x position. Any other target text
		// starts a new MoveObject walk.
		if(targets.StartsWith("look:"))
		{
			var lookParts = targets.Split(':');
			var lookTarget = getEntity(lookParts[1]);

			var isRight = lookTarget.transform.position.x > ent.transform.position.x;
			// A positive x scale counts as facing right. Non-player entities flip by the sign of
			// scale.x, keeping its size.
			var entIsRight = ent.transform.localScale.x > 0.0f;
			if(entityName == "Player")
			{
				//Player's flip is forced by the animation
				var player = ent.GetComponent<Player>();
				if (isRight != entIsRight)
					player.SetLookDirection(isRight);

				// A "back" pose would hide the new facing, so the player returns to idle.
				if (player.CurrentAnimationName == "back")
					player.Play("idle", false);
			}
			else
			{
				if(isRight != entIsRight)
				{
					var localScale = ent.transform.localScale;
					localScale.x = Mathf.Abs(localScale.x) * (isRight ? 1 : -1);
					ent.transform.localScale = localScale;
				}
			}
			

		}
		else
		{
			move = ent.AddComponent<MoveObject>();
			move.walk(targets, anims);
		}
		
	}

	public void gotoRoom(string sceneName, string roomName)
	{
		if (sceneName == "title")
		{
			Loading.LoadTitle();
			return;
		}

		// Room changes during an active, unfinished combat first settle it as a win.
		if (Combat.Instance != null && Combat.Instance.gameObject.activeInHierarchy && Combat.Instance.state != Combat.State.COMBAT_OVER)
		{
			//Skip rest of combat and GO!
			Combat.Instance.OnCombatWin(false);
		}

		currentDialogue = null;
		var fade = false;

		// The "_whiteFade" suffix is removed from the room name, and its flag only reaches
		// LoadRemote.
		if(roomName.EndsWith("_whiteFade"))
		{
			fade = true;
			roomName = roomName.Replace("_whiteFade", string.Empty);
		}


		Debug.Log("GOTO " + sceneName + " " + roomName);
		Game.Instance.m_CameraController.setZoom(1.0f);

		// The check uses the name before any '_' is stripped, so "_Park" never matches an active
		// "Park" and always loads remotely as "Park".
		if (SceneManager.GetActiveScene().name == sceneName)
		{
			var save = false;
			// Within the same scene, rooms load through their portal, and a "SAVE_" prefix turns
			// saving on.
			if(roomName.StartsWith("SAVE_"))
			{
				save = true;
				roomName = roomName.Replace("SAVE_", string.Empty);
			}

			Loading.LoadLocal(RoomList.Instance.GetPortal(roomName), null, save);
			return;
		}
		else
		{
			if(sceneName.StartsWith("_"))
			{
				Debug.Log("Using forced remote load");
				sceneName = sceneName.Substring(1);
			}

			var save = true;
			// Credits scenes load without saving; every other remote load saves.
			if(sceneName == "Credits" || sceneName == "ShortCredits")
			{
				save = false;
			}

			Loading.LoadRemote(sceneName, roomName, save, fade);
		}

	}

	public void dress(string dressName)
	{
		Game.Instance.m_Player.setDress(dressName);
	}

	public void music(string musicName)
	{
		// An empty name clears cutscene music and resets pitch. "volumeFade_0.3" sets the pending
		// volume, and "param_Intensity_1" sets parameter Intensity to 1, so parameter names cannot
		// contain '_'. Any other name is stored as "music/" + name.
		if (string.IsNullOrEmpty(musicName))
		{
			Game.SaveData.cutsceneMusic = null;
			CurrentMusicPitch = 1.0f;
		}
		else
		{
			if(musicName.StartsWith("volumeFade_"))
			{
				var volume = float.Parse(musicName.Split('_')[1], CultureInfo.InvariantCulture);
				Game.Audio.PendingMusicVolume = volume;
				return;
			}
			else if (musicName.StartsWith("param_"))
			{
				var paramName = musicName.Split('_')[1];
                var value = float.Parse(musicName.Split('_')[2], CultureInfo.InvariantCulture);
                Game.Audio.SetMusicParam(paramName, value);
				return;
			}


			Game.SaveData.cutsceneMusic = "music/" + musicName;
			CurrentMusicPitch = 1.0f;
		}
	}

	public static void sound(string soundName)
	{
		Game.Audio.PlaySound(soundName);
	}

	public void moveCam(string pointName)
	{
		// "zoom_2" sets zoom 2 instead of moving the camera.
		if (pointName.StartsWith("zoom_"))
		{
			var zoom = float.Parse(pointName.Split('_')[1], CultureInfo.InvariantCulture);
			Game.Instance.m_CameraController.setZoom(zoom);
			return;
		}

		Debug.Log("MOVE CAM " + pointName);
		var point = getEntity(pointName);
		Game.Instance.m_CameraController.MoveTo(point.transform);

		//Stop cutscene panning
		Game.Instance.m_CameraController.Follow(point.transform, 10000.0f);
	}

	public void panCam(string pointName, float speed)
	{
		Debug.Log("MOVE CAM " + pointName);
		var point = getEntity(pointName);
		Game.Instance.m_CameraController.Follow(point.transform, speed);
	}

	public void shakeCam(float duration)
	{
		Debug.Log("SHAKE CAM " + duration);
		Game.Instance.m_CameraController.shake(duration);
	}

	/// <summary>
	/// Seconds left to wait. wait overwrites it rather than adding to it.
	/// </summary>
	private float m_WaitTimer;
	public void wait(float time)
	{
		m_WaitTimer = time;
	}

	/// <summary>
	/// GameObject.Find only returns active objects. A null result is returned, and logged unless
	/// showWarning is false.
	/// </summary>
	public static GameObject getEntity(string entityName, bool showWarning = true)
	{
		var ent = GameObject.Find(entityName);
		if(ent == null)
		{
			if (showWarning)
				Debug.LogWarning("Missing entity " + entityName);
			return null;
		}
		return ent;
	}

	void setEntityVisible(string entityName, bool visible)
	{
		var ent = getEntity(entityName);
		if (ent == null)
		{
			return;
		}

		Debug.Log(ent + " VISIBLE " + visible);

		// Only the children are toggled when there are any, so the root stays active and Find can
		// reach it for a later show. A childless object is deactivated itself.
		for (var i = 0; i < ent.transform.childCount; i++)
		{
			ent.transform.GetChild(i).gameObject.SetActive(visible);
		}

		if (!visible && ent.transform.childCount == 0)
			ent.SetActive(false);

	}

	/// <summary>
	/// Stops the running quest and dialogue, then starts the named quest. "Quest/knot" overrides
	/// knotName. Sprint is disabled for five listed quests. With triggerDialogue false, the quest
	/// is only recorded and no dialogue starts.
	/// </summary>
	public void startQuest(string questName, string knotName = null, bool triggerDialogue = true)
	{
		if (currentQuest)
		{
			currentQuest.Stop();
		}

		if (currentDialogue)
		{
			currentDialogue.Stop();
		}

		if(questName.Contains("/"))
		{
			var parts = questName.Split('/');
			questName = parts[0];
			knotName = parts[1];
		}

		var quest = m_Quests.Find(x => x.name == questName);

		CurrentChapter = GetChapterFromName(questName);
		Debug.Log(quest.name + " START, chapter " + CurrentChapter);

		var allowSprint = quest.name != "QuestOldApt"
					  && quest.name != "QuestDepths"
					  && quest.name != "QuestIntroDream"
					  && quest.name != "QuestBillieFirstEncounter"
					  && quest.name != "QuestIntroApt";

		Game.player.SetSprintAllowed(allowSprint);

		currentQuest = quest;
		Game.SaveData.questActive = quest.name;

		if (triggerDialogue)
		{
			quest.StartDialogue(knotName);

		}
	}

	public bool KnotVisited(string knotPath)
	{
		// knotPath must be "Quest/knot"; the main quest list is searched before the side quests.
		var parts = knotPath.Split('/');
		var quest = m_Quests.Find(x => x.name == parts[0]);
		if(quest == null)
		{
			quest = m_SideQuests.Find(x => x.name == parts[0]);
		}
		var knotName = parts[1];
		return quest.KnotVisited(knotName);
	}

	private int GetChapterFromName(string questName)
	{
		var match = questChapterRE.Match(questName);

		var chapter = 1;
		if (match.Success)
		{
			chapter = int.Parse(match.Groups[1].Value);
		}

		return chapter;
	}

	/// <summary>
	/// Fixed flags return "0" or "1". HARDMODE follows the chosen difficulty. Any other name reads
	/// a save token, with null or empty both returned as "".
	/// </summary>
	public string getSetting(string settingName)
	{
		switch(settingName)
		{
			case "DEMO": return "0";
			case "BETA": return "0";
			case "HUMBLE": return "1";
			case "HARDMODE": return Game.Options.GetDifficulty() == Game.Difficulty.Hard ? "1" : "0";
			default:
				var token = Game.SaveData.GetToken(settingName);
				if (string.IsNullOrEmpty(token))
				{
					return string.Empty;
				}
				else
				{
					return token;
				}
		}

	}

}
