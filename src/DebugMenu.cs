/*
 * Draws an in-game debug overlay. Once debug mode is on, F11 toggles the overlay and the cursor
 * together. Update also owns Time.timeScale: it is zero while the pause screen is up, one
 * otherwise, and ten times faster while the fast-forward input is held. OnGUI draws toggles for
 * music, hard mode and sprint, then buttons that load a story point or a listed scene, and each
 * button hides the overlay.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DebugMenu : MonoBehaviour
{
    public Texture2D m_UIBgrTexture;

    /// <summary>
    /// Teleport targets, where an entry may be "Scene/Entrance". For example, "Park/North" loads
    /// scene "Park" at entrance "North", while an entry without a slash passes a null entrance.
    /// </summary>
    public List<string> scenes;

    bool m_Visible;

    void Update()
    {
        if ((Game.debugMode) && Input.GetKeyDown(KeyCode.F11))
        {
            m_Visible = !m_Visible;

            Cursor.visible = m_Visible;
        }

        // Pause wins over fast-forward, because 0 times 10 stays 0.
        float timeScale = Game.UI.pause.IsVisible ? 0 : 1;
        if (Game.Input.debug_ffwd.IsPressed && Game.debugMode)
        {
           timeScale *= 10;
        }

        // While move hints show, Time.timeScale is left untouched and keeps whatever value was set
        // before.
        if ((Game.Instance) && (Game.Instance.ui) && Game.UI.m_CombatUI.moveHintsVisible)
        {
            return;
        }

        Time.timeScale = timeScale;
    }

    void OnGUI()
    {
        if (!m_Visible)
        {
            return;
        }

        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), m_UIBgrTexture);

        bool newVal,oldVal;

        GUILayout.Space(20);

        GUILayout.BeginHorizontal();
        AudioManager.MUSIC_ON = GUILayout.Toggle(AudioManager.MUSIC_ON, "Music enabled");
        Game.PendingNewGamePlus = GUILayout.Toggle(Game.PendingNewGamePlus, "Next Hardmode");
        // Comparing against the old value means SetSprintAllowed is only called on a click, not on
        // every GUI pass.
        oldVal = Game.player.SprintAllowed;
        newVal = GUILayout.Toggle(oldVal,"Allow Sprint");	
        if(oldVal != newVal)
        {
            Game.player.SetSprintAllowed(newVal);
        }
        GUILayout.EndHorizontal();

        GUILayout.Label("Active quest: " + (Game.cutscene.currentQuest != null ? Game.cutscene.currentQuest.name:"--"));

        GUILayout.Label("Debug From:");
        GUILayout.BeginHorizontal();
        // i counts buttons, and after every sixth one the row is closed and a new one opened. For
        // example, points 1 to 6 fill the first row and points 7 to 12 the second.
        int i=0;
        foreach(Settings.StoryPoint sp in Game.Instance.settings.points)
        {
            if (GUILayout.Button(sp.name))
            {
                m_Visible = false;
                Loading.LoadFromPoint(sp);
            }
            i++;
            if((i%6) == 0)
            {
                // End current row and begin a new one
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
            }
        }

        GUILayout.EndHorizontal();

        GUILayout.Space(20);

        GUILayout.Label("Teleport:");
        GUILayout.BeginHorizontal();

        // Reuses i from zero. (i % 6) == 5 gives the same six-per-row break as above, because it
        // is tested before the increment.
        for (i = 0; i < scenes.Count; ++i)
        {
            if ( GUILayout.Button(scenes[i]) )
            {
                string sceneName = scenes[i];
                string entrance = null;
                
                if(scenes[i].Contains("/"))
                {
                    // Only the first two slash-separated parts are used.
                    sceneName = scenes[i].Split('/')[0];
                    entrance = scenes[i].Split('/')[1];
                }
                Game.Instance.m_Player.gameObject.SetActive(true);

                m_Visible = false;
                Loading.LoadRemote(sceneName, entrance, false, false);
            }
            if((i%6) == 5)
            {
                // End current row and begin a new one
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
            }
        }        

        GUILayout.EndHorizontal();

    }
}
