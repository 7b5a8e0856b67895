// The title screen, its menu, boxes, options and music.
using UnityEngine;
using Xunit;
using static GameRun;

/// <summary>
/// Drives the title screen through a GameRun that each test opens in a using block, so it is
/// disposed before the next one starts. Tests feed key presses, then check the selected object, the
/// open windows, the stored prefs and the run's log. Menu and Title look objects up by scene path
/// on every access, so they always resolve against the run that is live. The prefs passed to
/// GameRun decide which buttons show: a save shows Continue, and a completed run shows New Game
/// Plus.
/// </summary>
public class TitleTests
{
    /// <summary>
    /// Paths are relative to MenuContents, so Menu("Quit") finds "TitleScreen/MenuContents/Quit".
    /// GameObject.Find returns null for a missing child, which would make the comparisons with
    /// Selected fail.
    /// </summary>
    static GameObject Menu(string name) => GameObject.Find("TitleScreen/MenuContents/" + name);

    /// <summary>
    /// GameObject.Find returns null when no TitleScreen exists, and GetComponent on that null
    /// throws.
    /// </summary>
    static TitleScreen Title => GameObject.Find("TitleScreen").GetComponent<TitleScreen>();

    [Fact]
    public void TitleFadesInPlaysMusicAndFocusFollowsSelection()
    {
        using (var run = new GameRun())
        {
            run.Frames(MenuShown);
            Assert.Contains("FMOD start event:/music/title", run.Log);
            Assert.Contains("FMOD bus:/Music volume 1", run.Log);
            // A fade that has not fully finished leaves alpha above 0 and fails here.
            Assert.Equal(0f, Game.UI.m_Effects.m_TravelFade.color.a);
            Assert.Equal(Menu("NewGame"), Selected);
            Assert.False(Title.ButtonContinue.gameObject.activeSelf);
            Assert.False(Title.ButtonNewGamePlus.gameObject.activeSelf);

            // One DownArrow moves from NewGame straight to Options, so the hidden Continue and New
            // Game Plus buttons are skipped by navigation.
            run.Press(KeyCode.DownArrow, 5);
            Assert.Equal(Menu("Options"), Selected);
            // The Focus marker is moved onto the selected item's position.
            Assert.Equal(Menu("Options").transform.position, GameObject.Find("TitleScreen/Focus").transform.position);
            run.Press(KeyCode.UpArrow, 5);
            Assert.Equal(Menu("NewGame"), Selected);
        }
    }

    [Fact]
    public void ContinueAndNewGamePlusShowOnlyWithASaveAndAFinishedRun()
    {
        using (var run = new GameRun(Prefs(save: true)))
        {
            run.Frames(MenuShown);
            Assert.True(Title.ButtonContinue.gameObject.activeSelf);
            Assert.False(Title.ButtonNewGamePlus.gameObject.activeSelf);
        }
        using (var run = new GameRun(Prefs(save: false, runsCompleted: 1)))
        {
            run.Frames(MenuShown);
            Assert.False(Title.ButtonContinue.gameObject.activeSelf);
            Assert.True(Title.ButtonNewGamePlus.gameObject.activeSelf);
        }
    }

    [Fact]
    public void NewGameOverASaveAsksToEraseNoReturnsYesErases()
    {
        using (var run = new GameRun(Prefs(save: true)))
        {
            run.Frames(MenuShown);
            // With a save present, Return on New Game opens the erase prompt instead of starting a
            // game.
            run.Press(KeyCode.Return);
            Assert.True(Game.UI.ModalWindow.Visible);
            Assert.Equal("Erase saved progress?", Game.UI.ModalWindow.MessageLabel.text);
            Assert.Equal(Game.UI.ModalWindow.ButtonNo.gameObject, Selected);

            // The prompt's focus starts on No, so this Return cancels, leaves the save intact and
            // puts focus back on NewGame.
            run.Press(KeyCode.Return);
            Assert.False(Game.UI.ModalWindow.Visible);
            Assert.Equal(Menu("NewGame"), Selected);
            Assert.True(Game.Instance.m_Save.HasSave(false));

            // This reopens the prompt, and LeftArrow moves focus from No to Yes. Confirming erases
            // the save, hides Continue and starts the new game.
            run.Press(KeyCode.Return);
            run.Press(KeyCode.LeftArrow, 5);
            run.Press(KeyCode.Return, 5);
            Assert.False(Game.Instance.m_Save.HasSave(false));
            Assert.False(Title.ButtonContinue.gameObject.activeSelf);
            Assert.Contains("CLICKED NEW GAME", run.Log);
        }
    }

    [Fact]
    public void OptionsToggleAndStepVolumesSaveThemEncryptedAndSetTheBuses()
    {
        using (var run = new GameRun())
        {
            run.Frames(MenuShown);
            run.Press(KeyCode.DownArrow, 5);
            // One DownArrow reaches Options, and Return opens the options panel.
            run.Press(KeyCode.Return, 5);
            Assert.True(Game.UI.Options.Visible);
            // The first Return toggles sound to 0, and the SFX bus follows at 0.
            run.Press(KeyCode.Return, 5);
            Assert.Equal(0f, Game.Options.SoundVolume);
            Assert.Contains("FMOD bus:/SFX volume 0", run.Log);
            run.Press(KeyCode.Return, 5);
            for (int i = 0; i < 12; i++)
            {
                run.Press(KeyCode.RightArrow, 5);
            }
            Assert.Equal(200f, Game.Options.SoundVolume);
            // The log shows bus volume 2 for SoundVolume 200, so the bus gets the option value
            // divided by 100. The music bus at 1 on the title fits the same rule.
            Assert.Contains("FMOD bus:/SFX volume 2", run.Log);
            run.Press(KeyCode.DownArrow, 5);
            run.Press(KeyCode.DownArrow, 5);
            // Two DownArrows reach difficulty, and LeftArrow steps it down to Easy.
            run.Press(KeyCode.LeftArrow, 5);
            Assert.Equal(Game.Difficulty.Easy, Game.Options.Difficulty);

            string stored = PlayerPrefs.GetString("Options");
            // The plain field name is absent, so the stored string is not raw JSON. Decrypt with
            // false turns it back into JSON that FromJson reads as OptionsData.
            Assert.DoesNotContain("SoundVolume", stored);
            Assert.Equal(200f, JsonUtility.FromJson<OptionsData>(SaveGame.Decrypt(stored, false)).SoundVolume);

            // Backspace closes the panel and hands focus back to the Options item that opened it.
            run.Press(KeyCode.Backspace, 5);
            Assert.False(Game.UI.Options.Visible);
            Assert.Equal(Menu("Options"), Selected);
        }
    }

    [Fact]
    public void QuitAsksThenEndsTheProgram()
    {
        using (var run = new GameRun())
        {
            run.Frames(MenuShown);
            // Two DownArrows from NewGame reach Quit, because the hidden buttons are skipped.
            run.Press(KeyCode.DownArrow, 5);
            run.Press(KeyCode.DownArrow, 5);
            Assert.Equal(Menu("Quit"), Selected);
            run.Press(KeyCode.Return, 5);
            Assert.Equal("Quit game?", Game.UI.ModalWindow.MessageLabel.text);
            // LeftArrow moves focus from No to Yes before confirming.
            run.Press(KeyCode.LeftArrow, 5);
            run.Press(KeyCode.Return, 5);
            Assert.True(Engine.QuitRequested);
            Assert.Contains("QUIT GAME!", run.Log);
        }
    }
}
