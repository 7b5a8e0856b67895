/*
 * Interacting fires a trigger, plays the open animation and locks player controls. Update then
 * waits until the animation stops and no dialogue is running. It then restores controls, fires the
 * room trigger and closes the linked elevator.
 */
using UnityEngine;

public class Elevator : MonoBehaviour {

	public Animation m_Animation;
	public string m_AnimationOpen;	
	public string m_AnimationClose;	
	public Interactible m_Interactible;
	public RoomTrigger m_Trigger;
	public string m_OnTriggered;

	public Elevator m_CloseOnTrigger;

	private bool m_PendingTrigger;

	// Use this for initialization
	void Start () {
		m_Interactible.onInteractCallback = OnInteracted;
	}

	public void Close() {
		m_Animation.Play (m_AnimationClose);
		// Also clears any pending trigger, so an elevator closed mid-sequence won't transport the
		// player.
		m_PendingTrigger = false;
	}

	private void OnInteracted() {

		// Interaction is ignored while any animation plays, so repeated presses during opening or
		// closing do nothing.
		if(m_Animation.isPlaying) {
			return;
		}

		Game.trigger (m_OnTriggered);
		
		m_Animation.Play (m_AnimationOpen);

		m_PendingTrigger = true;

		Game.Instance.m_Player.setControlsEnabled(false);
	}

	// Update is called once per frame
	void Update () {

		if(m_PendingTrigger && !m_Animation.isPlaying && Game.Instance.m_Cutscene.currentDialogue == null) {

			m_PendingTrigger = false;

			Game.Instance.m_Player.setControlsEnabled(true);

			m_Trigger.Trigger();

			if(m_CloseOnTrigger != null) {
				m_CloseOnTrigger.Close();
			}
		}

	}
}
