/*
 * Fires a trigger and/or an animator state when the player crosses this object's height within
 * Width units horizontally. Start records which side the player is on, and Update compares against
 * it each frame.
 */
using UnityEngine;

public class QuestEdgeTrigger : MonoBehaviour
{
    public float Width = 5.0f;
    public string Trigger;
    public Animator TriggerAnimator;
    public string TriggerAnimatorState;
    private bool playerAbove;

    private float startTimer = 1.0f;

    // Use this for initialization
    void Start()
    {
        playerAbove = Game.player.transform.position.y > transform.position.y;
    }

    // Update is called once per frame
    void Update()
    {
        bool wasAbove = playerAbove;
        
        // The first second is ignored, but the side is still tracked. A crossing made during that
        // time does not fire later.
        startTimer = Mathf.MoveTowards(startTimer, 0.0f, Time.deltaTime);

        playerAbove = (Game.player.transform.position.y > transform.position.y);
        if (startTimer == 0.0f)
        {
            if (Mathf.Abs(Game.player.transform.position.x - transform.position.x) < Width)
            {
                if (wasAbove != playerAbove)
                {
                    if (!string.IsNullOrEmpty(Trigger))
                    {
                        Game.trigger(Trigger);
                    }

                    if (TriggerAnimator)
                    {
                        TriggerAnimator.Play(TriggerAnimatorState, 0);
                    }
                }
            }
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        // The box shows Width on each side. Its height of 4 is for display only.
        Gizmos.DrawWireCube(transform.position, new Vector3(Width * 2.0f, 4.0f, 0.0f));
    }
}
