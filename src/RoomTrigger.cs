/*
 * Sends the player to a local portal or to a remote scene entry on entry, optionally with a door
 * sound.
 */
using UnityEngine;

public class RoomTrigger : MonoBehaviour {

	public string m_TargetScene;
	public string m_TargetPortalName;
	public Transform m_TargetPortal;
    public bool m_DoorSound;

	[FMODUnity.EventRef]
	public string CustomDoorSound;

	public bool ForceSave;

	/// <summary>
	/// Starts at -10 and counts up once per frame. With SafetyDelay on, entries are ignored for ten
	/// frames after load and after each trigger.
	/// </summary>
	private int m_Active = -10;

	public bool SafetyDelay = true;

	void OnTriggerEnter2D(Collider2D collider) {
		if (collider.name == "Player") {
			if (m_Active >= 0 || !SafetyDelay) {
				// Entries during a screen fade are ignored, so a running transition is not
				// retriggered.
				if (!Game.UI.m_Effects.isFading) {
					Trigger();
				}
			}
		}
	}

	public void Trigger() {
		Debug.Log("ENTERED PLAYER PORTAL " + this.name + " timer " + m_Active);
		// Resets the delay, so a direct call from Elevator also starts the ten-frame guard.
		m_Active = -10;
        if (m_DoorSound)
        {
            if (!string.IsNullOrEmpty(CustomDoorSound))
            {
                Game.Audio.PlaySound(CustomDoorSound);
            }
            else
            {
                Game.UI.m_Effects.PlayDoorAudio();
            }

        }
		if (m_TargetPortal != null) {
			// Only the local load honours ForceSave. The remote load always gets true and false.
			Loading.LoadLocal(m_TargetPortal, null, ForceSave);
		} else {
			Loading.LoadRemote(m_TargetScene, m_TargetPortalName, true, false);
		}
	}

	void Update() {
		if (m_Active < 0) {
			m_Active++;
		}
	}
}
