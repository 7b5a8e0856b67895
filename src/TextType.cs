using System;
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Reveals a message one character at a time; markup in the message is "()" for a pause, "[name]"
/// for an input name and "*color:text*" for coloured text.
/// </summary>
public class TextType : MonoBehaviour
{
	public TMP_Text m_TMTextField;

	public GameObject m_More;

	[EventRef]
	public string audioLetter;

	private float timeDisplayed;

	public const float TimeToScrub = 1f;

	private int m_CharactersTotal;

	private int m_CharactersShown;

	private List<int> m_Pauses;

	private List<int> m_Alerts;

	private Coroutine m_RevealCoroutine;

	private class NamedColor
	{
		public string color;
		public string name;
	}
	private static List<NamedColor> Colors = new List<NamedColor>()
	{
		new NamedColor()
		{
			name="blue",
			color ="#00ffffff",
		},
		new NamedColor()
		{
			name="purple",
			color="#ff00ffff"
		},
		new NamedColor()
		{
			name="pink",
			color="#ff69b4ff",
		},
	};

	public void Show(string message, string defaultColorString = "#ffffffff")
	{
		if (m_RevealCoroutine != null)
		{
			StopCoroutine(m_RevealCoroutine);
		}
		if ((bool)m_More)
		{
			m_More.SetActive(value: false);
		}
		message = message.Replace("/n", "\n");
		m_CharactersShown = 0;
		m_CharactersTotal = GetMessageTextLength(message);
		string text = GetRichText(message);
		m_Pauses = new List<int>();
		m_Alerts = new List<int>();
		// Pauses are read from text with input names and colour tags already applied so their
		// indices line up with visible characters.
		parsePauses(GetRichText(message, replacePauses: false));
		parseAlerts(message);
		m_TMTextField.text = text;
		ColorUtility.TryParseHtmlString(defaultColorString, out var color);
		m_TMTextField.color = color;
		// Starts fully hidden; RevealText raises maxVisibleCharacters from here.
		m_TMTextField.maxVisibleCharacters = 0;
		timeDisplayed = 0f;
		m_RevealCoroutine = StartCoroutine(RevealText());
	}

	public static string GetRichText(string message, bool replacePauses = true)
	{
		if (replacePauses)
		{
			// Pause markers are only removed for display; parsePauses needs them kept.
			message = System.Text.RegularExpressions.Regex.Replace(message, "\\(\\)", string.Empty);
		}
		System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("\\[([^\\]]+)\\]");
		message = regex.Replace(message, RegexReplaceInput);
		System.Text.RegularExpressions.Regex regex2 = new System.Text.RegularExpressions.Regex("\\*(([a-z]+):)?([^\\*]+)\\*");
		message = regex2.Replace(message, RegexReplaceColor);
		return message;
	}

	private static int GetMessageTextLength(string message)
	{
		message = System.Text.RegularExpressions.Regex.Replace(message, "\\(\\)", string.Empty);
		System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("\\[([^\\]]+)\\]");
		message = regex.Replace(message, RegexReplaceInput);
		message = System.Text.RegularExpressions.Regex.Replace(message, "\\*(([a-z]+):)?([^\\*]+)\\*", "$3");
		message = System.Text.RegularExpressions.Regex.Replace(message, "<sprite[^>]+>?", "=");
		message = System.Text.RegularExpressions.Regex.Replace(message, "<[^>]+>?", string.Empty);
		return message.Length;
	}

	private static string RegexReplaceColor(System.Text.RegularExpressions.Match m)
	{
		string text = m.Groups[2].Value;
		// A span with no "name:" prefix defaults to yellow.
		if (string.IsNullOrEmpty(text))
		{
			text = "yellow";
		}
		NamedColor namedColor = Colors.Find((NamedColor x) => x.name == text);
		if (namedColor != null)
		{
			// Names not in Colors are passed through as a TMP colour value unchanged.
			text = namedColor.color;
		}
		string text2 = $"<color={text}>{m.Groups[3].Value}</color>";
		return text2;
	}

	private static string RegexReplaceInput(System.Text.RegularExpressions.Match m)
	{

        string msg = m.Groups[1].Value;
        string inputName = Game.Input.getInputName(msg, false, false);

        return inputName;
	}

	public void Stop()
	{
		if (m_RevealCoroutine != null)
		{
			StopCoroutine(m_RevealCoroutine);
			m_RevealCoroutine = null;
		}
	}

