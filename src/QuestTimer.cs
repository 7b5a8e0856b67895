/*
 * Fires its trigger once after the set time, holding off while a dialogue or message shows. In
 * debug mode, holding fast-forward makes the timer run five times faster.
 */
using UnityEngine;

public class QuestTimer : MonoBehaviour {

	public float m_Time = 1;
	public string m_OnTimer;

	bool m_Triggered;
	float m_Timer;


	// Update is called once per frame
	void Update () {

		if(!m_Triggered) {
            m_Timer += Time.deltaTime * (Game.debugMode && Game.Input.debug_ffwd.IsPressed ? 5 : 1);
			if(m_Timer > m_Time && Game.Instance.m_Cutscene.currentDialogue == null && !Game.UI.m_Message.isVisible) {
				m_Triggered = true;
				Game.trigger(m_OnTimer);
			}
		}

	}
}
