/*
 * Fades a full-screen image between clear and solid black or white. The fade calls set a target
 * alpha, a speed and an optional callback. Update moves alpha toward the target by speed per
 * second, keeps the image active only while alpha is above 0, and calls the callback when the
 * target is reached. Each new fade replaces the previous callback.
 */
using UnityEngine;
using UnityEngine.UI;


public class Effects : MonoBehaviour {
    public Image m_TravelFade;
    public delegate void OnFadeCompleted();

    [FMODUnity.EventRef]
    public string audioDoor;

    OnFadeCompleted m_OnFadeCompleted;
    float m_TargetAlpha;
    float m_FadeSpeed = 3.0f;

    public void FadeToBlack(OnFadeCompleted onFadeCompleted = null, float fadeSpeed = 3.0f, bool white = false)
    {
        if (white)
            setTint(Color.white);
        else
            setTint(Color.black);

        m_FadeSpeed = fadeSpeed;
        m_OnFadeCompleted = onFadeCompleted;
        m_TargetAlpha = 1.0f;

        // When alpha is already 1, Update would never finish a fade, so the callback runs at once.
        if (!isFading && onFadeCompleted != null)
            onFadeCompleted();
    }

    //Fade instantly without triggering callback
    public void SetBlack()
    {
        m_TargetAlpha = 1;
        m_TravelFade.gameObject.SetActive(true);
        setAlpha(m_TargetAlpha);
        LayoutRebuilder.ForceRebuildLayoutImmediate(m_TravelFade.rectTransform);
    }


    public void PlayDoorAudio()
    {
        Game.Audio.PlaySound(audioDoor);
    }

    public void FadeFromBlack(OnFadeCompleted onFadeCompleted = null, float fadeSpeed = 3.0f)
    {
        m_FadeSpeed = fadeSpeed;
        // Alpha jumps to 1 first, so the fade always starts from full cover, even if the screen
        // was clear.
        setAlpha(1.0f);
        m_OnFadeCompleted = onFadeCompleted;
        m_TargetAlpha = 0.0f;
    }

    public bool isFading
    {
        get
        {
            return alpha != m_TargetAlpha;
        }
    }

    void Update()
    {
        if(isFading)
        {
            setAlpha(Mathf.MoveTowards(alpha, m_TargetAlpha, Time.deltaTime * m_FadeSpeed));
            if(alpha > 0.0f != m_TravelFade.gameObject.activeSelf)
            {
                m_TravelFade.gameObject.SetActive(alpha > 0.0f);
            }

            if(!isFading)
            {
                if (m_OnFadeCompleted != null)
                    m_OnFadeCompleted();
            }
            
        }
    }

    void setAlpha(float alpha)
    {
        var c = m_TravelFade.color;
        c.a = alpha;
        m_TravelFade.color = c;
        m_TravelFade.SetAllDirty();
    }

    void setTint(Color tint)
    {
        // The current alpha is kept, so switching tint mid-fade does not jump.
        tint.a = m_TravelFade.color.a;
        m_TravelFade.color = tint;
        m_TravelFade.SetAllDirty();
    }

    float alpha
    {
        get
        {
            return m_TravelFade.color.a;
        }
    }
}
