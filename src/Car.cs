/*
 * Drives a car leftward along one of two lanes, with an optional delay before it sets off. Respawn
 * sets the lane speed, flips the sprite, picks a random skin and engine pitch, and stores the
 * delay. Update counts the delay down before it moves the car. Start calls Respawn(0) so each car
 * drives at once.
 */
using UnityEngine;
using FMODUnity;

public class Car : MonoBehaviour
{
    public SpriteRenderer m_Sprite;
    public bool m_TopLane;

    public float m_DriveSpeed = 80.0f;

    private float m_WaitTimer;
    private StudioEventEmitter soundEventEmitter;

    // Use this for initialization
    void Awake()
    {
        soundEventEmitter = GetComponentInChildren<StudioEventEmitter>();
    }

    // Use this for initialization
    void Start()
    {
        Respawn(0.0f);
    }

    // Update is called once per frame
    void Update()
    {
        if (m_WaitTimer > 0.0f)
        {
            m_WaitTimer -= Time.deltaTime;
        }
        else
        {
            transform.Translate(m_DriveSpeed * Time.deltaTime, 0, 0);
        }
    }

    public void Respawn(float waitTime)
    {
        // The bottom lane is faster. The negative sign makes the Translate in Update move the car
        // toward negative x.
        m_DriveSpeed = -(m_TopLane ? 150.0f : 180.0f);

        transform.localScale = new Vector3(-1, transform.localScale.y, transform.localScale.z);
        GetComponent<UpdateDepth>().updateDepth();

        m_Sprite.sprite = Game.Instance.m_CarSkins.randomItem();

        // Awake has already filled soundEventEmitter before Start's Respawn call runs.
        soundEventEmitter.EventInstance.setPitch(Random.Range(1.3f, 1.7f));
        m_WaitTimer = waitTime;
    }

}
