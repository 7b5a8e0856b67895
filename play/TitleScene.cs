// Scene "Title" (build index 0): the Game object, then the title screen: logos, the menu and its
// focus frame, buttons wired to TitleScreen's handlers.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    public static void Title()
    {
        // The Game object is built first because its settings are handed to the title screen a few
        // lines below.
        var game = GameBuilder.Build();

        var go = Make.Rect("TitleScreen", null, 960, 540).gameObject;
        var title = go.AddComponent<TitleScreen>();
        title.settings = game.settings;
        title.TitleMusic = "event:/music/title";
        title.m_EnterSound = new[] { "event:/ui/start_game" };
        Make.Image("Background", go, "title_background");

        // The intro: each logo clip shows its logo while it plays; the last one shows the menu.
        title.DevLogoAnimation = Make.Shows(go, Make.Clip("devLogo"), Make.Image("DevLogo", go, "devlogo", 0, 0, false).gameObject);
        title.HumbleLogoAnimation = Make.Shows(go, Make.Clip("humbleLogo"), Make.Image("HumbleLogo", go, "humblelogo", 0, 0, false).gameObject);
        title.TrainRideAnimation = Make.Shows(go, Make.Clip("trainRide", 1f), Make.Image("TrainRide", go, "trainride", 0, 0, false).gameObject);
        // The logo clip carries two Activate events: GameLogo at its start and MenuContents half a
        // second later. The two Activators added on the screen object below are registered for
        // exactly those objects, and both objects are created inactive.
        var gameLogo = Make.Event(Make.Event(Make.Clip("gameLogo"), 0, "Activate", "GameLogo"), 0.5f, "Activate", "MenuContents");
        title.GameLogoAnimations = new List<AnimationClip> { gameLogo };
        // The four clips are passed in intro order: dev logo, humble logo, train ride, game logo.
        title.m_Animation = Make.Anim(go, title.DevLogoAnimation, title.HumbleLogoAnimation, title.TrainRideAnimation, gameLogo);
        Make.Activator(go, Make.Image("GameLogo", go, "game_logo", 0, 200, false).gameObject);

        title.MenuContents = Make.Rect("MenuContents", go, 0, -150, false);
        var menu = title.MenuContents.gameObject;
        Make.Activator(go, menu);
        // Buttons sit 60 units apart from 0 to -240 inside the menu. New game and new game plus
        // share one handler, told apart by its flag.
        title.ButtonNewGame = Make.Button("NewGame", menu, "NEW GAME", 0, 0, () => title.OnNewGameClicked(false));
        title.ButtonContinue = Make.Button("Continue", menu, "CONTINUE", 0, -60, title.OnContinueClicked);
        title.ButtonNewGamePlus = Make.Button("NewGamePlus", menu, "NEW GAME+", 0, -120, () => title.OnNewGameClicked(true));
        var options = Make.Button("Options", menu, "OPTIONS", 0, -180, title.OnOptionsClicked);
        var quit = Make.Button("Quit", menu, "QUIT", 0, -240, title.OnQuitClicked);
        // The navigation list follows the same top-to-bottom order as the buttons' offsets.
        menu.AddComponent<MenuNavigation>().items.AddRange(new Selectable[] { title.ButtonNewGame, title.ButtonContinue, title.ButtonNewGamePlus, options, quit });

        // The focus frame starts hidden, like the other images made with the false flag.
        title.Focus = Make.Image("Focus", go, "focus_frame", 0, 0, false).rectTransform;
    }
}
