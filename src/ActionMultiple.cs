/*
 * Starts each configured quest action in array order within a single call.
 */
using UnityEngine;

public class ActionMultiple : IQuestAction {

	public IQuestAction[] m_Actions;


	public ActionMultiple() : base() {
		
	}

	override public void startAction() {
		for(int i=0; i<m_Actions.Length; i++) {
			m_Actions[i].startAction();
		}
	}
}
