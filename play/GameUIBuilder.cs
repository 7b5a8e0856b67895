// The Game object's UI (GameUI and every panel the scripts reach), placeholder art. UI positions
// are screen pixels (1920 x 1080); GameUI sits at the centre.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the game's UI under the given parent: GameUI at (960, 540), then one private builder per
/// panel (task phone, combat, message window, pause, options, modal) whose returned component is
/// stored on GameUI. Many panels and children start inactive, and legacy Animation clips turn them
/// on and off through animation events that an AnimationActivator on the animated object resolves
/// by the target's object name. Because the activator's lookup takes the first target with that
/// name, the names inside one activator must stay distinct. GameBuilder finds "Shake" and
/// "UltraAttack" by name after Build returns, so those two direct children must keep their names.
/// </summary>
public static class GameUIBuilder
{
    /// <summary>Hint objects (Hints finds them by the name after "hint_" in an ink tag).</summary>
    public static readonly List<string> HintNames = new List<string> { "move", "action" };

    /// <summary>Full portraits: container name -> sprite names ("Name_expression").</summary>
    public static readonly Dictionary<string, string[]> Portraits = new Dictionary<string, string[]>
    {
        { "Tris", new[] { "Tris_base", "Tris_Party_base" } },
        { "Luka", new[] { "Luka_base", "Luka_happy" } },
        { "Brain", new[] { "Brain_base" } },
    };

    /// <summary>Talking portraits (AnimatedSprites "idle", "talk"), for speakers with no full portrait.</summary>
    public static readonly List<string> TalkingPortraits = new List<string> { "Cat" };

    /// <summary>
    /// The typing sound that Typer gives every TextType, so the task text and the message window
    /// use the same letter sound.
    /// </summary>
    const string Letter = "event:/ui/text_letter";

    public static GameUI Build(GameObject parent)
    {
        var go = Make.Rect("GameUI", parent, 960, 540).gameObject;
        var ui = go.AddComponent<GameUI>();
        // An empty rect that GameBuilder reaches with transform.Find("Shake") for the camera
        // controller's shake; renaming it or moving it deeper leaves that lookup null.
        Make.Rect("Shake", go);
        ui.m_TaskUI = TaskUI(go);
        ui.m_CombatUI = CombatUI(go);
        ui.m_Hints = Make.Rect("Hints", go).gameObject.AddComponent<Hints>();
        // Each hint object is named by the bare hint ("move"), while its sprite carries the prefix
        // ("hint_move"). All of them start hidden at (0, -300).
        foreach (var hint in HintNames) Make.Image(hint, ui.m_Hints.gameObject, "hint_" + hint, 0, -300, false);
        ui.m_Message = Message(go);

        var saving = Make.Rect("Saving", go, 860, -480).gameObject;
        var icon = Make.Image("SavingIcon", saving, "saving", active: false).gameObject;
        // Shows puts the icon on Saving's activator and gives the 2 s "saving" clip an Activate
        // event at 0 s and a Deactivate event at 2 s. The icon is visible only while that clip
        // plays; the events reach Saving because its Animation sits there.
        ui.savingAnimation = Make.Anim(saving, Make.Shows(saving, Make.Clip("saving", 2f), icon));

        // GameBuilder reads this Animation through transform.Find("UltraAttack"). Its two clips
        // are 0.5 s long and carry no events.
        Make.Anim(Make.Rect("UltraAttack", go).gameObject, "ultraAttackPortraitTris", "ultraAttackPortraitSubris");
        ui.pause = Pause(go);
        ui.Options = Options(go);
        ui.ModalWindow = Modal(go);

        var effects = ui.m_Effects = Make.Rect("Effects", go).gameObject.AddComponent<Effects>();
        effects.audioDoor = "event:/effects/door";
        // The fade image is created active and tinted black.
        effects.m_TravelFade = Make.Image("Fade", effects.gameObject, "fade");
        effects.m_TravelFade.color = Color.black;
        return ui;
    }

    static TextType Typer(GameObject go, TMP_Text field)
    {
        var typer = go.AddComponent<TextType>();
        typer.m_TMTextField = field;
        typer.audioLetter = Letter;
        return typer;
    }

