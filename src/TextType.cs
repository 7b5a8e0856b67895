/*
 * Reveals a message in a TextMeshPro field a few characters per frame, using a small markup: "()"
 * adds a pause, "[action]" becomes the input name from Game.Input, and "*text*" or "*name:text*"
 * becomes a color tag. Show converts the markup, counts the visible characters and records pause
 * and alert positions, then starts RevealText, which raises maxVisibleCharacters until that count
 * is reached. showFullText ends the reveal at once. Update shows the "more" indicator only when
 * the whole text is out and TimeToScrub has passed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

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

	/// <summary>
	/// Visible-character counts at which the reveal pauses; a count listed n times pauses for n
	/// times 0.4 seconds.
	/// </summary>
	private List<int> m_Pauses;

	private List<int> m_Alerts;

	private Coroutine m_RevealCoroutine;

	private class NamedColor
	{
		public string color;
		public string name;
	}
	/// <summary>
	/// Maps names in "*name:text*" to hex colors; a name not listed goes into the color tag
	/// unchanged.
	/// </summary>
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
		if (m_More)
		{
			m_More.SetActive(false);
		}
		message = message.Replace("/n", "\n");
		m_CharactersShown = 0;
		m_CharactersTotal = GetMessageTextLength(message);
		string richText = GetRichText(message);
		m_Pauses = new List<int>();
		m_Alerts = new List<int>();
		// Pauses are read from text with every other markup converted but "()" kept, so their
		// positions line up with the visible-character count.
		parsePauses(GetRichText(message, replacePauses: false));
		parseAlerts(message);
		m_TMTextField.text = richText;
		ColorUtility.TryParseHtmlString(defaultColorString, out var color);
		m_TMTextField.color = color;
		m_TMTextField.maxVisibleCharacters = 0;
		timeDisplayed = 0f;
		m_RevealCoroutine = StartCoroutine(RevealText());
	}

	/// <summary>
	/// Input names are substituted before color markup, so "*[action]*" colors the input name; with
	/// replacePauses false the "()" markers stay in for parsePauses.
	/// </summary>
	public static string GetRichText(string message, bool replacePauses = true)
	{
		if (replacePauses)
		{
			message = Regex.Replace(message, "\\(\\)", string.Empty);
		}
		Regex inputRegex = new Regex("\\[([^\\]]+)\\]");
		message = inputRegex.Replace(message, RegexReplaceInput);
		Regex colorRegex = new Regex("\\*(([a-z]+):)?([^\\*]+)\\*");
		message = colorRegex.Replace(message, RegexReplaceColor);
		return message;
	}

	private static int GetMessageTextLength(string message)
	{
		message = Regex.Replace(message, "\\(\\)", string.Empty);
		Regex inputRegex = new Regex("\\[([^\\]]+)\\]");
		message = inputRegex.Replace(message, RegexReplaceInput);
		// Color markup keeps only its inner text, each sprite tag then counts as one character and
		// other tags as none. Example: "*hi*()<b>!</b>" becomes "hi!", length 3.
		message = Regex.Replace(message, "\\*(([a-z]+):)?([^\\*]+)\\*", "$3");
		message = Regex.Replace(message, "<sprite[^>]+>?", "=");
		message = Regex.Replace(message, "<[^>]+>?", string.Empty);
		return message.Length;
	}

	private static string RegexReplaceColor(Match m)
	{
		// An unnamed "*gem*" becomes "<color=yellow>gem</color>"; "*purple:gem*" becomes
		// "<color=#ff00ffff>gem</color>".
		string color = m.Groups[2].Value;
		if (string.IsNullOrEmpty(color))
		{
			color = "yellow";
		}
		NamedColor namedColor = Colors.Find(x => x.name == color);
		if (namedColor != null)
		{
			color = namedColor.color;
		}
		return $"<color={color}>{m.Groups[3].Value}</color>";
	}

	private static string RegexReplaceInput(Match m)
	{

        string actionName = m.Groups[1].Value;
        return Game.Input.getInputName(actionName, false, false);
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
		// Characters build up as a fraction: at 33 per second and a 0.05 s frame, 1.65 accrues,
		// one character is shown and 0.65 carries to the next frame.
		float charsPerSecond = 33f;
		float showChars = 0f;
		float pause = 0f;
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
					// Reaching a pause stops revealing for this frame; the leftover fraction stays
					// in showChars.
					if (m_Pauses.Contains(m_CharactersShown))
					{
						pause = m_Pauses.FindAll(x => x == m_CharactersShown).Count * 0.4f;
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
		message = Regex.Replace(message, "<sprite[^>]+>?", "=");
		message = Regex.Replace(message, "<[^>]+>?", string.Empty);
		m_Pauses.Clear();
		// Each "()" is removed once found, so its index is the visible count before it; two in a
		// row give the same index twice and a double pause. At most 100 are read.
		for (int i = 0; i < 100; i++)
		{
			int pauseIndex = message.IndexOf("()");
			if (pauseIndex < 0)
			{
				break;
			}
			message = message.Remove(pauseIndex, 2);
			m_Pauses.Add(pauseIndex);
		}
	}

	private void parseAlerts(string message)
	{
		Regex colorRegex = new Regex("\\*(([a-z]+):)?([^\\*]+)\\*");
		MatchCollection matches = colorRegex.Matches(message);
		List<string> yellowTexts = new List<string>();
		if (matches.Count > 0)
		{
			foreach (Match match in matches)
			{
				if (match.Groups[2].Value == "yellow")
				{
					yellowTexts.Add(match.Groups[3].Value);
				}
			}
		}
		m_Alerts.Clear();
		// IndexOf finds the first occurrence in the raw message, so the position counts any markup
		// before it.
		m_Alerts.AddRange(yellowTexts.ConvertAll(x => message.IndexOf(x)));
	}

	public bool shownFullText()
	{
		return m_CharactersShown == m_CharactersTotal;
	}

	public void showFullText()
	{
		if (m_Alerts.Exists(x => x > m_CharactersShown))
		{
			Game.Audio.PlaySound("effects/yellow_text");
		}
		m_CharactersShown = m_CharactersTotal;
		m_TMTextField.maxVisibleCharacters = m_CharactersTotal;
		// Update recomputes this each frame, so the indicator is hidden again until TimeToScrub
		// has passed.
		if (m_More)
		{
			m_More.SetActive(true);
		}
		if (m_RevealCoroutine != null)
		{
			StopCoroutine(m_RevealCoroutine);
			m_RevealCoroutine = null;
		}
	}

	public bool CanBeScrubbed()
	{
		return timeDisplayed > TimeToScrub;
	}

	private void Update()
	{
		timeDisplayed += Time.deltaTime;
		if (m_More)
		{
			m_More.gameObject.SetActive(shownFullText() && CanBeScrubbed());
		}
	}
}
public class Tooltip : MonoBehaviour
{
    void Start()
    {
        // The markup is converted once at start; later text changes are not converted.
        TMP_Text textMP = GetComponent<TMP_Text>();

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
