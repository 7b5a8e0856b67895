/*
 * Runs the pause screen, whose visibility MessageWindow checks to freeze itself. SetVisible(true)
 * selects the continue button. Quitting hides the contents and Focus and opens a modal confirm;
 * its cancel path restores them and reselects the quit button. Options opens the shared options
 * screen and restores the prior selection through that screen's close callback. While the modal or
 * the options screen is up, Update neither moves focus nor reacts to back or pause input.
 */
using UnityEngine;

using UnityEngine.UI;



public class PauseMenu : MonoBehaviour
{
	#region Views

	public RectTransform Focus;

	public RectTransform MenuContents;

	public Button ButtonContinue;

	public Button ButtonQuit;

	public GameObject UserReporting;

	public Canvas UserReportFormCanvas;

	#endregion



	#region Visibility

	public bool IsVisible => gameObject.activeSelf;



	public void SetVisible(bool visible)
	{
		
		gameObject.SetActive(visible);

		if (visible)

			Game.Instance.m_EventSystem.SetSelectedGameObject(ButtonContinue.gameObject);

	}

	void SetQuitVisible(bool visible)
	{
		
		MenuContents.gameObject.SetActive(!visible);

		Focus.gameObject.SetActive(!visible);
		
		if (visible)
		{

			Game.UI.ModalWindow.Show("Quit to title?", OnQuitClicked, OnQuitCancelled);

		}
		else
		{

			Game.Instance.m_EventSystem.SetSelectedGameObject(ButtonQuit.gameObject);

		}

	}

	void OnQuitClicked()

	{ Loading.LoadTitle(); }



	void OnQuitCancelled()

	{ SetQuitVisible(false); }

	#endregion



	#region User handlers

	public void OnPauseContinueClicked(){ SetVisible(false); Game.Input.ClearInputState(); }

	/// <summary>
	/// The selection saved before the options screen opens; RestoreSelection puts it back when that
	/// screen closes.
	/// </summary>
	GameObject lastSelection;

	public void OnPauseOptionsClicked(){

		lastSelection = Game.Instance.m_EventSystem.currentSelectedGameObject;

		Game.UI.Options.Show(RestoreSelection);

	}

	void RestoreSelection()
	{

		Game.Instance.m_EventSystem.SetSelectedGameObject(lastSelection);

	}




	public void OnPauseQuitClicked()
	{

		SetQuitVisible(true);

	}

	#endregion

	void Update()
	{
		
		bool subDialogShowing = (Game.UI.ModalWindow.Visible || Game.UI.Options.Visible);





		// Focus

		GameObject currentSelection = Game.Instance.m_EventSystem.currentSelectedGameObject;

		if (!subDialogShowing && currentSelection == null)
		{

			currentSelection = ButtonContinue.gameObject;

			Game.Instance.m_EventSystem.SetSelectedGameObject(currentSelection);

		}



		bool showFocus = !subDialogShowing && currentSelection != null;

		Focus.gameObject.SetActive(showFocus);



		// Only x and y are copied, so Focus keeps its own depth.
		if (showFocus)

			Focus.transform.position = new Vector3(currentSelection.transform.position.x, currentSelection.transform.position.y, Focus.transform.position.z);





		if (!subDialogShowing)
		{
			if (Game.Input.gui_back.WasPressed || Game.Input.pause.WasPressed)

				SetVisible(false);

		}

	}

}
