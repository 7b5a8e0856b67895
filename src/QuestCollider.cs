/*
 * Fires Game.trigger when the player is in the collider, once when m_Once is set. With
 * m_EnterOnly, only the enter event counts; otherwise the player's position is tested every frame.
 */
using UnityEngine;

public class QuestCollider : MonoBehaviour
{
    public string m_Trigger;
    public bool m_Once = true;
    public bool m_EnterOnly;
    private Collider2D m_Collider;
    private bool m_Triggered;

    // Use this for initialization
    void Start()
    {
        m_Collider = GetComponent<Collider2D>();
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (m_EnterOnly)
        {
            if (Game.Instance.m_Player.gameObject == collider.gameObject)
            {
                test(true);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        test();
    }

    private void test(bool justEnteredTrigger = false)
    {
        if (m_Once && m_Triggered)
        {
            return;
        }

        if ((m_EnterOnly && justEnteredTrigger) || 
            (!m_EnterOnly && m_Collider.OverlapPoint(Game.player.transform.position)))
        {
            // While a UI message is showing, nothing is recorded. The overlap test repeats next
            // frame, but an enter event is not repeated.
            if (m_Collider != null && !Game.UI.m_Message.showingMessage)
            {
                m_Triggered = true;
                Game.trigger(m_Trigger);
            }
        }
    }

}
