/*
 * Plays the Animator state named stateName each time the object is enabled.
 */
using UnityEngine;



[RequireComponent(typeof(Animator))]

public class PlayOnEnabled : MonoBehaviour
{
	
	public string stateName;



	void OnEnable()
	{

		GetComponent<Animator>().Play(stateName);

	}



}
