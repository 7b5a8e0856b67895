/*
 * Each time the object is enabled, replays layer 0 of its Animator from a random normalized time
 * so copies don't animate in step. With RandomizeSpeed it also picks a random speed from 0.5 to
 * 1.5.
 */
using UnityEngine;

public class RandomAnimationOffset : MonoBehaviour
{
    public bool RandomizeSpeed;
    private Animator m_Animator;

    // Use this for initialization
    void Start()
    {

    }

    void OnEnable()
    {
        Randomize();
    }

    void Randomize()
    {
        m_Animator = GetComponent<Animator>();

        if (m_Animator != null)
        {
            m_Animator.StopPlayback();
            float randomTime = UnityEngine.Random.value;
            if(RandomizeSpeed)
            {
                m_Animator.speed = UnityEngine.Random.Range(0.5f, 1.5f);
            }
            m_Animator.Play(0, 0, randomTime);
        }
    }
}
