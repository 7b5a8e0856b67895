/*
 * Base quest action. startAction does nothing unless a subclass overrides it.
 */
using UnityEngine;

public class IQuestAction : MonoBehaviour {

	public IQuestAction() : base () {

	}

	virtual public void startAction() {
		
	}
}
