// Jobs 18 (credits), 5 (New Game+) and 21 (achievements): the fight's combat_win goes to
// Limbic/CouncilLounge, whose entry plays Ch13Ending, which goes to the credits.
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class EndingTests
{
    /// <summary>From the title, loads a story point as the debug menu does (newGamePlus: its "Next Hardmode").</summary>
    static void LoadPoint(GameRun run, string sceneRoom, string questKnot, bool newGamePlus = false)
    {
        Game.PendingNewGamePlus = newGamePlus;
        Loading.LoadFromPoint(new Settings.StoryPoint { sceneRoom = sceneRoom, questKnot = questKnot });
        run.Frames(30);
    }

    /// <summary>Closes lines with Space until text is logged.</summary>
    static void Talk(GameRun run, string text)
    {
        int from = run.Log.Length;
        for (int i = 0; i < 60 && run.Log.IndexOf(text, from) < 0; i++) run.Press(KeyCode.Space, 30);
        Assert.Contains(text, run.Log.Substring(from));
    }

    static string Scene => SceneManager.GetActiveScene().name;

    static int RunsSaved => JsonUtility.FromJson<OptionsData>(SaveGame.Decrypt(PlayerPrefs.GetString("Options"), false)).RunCompleted;

    [Fact]
    public void CreditsCountAFullRunAndTheFirstUnlocksNewGamePlus()
    {
        using (var run = new GameRun(TitleTests.Prefs(save: false)))
        {
            LoadPoint(run, "Town/StreetStart", "Ch1Intro/combat_win");
            Talk(run, "RUN COMPLETED 1");
            Assert.Contains("? TRIGGER enter_Limbic_CouncilLounge", run.Log);
            Assert.Contains("NEW GAME+ just unlocked!", run.Log);
            Assert.Equal("Credits", Scene);
            Assert.Equal(1, RunsSaved);

            run.Press(KeyCode.Space, 240);
            Assert.DoesNotContain("newGamePlusUnlocked", run.Log);
            run.Until("Credits Dialogue NEW GAME+ unlocked!", 1200);
            Talk(run, "GAME INSTANCE AWAKE");
            run.Frames(200);
            Assert.Equal("Title", Scene);
            Assert.True(GameObject.Find("TitleScreen").GetComponent<TitleScreen>().ButtonNewGamePlus.gameObject.activeSelf);
        }
    }

    [Fact]
    public void OnlyALoungeRunCountsAndLaterRunsEndOnTheTitleOrHardmodeFinished()
    {
        using (var run = new GameRun(TitleTests.Prefs(save: false)))
        {
            LoadPoint(run, "Town/StreetStart", "Ch1Shop");
            Game.cutscene.gotoRoom("Credits", "CreditsStart");
            run.Until("FULL run incomplete!");
            run.Frames(310);
            run.Press(KeyCode.Space, 5);
            Assert.Contains("GAME INSTANCE AWAKE", run.Log.Substring(run.Log.IndexOf("FULL run")));
            Assert.Equal(0, Game.Options.RunCompleted);
        }
        using (var run = new GameRun(TitleTests.Prefs(save: false, runsCompleted: 1)))
        {
            LoadPoint(run, "Limbic/CouncilLounge", "Ch13Ending/enter_Limbic_CouncilLounge");
            Talk(run, "RUN COMPLETED 2");
            run.Frames(1300);
            Assert.DoesNotContain("TRIGGER newGamePlusUnlocked", run.Log);
            Assert.Equal("Title", Scene);
        }
        using (var run = new GameRun(TitleTests.Prefs(save: false, runsCompleted: 1)))
        {
            LoadPoint(run, "Limbic/CouncilLounge", "Ch13Ending/enter_Limbic_CouncilLounge", newGamePlus: true);
            Talk(run, "HARD MODE just finished!");
            run.Frames(310);
            Talk(run, "Credits Dialogue You finished NEW GAME+");
            Assert.Equal(2, RunsSaved);
        }
    }

    [Fact]
    public void NewGamePlusStartsAHardSaveThatTheOptionsShowAndLock()
    {
        using (var run = new GameRun(TitleTests.Prefs(save: true, runsCompleted: 1)))
        {
            run.Frames(170);
            run.Press(KeyCode.DownArrow, 5);
            run.Press(KeyCode.DownArrow, 5);
            Assert.Equal("NewGamePlus", UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name);
            run.Press(KeyCode.Return, 5);
            Assert.Equal("Erase saved progress?", Game.UI.ModalWindow.MessageLabel.text);
            run.Press(KeyCode.LeftArrow, 5);
            run.Press(KeyCode.Return, 200);
            Assert.Contains("CLICKED NEW GAME PLUS", run.Log);
            Assert.Equal("Town", Scene);
            Assert.True(Game.SaveData.newGamePlus);
            Assert.Equal(Game.Difficulty.Hard, Game.Options.GetDifficulty());
            Assert.Equal("1", Game.cutscene.getSetting("HARDMODE"));

            Game.UI.Options.Show(null);
            run.Press(KeyCode.DownArrow, 5);
            run.Press(KeyCode.DownArrow, 5);
            run.Press(KeyCode.LeftArrow, 5);
            Assert.Equal("Difficulty", UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name);
            Assert.Equal("NEW GAME+", Game.UI.Options.DifficultyValue.text);
            Assert.Equal(Game.Difficulty.Normal, Game.Options.Difficulty);
        }
    }

    [Fact]
    public void AchievementsComeFromTheStoryAndFromMastery()
    {
        using (var run = new GameRun(TitleTests.Prefs(save: false)))
        {
            LoadPoint(run, "Limbic/CouncilLounge", "Ch13Ending/enter_Limbic_CouncilLounge");
            Talk(run, "ACHIEVEMENT FINISH_THE_GAME");
            run.Until("DESTROYING GAME DUPLICATE");
            GameObject.Find("CreditsScreen").GetComponent<Credits>().GotMastery = true;
            run.Frames(1);
            Assert.Contains("ACHIEVEMENT DEFEAT_THE_MASTA", run.Log);
            Assert.True(OptionsData.Load().Mastery);
            Game.cutscene.play("achievement", "FINISH_THE_GAME");
            Game.cutscene.play("achievement", "NO_SUCH_THING");
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(run.Log, "ACHIEVEMENT FINISH_THE_GAME"));
            Assert.Contains("UNKNOWN ACHIEVEMENT NO_SUCH_THING", run.Log);
        }
    }
}
