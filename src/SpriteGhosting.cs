/*
 * Leaves a trail of fading afterimages. Every rate seconds, Update spawns a copy of the current
 * sprite at the object's position. Each frame it then lowers every copy's alpha, destroying a copy
 * once its alpha reaches 0.
 */
using System.Collections.Generic;

using UnityEngine;



public class SpriteGhosting : MonoBehaviour
{

	SpriteRenderer spriteRenderer;

	public List<SpriteRenderer> ghosts;

	float timer;

	int spawnCount;

	public float rate = 1f;

	public float life = .5f;



	void Start()
	{
		spriteRenderer = GetComponent<SpriteRenderer>();

		ghosts = new List<SpriteRenderer>();

	}



	void Update()
	{
		timer += Time.deltaTime;

		if (timer>rate){
			SpawnGhost();
			// Resetting to 0 drops any time past rate.
			timer = 0;
		}

		Color color;

		List<SpriteRenderer> deadGhosts = new List<SpriteRenderer>();
		for (int i=0; i<ghosts.Count; i++){
			
			// Ghosts already removed by the timed Destroy compare equal to null and are skipped.
			if (ghosts[i]==null)
				continue;

			color = ghosts[i].color;

			// Alpha falls by 1/life per second from 0.5, so with life 0.5 a ghost reaches 0 and is
			// removed here after 0.25 s.
			color.a = Mathf.MoveTowards(color.a, 0f, Time.deltaTime / life);

			ghosts [i].color = color;

			if (color.a <= 0)
				deadGhosts.Add(ghosts[i]);

		}



		for (int i=0; i<deadGhosts.Count; i++){
			ghosts.Remove(deadGhosts[i]);
			Destroy(deadGhosts[i].gameObject);
		}

	}





	void SpawnGhost()
	{

		spawnCount++;

		GameObject ghost = new GameObject(name + "_" + spawnCount.ToString());

		SpriteRenderer renderer = ghost.AddComponent<SpriteRenderer>();

		renderer.sprite = spriteRenderer.sprite;

		renderer.flipX = spriteRenderer.flipX;

		// Parenting, zeroing local position and scale, then unparenting with world position kept
		// places the ghost exactly on the object, after which it no longer follows it.
		ghost.transform.SetParent(transform);

		ghost.transform.localPosition = Vector3.zero;

		ghost.transform.localScale = Vector3.one;

		ghost.transform.SetParent(null, true);



		Color color = renderer.color;

		color.a = .5f;

		renderer.color = color;



		Destroy(ghost, life);
		
		ghosts.Add (renderer);

	}

}