    static UITask TaskUI(GameObject parent)
    {
        var go = Make.Rect("TaskUI", parent).gameObject;
        var task = go.AddComponent<UITask>();
        task.audioTask = "event:/ui/new_task";

        // The phone slides in and out: its clips show and hide it.
        var slot = Make.Rect("PhoneSlot", go, 700, -250).gameObject;
        // The show clip fires Activate("Phone") at 0 s and the hide clip fires Deactivate("Phone")
        // at 0.5 s, its default length. The phone is therefore visible from the start of one clip
        // to the end of the other. The name is only resolved when an event fires, so the "Phone"
        // image made next and registered on slot's activator must keep that exact name.
        task.m_Phone = Make.Anim(slot, Make.Event(Make.Clip("taskPhoneShow"), 0, "Activate", "Phone"),
            Make.Event(Make.Clip("taskPhoneHide"), 0.5f, "Deactivate", "Phone"));
        var phone = Make.Image("Phone", slot, "phone", active: false).gameObject;
        Make.Activator(slot, phone);
        // Placed under the phone, so it hides with it, 60 px above the phone's centre.
        task.m_MochiPhone = Make.AnimSprite(Make.Image("MochiPhone", phone, "mochiPhone_idle", 0, 60).gameObject, "mochiPhone", "idle", "talk");
        // The TextType sits on the slot, which stays active, while its text field lives inside the
        // phone, which is toggled.
        task.taskTextType = Typer(slot, Make.Text("TaskText", phone, "", 0, -20));

        var mochi = Make.Rect("MochiCornerAnim", go, 880, 470).gameObject;
        task.m_MochiCornerAnimated = Make.Anim(mochi, "mochiRock");
        task.m_MochiCorner = Make.AnimSprite(Make.Image("MochiCorner", mochi, "mochiCorner_idle").gameObject, "mochiCorner", "idle", "shake");
        // Subris's corner shares Mochi's spot (880, 470) but starts inactive, while Mochi's starts
        // active.
        var subris = Make.Rect("SubrisCornerAnim", go, 880, 470, false).gameObject;
        task.m_SubrisCornerAnimated = Make.Anim(subris, "subrisTaskHop");
        task.m_SubrisCorner = Make.AnimSprite(Make.Image("SubrisCorner", subris, "subrisCorner_idle").gameObject, "subrisCorner", "idle", "shake");
        return task;
    }

    static MessageWindow Message(GameObject parent)
    {
        var go = Make.Rect("MessageWindow", parent, 0, -380, false).gameObject;
        var msg = go.AddComponent<MessageWindow>();
        msg.m_TextPanel = Make.Rect("TextPanel", go, 0, -48);
        Make.Image("Box", msg.m_TextPanel.gameObject, "message_box");
        msg.m_Label = Make.Text("Label", msg.m_TextPanel.gameObject);
        msg.textType = Typer(msg.m_TextPanel.gameObject, msg.m_Label);
        // The "more" marker starts hidden, at (400, -40) inside the text panel.
        msg.textType.m_More = Make.Image("More", msg.m_TextPanel.gameObject, "more", 400, -40, false).gameObject;

        msg.m_CharacterNamePanel = Make.Rect("NamePanel", go, -400, 40);
        msg.m_CharacterName = Make.Text("Name", msg.m_CharacterNamePanel.gameObject);
        msg.m_Portrait = Make.Rect("Portrait", go, 58, 44);
        msg.m_TalkingPortraits = new List<AnimatedSprite>();
        foreach (var name in TalkingPortraits)
            msg.m_TalkingPortraits.Add(Make.AnimSprite(Make.Image(name, msg.m_Portrait.gameObject, name.ToLower() + "_idle", 0, 0, false).gameObject, name.ToLower(), "idle", "talk"));
        msg.FullPortraits = new List<PortraitContainer>();
        foreach (var p in Portraits)
        {
            // One container per entry, named by its key, with sprites in the listed order. For
            // example, "Tris" holds Tris_base, then Tris_Party_base.
            var container = ScriptableObject.CreateInstance<PortraitContainer>();
            container.name = p.Key;
            container.sprites = Make.Sprites(p.Value);
            msg.FullPortraits.Add(container);
        }
        // Starts with no sprite, at (-600, 44) beside the box.
        msg.FullPortrait = Make.Image("FullPortrait", go, null, -600, 44);

        msg.m_OptionsPanel = Make.Rect("OptionsPanel", go, 0, 100);
        msg.m_OptionsList = Make.Rect("OptionsList", msg.m_OptionsPanel.gameObject);
        // The option template starts inactive with a fixed 600 x 40 size.
        var item = Make.Rect("Option", msg.m_OptionsList.gameObject, 0, 0, false);
        item.sizeDelta = new Vector2(600, 40);
        msg.m_OptionTemplate = item.gameObject.AddComponent<TextOptionItem>();
        msg.m_OptionTemplate.m_RectTransform = item;
        msg.m_OptionTemplate.m_Text = Make.Text("Text", item.gameObject);
        msg.m_OptionFocus = Make.Image("OptionFocus", go, "option_focus").rectTransform;
        return msg;
    }

