/*
 * Drives the player character each frame. Update reads movement input with a 0.3 dead zone and
 * sets speed from the active skin and sprint state. It checks the next position for solid
 * colliders, moves the rigidbody, picks an animation, plays footstep sounds, turns the sprite and
 * lets the camera follow. The same Update handles the action, call and task buttons, each blocked
 * while a message or a dialogue is active. Skins are child objects of which setDress keeps one
 * active, and every Play goes to that skin's AnimatedSprite or Animator. The class also keeps the
 * list of story knots already triggered, which Dialogue consults for autostart.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Player : MonoBehaviour
{
	public UpdateDepth m_Depth;
	public List<GameObject> Skins = new List<GameObject>();

    [FMODUnity.EventRef]
    public string walkEvent;
	/// <summary>
	/// Base seconds between footsteps; walkSoundPeriod scales it by skin and gait.
	/// </summary>
	float m_WalkSoundPeriod = 0.4f;

	BoxCollider2D m_Trigger;

    float m_IdleTimer;

    float m_WalkSoundTimer;

	/// <summary>
	/// Vertical input from the previous frame. A positive value means the player last moved up,
	/// which keeps the back-facing pose.
	/// </summary>
	float m_PreviousDy;

    /// <summary>
    /// Entries are ids of the form "assetName/knot".
    /// </summary>
    List<string> m_KnotsTriggered;

    bool m_ControlsEnabled = true;

    public string CurrentAnimationName { get; set; }

    public float WalkedSteps { get; private set; }

    public bool SprintAllowed { get; private set; }

    GameObject currentSkin;
    AnimatedSprite currentAnimatedSprite;
    Animator currentAnimator;
    Rigidbody2D rigidBody;

    /// <summary>
    /// True when the last Play came from input movement; during dialogue, only such animations may
    /// be replaced.
    /// </summary>
    bool playerInputMovement;
    
    void Awake()
	{
		m_Trigger = GetComponent<BoxCollider2D>();
        m_KnotsTriggered = new List<string>();

        WalkedSteps = 0;

        setDress("normal");

         SprintAllowed = true;

		rigidBody = GetComponent<Rigidbody2D>();
    }

	private GameObject getSkin(string name)
	{
		return Skins.Find(x => x.name == name);
	}
	
    /// <summary>
    /// With an asset the id is "assetName/knotID", for example "intro/start"; a null asset matches
    /// a bare knot id.
    /// </summary>
    public bool knotTriggered(TextAsset asset, string knotID)
    {
        string id = knotID;
        if(asset != null)
        {
            id = asset.name + "/" + knotID;
        }

        return (m_KnotsTriggered.Contains(id));
    }

    public bool isPartyDress => getSkin("party").activeSelf || getSkin("drunk").activeSelf || getSkin("drunkFrown").activeSelf;

    /// <summary>
    /// Only true takes effect: SprintAllowed and the saved flag change when allowed is true, and a
    /// false argument leaves both as they were.
    /// </summary>
    public void SetSprintAllowed(bool allowed)
    {
        if (allowed)
        {
            SprintAllowed = allowed;
            Game.SaveData.sprint = allowed;
        }
    }

    public void setDress(string dressName)
	{
        if (currentSkin != null)
        {
            // Switching into or out of the "subris" skin clears the current task, while changes
            // between two other skins keep it. The check is skipped on the first call from Awake,
            // when no skin is set yet.
            bool currentNotSubris = CurrentDressName != "subris";
            bool newNotSubris = dressName != "subris";
            if(currentNotSubris != newNotSubris)
            {
                Game.SaveData.task = string.Empty;
            }
        }

        Game.SaveData.playerDress = dressName;

        // Every skin is deactivated before the chosen one is enabled, so only the chosen skin
        // stays active.
        Skins.ForEach(skin =>
        {
            skin.SetActive(false);
        });

        currentSkin = getSkin(dressName);
        currentSkin.SetActive(true);

        currentAnimatedSprite = currentSkin.GetComponent<AnimatedSprite>();
        currentAnimator = currentSkin.GetComponent<Animator>();

        Play("idle");

        m_Depth = currentSkin.GetComponent<UpdateDepth>();

        // The task UI is disabled for the two office skins and enabled for every other skin.
        bool visible = dressName != "office" && dressName != "officedrunk";

        Game.UI.m_TaskUI.SetEnabled(visible);        
    }

    public string CurrentDressName => currentSkin.name;

    public void Play(string animationName, bool inputMovement = false)
	{
        playerInputMovement = inputMovement;

        CurrentAnimationName = animationName;

        // A skin with an AnimatedSprite uses it; otherwise the skin's Animator is used.
        if (currentAnimatedSprite != null)
        {
            currentAnimatedSprite.Play(animationName, 1.0f);
        }
        else
        {
            currentAnimator.Play(animationName);
        }
	}

    public bool HasAnim(string animationName)
    {
        if(currentAnimatedSprite!=null)
        {
            return currentAnimatedSprite.HasAnim(animationName);
        }

        // Looks the state up on Animator layer 0 only.
        return currentAnimator.HasState(0, Animator.StringToHash(animationName));
    }

    /// <summary>
    /// For example, walking turns 0.4 s into 0.368 s and running into 0.32 s. A drunk skin triples
    /// the base first, so drunk running gives 0.96 s.
    /// </summary>
    float walkSoundPeriod
    {
        get {
            float sec = m_WalkSoundPeriod;
            if (getSkin("drunk").activeSelf || getSkin("drunkFrown").activeSelf || getSkin("officedrunk").activeSelf)
            {
                sec *= 3;
            }

            if (CurrentAnimationName == "run")
            {

                sec *= 0.8f;
            }
            else
            {
                sec *= 0.92f;
            }

            return sec;
        }
    }

	public void addKnotTriggered(TextAsset asset, string knotID)
	{
        // can appea in this list twice, but should be removed
        string id = asset.name + "/" + knotID;
        // Removing first keeps a single entry per id and moves it to the end of the list.
        m_KnotsTriggered.Remove(id);
        m_KnotsTriggered.Add(id);
	}

	void Update()
	{
        // While paused, nothing moves, animates or reacts to buttons.
        if (Game.UI.pause.IsVisible)
        {
            return;
        }

        float mh = Game.Input.moveHorizontal;
		float mv = Game.Input.moveVertical;

		if ( Mathf.Abs(mh) < 0.3f)
		{
			mh = 0;
		}
		if ( Mathf.Abs(mv) < 0.3f)
		{
			mv = 0;
        }

		// Speed in units per second: 90 normally, 30 on a drunk skin, doubled when sprinting (180
		// or 60).
		float speed = 90;
		if (getSkin("drunk").activeSelf || getSkin("drunkFrown").activeSelf || getSkin("officedrunk").activeSelf)
		{
			speed = 30;
		}
        bool running = false;
		if (Game.Input.isRunPressed() && SprintAllowed)
		{
            running = true;
			speed *= 2;
		}

		// Input is zeroed instead of returning early, so animation, depth and camera still update
		// while UI or a dialogue holds the player.
		if (Game.UI.m_Message.isVisible || Game.UI.m_Effects.isFading || !m_ControlsEnabled || Game.UI.m_TaskUI.visible || (Game.Instance.m_Cutscene.currentDialogue != null))
		{
			mh = 0;
			mv = 0;
		}
		
		// Normalized so diagonal movement is no faster than straight movement.
		Vector2 direction = new Vector2(mh, mv).normalized;

        
        // Tested with this frame's full step. A blocked step does not move at all and does not
        // slide along the obstacle.
        bool walkable = testWalkable(direction.x * speed * Time.deltaTime, direction.y * speed * Time.deltaTime);
        bool moving = false;
        if (walkable && ControlsEnabled)
		{
			Vector3 dp = direction * speed * Time.deltaTime;
            dp.z = 0;

            // WalkedSteps adds up the world distance moved, not a step count.
            WalkedSteps += dp.magnitude;

			Vector3 pos = transform.position + dp;

            // RB
            rigidBody.MovePosition(pos);
        }
		string animationName = "idle";
		if (((mh != 0) || (mv != 0)) && walkable)
		{
			// Walk is used only when not running and the skin has a walk animation; otherwise run
			// is used.
			if ( !running && HasAnim("walk"))
            {
                animationName = "walk";
            }
            else
            {
                animationName = "run";
            }

            m_IdleTimer = 0;
		}
		else if ((m_PreviousDy > 0) || CurrentAnimationName == "back")
		{
			// Once the player faces back, the pose is kept until they move again, because
			// CurrentAnimationName == "back" selects it again.
			animationName = "back";
            m_IdleTimer = 0;
		}
        else
        {
            m_IdleTimer += Time.deltaTime;
            // After 3 s idle, the normal skin randomly picks wait or bounce and keeps it. At 6 s
            // the timer resets, so idle plays again and a new pick follows 3 s later.
            if(m_IdleTimer > 3.0f)
            {
                if((CurrentAnimationName == "wait") || (CurrentAnimationName == "bounce"))
                {
                    // continue anim
                    animationName = CurrentAnimationName;
                }
                else if(currentSkin.name == "normal")
                {
                    animationName = UnityEngine.Random.value > 0.5f ? "wait" : "bounce";
                }
            }
            if (m_IdleTimer > 6.0f)
            {
                m_IdleTimer = 0;
            }
        }

        // walk sound
        if ( (animationName == "run") || (animationName == "walk") )
        {
            // Counts down only while walking or running. The first step plays a sound at once,
            // because the timer is set to 0 whenever movement stops.
            m_WalkSoundTimer = Mathf.MoveTowards(m_WalkSoundTimer, 0, Time.deltaTime);

            // subris special; only play slam sound on run
            if(CurrentDressName == "subris" && animationName=="run")
            {

            }
            else if (m_WalkSoundTimer <= 0)
            {
                m_WalkSoundTimer = walkSoundPeriod;

                string snd = walkEvent;
                // A room's own walk sound overrides walkEvent when one is set.
                if ((RoomList.currentRoom != null) && !string.IsNullOrEmpty(RoomList.currentRoom.walkSound))
                {
                    snd = RoomList.currentRoom.walkSound;
                }

                Game.Audio.PlaySound(snd);
            }

            moving = true;
        }
        else
        {
            m_WalkSoundTimer = 0;
        }

		m_PreviousDy = mv;

		// Animation changes are held back during a fade, and during dialogue unless the current
		// animation came from input movement.
		if ( (CurrentAnimationName != animationName) && !Loading.FadeToBlackInProgress )
		{
			if ( (Game.cutscene.currentDialogue == null) || ( (Game.cutscene.currentDialogue != null) && playerInputMovement) )
			{
				// only switch to back/wait/bounce at start of dialogue, then freeze animation
				// Fixes issue with cutscene runner reset to stop dancing
				if ( (CurrentAnimationName != "back") || (animationName != "idle") )
				{
					// A back pose never switches straight to idle, and nothing switches while
					// controls are disabled.
					if(ControlsEnabled)
					{
						Play(animationName, moving);
					}
                }
            }
		}


		// Facing follows horizontal input only, so vertical movement keeps the last direction.
		if ( mh != 0 )
		{
			if ( IsLookingRight() != (mh>0) )
			{
				SetLookDirection( (mh>0) );
			}
		}

		m_Depth.updateDepth();

		if (Game.Instance.m_Cutscene.currentDialogue == null)
		{
			if ( !Loading.FadeToBlackInProgress )
			{
				// The camera follows only outside dialogue and outside fades.
				Game.Instance.m_CameraController.Follow(transform, 10000);
			}
		}

        if (Game.Input.action.WasPressed && !Game.UI.m_Message.isVisible && !Game.UI.m_TaskUI.visible && (Game.Instance.m_Cutscene.currentDialogue == null) && !Game.UI.m_Effects.isFading)
        {
            interact();
        }

        if ( Game.Input.call.WasPressed && !Game.UI.m_Message.isVisible && !Game.UI.m_TaskUI.visible && (Game.Instance.m_Cutscene.currentDialogue == null))
        {
			Game.trigger("use_phone");
        }
        // The task button toggles the panel. Unlike the other buttons, it needs the task UI
        // enabled and still works while the panel is open.
        if (Game.Input.tasks.WasPressed && !Game.UI.m_Message.isVisible && Game.UI.m_TaskUI.isEnabled && (Game.Instance.m_Cutscene.currentDialogue == null))
        {
            if(!Game.UI.m_TaskUI.visible)
            {
                Game.UI.m_TaskUI.Show();
            }
            else
            {
                Game.UI.m_TaskUI.Hide();
            }
        }
	}

    public void LeftDoor(bool faceDown)
    {
        // Facing down stores -1 so the next frame does not pick the back pose; facing up stores 1
        // so it does.
        m_PreviousDy = (faceDown ? -1 : 1);

        Play(faceDown ? "idle" : "back");
    }

    public void SetLookDirection(bool right)
	{
		float sign = (right ? 1 : -1);
		// Facing is stored in the sign of the x scale, which IsLookingRight reads.
		transform.localScale = new Vector3(sign, transform.localScale.y, transform.localScale.z);
	}

	bool IsLookingRight()
	{
		return (transform.localScale.x > 0);
	}

    public void setControlsEnabled(bool enabled)
    {
        m_ControlsEnabled = enabled;
    }

    public bool ControlsEnabled=> m_ControlsEnabled;


    void interact()
	{
		// The player's own box is disabled during the circle queries and enabled again afterwards.
		m_Trigger.enabled = false;

		float radius = 5f;

		float dir = (IsLookingRight() ? 1 : -1);

		// First probes a circle centred 5 units ahead in the facing direction. Only if that finds
		// nothing does it search around the player.
		Interactible interactible = findNearestInteractible( (Vector2)transform.position + new Vector2(dir * radius, 0) , radius);
		if (interactible == null)
		{
			// dude wasn't facing it properly
			interactible = findNearestInteractible(transform.position, radius);
		}
		Debug.Log("interactible "+interactible);
        m_Trigger.enabled = true;

        if (interactible != null)
        {
            interactible.OnInteract();
        }
    }

	Interactible findNearestInteractible(Vector2 position, float radius)
	{
		// Returns the Interactible whose transform is nearest the probe centre, or null when none
		// overlaps; ties keep the first one found.
		var hits = Physics2D.OverlapCircleAll(position, radius);

		Interactible interactible;
		List<Interactible> interactibles = new List<Interactible>();
		for (int i=0; i<hits.Length;++i)
		{
			interactible = hits[i].GetComponent<Interactible>();
			if (interactible != null)
			{
				interactibles.Add(interactible);
			}
		}
		Interactible nearestInteractible = null;
        float nearestDist = float.PositiveInfinity;

		for (int i=0; i< interactibles.Count; ++i)
		{
			float dist = Vector2.Distance(position, interactibles[i].transform.position);
			if (dist < nearestDist)
			{
				nearestDist = dist;
				nearestInteractible = interactibles[i];
			}
		}

		return nearestInteractible;
	}

    public void UpdateDepth()
    {
        m_Depth.updateDepth();
    }

    bool testWalkable(float dx, float dy)
    {
        // Trigger colliders are ignored so that only solid colliders block, and the global setting
        // is restored before returning.
        bool oldQueriesHitTriggers = Physics2D.queriesHitTriggers;
        Physics2D.queriesHitTriggers = false;
        Vector2 point = transform.position;

        // The box has the trigger's size, is unrotated, and is centred on the next position.
        Collider2D hit = Physics2D.OverlapBox(point + new Vector2(dx, dy), m_Trigger.size, 0);

        Physics2D.queriesHitTriggers = oldQueriesHitTriggers;

        return (hit == null);
    }
}
