/*
 * Fades the screen to black, and once that fade ends, starts fading back in and runs each listed
 * quest action in array order.
 */
using UnityEngine;

public class ActionBetweenFades : IQuestAction {

	public IQuestAction[] m_QuestActions;

	public ActionBetweenFades() : base() {

	}

	override public void startAction() {
		Game.UI.m_Effects.FadeToBlack(OnFadeFinished, 3, false);
	}

	private void OnFadeFinished() {
		Game.UI.m_Effects.FadeFromBlack(null, 3);

		if(m_QuestActions != null) {
			for(int i=0; i<m_QuestActions.Length; i++) {
				m_QuestActions[i].startAction();
			}
		}
	}
}