	private IEnumerator RevealText()
	{
		float charsPerSecond = 33f;
		float showChars = 0f;
		float pause = 0f;
		// Frame time accumulates into showChars, so at 33 chars per second and 60 fps about one
		// character appears every two frames.
		while (m_CharactersShown < m_CharactersTotal)
		{
			pause = 0f;
			float speed = 1f;
			if (Time.timeScale == 1f && Game.Options.RunCompleted > 0 && Game.Input.debug_ffwd.IsPressed)
			{
				speed = 10f;
			}
			showChars += Time.deltaTime * charsPerSecond * speed;
			if (showChars >= 1f)
			{
				while (showChars >= 1f)
				{
					showChars -= 1f;
					m_CharactersShown = Mathf.Clamp(m_CharactersShown + 1, 0, m_CharactersTotal);
					// Stops at a pause index even if more whole characters have built up; the rest
					// carry over to the next frame.
					if (m_Pauses.Contains(m_CharactersShown))
					{
						// Repeated "()" at the same spot stack: "()()" gives 0.8 seconds.
						pause = (float)m_Pauses.FindAll((int x) => x == m_CharactersShown).Count * 0.4f;
						break;
					}
				}
				Game.Audio.PlaySound(audioLetter);
				m_TMTextField.maxVisibleCharacters = m_CharactersShown;
			}
			if (pause > 0f)
			{
				yield return new WaitForSeconds(pause / speed);
			}
			else
			{
				yield return new WaitForEndOfFrame();
			}
		}
	}

	private void parsePauses(string message)
	{
		// A sprite tag counts as one visible character, so it becomes one placeholder before other
		// tags are dropped.
		message = System.Text.RegularExpressions.Regex.Replace(message, "<sprite[^>]+>?", "=");
		message = System.Text.RegularExpressions.Regex.Replace(message, "<[^>]+>?", string.Empty);
		m_Pauses.Clear();
		for (int i = 0; i < 100; i++)
		{
			int num = message.IndexOf("()");
			if (num < 0)
			{
				break;
			}
			// Removing each marker before the next search makes every index relative to text with
			// the earlier markers gone.
			message = message.Remove(num, 2);
			m_Pauses.Add(num);
		}
	}

	private void parseAlerts(string message)
	{
		System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("\\*(([a-z]+):)?([^\\*]+)\\*");
		System.Text.RegularExpressions.MatchCollection matchCollection = regex.Matches(message);
		List<string> list = new List<string>();
		if (matchCollection.Count > 0)
		{
			foreach (System.Text.RegularExpressions.Match item in matchCollection)
			{
				// Only spans with an explicit "yellow:" prefix are counted; unprefixed ones, shown
				// yellow, are not.
				if (item.Groups[2].Value == "yellow")
				{
					list.Add(item.Groups[3].Value);
				}
			}
		}
		m_Alerts.Clear();
		// Positions are searched in the raw message, markup included, so they are approximate and
		// -1 if not found.
		m_Alerts.AddRange(list.ConvertAll((string x) => message.IndexOf(x)));
	}

	public bool shownFullText()
	{
		return m_CharactersShown == m_CharactersTotal;
	}

	public void showFullText()
	{
		// Skipping ahead past an unrevealed yellow span still plays its cue.
		if (m_Alerts.Exists((int x) => x > m_CharactersShown))
		{
			Game.Audio.PlaySound("effects/yellow_text");
		}
		m_CharactersShown = m_CharactersTotal;
		m_TMTextField.maxVisibleCharacters = m_CharactersTotal;
		if ((bool)m_More)
		{
			m_More.SetActive(value: true);
		}
		if (m_RevealCoroutine != null)
		{
			StopCoroutine(m_RevealCoroutine);
			m_RevealCoroutine = null;
		}
	}

	public bool CanBeScrubbed()
	{
		return timeDisplayed > 1f;
	}

	private void Update()
	{
		timeDisplayed += Time.deltaTime;
		if ((bool)m_More)
		{
			// The "more" marker waits until the text is complete and has been up for longer than
			// one second.
			m_More.gameObject.SetActive(shownFullText() && CanBeScrubbed());
		}
	}
}
public class Tooltip : MonoBehaviour
{
    void Start()
    {
        TMPro.TMP_Text textMP = this.GetComponent<TMPro.TMP_Text>();

        if (textMP != null)
        {
            textMP.text = TextType.GetRichText(textMP.text);
        }
    }

}
public class Tooltips : MonoBehaviour
{
    public void showTask(string taskText) {
    }
}
