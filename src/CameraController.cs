/*
 * Moves the scene camera after a followed transform, clamps it to the current room's camera-limit
 * box and adds shake, wobble and zoom. Follow sets the target. Each LateUpdate clamps the target,
 * steps toward it, decays the shake and eases the wobble. It then passes the result to MoveTo,
 * which writes the camera transform and the UI shake offset. The clamp and the orthographic size
 * both use a visible height of 144 divided by zoom, so the limits match what is on screen.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class CameraController : MonoBehaviour
{
    public RectTransform m_ShakeUIRectTransform;
    public Animation UltraAttackAnimation;
    public Grayscale GrayScale;

    private Vector2 m_Position;
    private Vector2 m_TargetPosition;
    private Vector2 m_CameraPosition;
    private Vector2 m_ShakeOffset = Vector2.zero;
    private Vector2 m_WobbleOffset = Vector2.zero;
    private Transform m_Followed;
    /// <summary>
    /// LateUpdate scales this by 80 to get units per second, so the 10000 that RoomList passes
    /// gives 800000, effectively an instant jump.
    /// </summary>
    private float m_FollowSpeed;

    private float m_shakeTimer = 0f;
    private float m_shakeTimerMax = 0.8f;

    private float m_WobbleTimer;

    private float m_Zoom = 1f;

    public bool wobble { get; set; }

    public void Follow(Transform target, float speed)
    {
        m_FollowSpeed = speed;
        m_Followed = target;
    }

    public void MoveTo(Transform target)
    {
        MoveTo(target.position);
    }

    public bool isPanInProgress()
    {
        return (m_Followed != null) && Vector2.Distance(m_CameraPosition, m_TargetPosition) >= 1f;
    }

    /// <summary>
    /// A duration of 0 means the default 0.8 seconds. Each call restarts the timer rather than
    /// adding to it.
    /// </summary>
    public void shake(float duration = 0)
    {
        if (duration == 0)
        {
            duration = m_shakeTimerMax;
        }
        m_shakeTimer = duration;
    }

    public void MoveTo(Vector3 cameraPosition)
    {
        // Only the clamped base position is stored. Shake and wobble go into the transform alone,
        // so they never accumulate.
        m_CameraPosition = applyLimits(cameraPosition);

        m_ShakeUIRectTransform.anchoredPosition = m_ShakeOffset;

        Game.sceneCamera.transform.position = new Vector3(m_CameraPosition.x, m_CameraPosition.y, Game.sceneCamera.transform.position.z) + (Vector3)m_WobbleOffset + (Vector3)m_ShakeOffset;
    }

    public void setZoom(float zoom)
    {
        m_Zoom = zoom;
    }

    public Vector2 applyLimits(Vector2 cameraPosition)
    {
        if (RoomList.Instance == null)
        {
            return cameraPosition;
        }

        BoxCollider2D roomLimit = RoomList.currentRoom.m_CameraLimit;

        if (roomLimit != null)
        {
            // At zoom 2 and a 16:9 aspect, the view is 72 units high and 128 wide.
            float heightSize = 144 / m_Zoom;
            float widthSize = 144 * Camera.main.aspect / m_Zoom;

            Vector2 limitMin = (Vector2)roomLimit.transform.position + new Vector2((roomLimit.offset.x) - (roomLimit.size.x / 2), (roomLimit.offset.y) - (roomLimit.size.y / 2));
            Vector2 limitMax = (Vector2)roomLimit.transform.position + new Vector2((roomLimit.offset.x) + (roomLimit.size.x / 2), (roomLimit.offset.y) + (roomLimit.size.y / 2));

            cameraPosition.x = limitCameraCoord(cameraPosition.x, widthSize, limitMin.x, limitMax.x);
            cameraPosition.y = limitCameraCoord(cameraPosition.y, heightSize, limitMin.y, limitMax.y);
        }

        return cameraPosition;
    }

   void LateUpdate()
    {
        if (m_Followed != null)
        {
            float speed = m_FollowSpeed * 80;

            m_TargetPosition = applyLimits(m_Followed.position);

            Vector2 cameraPos = Vector2.MoveTowards(m_CameraPosition, m_TargetPosition, Time.deltaTime * speed);

            if (m_shakeTimer > 0)
            {
                // The amplitude of 5 fades linearly with the timer, so with 0.4 seconds left each
                // axis shakes up to 2.5 units.
                m_shakeTimer = Mathf.MoveTowards(m_shakeTimer, 0, Time.deltaTime);
                float amount = 5f;
                m_ShakeOffset = new Vector2(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)) * amount;
                m_ShakeOffset *= (m_shakeTimer / m_shakeTimerMax);
            }

            Vector2 newWobbleOffset = Vector2.zero;

            if (wobble)
            {
                m_WobbleTimer += Time.deltaTime * 3f;
                float wobbleMax = 8f;
                newWobbleOffset = new Vector2(Mathf.Sin(m_WobbleTimer + 1f) * UnityEngine.Random.Range(0.8f, 1.2f), Mathf.Cos(m_WobbleTimer * 1.2f) * UnityEngine.Random.Range(0.8f, 1.2f)) * wobbleMax;
            }

            // Easing toward zero when wobble is turned off lets the offset die away smoothly.
            m_WobbleOffset = Vector2.Lerp(m_WobbleOffset, newWobbleOffset, Time.deltaTime * 6);

            MoveTo(cameraPos);
        }
        // Half the 144 height, so 72 at zoom 1. It is set even when nothing is followed.
        Game.sceneCamera.orthographicSize = 144 / 2f / m_Zoom;
    }


    float limitCameraCoord(float coord, float screenSize, float limitMin, float limitMax)
    {
        // A room narrower than the view centres the camera. Otherwise the view edges stay inside:
        // limits 0 to 400 with a width of 256 clamp to 128 to 272.
        if (limitMax - limitMin < screenSize)
        {
            coord = (limitMax + limitMin) / 2f;
        }
        else
        {
            coord = Mathf.Clamp(coord, limitMin + (screenSize / 2f), limitMax - (screenSize / 2f));
        }
        return coord;
    }
}
