/*
 * Shakes the main camera for duration seconds once, when the object starts.
 */
using UnityEngine;



public class ScreenShake : MonoBehaviour
{
	
	public float duration = 1;



	void Start()
	{

		Game.Instance.m_CameraController.shake( duration );

	}

}
