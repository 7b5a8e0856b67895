/*
 * Floats a text popup upward and fades it out. Reset() sets full opacity and a one-second timer.
 * Each frame, Update moves the popup up 20 units per second and sets its alpha to timer/duration,
 * so 0.25 s left gives alpha 0.25. The popup hides once the timer reaches 0. The legacy Text is
 * used if assigned, otherwise the TMP field.
 */
using UnityEngine;

using UnityEngine.UI;
using TMPro;

public class Popup : MonoBehaviour
{

	public Text m_Text;
	public TMP_Text Textfield;
	public RectTransform m_RectTransform;
	float m_Timer;
	float m_FadeDuration = 1f;

	public void Reset()
	{

		m_Timer = m_FadeDuration;

		Color color;
		if (m_Text)
		{
			color = m_Text.color;
			color.a = 1;
			m_Text.color = color;
		}
		else
		{
			color = Textfield.color;
			color.a = 1;
			Textfield.color = color;
		}
	}

	void Update()
	{
		
		m_Timer -= Time.deltaTime;

		if (m_Timer <= 0f)
			Hide();



		m_RectTransform.anchoredPosition = new Vector2( m_RectTransform.anchoredPosition.x, m_RectTransform.anchoredPosition.y + Time.deltaTime*20f );
		
		Color color;
		if (m_Text)
		{
			color = m_Text.color;
			color.a = m_Timer / m_FadeDuration;
			m_Text.color = color;
		}
		else
		{
			color = Textfield.color;
			color.a = m_Timer / m_FadeDuration;
			Textfield.color = color;
		}
	}

	public void Hide()
	{

		gameObject.SetActive(false);

	}

}
