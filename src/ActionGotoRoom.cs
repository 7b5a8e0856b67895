/*
 * Moves the player elsewhere. A set local portal loads within the scene and passes on the
 * follow-up action; otherwise the named scene and entry load remotely.
 */
using UnityEngine;

public class ActionGotoRoom : IQuestAction {

    public string m_Scene;
    public string m_Entry;
    public Transform m_LocalPortal;
	public IQuestAction m_ActionAfterLoad;


    public ActionGotoRoom() : base() {
			
    }

	override public void startAction() {
		if (m_LocalPortal != null) {
			Loading.LoadLocal(m_LocalPortal, m_ActionAfterLoad, false);
		} else {
			Loading.LoadRemote(m_Scene, m_Entry, false, false);
		}
	}
    

}
