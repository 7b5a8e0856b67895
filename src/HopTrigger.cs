/*
 * Makes the player hop in an arc from where it touched the trigger to the trigger's position,
 * locking controls until it lands.
 */
using UnityEngine;

public class HopTrigger : MonoBehaviour {

	private Vector2 hopStartPosition;
	private bool hopping;
	private float hopRatio;

	void OnTriggerEnter2D( Collider2D collider ) {
		if (!hopping && Game.player.gameObject == collider.gameObject && Game.player.ControlsEnabled) {
			hopping = true;
			hopStartPosition = Game.player.transform.position;
			hopRatio = 0;
			Game.player.setControlsEnabled( false );
			Game.player.Play( "hop", false );
			Game.Audio.PlaySound("effects/jump");
		}
	}

	void Update() {
		if (hopping) {
			// The ratio advances by 1 per second of scaled time, so every hop takes about one
			// second whatever its length.
			hopRatio = Mathf.MoveTowards( hopRatio, 1f, Time.deltaTime * 1f );
			Vector2 interpolated = Vector2.Lerp( hopStartPosition, transform.position, hopRatio );
			// The arc height is half the straight-line distance, and sin(ratio·π) peaks at ratio
			// 0.5. For example, a 4-unit hop rises 2 units at its midpoint.
			float distY = Vector2.Distance( hopStartPosition, transform.position ) * 0.5f;
			interpolated.y += Mathf.Sin( hopRatio * Mathf.PI ) * distY;
			Game.player.transform.position = interpolated;
			if (hopRatio >= 1) {
				hopping = false;
				Game.player.Play( "idle", false );
				Game.player.setControlsEnabled( true );
			}
		}
	}

}