    static PauseMenu Pause(GameObject parent)
    {
        var go = Make.Rect("PauseMenu", parent, 0, 0, false).gameObject;
        var pause = go.AddComponent<PauseMenu>();
        Make.Image("Background", go, "pause_background");
        pause.MenuContents = Make.Rect("MenuContents", go);
        var menu = pause.MenuContents.gameObject;
        pause.ButtonContinue = Make.Button("Continue", menu, "CONTINUE", 0, 60, pause.OnPauseContinueClicked);
        var options = Make.Button("Options", menu, "OPTIONS", 0, 0, pause.OnPauseOptionsClicked);
        pause.ButtonQuit = Make.Button("Quit", menu, "QUIT", 0, -60, pause.OnPauseQuitClicked);
        // Up/Down run Continue, Options, Quit with no wrap-around: Continue has no Up and Quit has
        // no Down. The Options button is wired only through its click listener and this chain, not
        // stored on PauseMenu.
        Make.Nav(true, pause.ButtonContinue, options, pause.ButtonQuit);
        pause.Focus = Make.Image("Focus", go, "focus_frame").rectTransform;
        return pause;
    }

    static OptionsMenu Options(GameObject parent)
    {
        var go = Make.Rect("OptionsMenu", parent, 0, 0, false).gameObject;
        var options = go.AddComponent<OptionsMenu>();
        Make.Image("Background", go, "options_background");
        options.ButtonSound = Make.Button("Sound", go, "SOUND", -100, 120, options.OnSoundClicked);
        // Each value label is an empty child of its button, 300 px to the button's right, so it
        // moves with the button.
        options.SoundValue = Make.Text("Value", options.ButtonSound.gameObject, "", 300, 0);
        // The EventTrigger sends move events on this button to OnSoundMoved. Up/Down between
        // buttons come from the explicit Nav below.
        Make.OnMove(options.ButtonSound, options.OnSoundMoved);
        options.ButtonMusic = Make.Button("Music", go, "MUSIC", -100, 40, options.OnMusicClicked);
        options.MusicValue = Make.Text("Value", options.ButtonMusic.gameObject, "", 300, 0);
        Make.OnMove(options.ButtonMusic, options.OnMusicMoved);
        options.ButtonDifficulty = Make.Button("Difficulty", go, "DIFFICULTY", -100, -40, options.OnDifficultyClicked);
        options.DifficultyValue = Make.Text("Value", options.ButtonDifficulty.gameObject, "", 300, 0);
        Make.OnMove(options.ButtonDifficulty, options.OnDifficultyMoved);
        var back = Make.Button("Back", go, "BACK", -100, -120, options.OnBackClicked);
        // Up/Down run Sound, Music, Difficulty, Back without wrapping.
        Make.Nav(true, options.ButtonSound, options.ButtonMusic, options.ButtonDifficulty, back);
        options.ScrubNote = Make.Text("ScrubNote", go, "", 0, -200);
        options.Focus = Make.Image("Focus", go, "focus_frame").rectTransform;
        return options;
    }

    static UIModalWindow Modal(GameObject parent)
    {
        var go = Make.Rect("ModalWindow", parent).gameObject;
        var modal = go.AddComponent<UIModalWindow>();
        // The ModalWindow object stays active; only its Content starts hidden.
        modal.Content = Make.Rect("Content", go, 0, 0, false).gameObject;
        Make.Image("Background", modal.Content, "modal_background");
        modal.MessageLabel = Make.Text("Message", modal.Content, "", 0, 40);
        modal.ButtonYes = Make.Button("Yes", modal.Content, "YES", -100, -40, modal.YesClicked);
        modal.ButtonNo = Make.Button("No", modal.Content, "NO", 100, -40, modal.NoClicked);
        // Horizontal: Yes's Right is No and No's Left is Yes, and nothing lies beyond either.
        Make.Nav(false, modal.ButtonYes, modal.ButtonNo);
        modal.Focus = Make.Image("Focus", modal.Content, "focus_frame").rectTransform;
        return modal;
    }

