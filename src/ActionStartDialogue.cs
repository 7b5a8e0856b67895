/*
 * Quest action that starts the assigned dialogue at the configured knot.
 */
using UnityEngine;

public class ActionStartDialogue : IQuestAction {

    public Dialogue m_Dialogue;
	public string m_Knot;


    public ActionStartDialogue() : base() {
			
    }

	override public void startAction() {
		m_Dialogue.StartDialogue(m_Knot);
	}

}
