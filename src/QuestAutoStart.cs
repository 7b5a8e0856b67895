/*
 * Starts the configured quest, once, on the first frame when no story-point load is pending. It
 * checks again every frame until then.
 */
using UnityEngine;

public class QuestAutoStart : MonoBehaviour
{
    public string m_QuestName;
    public string m_KnotName;
    public bool m_TriggerDialogue = true;

    private bool m_Triggered;

    // Update is called once per frame
    void Update()
    {
        if (!(m_Triggered || Loading.PendingStoryPointLoad != null))
        {
            m_Triggered = true;
            Debug.Log(name + " trigger " + m_QuestName + " " + m_KnotName);
            Game.cutscene.startQuest(m_QuestName, m_KnotName, m_TriggerDialogue);
        }
    }
}