    static CombatUI CombatUI(GameObject parent)
    {
        var go = Make.Rect("CombatUI", parent, 0, 0, false).gameObject;
        var ui = go.AddComponent<CombatUI>();
        ui.m_PlayerStats = Make.Rect("PlayerStats", go, -700, 420);
        var stats = ui.m_PlayerStats.gameObject;
        ui.m_HealthFillA = Make.Image("HealthFillA", stats, "health_fill");
        ui.m_HealthFillB = Make.Image("HealthFillB", stats, "health_fill_back");
        ui.m_PlayerHealthAnimation = Make.Anim(stats, "playerHealthFull", "playerHealthDepleting");
        ui.m_PlayerMomentumBar = Make.Image("MomentumBar", stats, "momentum_bar", 0, -30);
        ui.m_SpecialMeter = Make.Rect("SpecialMeter", stats, 0, -60).gameObject;
        ui.m_PlayerSpecialBar = Make.Image("SpecialBar", ui.m_SpecialMeter, "special_bar");
        ui.m_HaruGlow = Make.Image("HaruGlow", ui.m_SpecialMeter, "haru_glow", 0, 0, false);
        ui.m_PlayerBuff = Make.Image("Buff", stats, null, 0, -90, false);
        ui.m_PlayerBuff2 = Make.Image("Buff2", stats, null, 40, -90, false);
        // Seven buff sprites, in this order, from "break" to "second-wind-a".
        ui.m_BuffSprites = Make.Sprites("break", "rage", "depression-b", "anxiety-a", "rookies-finesse-a", "last-stand-a", "second-wind-a");
        ui.m_MomentumColorPlayer = Color.green;
        ui.m_MomentumColorEnemy = Color.white;
        // All four damage grades are white; only a critical hit is cyan.
        ui.m_DamageColorGrade1 = ui.m_DamageColorGrade2 = ui.m_DamageColorGrade3 = ui.m_DamageColorGrade4 = Color.white;
        ui.m_DamageColorCritical = Color.cyan;
        ui.m_BuffColorRF = ui.m_BuffColorLastStand = ui.m_BuffColorSecondWind = Color.white;

        ui.m_DamagePopupContainer = Make.Rect("DamagePopups", go);
        // The popup template starts inactive inside the popups container.
        var popup = Make.Rect("DamagePopup", ui.m_DamagePopupContainer.gameObject, 0, 0, false);
        ui.m_DamagePopupTemplate = popup.gameObject.AddComponent<Popup>();
        ui.m_DamagePopupTemplate.m_RectTransform = popup;
        ui.m_DamagePopupTemplate.Textfield = Make.Text("Text", popup.gameObject);

        var damage = Make.Rect("Damage", go).gameObject;
        ui.m_DamageAnimation = Make.Anim(damage, "damagePop", "damageHide");
        ui.m_DamageText = Make.Text("Text", damage);
        ui.m_DamageCritical = Make.Image("Critical", damage, "critical", 0, 30, false).gameObject;

        ui.m_CombatVictory = Make.Rect("Victory", go, 0, 0, false).gameObject.AddComponent<UICombatVictory>();
        ui.m_CombatVictory.m_VictoryImage = Make.Image("Image", ui.m_CombatVictory.gameObject, null);
        ui.m_CombatVictory.Continue = Make.Text("Continue", ui.m_CombatVictory.gameObject, "CONTINUE", 0, -300, false).gameObject;

        var over = ui.m_CombatGameOver = Make.Rect("GameOver", go, 0, 0, false).gameObject.AddComponent<UICombatGameOver>();
        Make.Text("Title", over.gameObject, "GAME OVER", 0, 100);
        over.MenuContents = Make.Rect("MenuContents", over.gameObject, 0, -100, false).gameObject;
        // The two game over options share one row, at x = -150 and x = 150.
        over.m_MenuOptions = new[] { LegacyText("Retry", over.MenuContents, "RETRY", -150), LegacyText("Title", over.MenuContents, "TITLE", 150) };
        over.m_MenuFocus = Make.Image("Focus", over.MenuContents, "focus_frame");

        ui.SlideDoorAnimation = Make.Anim(Make.Image("SlideDoors", go, "slide_doors", 0, 0, false).gameObject, "slideDoorsInTris", "slideDoorsInSubris");
        ui.m_PopupGuardBreak = Make.Anim(Make.Image("GuardBreak", go, "guard_break", 0, 200, false).gameObject, "guardBreak");
        ui.m_TurnTransition = Make.Anim(Make.Rect("TurnTransition", go).gameObject, "combatTurnPlayer", "combatTurnEnemy");
        ui.m_TurnDial = Make.Anim(Make.Image("TurnDial", go, "turn_dial", 800, 420).gameObject, "turnDialPlayer", "turnDialEnemy");

        ui.m_MoveHints = Make.Rect("MoveHints", go, 0, 0, false).gameObject;
        ui.CheatHintParry = Make.Text("Parry", ui.m_MoveHints, "", 0, 60);
        ui.CheatHintAttackLight = Make.Text("AttackLight", ui.m_MoveHints, "", 0, 20);
        ui.CheatHintAttackHeavy = Make.Text("AttackHeavy", ui.m_MoveHints, "", 0, -20);
        ui.CheatHintUltra = Make.Text("Ultra", ui.m_MoveHints, "", 0, -60);
        ui.CheatSheetIcon = Make.Image("CheatSheetIcon", go, "cheat_sheet", 880, -480).gameObject;
        ui.CheatSheetIconTooltip = Make.Text("Tooltip", ui.CheatSheetIcon, "", -40, 0);

        ui.challengeMode = Make.Rect("ChallengeMode", go, 0, 480, false);
        ui.smakMod = Make.Text("SmakMod", go, "", 0, 420);
        var smak = Make.Rect("SmakTalk", go).gameObject;
        ui.smakTalkAnimation = Make.Anim(smak, "smakTalkIntro", "smakTalkWord");
        ui.smakTalkWord = Make.Image("Word", smak, null);

        // What the clips show and hide. The guard break popup hides itself at its clip's end.
        var guardBreak = ui.m_PopupGuardBreak.gameObject;
        // The popup is both the animated object and the only target on its own activator. Its 0.5
        // s clip activates it at 0 s and deactivates it at 0.5 s.
        Make.Shows(guardBreak, ui.m_PopupGuardBreak.GetClip("guardBreak"), guardBreak);

        // The turn banners.
        var turn = ui.m_TurnTransition.gameObject;
        // Both banners share one activator on TurnTransition. Their names differ, "PlayerTurn" and
        // "EnemyTurn", so each clip's events find the right banner.
        Make.Shows(turn, ui.m_TurnTransition.GetClip("combatTurnPlayer"), Make.Text("PlayerTurn", turn, "YOUR TURN", 0, 200, false).gameObject);
        Make.Shows(turn, ui.m_TurnTransition.GetClip("combatTurnEnemy"), Make.Text("EnemyTurn", turn, "ENEMY TURN", 0, 200, false).gameObject);

        // The damage total shows from damagePop until damageHide.
        var total = ui.m_DamageText.gameObject;
        // The total is hidden before the events are added. Because showing and hiding are split
        // across two clips, it stays visible after damagePop ends until damageHide starts. Its
        // object name "Text" is the key those events pass.
        total.SetActive(false);
        Make.Activator(damage, total);
        Make.Event(ui.m_DamageAnimation.GetClip("damagePop"), 0, "Activate", total.name);
        Make.Event(ui.m_DamageAnimation.GetClip("damageHide"), 0, "Deactivate", total.name);

        // Smak talk: its banner, then each word while its clip plays.
        Make.Shows(smak, ui.smakTalkAnimation.GetClip("smakTalkIntro"), Make.Text("Intro", smak, "SMAK TALK!", 0, 300, false).gameObject);
        // The word is hidden up front, so it appears only while the smakTalkWord clip plays. The
        // intro banner above is also created inactive.
        ui.smakTalkWord.gameObject.SetActive(false);
        Make.Shows(smak, ui.smakTalkAnimation.GetClip("smakTalkWord"), ui.smakTalkWord.gameObject);
        return ui;
    }

    static Text LegacyText(string name, GameObject parent, string text, float x)
    {
        // Returns UnityEngine.UI's legacy Text, the type that m_MenuOptions holds, rather than a
        // TMP_Text. It sits at y = 0 in its parent.
        var label = Make.Rect(name, parent, x, 0).gameObject.AddComponent<Text>();
        label.text = text;
        return label;
    }
}
