/*
 * Moves an object through a chain of target transforms at a set speed, updating depth and facing
 * as it goes. At the end it can face a final target and play a final animation. walk builds the
 * route from cutscene strings: comma-separated entity names, with an optional "look:" entry for
 * the final facing. The anims string takes the form "duration:start,final". Speed is then set so
 * the whole path takes that duration. An "A_" prefix registers the move as the cutscene's
 * pendingFinishMove; while it is pending, button A presses briefly slow the walk and pop a
 * particle.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

public class MoveObject : MonoBehaviour
{
    public Transform[] m_Targets;
    public float m_Speed = 40.0f;
    public string m_FinalAnimation;

    private int m_TargetIndex;
    UpdateDepth m_UpdateDepth;
    private float m_SpeedMod = 1.0f;
    private bool m_DestroyOnFinished;
    private bool m_HandleFacing;
    private Transform finalLookAt;
    private Player player;

    private void Awake()
    {
        m_UpdateDepth = GetComponentInChildren<UpdateDepth>();
        player = GetComponentInChildren<Player>();
    }

    public void walk(string targets, string anims)
    {
        // Only moves built through walk remove themselves at the end and turn toward each
        // waypoint. When m_Targets is set directly, both flags stay false.
        m_DestroyOnFinished = true;
        m_HandleFacing = true;
        string[] target_names = targets.Split(',');
        List<Transform> transforms = new List<Transform>();
        for (int i = 0; i < target_names.Length; ++i)
        {
            // "look:" entries are not waypoints. Substring(5) drops the prefix, and if there are
            // several, the last one wins.
            if (target_names[i].StartsWith("look:"))
            {
                finalLookAt = Cutscene.getEntity(target_names[i].Substring(5)).transform;
            }
            else
            {
                transforms.Add(Cutscene.getEntity(target_names[i]).transform);
            }
        }
        m_Targets = transforms.ToArray();

        // Example: "2.5:walk,idle" gives duration 2.5, start "walk" and final "idle". "walk" alone
        // keeps duration 1.
        float duration = 1;
        string[] anim_names;
        if (anims.Contains(":"))
        {
            string[] toks = anims.Split(':');
            duration = float.Parse(toks[0], CultureInfo.InvariantCulture);
            anim_names = toks[1].Split(',');
        }
        else
        {
            anim_names = anims.Split(',');
        }
        if (anim_names.Length > 0 && anim_names[0].StartsWith("A_"))
        {
            Game.Instance.m_Cutscene.pendingFinishMove = this;
            anim_names[0] = anim_names[0].Substring(2);
        }
        // Path length runs from the current position through each target. From (0,0) to (30,40)
        // and then (30,100) is 50 + 60 = 110; with duration 2, m_Speed is 55 units per second.
        float totalDist = 0;
        Vector2 prev = transform.position;
        for (int i = 0; i < m_Targets.Length; ++i)
        {
            totalDist += Vector2.Distance(prev, m_Targets[i].position);
            prev = m_Targets[i].position;
        }
        m_Speed = totalDist / duration;

        if (anim_names.Length > 0)
        {
            PlayAnim(anim_names[0]);
        }
        if (anim_names.Length > 1)
        {
            m_FinalAnimation = anim_names[1];
        }
    }

    private void KillParticle(string particleContainerName)
    {
        ParticleSystem ps = GameObject.Find(particleContainerName).GetComponent<ParticleSystem>();
        // GetParticles fills at most the buffer length, so only the first 50 live particles can be
        // chosen.
        ParticleSystem.Particle[] particles = new ParticleSystem.Particle[50];
        Game.Audio.PlaySound("oldApt/doit_pop");
        int numParticlesAlive = ps.GetParticles(particles);
        if (numParticlesAlive > 0)
        {
            // The integer Range excludes its upper bound, so any live particle can be picked.
            int index = Random.Range(0, numParticlesAlive);
            // The chosen particle dies 0.1 s later. SetParticles writes the changed buffer back.
            particles[index].remainingLifetime = 0.1f;
            ps.SetParticles(particles, numParticlesAlive);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Game.Instance.m_Cutscene.pendingFinishMove == this)
        {
            if (Game.Input.buttonA.WasPressed)
            {
                // Each press moves the modifier up to 0.2 toward 0.3 (1.0, 0.8, 0.6, 0.4, 0.3).
                // The next line then recovers it toward 1 at 0.5 per second.
                m_SpeedMod = Mathf.MoveTowards(m_SpeedMod, 0.3f, 0.2f);
                KillParticle("particlesKillable");
            }
            m_SpeedMod = Mathf.MoveTowards(m_SpeedMod, 1.0f, Time.deltaTime * 0.5f);
            // Once every target is reached, the cutscene's pending move is released.
            if (m_TargetIndex >= m_Targets.Length)
            {
                Game.Instance.m_Cutscene.pendingFinishMove = null;
            }
        }

        if (m_TargetIndex < m_Targets.Length)
        {
            Vector3 targetPos = m_Targets[m_TargetIndex].transform.position;
            transform.position = Vector3.MoveTowards(transform.position, targetPos, Time.deltaTime * m_Speed * m_SpeedMod);

            if (m_UpdateDepth != null)
            {
                m_UpdateDepth.updateDepth();
            }

            // A target counts as reached within 1 unit, and the position is not snapped onto it.
            if (Vector2.Distance(transform.position, targetPos) < 1.0f)
            {
                m_TargetIndex++;

                if (m_TargetIndex >= m_Targets.Length)
                {
                    if (finalLookAt != null) { LookAt(finalLookAt); }
                    if (!string.IsNullOrEmpty(m_FinalAnimation))
                    {
                        PlayAnim(m_FinalAnimation);
                    }

                    if (m_DestroyOnFinished)
                    {
                        // Disabling stops Update on the same frame. Destroy removes the component
                        // only at the end of the frame.
                        enabled = false;
                        Destroy(this);
                    }
                }
            }
            else if (m_HandleFacing)
            {
                // Facing is updated only while travelling, toward the current waypoint.
                LookAt(m_Targets[m_TargetIndex].transform);
            }
        }
    }

    void LookAt(Transform target)
    {
        // Facing is stored in the sign of localScale.x. The flip keeps its size.
        bool currentFacingRight = transform.localScale.x > 0;
        bool shouldFaceRight = target.position.x > transform.position.x;
        if (currentFacingRight != shouldFaceRight)
        {
            Vector3 scale = transform.localScale;
            scale.x = Mathf.Abs(scale.x) * (shouldFaceRight ? 1 : -1);
            transform.localScale = scale;
        }
    }

    private void PlayAnim(string animName)
    {
        // A Player child takes priority. Otherwise an Animator is used before an AnimatedSprite,
        // and with neither nothing plays.
        if (player)
        {
            player.Play(animName, false);
        }
        else
        {
            AnimatedSprite animation = GetComponentInChildren<AnimatedSprite>();
            Animator animator = GetComponentInChildren<Animator>();
            if (animator != null)
            {
                animator.Play(animName);
            }
            else if (animation != null)
            {
                animation.Play(animName, 1.0f);
            }
        }
    }

}
