/*
 * Shows at most one hint child, found by name under this object, hiding the previous one; an empty
 * or unknown id only hides.
 */
using UnityEngine;

public class Hints : MonoBehaviour
{
	Transform m_CurrentHint;

	public void Show(string id)
	{
		if(m_CurrentHint != null)
		{
			m_CurrentHint.gameObject.SetActive(false);
		}

		m_CurrentHint = null;

		if (!string.IsNullOrEmpty(id))
		{
			m_CurrentHint = transform.Find(id);
		}

		if (m_CurrentHint == transform)
			m_CurrentHint = null;
		

		if (m_CurrentHint == null)
			return;

		m_CurrentHint.gameObject.SetActive(true);
	}


}
