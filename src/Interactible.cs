/*
 * Handles an interaction, either when called from outside or when an object named "Player" enters
 * the trigger while m_TriggerOnEnter is set. A non-empty trigger string fires and ends handling
 * there. Otherwise the callback runs, then each quest action in order.
 */
using UnityEngine;

public class Interactible : MonoBehaviour {

	public IQuestAction[] m_QuestActions;

	public string m_Trigger;

	public delegate void OnInteractDelegate ();

	public OnInteractDelegate onInteractCallback { get; set; }

    public bool m_TriggerOnEnter;

	public Interactible() : base () {
		
	}

    void OnTriggerEnter2D(Collider2D collider)
    {
        if(m_TriggerOnEnter && collider.name == "Player")
        {
            OnInteract();
        }
    }

	public void OnInteract() {

        if (!string.IsNullOrEmpty(m_Trigger))
        {
            Game.trigger(m_Trigger);
            return;
        }

		if(onInteractCallback != null) {
			onInteractCallback();
		}

		if(m_QuestActions != null) {
			for(int i=0; i<m_QuestActions.Length; i++) {
				m_QuestActions[i].startAction();
			}
		}
	}
}
