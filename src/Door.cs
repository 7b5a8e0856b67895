/*
 * Opens and closes the door animation as the player's collider enters and leaves this trigger.
 * When DoorSound is on, a sound plays only on opening.
 */
using UnityEngine;

public class Door : MonoBehaviour {

    private Animator m_Animator;
    public bool DoorSound = true;

    [FMODUnity.EventRef]
    public string CustomDoorSound;


	// Use this for initialization
	void Awake () {
        m_Animator = GetComponent<Animator>();
	}

    void OnTriggerEnter2D(Collider2D collider) {
        if (Game.player.gameObject == collider.gameObject)
		    SetOpen( true );
	}

	void OnTriggerExit2D( Collider2D collider ) {
        if (Game.player.gameObject == collider.gameObject)
		    SetOpen( false );
	}

	private void SetOpen( bool open ) {
        if (DoorSound && open)
        {
            // A set FMOD event replaces the default door sound.
            if (!string.IsNullOrEmpty(CustomDoorSound))
            {
                Game.Audio.PlaySound(CustomDoorSound);
            }
            else
            {
                Game.UI.m_Effects.PlayDoorAudio();
            }
        }
		// The Animator needs states named "open" and "close".
		m_Animator.Play( open ? "open" : "close" );
	}

}
