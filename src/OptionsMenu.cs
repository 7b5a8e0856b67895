/*
 * Runs the options screen. Show() stores a close callback, selects the sound button and refreshes
 * the labels. Each click or left/right move edits a value in Game.Options, saves it at once and
 * refreshes the labels. Hide() is reached through the back button or the back input; it deselects
 * everything and then runs the stored callback. Update keeps something selected and moves the
 * Focus marker onto it.
 */
using UnityEngine;

using UnityEngine.EventSystems;

using UnityEngine.UI;



using TMPro;

public class OptionsMenu : MonoBehaviour
{
	public RectTransform Focus;

	public Button ButtonSound;

	public TMP_Text SoundValue;

	public Button ButtonMusic;

	public TMP_Text MusicValue;

	public Button ButtonDifficulty;

	public TMP_Text DifficultyValue;

	public TMP_Text ScrubNote;

	System.Action OnClosed;

	public void Show(System.Action onClosed)
	{

		OnClosed = onClosed;

		gameObject.SetActive(true);

		Game.Instance.m_EventSystem.SetSelectedGameObject(ButtonSound.gameObject);

		UpdateValues();

		// The note appears under the same condition, a completed run, that lets MessageWindow
		// accept held fast-forward.
		ScrubNote.gameObject.SetActive(Game.Options.RunCompleted > 0);

		ScrubNote.text = Game.Input.getInputName("debug_ffwd", true, false) + " to skip dialogue";

	}

	private void UpdateValues()
	{

		SoundValue.text = Mathf.RoundToInt(Game.Options.SoundVolume).ToString() + "%";

		MusicValue.text = Mathf.RoundToInt(Game.Options.MusicVolume).ToString() + "%";

		if (IsNewGamePlus())

			DifficultyValue.text = "NEW GAME+";

		else
			DifficultyValue.text = Game.Options.Difficulty.ToString();
	}

	private void PlaySFXTest()
	{

		Game.Audio.PlaySound("cutscene/quack");

	}

	/// <summary>
	/// A click toggles between mute and 100 percent; any nonzero volume, including 150, mutes.
	/// </summary>
	public void OnSoundClicked()
	{
		if (Game.Options.SoundVolume == 0)
			Game.Options.SoundVolume = 100f;
		else
			Game.Options.SoundVolume = 0f;

		Game.Options.Save();

		UpdateValues();

		PlaySFXTest();

	}

	/// <summary>
	/// Only left and right axis moves give a step; up, down and non-axis events give 0, so the
	/// handlers do nothing.
	/// </summary>
	private int GetHorizontalStep(BaseEventData eventData)
	{
		
		if (eventData is AxisEventData)
		{
			
			switch (((AxisEventData)eventData).moveDir)
			{
				
				case MoveDirection.Left:
					
					return -1;

				case MoveDirection.Right:
					
					return +1;

			}

		}

		return 0;

	}

	public void OnSoundMoved(BaseEventData eventData)
	{

		int step = GetHorizontalStep(eventData);

		if (step != 0)
		{

			// Steps of 10 are clamped to 0..200: at 200 a right move gives 210, which is clamped
			// back to 200.
			Game.Options.SoundVolume += step * 10;

			Game.Options.SoundVolume = Mathf.Clamp(Game.Options.SoundVolume, 0f, 200f);

			Game.Options.Save();

			UpdateValues();

			PlaySFXTest();

		}

	}

	public void OnMusicMoved(BaseEventData eventData)
	{
		
		int step = GetHorizontalStep(eventData);

		if (step!=0){
			
			Game.Options.MusicVolume += step*10;

			Game.Options.MusicVolume = Mathf.Clamp(Game.Options.MusicVolume, 0f, 200f);

			Game.Options.Save();

			UpdateValues();

		}

	}

	private bool IsNewGamePlus()

	{

		// Returns false when there is no save data, so difficulty stays editable.
		return Game.Instance.m_Save.saveData && Game.Instance.m_Save.saveData.newGamePlus;

	}

	public void OnDifficultyMoved(BaseEventData eventData)
	{

		// Difficulty is locked in new game plus, where the label shows NEW GAME+ instead.
		if (IsNewGamePlus())

			return;



		int step = GetHorizontalStep(eventData);

		if (step != 0)
		{

			int difficulty = (int)Game.Options.Difficulty;

			difficulty += step;

			// Only two difficulty values are reachable: moves clamp at the ends while clicks wrap.
			difficulty = Mathf.Clamp(difficulty, 0, 1);

			Game.Options.Difficulty = (Game.Difficulty)difficulty;

			Game.Options.Save();

			UpdateValues();

		}

	}

	public void OnMusicClicked()
	{

		if (Game.Options.MusicVolume == 0)
			Game.Options.MusicVolume = 100;
		else
			Game.Options.MusicVolume = 0;

		Game.Options.Save();

		UpdateValues();

	}

	public void OnDifficultyClicked()
	{

		if (IsNewGamePlus())

			return;



		// Modulo 2 makes clicks cycle 0 to 1 and 1 back to 0.
		Game.Options.Difficulty = (Game.Difficulty)(((int)Game.Options.Difficulty + 1) % 2);

		Game.Options.Save();

		UpdateValues();

	}

	public void OnBackClicked()
	{

		Hide();

	}

	void Hide()
	{
		
		gameObject.SetActive(false);

		Game.Instance.m_EventSystem.SetSelectedGameObject(null);

		if (OnClosed != null)

			OnClosed();

	}

	public bool Visible

	{ get { return gameObject.activeSelf; } }

	void Update()
	{

		if (Game.Input.gui_back.WasPressed)
		{
			
			Hide();

			return;

		}



		// Focus
		GameObject currentSelection = Game.Instance.m_EventSystem.currentSelectedGameObject;

		// If nothing is selected, the sound button is reselected so the menu always has a
		// selection for the focus marker.
		if (currentSelection==null)
		{
			currentSelection = ButtonSound.gameObject;

			Game.Instance.m_EventSystem.SetSelectedGameObject(currentSelection);

		}



		Focus.gameObject.SetActive(currentSelection != null);



		if (currentSelection!=null)
			Focus.transform.position = currentSelection.transform.position;

	}
}
