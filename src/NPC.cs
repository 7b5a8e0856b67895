/*
 * A pedestrian that walks sideways at m_WalkSpeed and stands idle while its Dialogue is playing.
 * Walk-animation rate and footstep spacing scale with speed, and the sprite faces along the sign
 * of the speed. Spawn gives a random speed and walk frames. Flip reverses direction after a random
 * pause. While the wait timer runs the NPC is frozen.
 */
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;

public class NPC : MonoBehaviour
{
    public AnimatedSprite m_Animation;
    public float m_WalkSpeed = 50.0f;
    [EventRef]
    public string walkSound;
    public Sprite[] m_Frames;

    private float m_Direction = 1.0f;
    private float m_WaitTimer;
    private Dialogue m_Dialogue;
    private float m_WalkSoundTimer;
    private bool m_Talking;
    StudioEventEmitter soundEmitter;

    void Start()
    {
        m_Dialogue = GetComponent<Dialogue>();
        if (m_Animation)
        {
            m_Animation.GetComponent<SpriteRenderer>().color = Color.white;
            m_Animation.Play("walk", 1.0f);
        }
        // The emitter is added at runtime, so each NPC plays its own walkSound.
        soundEmitter = (StudioEventEmitter)gameObject.AddComponent(typeof(StudioEventEmitter));
        soundEmitter.Event = walkSound;
    }

    // Update is called once per frame
    void Update()
    {
        // While waiting, the NPC neither moves, reacts to dialogue nor plays footsteps.
        if (m_WaitTimer > 0.0f)
        {
            m_WaitTimer -= Time.deltaTime;
        }
        else
        {
            bool isTalking = (m_Dialogue != null) && (m_Dialogue.isPlaying);
            // m_Talking holds the last state applied, so an animation restarts only when talking
            // starts or stops.
            if (m_Animation && m_Talking != isTalking)
            {
                m_Talking = isTalking;
                if (m_Talking)
                {
                    m_Animation.Play("idle", 1.0f);
                }
                else
                {
                    m_Animation.Play("walk", 1.0f);
                }
            }

            if (!isTalking)
            {
                transform.Translate(m_WalkSpeed * Time.deltaTime, 0, 0);

                // Example: Flip turns a speed of 40 into, say, -35. On the next walking frame the
                // direction becomes -1 and the x scale becomes exactly -1.
                bool forwardIsPositive = m_Direction > 0.0f;
                bool walkIsPositive = m_WalkSpeed > 0.0f;
                if (forwardIsPositive != walkIsPositive)
                {
                    m_Direction = m_WalkSpeed > 0 ? 1 : -1;
                    transform.localScale = new Vector3(m_Direction, transform.localScale.y, transform.localScale.z);
                }

                if (m_Animation)
                {
                    // The walk runs at 8 fps at speed 70; at speed 35 it runs at 4 fps.
                    m_Animation.currentAnimation.m_FPS = 8.0f * (Mathf.Abs(m_WalkSpeed) / 70.0f);
                }

                m_WalkSoundTimer -= Time.deltaTime;
                if (m_WalkSoundTimer <= 0.0f)
                {
                    // Footsteps come every 0.3 s at speed 70, and every 0.6 s at speed 35.
                    m_WalkSoundTimer = (70.0f / Mathf.Abs(m_WalkSpeed)) * 0.3f;
                    soundEmitter.Play();
                }
            }
        }
    }

    public void Flip()
    {
        // The sign flips and the magnitude is drawn again from 30 to 50. A speed of exactly 0
        // becomes positive.
        m_WalkSpeed = ((m_WalkSpeed > 0) ? -1 : 1) * UnityEngine.Random.Range(30.0f, 50.0f);
        m_WaitTimer = UnityEngine.Random.Range(2.0f, 4.0f);

        if (GetComponentInChildren<Animator>() != null)
        {
            Debug.Log("FLIP " + name);
        }
    }

    public void Spawn(float direction, bool wait)
    {
        // direction is +1 or -1, and the speed magnitude falls between 25 and 100.
        m_WalkSpeed = direction * UnityEngine.Random.Range(25.0f, 100.0f);
        m_WaitTimer = 0.0f;
        if (wait)
        {
            m_WaitTimer = UnityEngine.Random.Range(2.0f, 4.0f);
        }

        if (m_Animation)
        {
            List<AnimatedSprite.AnimatedSpriteAnimation> animations = new List<AnimatedSprite.AnimatedSpriteAnimation>(m_Animation.m_Animations);
            AnimatedSprite.AnimatedSpriteAnimation walkAnim = animations.Find(x => x.m_Name == "walk");
            // Two sprites simply alternate. Otherwise frames 0,1,0,2 make a four-step cycle, which
            // needs at least three sprites.
            if (m_Frames.Length == 2)
            {
                walkAnim.m_Frames = new Sprite[] { m_Frames[0], m_Frames[1] };
            }
            else
            {
                walkAnim.m_Frames = new Sprite[] { m_Frames[0], m_Frames[1], m_Frames[0], m_Frames[2] };
            }
            m_Animation.m_Animations[1] = walkAnim;
        }
    }

}
