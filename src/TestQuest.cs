/*
 * Each frame, evaluates a condition: every listed knot triggered, plus optionally the player
 * inside the collider or just entered it, with optional inversion. The result sets the active
 * state of every child and of the m_Visible objects. It runs m_Actions when true or m_NotActions
 * when false, on each check. Once m_Once is set and the condition has held, checking stops and
 * everything keeps its last state.
 */
using UnityEngine;

public class TestQuest : MonoBehaviour
{
    public bool m_TestCollider;
    public bool m_TestColliderEnterOnly;
    public bool m_Once;
    public bool m_Inverse;
    public IQuestAction[] m_Actions;
    public IQuestAction[] m_NotActions;
    public GameObject[] m_Visible;
    public string[] m_KnotsTriggered;
    private Collider2D m_Collider;
    private bool m_Triggered;

    // Use this for initialization
    void Start()
    {
        m_Collider = GetComponent<Collider2D>();
    }

    // Update is called once per frame
    void Update()
    {
        test();
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (m_TestCollider)
        {
            if (Game.Instance.m_Player.gameObject == collider.gameObject)
            {
                test(true);
            }
        }
    }

    private void test(bool justEnteredTrigger = false)
    {
        if (m_Once && m_Triggered)
        {
            return;
        }
        // In enter-only mode, only the call from OnTriggerEnter2D can pass. The Update calls fail,
        // so the result holds for a single check.
        bool valid = testValid(justEnteredTrigger);
        if (m_Inverse)
        {
            valid = !valid;
        }

        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(valid);
        }

        if (valid)
        {
            // m_Triggered is recorded even without m_Once, but it only stops checking when m_Once
            // is set.
            m_Triggered = true;
            if (m_Actions != null)
            {
                if (m_Once)
                {
                    Debug.Log(name + " TRIGGERED");
                }
                foreach (IQuestAction action in m_Actions)
                {
                    if (action != null)
                    {
                        action.startAction();
                    }
                }
            }
        }
        else if (m_NotActions != null)
        {
            foreach (IQuestAction action in m_NotActions)
            {
                if (action != null)
                {
                    action.startAction();
                }
            }
        }
        if (m_Visible != null)
        {
            foreach (GameObject visible in m_Visible)
            {
                if (visible != null && visible.activeSelf != valid)
                {
                    visible.SetActive(valid);
                }
            }
        }
    }

    private bool testValid(bool justEnteredTrigger = false)
    {
        // All knots must be triggered; an empty list passes.
        foreach (string trigger in m_KnotsTriggered)
        {
            if (!Game.Instance.m_Player.knotTriggered(null, trigger))
            {
                return false;
            }
        }

        if (m_TestCollider)
        {
            // Without a Collider2D the collider test is skipped, so the knots alone decide.
            if (m_Collider != null)
            {
                if ((m_TestColliderEnterOnly && !justEnteredTrigger)
                    || (!m_TestColliderEnterOnly && !m_Collider.OverlapPoint(Game.Instance.m_Player.transform.position)))
                {
                    return false;
                }
            }
        }

        return true;
    }

}
