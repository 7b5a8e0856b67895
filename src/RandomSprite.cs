/*
 * At start, assigns a random sprite to the nearest SpriteRenderer on this object or its parents
 * and plays a random Animator state, skipping either list if it is empty.
 */
using UnityEngine;



public class RandomSprite : MonoBehaviour
{

	public Sprite[] Sprites;

	public string[] AnimatorStates;



	void Start()
	{

		if (Sprites!=null && Sprites.Length>0)

			GetComponentInParent<SpriteRenderer>().sprite = Utils.randomItem(Sprites);



		if (AnimatorStates!=null && AnimatorStates.Length>0)

			GetComponentInParent<Animator>().Play(Utils.randomItem(AnimatorStates));

	}

}
