/*
 * Plays frame-by-frame sprite animations on a SpriteRenderer or UI Image on the same object, and
 * Play picks the clip by name. Update feeds scaled frame time to updateFrame, which steps through
 * frames using setFrame. A current frame of -1 means stopped, which is what isPlaying reports.
 * While the cutscene's pendingFinishAnim is this sprite, button A slows playback, and the
 * reference is cleared once the animation stops.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class AnimatedSprite : MonoBehaviour
{
	[System.Serializable]
	public class AnimatedSpriteAnimation
	{
		public string m_Name;
		public Sprite[] m_Frames;
		/// <summary>
		/// Only its length is read, as the frame count when m_Frames is empty; setFrame then shows
		/// no sprite and disables the renderers.
		/// </summary>
		public int[] m_FrameIndices;
		public bool m_Loop;
		public int m_LoopFrom;
		public float m_FPS = 30.0f;
    }
	
	public bool m_Autoplay = false;
	/// <summary>
	/// Play overwrites this with the clip's rate times the speed argument; for example, 30 at speed
	/// 2 gives 60.
	/// </summary>
	public float m_FPS = 30.0f;
	public AnimatedSpriteAnimation[] m_Animations;

	
	private SpriteRenderer m_SpriteRenderer;
	private Image m_Image;
	private float m_Timer;
	private int m_CurrentFrame = -1;
	private string m_CurrentAnimationName;
	private AnimatedSpriteAnimation m_CurrentAnimation;
	private List<string> m_AnimList;
    private float m_SpeedMod = 1;
    public bool pendingPlay {get;set;}

    void Awake()
	{
		m_SpriteRenderer = gameObject.GetComponent<SpriteRenderer>();
		m_Image = gameObject.GetComponent<Image>();
		m_CurrentAnimation = m_Animations[0];
		m_AnimList = new List<string>();

		if(m_Animations != null)
		{
			for(int i = 0; i < m_Animations.Length; i++)
			{
				m_AnimList.Add(m_Animations[i].m_Name);
			}
		}

		setFrame(0);
		Stop();
	}

	public bool HasAnim(string animName) {
		return m_AnimList.Contains(animName);
	}

	void Start()
	{
		if(m_Autoplay)
		{
			Play();
		}

        // hack for pending anim between scene changes
        pendingPlay = false;
	}

	public void Play(string name=null, float speed=1f)
	{
		// If no clip matches the name, the stored name still changes but the previous clip stays
		// selected, so Play() with no name replays the current clip unless some clip is named
		// null.
		if(name != m_CurrentAnimationName)
		{
			m_CurrentAnimationName = name;
			
			for(int i = 0; i < m_Animations.Length; i++)
			{
				if(m_Animations[i].m_Name == name)
				{
					m_CurrentAnimation = m_Animations[i];
					break;
				}
			}
		}
		
		m_FPS = currentAnimation.m_FPS * speed;
		m_Timer = 0.0f;
		setFrame(0);
	}

	public bool isPlaying
	{
		get { return m_CurrentFrame >= 0; }
	}

	public int currentFrameIndex
	{
		get { return m_CurrentFrame; }
	}

	public void Stop()
	{
		m_CurrentFrame = -1;
		m_Timer = 0.0f;
	}

	public AnimatedSpriteAnimation currentAnimation
	{
		get { return m_CurrentAnimation; }
	}

	void Update()
	{
        if(Game.Instance.m_Cutscene.pendingFinishAnim == this)
        {
            if (Game.Input.buttonA.WasPressed)
            {
                // Each press moves the multiplier 0.2 toward 0.3: 1, 0.8, 0.6, 0.4, then 0.3.
                m_SpeedMod = Mathf.MoveTowards(
                    m_SpeedMod, 0.3f, 0.2f
                    );
                
            }               
           

            // The multiplier recovers at 0.5 per second, so one press wears off in about 0.4
            // seconds.
            m_SpeedMod = Mathf.MoveTowards(
                m_SpeedMod, 1, Time.deltaTime * 0.5f);

            if(!isPlaying)
            Game.Instance.m_Cutscene.pendingFinishAnim = null;
        }
		if(m_CurrentFrame >= 0)
		{
            updateFrame(Time.deltaTime * m_SpeedMod);
		}
        if(pendingPlay)
        {
            pendingPlay = false;
            Play();
        }
	}
	
	void updateFrame(float delta)
	{
		m_Timer += delta;
		float timeBetweenFrames = 1.0f / m_FPS;
		
		// At 30 fps, a 0.1 second delta advances about three frames in one call.
		while(m_Timer > timeBetweenFrames)
		{
			m_Timer -= timeBetweenFrames;
			
			int newFrame = m_CurrentFrame + 1;
			
			if(newFrame < animationLength)
			{
				setFrame(newFrame);
				continue;
			}
			else if(currentAnimation.m_Loop)
			{
				setFrame(currentAnimation.m_LoopFrom);
			}
			else
			{
				// setFrame clamps to the last frame, which stays shown, and Stop zeroes the timer,
				// which ends the loop.
				setFrame(newFrame);
				Stop();
			}
		}
	}
	
	int animationLength
	{
		get
		{
			if(currentAnimation.m_Frames != null && currentAnimation.m_Frames.Length > 0)
			{
				return currentAnimation.m_Frames.Length;
			}
			
			return currentAnimation.m_FrameIndices.Length;
		}
	}
	
	void setFrame(int frame)
	{
		m_CurrentFrame = Mathf.Clamp(frame, 0, animationLength - 1);
		
		Sprite sprite = null;
		bool hasValidSprite = false;
		
		if(currentAnimation.m_Frames != null && currentAnimation.m_Frames.Length > 0)
		{
			sprite = currentAnimation.m_Frames[m_CurrentFrame];
			hasValidSprite = (currentAnimation.m_Frames[m_CurrentFrame] != null);
		}
		
		if(m_SpriteRenderer != null)
		{
			m_SpriteRenderer.sprite = sprite;
			m_SpriteRenderer.enabled = hasValidSprite;
		}
		
		if(m_Image != null)
		{
			m_Image.sprite = sprite;
			m_Image.enabled = hasValidSprite;
		}
	}
}
