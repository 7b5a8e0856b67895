/*
 * Holds the UI panels that other code reaches, and routes the pause button each frame. It closes
 * combat move hints when they are shown, and otherwise opens the pause menu outside the Title,
 * Credits and Loading scenes.
 */
using UnityEngine;

public class GameUI : MonoBehaviour
{
	public UITask m_TaskUI;
	public CombatUI m_CombatUI;
	public Hints m_Hints;
	public MessageWindow m_Message;
	public Effects m_Effects;

	public Animation savingAnimation;

	public PauseMenu pause;
	public UIModalWindow ModalWindow;
	public OptionsMenu Options;

	public void ShowSaving()
	{
		savingAnimation.Play();
	}
	
	void Update()
	{
		if (Game.UI.m_CombatUI.moveHintsVisible)
		{
			if (Game.Input.pause.WasPressed)
			{
				Game.UI.m_CombatUI.showMoveHints(false);
			}
		}
		else if (Game.Input.pause.WasPressed && IsPauseMenuAvailable() && !pause.IsVisible)
		{
			pause.SetVisible(true);
		}
	}

	private bool IsPauseMenuAvailable()
	{
		string level = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
		if(level == "Title" || level == "Credits" || level == "Loading")
		{
			return false;
		}
		return true;
	}

}
