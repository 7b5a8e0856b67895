/*
 * Shifts the object opposite to the camera's x offset from its start, at a 0.2 ratio: a camera 10
 * units right moves it 2 units left.
 */
using UnityEngine;



public class ParallaxScroll : MonoBehaviour
{

	
	Vector3 m_Origin;

	float m_ParallaxRatio = 0.2f;

	void Awake()
	{
		m_Origin = transform.position;
	}

	void Update(){

		float delta = Game.Instance.m_MainCamera.transform.position.x - m_Origin.x;

		transform.position = new Vector3(m_Origin.x - delta*m_ParallaxRatio, m_Origin.y, m_Origin.z);

	}

}
