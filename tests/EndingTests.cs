// Credits, New Game+ and achievements: the fight's combat_win goes to
// Limbic/CouncilLounge, whose entry plays Ch13Ending, which goes to the credits.
using UnityEngine;
using Xunit;
using static GameRun;

public class EndingTests
{
    /// <summary>
    /// Reads the options back from the stored "Options" pref through SaveGame.Decrypt and FromJson,
    /// so asserts on Saved check what was persisted, not only the live Game.Options.
    /// </summary>
    static OptionsData Saved => JsonUtility.FromJson<OptionsData>(SaveGame.Decrypt(PlayerPrefs.GetString("Options"), false));

    [Fact]
    public void CreditsCountAFullRunAndTheFirstUnlocksNewGamePlus()
    {
        // Starting at Ch1Intro's combat_win sends the run through Limbic/CouncilLounge into the
        // credits, and it counts as the first completed run.
        using (var run = StartAt("Town/StreetStart", "Ch1Intro/combat_win", Prefs()))
        {
            run.Talk("RUN COMPLETED 1");
            Assert.Contains("? TRIGGER enter_Limbic_CouncilLounge", run.Log);
            Assert.Contains("NEW GAME+ just unlocked!", run.Log);
            Assert.Equal("Credits", Scene);
            Assert.Equal(1, Saved.RunCompleted);

            run.Press(KeyCode.Space, 240);
            // The Space press must not yet fire newGamePlusUnlocked; the credits still reach their
            // NEW GAME+ dialogue and then reload the Title.
            Assert.DoesNotContain("newGamePlusUnlocked", run.Log);
            run.Until("Credits Dialogue NEW GAME+ unlocked!", 1200);
            run.Talk("GAME INSTANCE AWAKE");
            Assert.Equal("Title", Scene);
        }
    }

    [Fact]
    public void OnlyALoungeRunCountsAndLaterRunsEndOnTheTitleOrHardmodeFinished()
    {
        using (var run = StartAt("Town/StreetStart", "Ch1Shop", Prefs()))
        {
            // Jumps straight to the credits from a Ch1Shop start that never passed the lounge, so
            // the credits report the run as incomplete.
            Game.cutscene.gotoRoom("Credits", "CreditsStart");
            run.Until("FULL run incomplete!");
            run.Frames(310);
            run.Press(KeyCode.Space, 5);
            // Searching only the log after "FULL run" proves the game restarted after the
            // incomplete message, not before it.
            Assert.Contains("GAME INSTANCE AWAKE", run.Log.Substring(run.Log.IndexOf("FULL run")));
            Assert.Equal(0, Game.Options.RunCompleted);
        }
        // A second lounge ending, with one run already saved: it raises the count to 2 and grants
        // FINISH_THE_GAME, but no new unlock fires.
        using (var run = StartAt("Limbic/CouncilLounge", "Ch13Ending/enter_Limbic_CouncilLounge", Prefs(runsCompleted: 1)))
        {
            run.Talk("RUN COMPLETED 2");
            Assert.Contains("ACHIEVEMENT FINISH_THE_GAME", run.Log);
            run.Frames(1300);
            Assert.DoesNotContain("TRIGGER newGamePlusUnlocked", run.Log);
            Assert.Equal("Title", Scene);
        }
        using (var run = StartAt("Limbic/CouncilLounge", "Ch13Ending/enter_Limbic_CouncilLounge", Prefs(runsCompleted: 1), newGamePlus: true))
        {
            run.Talk("HARD MODE just finished!");
            run.Frames(310);
            Engine.Press(KeyCode.Space);   // past the delay, Space ends the credits
            run.Talk("Credits Dialogue You finished NEW GAME+");
            // The count was 1 in the prefs, so 2 shows the hard-mode run was counted and saved.
            Assert.Equal(2, Saved.RunCompleted);
        }
        using (var run = StartAt("Town/YardStart", "Ch1Shop", Prefs()))   // the Yard won, from the Shop: the short credits
        {
            run.Until(() => Game.cutscene.currentQuest.name == "Ch1Intro", 10);   // whose knots answer the fight
            // Fires the combat's own win trigger, so the fight is won without being played.
            Game.trigger(Combat.Instance.WinTrigger);
            run.Talk("ACHIEVEMENT DEFEAT_THE_MASTA");
            Assert.Equal("ShortCredits", Scene);
            // Mastery is saved, while the run count stays 0 and no RUN COMPLETED line is logged,
            // because the short credits do not count a run.
            Assert.True(Saved.Mastery);
            run.Frames(1300);
            Assert.DoesNotContain("RUN COMPLETED", run.Log);
            Assert.Equal(0, Saved.RunCompleted);
            Assert.Equal("Title", Scene);
        }
    }

    [Fact]
    public void NewGamePlusStartsAHardSaveThatTheOptionsShowAndLock()
    {
        using (var run = new GameRun(Prefs(runsCompleted: 1)))
        {
            run.Frames(MenuShown);
            run.Press(KeyCode.DownArrow, 5);
            Assert.Equal("NewGamePlus", Selected.name);
            run.Press(KeyCode.Return, 200);
            Assert.Contains("CLICKED NEW GAME PLUS", run.Log);
            Assert.Equal("Town", Scene);
            Assert.True(Game.SaveData.newGamePlus);
            Assert.Equal(Game.Difficulty.Hard, Game.Options.GetDifficulty());
            // Hard shows both in Options.GetDifficulty and in the cutscene's HARDMODE setting.
            Assert.Equal("1", Game.cutscene.getSetting("HARDMODE"));

            run.Press(KeyCode.Escape, 5);
            run.Press(KeyCode.DownArrow, 5);
            run.Press(KeyCode.Return, 5);
            run.Press(KeyCode.DownArrow, 5);
            run.Press(KeyCode.DownArrow, 5);
            // Escape and these arrow presses lead to the Difficulty control, which the selection's
            // name confirms; the last Left press would change an unlocked value.
            run.Press(KeyCode.LeftArrow, 5);
            Assert.Equal("Difficulty", Selected.name);
            Assert.Equal("NEW GAME+", Game.UI.Options.DifficultyValue.text);
            // The label shows NEW GAME+ while the stored Difficulty stays Normal, so GetDifficulty
            // gives Hard from the save, not from this setting.
            Assert.Equal(Game.Difficulty.Normal, Game.Options.Difficulty);
        }
    }
}
