/*
 * Gives an Animation on the same object a set of callbacks. Pause freezes every state by zeroing
 * its speed, and OnEvent forwards event names to the onEvent delegate when one is assigned. The
 * rest pass through to cutscene sound, the child sorting layer, camera shake or a child
 * AnimatedSprite.
 */
using UnityEngine;

public class AnimationEventListener : MonoBehaviour
{
	public delegate void OnAnimationEventDelegate(string eventName);
	public OnAnimationEventDelegate onEvent { get; set; }

	Animation m_Animation;

	void Awake()
	{
		m_Animation = GetComponent<Animation>();
	}

	public void Pause()
	{
		foreach(AnimationState state in m_Animation)
		{
			state.speed = 0;
		}
	}

	public void Sound(string soundName)
	{
		Cutscene.sound(soundName);
	}

	public void OnEvent(string eventName)
	{
		if(onEvent != null)
		{
			onEvent(eventName);
		}
	}

	public void SetSortingLayer(string sortingLayerName)
	{
		SpriteRenderer sr = GetComponentInChildren<SpriteRenderer>();

		if(sr)
		{
			sr.sortingLayerName = sortingLayerName;
		}
	}

	public void Shake()
	{
		Game.Instance.m_CameraController.shake(0);
	}

    public void PlayAnim(int childIndex)
    {
        transform.GetChild(childIndex).gameObject.SetActive(true);
        transform.GetChild(childIndex).GetComponent<AnimatedSprite>().Play();
    }
}
