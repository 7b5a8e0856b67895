/*
 * Shows one dialogue line at a time. show() splits an optional speaker prefix off the text, picks
 * a text color, and chooses either a full sprite portrait or an animated talking portrait. It then
 * hands the text to textType to be typed out and fills pooled option rows. Each frame, Update()
 * reads input: one confirm completes the typed text, a later confirm starts a two-frame close
 * countdown, and up/down moves the highlighted option. m_SelectedOption is not reset by hide(), so
 * callers can still read the chosen option after the window closes.
 */
using System.Text.RegularExpressions;

using System;

using System.Collections.Generic;

using UnityEngine;

using UnityEngine.UI;



using TMPro;


public class MessageWindow : MonoBehaviour
{
	public RectTransform m_TextPanel;
	public TMP_Text m_Label;
	public TextOptionItem m_OptionTemplate;
	public RectTransform m_OptionFocus;
	public RectTransform m_OptionsPanel;
	public RectTransform m_OptionsList;
	public RectTransform m_CharacterNamePanel;
	public TMP_Text m_CharacterName;
	public RectTransform m_Portrait;
	public List<AnimatedSprite> m_TalkingPortraits;

	public List<PortraitContainer> FullPortraits;

	public TextType textType;

	public Image FullPortrait;

	private PoolGameObjects<TextOptionItem> m_Options;

	private int m_OptionCount = 0;

	/// <summary>
	/// Frames left before the window hides; 0 means no close is pending, which is the condition
	/// showingMessage checks.
	/// </summary>
	private int m_CloseTimer;

	private AnimatedSprite m_CurrentPortrait;

	/// <summary>
	/// Group 1 is an optional speaker prefix of one to four space-separated words ending in ": ",
	/// and group 2 is the rest. "Old_Guard: Halt" gives speaker "Old Guard" once underscores become
	/// spaces, and message "Halt". Text without a prefix leaves group 1 empty.
	/// </summary>
	private Regex m_CharacterNameRE = new Regex(@"^(?:((?:[^ ]{1,50} ?){1,4}): )?(.*)$");

	/// <summary>
	/// Matches a line wrapped entirely in asterisks; group 1 is the text between them.
	/// </summary>
	private Regex m_REthink = new Regex(@"^\*(.+)\*$");

	public static bool FULL_PORTRAITS = true;


	private void Awake()
	{
		m_Options = new PoolGameObjects<TextOptionItem>(m_OptionTemplate);

		FullPortrait.gameObject.SetActive(false);
	}

	public bool showingMessage{ get{ return gameObject.activeSelf && m_CloseTimer==0; } }

