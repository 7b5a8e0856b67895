/*
 * Runs the title menu. Start queues the intro animations, requests title music, and shows Continue
 * and New Game Plus according to save data and completed runs. Update turns controls on the first
 * frame the menu contents are active. From then on it keeps the event system selection and focus
 * marker in line with ControlsEnabled. Buttons either open a confirmation that disables controls
 * until RestoreSelection, or start a coroutine that plays the enter sounds, waits two seconds and
 * loads through Loading.
 */
using FMODUnity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TitleScreen : MonoBehaviour
{
    public Animation m_Animation;
    [EventRef]
    public string[] m_EnterSound;

    public Settings settings;
    private bool ControlsEnabled;
    private GameObject lastSelected;
    [EventRef]
    public string TitleMusic;
    public bool ShowHumbleLogo = true;

    public Button ButtonNewGame;
    public Button ButtonContinue;
    public Button ButtonNewGamePlus;
    public RectTransform Focus;
    public RectTransform FocusWider;
    public RectTransform MenuContents;

    public AnimationClip DevLogoAnimation;
    public AnimationClip HumbleLogoAnimation;
    public AnimationClip TrainRideAnimation;
    public List<AnimationClip> GameLogoAnimations;

    /// <summary>
    /// Controls switch on automatically only once, and later they come back through
    /// RestoreSelection.
    /// </summary>
    bool firstRun = true;
    /// <summary>
    /// Kept across the confirmation, since StartNewGame takes no argument.
    /// </summary>
    private bool startingNewPlus;

    public GameObject LabelContainer;

    void Awake()
    {
        Cursor.visible = false;
        Dialogue.SetSaveLoad(false);
    }

    void Start()
    {
        Loading.SaveEnabled = true;
        UpdateSaveState();

        Game.Instance.m_Player.gameObject.SetActive(false);
        // One write is enough, because AudioManager keeps the started track playing after it
        // clears the request.
        Game.Audio.Music = TitleMusic;

        m_Animation.Stop();

        // Plays the first clip, then queues the optional logo clip, the train ride and each game
        // logo in list order.
        m_Animation.Play(DevLogoAnimation.name);

        if (ShowHumbleLogo)
        {
            m_Animation.PlayQueued(HumbleLogoAnimation.name);
        }

        m_Animation.PlayQueued(TrainRideAnimation.name);

        foreach (AnimationClip logoAnimation in GameLogoAnimations)
        {
            m_Animation.PlayQueued(logoAnimation.name);
        }

        Game.UI.m_Effects.FadeFromBlack(null, 3f);
        Game.UI.m_TaskUI.SetEnabled(false);
    }

    void Update()
    {
        if (MenuContents.gameObject.activeSelf)
        {
            if (!ControlsEnabled && firstRun)
            {
                firstRun = false;
                ControlsEnabled = true;
            }
        }

        bool somethingSelected = Game.Instance.m_EventSystem.currentSelectedGameObject != null;


        bool noModalBoxes = !Game.UI.ModalWindow.Visible && !Game.UI.Options.Visible;

        // With no modal open, selection follows ControlsEnabled. Enabled with nothing selected
        // selects New Game, and disabled with a selection clears it.
        if (noModalBoxes && somethingSelected != ControlsEnabled)
        {
            if (ControlsEnabled)
            {
                Game.Instance.m_EventSystem.SetSelectedGameObject(ButtonNewGame.gameObject);
            }
            else
            {
                Game.Instance.m_EventSystem.SetSelectedGameObject(null);
            }
        }

        // The focus marker shows only when controls are on, something is selected and no modal is
        // open.
        bool showFocus = ControlsEnabled && somethingSelected && noModalBoxes;
        Focus.gameObject.SetActive(showFocus);
        if (showFocus)
        {
            Focus.transform.position = Game.Instance.m_EventSystem.currentSelectedGameObject.transform.position;
        }
    }

    void SetControlsEnabled(bool enabled)
    {
        ControlsEnabled = enabled;

        // GetComponentsInChildren skips inactive objects by default, so hidden buttons keep their
        // interactable state.
        Button[] buttons = MenuContents.GetComponentsInChildren<Button>();
        for (int b = 0; b < buttons.Length; b++)
        {
            buttons[b].interactable = enabled;
        }
    }

    public void OnNewGameClicked(bool plus)
    {
        Debug.Log("CLICKED NEW GAME " + (plus ? "PLUS" : string.Empty));

        startingNewPlus = plus;
        // With a save present, confirming erases it through StartNewGame, and declining restores
        // the remembered selection.
        if (IsSaveAvailable())
        {
            SetControlsEnabled(false);
            lastSelected = Game.Instance.m_EventSystem.currentSelectedGameObject;
            Game.UI.ModalWindow.Show("Erase saved progress?", StartNewGame, RestoreSelection);
        }
        else
        {
            StartNewGame();
        }
    }

    private void StartNewGame()
    {
        Game.Instance.m_Save.Erase();
        UpdateSaveState();
        Game.PendingNewGamePlus = startingNewPlus;
        StartCoroutine(StartGameCoroutine(true));
    }


    IEnumerator StartGameCoroutine(bool newGame)
    {
        PlayAudioSelected();

        SetControlsEnabled(false);

        // This scaled-time wait gives the enter sounds time to play before loading.
        yield return new WaitForSeconds(2f);

        Game.Instance.m_Player.gameObject.SetActive(true);

        if (newGame)
        {
            // A new game always starts from the first story point.
            Loading.LoadFromPoint(settings.points[0]);
        }
        else
        {
            Loading.LoadFromSave();
        }
    }

    public void OnContinueClicked()
    {
        StartCoroutine(StartGameCoroutine(false));
    }

    public void OnOptionsClicked()
    {
        lastSelected = Game.Instance.m_EventSystem.currentSelectedGameObject;
        // Controls stay enabled here, and the modal check in Update leaves the selection alone
        // while options are open.
        Game.UI.Options.Show(RestoreSelection);
    }

    public void OnQuitClicked()
    {
        SetControlsEnabled(false);
        lastSelected = Game.Instance.m_EventSystem.currentSelectedGameObject;
        Game.UI.ModalWindow.Show("Quit game?", QuitGame, RestoreSelection);
    }

    public void RestoreSelection()
    {
        SetControlsEnabled(true);
        Game.Instance.m_EventSystem.SetSelectedGameObject(lastSelected);
    }

    void QuitGame()
    {
        Debug.Log("QUIT GAME!");
        Application.Quit();
    }

    bool IsSaveAvailable()
    {
        return Game.Instance.m_Save.HasSave(false);
    }

    bool HasNewGamePlus()
    {
        if(Game.Options.RunCompleted > 0)
        {
            return true;
        }
        return false;
    }

    void UpdateSaveState()
    {
        ButtonContinue.gameObject.SetActive(IsSaveAvailable());
        ButtonNewGamePlus.gameObject.SetActive(HasNewGamePlus());
    }

    private void PlayAudioSelected()
    {
        for (int s = 0; s < m_EnterSound.Length; s++)
        {
            Game.Audio.PlaySound(m_EnterSound[s]);
        }
    }
}
