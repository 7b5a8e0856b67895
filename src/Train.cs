/*
 * Runs a train platform cycle. With AnimatedDoor, enabling starts an endless coroutine: the doors
 * close and the portals go off, the train arrives, the doors open with sound, and the portals stay
 * active for a window before the doors close and the train leaves. Without AnimatedDoor, OpenDoor
 * and CloseDoor switch the portals directly. With AnimatedDoor, those two calls do nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;

public class Train : MonoBehaviour
{
    public bool AnimatedDoor = true;

    public Animation[] m_DoorAnimations;
    public Animation m_TrainAnimation;

    public GameObject[] m_Portals;

    [EventRef]
    public string doorAudio;

    // Use this for initialization
    void OnEnable()
    {
        // Deactivating the GameObject stops the coroutine. Enabling it again starts a new cycle
        // with the doors closed.
        if (AnimatedDoor)
        {
            StartCoroutine(trainRide());
        }
    }

    private void setPortalsActive(bool active)
    {
        for (int i = 0; i < m_Portals.Length; ++i)
        {
            m_Portals[i].gameObject.SetActive(active);
        }
		Debug.Log("PORTALS " + active);
    }

    public void OpenDoor()
    {
        setDoorOpen(true);
    }

    public void CloseDoor()
    {
        setDoorOpen(false);
    }

    private void setDoorOpen(bool open)
    {
        if (!AnimatedDoor)
        {
            if (open)
            {
                Game.Audio.PlaySound(doorAudio);
            }

            setPortalsActive(open);
        }
    }

    private IEnumerator trainRide()
    {
        while (true)
        {
            for (int i = 0; i < m_DoorAnimations.Length; ++i)
            {
                m_DoorAnimations[i].Play("trainDoorClose");
            }
            setPortalsActive(false);
            Debug.Log("train wait come ");
            // Only this first wait uses real time and ignores timeScale; the later waits use
            // scaled time.
            yield return new WaitForSecondsRealtime(1f);
            Debug.Log("train coming");
            m_TrainAnimation.Play("trainTopCome");

            // Timeline: the train arrives at 1 s and the doors open at 6 s. The portals are on
            // from 6.3 to 11.3 s and the train leaves at 13.3 s. The loop restarts at 17.3 s.
            yield return new WaitForSeconds(5.0f);
            Game.Audio.PlaySound(doorAudio);
            for (int i = 0; i < m_DoorAnimations.Length; ++i)
            {
                m_DoorAnimations[i].Play("trainDoorOpen");
            }

            yield return new WaitForSeconds(0.3f);

            setPortalsActive(true);

            yield return new WaitForSeconds(4.0f);

            for (int i = 0; i < m_DoorAnimations.Length; ++i)
            {
                m_DoorAnimations[i].Play("trainDoorClose");
            }
            yield return new WaitForSeconds(1.0f);
            setPortalsActive(false);

            yield return new WaitForSeconds(2.0f);
            Debug.Log("train leaving");
            m_TrainAnimation.Play("trainTopLeave");

            yield return new WaitForSeconds(4.0f);

        }
    }
}