	public void show(string message, List<string> options = null, bool topText = false, string portraitName = null, List<string> tags = null, bool justSelectedOption = false)
	{

		// Cancels any pending close, so a line shown during the countdown stays up.
		m_CloseTimer = 0;

		gameObject.SetActive(true);

		optionsTextContent = options;

		string color = "white";

		message = message.Replace("…", "().().().");

		Match match = m_CharacterNameRE.Match(message);

		string characterName = match.Groups[1].Value;

		characterName = characterName.Replace("_", " ");

		message = match.Groups[2].Value;

		// A line shown right after picking an option, with no speaker prefix, is attributed to a
		// fixed speaker.
		if (string.IsNullOrEmpty(characterName) && justSelectedOption)

			characterName = "Tris";

		m_TextPanel.anchoredPosition = new Vector2( m_TextPanel.anchoredPosition.x, topText?36:-48);

		if (FULL_PORTRAITS)

			FullPortrait.rectTransform.anchoredPosition = (topText ? new Vector2(22.3f, -85f) : new Vector2(-17.50435f, 44.45129f));

		m_Portrait.anchoredPosition = (topText ? new Vector2(-13.8f, 44.45f) : new Vector2(58, 44.45f));

		m_Portrait.localScale = (topText ? new Vector3(.04299048f, .04299048f, 1) : new Vector3(.1664872f, .1664872f, 1));

		// Both portrait kinds are hidden first, so nothing from the previous line stays on screen
		// when the new line has no speaker or no portrait.
		if (m_CurrentPortrait!=null)

			m_CurrentPortrait.gameObject.SetActive(false);



		FullPortrait.gameObject.SetActive(false);



		if (string.IsNullOrEmpty(characterName))
		{

			m_CharacterNamePanel.gameObject.SetActive(false);

			m_Portrait.gameObject.SetActive(false);

		}

		else
		{
			
			m_CharacterNamePanel.gameObject.SetActive(true);
			m_CharacterName.text = getCharacterFullName(characterName);



			// Green text is used for two fixed speakers or when the ksgreen tag is present; the
			// thought case below overrides it with pink.
			bool kohleState = tags!=null && tags.Contains("ksgreen");

			if (characterName == "Luka" || characterName == "Dizzy" || kohleState)

				color = "#87FF00ff";

			// A line from one fixed speaker that sits wholly inside asterisks, with no portrait
			// given, is shown as a thought: the asterisks are stripped, a fixed portrait name is
			// used and the text is pink.
			if (characterName == "Tris" && m_REthink.IsMatch(message.Trim()) && string.IsNullOrEmpty(portraitName))
			{
				
				portraitName = "Brain";

				Match thinkMatch = m_REthink.Match(message.Trim());

				message = thinkMatch.Groups[1].Value;

				color = "#ff69b4ff";
			}

			if (portraitName == null)

				portraitName = characterName;



			// Without full portraits, these renames run before the animated-portrait lookup below.
			// With full portraits, that lookup uses the unrenamed name, and the later renames only
			// affect the sprite search.
			if (!FULL_PORTRAITS)
			{
				if (portraitName == "Ted")

					portraitName = "Customer";

				if (portraitName == "McRobberson")

					portraitName = "Robber";

				if (portraitName == "Tris" && Game.player.isPartyDress)

					portraitName = "TrisParty";

				if (portraitName == "TrisWhisper" && Game.player.isPartyDress)

					portraitName = "TrisPartyWhisper";

			}



			m_CurrentPortrait = m_TalkingPortraits.Find( x => x.name == portraitName );





			if (FULL_PORTRAITS)
			{

				if (portraitName == "Nardi")

					portraitName = portraitName.Replace("Nardi", "Detective");

				portraitName = portraitName.Replace("Arshlord Gemma", "Gemma");

				portraitName = portraitName.Replace("Mystery Man", "Decan");

				portraitName = portraitName.Replace("Gold Suit", "Decan");

				if (portraitName == "Robber")

					portraitName = portraitName.Replace("Robber", "McRobberson");

				portraitName = portraitName.Replace("Customer", "Ted");

				portraitName = portraitName.Replace("Lou Sassole", "Lou");



				if (portraitName == "Tris")
				{
					if (Game.player.CurrentDressName == "party" || Game.player.CurrentDressName == "drunk" || Game.player.CurrentDressName == "drunkFrown")

						portraitName = "Tris_Party";

				}

				Sprite portrait = null;
				// An exact container-name match is used on its own, even if it yields no sprite.
				// All containers are scanned in order, with the first sprite found winning, only
				// when no container has that name.
				PortraitContainer portraitContainer = FullPortraits.Find( x => x.name == portraitName );

				if (portraitContainer != null)

					portrait = portraitContainer.FindPortrait(portraitName, tags);

				else

				for (int j = 0; j < FullPortraits.Count; j++)
				{
					
					portrait = FullPortraits[j].FindPortrait(portraitName, tags);

					if (portrait != null)

						break;

				}



				// A found full portrait replaces the animated one. Neither kind is shown while
				// options are listed.
				if (portrait != null && options==null)
				{
					
					FullPortrait.sprite = portrait;

					FullPortrait.gameObject.SetActive(true);

					m_CurrentPortrait = null;

				}



			}



			if (m_CurrentPortrait != null && options==null)
			{
				
				m_Portrait.gameObject.SetActive(true);

				m_CurrentPortrait.gameObject.SetActive(true);

				m_CurrentPortrait.Play("talk");

			}
			else
			{
				
				m_Portrait.gameObject.SetActive(false);

				m_CurrentPortrait = null;

			}



		}



		m_Label.gameObject.SetActive( true );

		// A line that is only a speaker prefix, such as "Guard: ", leaves an empty message and
		// hides the text panel.
		if (string.IsNullOrEmpty(message))

			m_TextPanel.gameObject.SetActive( false );

		else
		{
			
			m_TextPanel.gameObject.SetActive( true );

			textType.Show(message, color);

		}



		// set up any options
		m_Options.hideAll();

		// Reset before listing; selectOption(0) below sets it again when options exist.
		m_SelectedOption = -1;



		if (options!=null){

			m_OptionFocus.gameObject.SetActive( true );

			m_OptionsPanel.gameObject.SetActive( true );

			m_OptionCount = options.Count;

			for (int i=0; i<options.Count; i++){

				TextOptionItem item = m_Options.getItem(i);

				item.gameObject.SetActive( true );

				item.m_Text.text = TextType.GetRichText(options[i]);

				// Layouts are rebuilt item, list, then window, so the sizes selectOption reads are
				// current on this same frame.
				LayoutRebuilder.ForceRebuildLayoutImmediate(item.m_Text.rectTransform);

			}

			LayoutRebuilder.ForceRebuildLayoutImmediate(m_OptionsList);

			LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());

			selectOption(0);



			if (m_CurrentPortrait!=null)

				m_CurrentPortrait.Play("idle");

		}
		else
		{

			m_OptionCount = 0;

			m_OptionFocus.gameObject.SetActive( false );

			m_OptionsPanel.gameObject.SetActive( false );

		}

	}



	/// <summary>
	/// Maps alias names to display names; unknown names are returned unchanged.
	/// </summary>
	public string getCharacterFullName(string characterName)
	{
		switch (characterName)
		{
			case "Robber":
				return "McRobberson";
			case "Customer":
				return "Ted Tantrums";
			case "Ted":
				return "Ted Tantrums";
            default:
				return characterName;
		}
	}

	/// <summary>
	/// Moves the focus box onto the option's world position and sizes it to the option's size plus
	/// 4 units on each axis.
	/// </summary>
	private void selectOption(int index){

		m_SelectedOption = index;

		TextOptionItem item = m_Options.getItem(index);

		m_OptionFocus.transform.position = item.transform.position;

		m_OptionFocus.sizeDelta = item.m_RectTransform.sizeDelta + Vector2.one*4;

	}

	public void hide()
	{

		gameObject.SetActive(false);

		Game.UI.m_Hints.Show(null);

		m_CloseTimer = 0;

	}

	public bool isVisible{ get{ return gameObject.activeSelf; } }

	public bool AreOptionsVisible{ get{ return isVisible && m_OptionCount > 0; } }

	private int m_SelectedOption = -1;

	/// <summary>
	/// Clamps rather than wraps: with 3 options, stepping +1 from index 2 stays at 2. Update only
	/// calls this when at least one option exists, so the upper bound is never below 0.
	/// </summary>
	private void stepOption(int step){

		m_SelectedOption = Mathf.Clamp(m_SelectedOption+step, 0, m_OptionCount-1);

		selectOption(m_SelectedOption);

	}

	public int selectedOption{
		get{
			return m_SelectedOption;
		}
	}

	List<string> optionsTextContent;

	private void Update()
	{
		
		// While the pause menu is open nothing advances, including the close countdown.
		if (Game.UI.pause.IsVisible)

			return;



		if (m_CloseTimer>0)
		{
			
			m_CloseTimer--;

			if (m_CloseTimer==0)

				hide();

		}



		// The focus is re-placed every frame so it follows the option rows if the layout shifts.
		if (m_SelectedOption!=-1 && m_OptionCount > 0)

			selectOption(selectedOption);



		// Holding fast-forward skips continuously in debug mode or after a completed run, but only
		// when no options are listed.
		bool debugSkip = (Game.debugMode || Game.Options.RunCompleted > 0) && Game.Input.debug_ffwd.IsPressed && m_OptionCount==0;

		bool skipKeyPressed = Game.Input.action.WasPressed || debugSkip;
		
		bool canBeScrubbed = textType.CanBeScrubbed();



		// This block runs before the reveal below, so one press either starts the close (text
		// already complete) or reveals the rest, never both. A held debug skip does both on
		// consecutive frames.
		if (textType.shownFullText() && skipKeyPressed && isVisible)
		{

			if (m_SelectedOption != -1 && m_OptionCount > 0 && Game.Instance.smakTalk.IsInProgress)
			{

				int previousSelection = selectedOption;

				// While smakTalk is in progress, the chosen option is echoed as a new line from a
				// fixed speaker. show() clears the options and the selection, so the index is
				// restored afterwards for callers of selectedOption. Returning here skips the
				// close for this frame.
				show("Tris: " + optionsTextContent[selectedOption]);

				m_SelectedOption = previousSelection;


				return;
			}


			// hide() runs two unpaused frames later; showingMessage is already false in between.
			if (m_CloseTimer==0)

				m_CloseTimer = 2;

		}



		if (canBeScrubbed && !textType.shownFullText() && skipKeyPressed && isVisible)
		{

			textType.showFullText();

		}



		if (isVisible && m_OptionCount > 0)
		{

			if (Game.Input.gui_up.WasPressed)

				stepOption(-1);

			if (Game.Input.gui_down.WasPressed)

				stepOption(+1);

		}

		// Once the text is complete, the talking animation switches to idle.
		if (textType.shownFullText() && m_CurrentPortrait != null)
		{

			if (m_CurrentPortrait.currentAnimation.m_Name == "talk")

				m_CurrentPortrait.Play("idle");

		}
	}
}
