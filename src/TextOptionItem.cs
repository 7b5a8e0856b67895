/*
 * Holds the text and rect of one pooled option row, which MessageWindow fills and highlights.
 */
using UnityEngine;

using TMPro;

public class TextOptionItem : MonoBehaviour
{
	public TMP_Text m_Text;
	public RectTransform m_RectTransform;
}
