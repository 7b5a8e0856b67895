/*
 * Runs one Ink story, built from a JSON text asset, as in-game dialogue. StartDialogue is called
 * on interaction or automatically at Start; it marks the story as playing and registers it as the
 * cutscene's current dialogue. Update then advances the story one line at a time whenever the
 * message window has closed, or, for pass lines, once the cutscene wait and camera pan are done.
 * handleMessage turns each line's tags into sounds, camera effects, task updates and emotes, and
 * shows the text with a portrait and choices. The story state is restored at Start from a save
 * token named after the asset and written back on destroy.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System;

public class Dialogue : MonoBehaviour
{
    public TextAsset m_InkJSONAsset;
    public Interactible m_Interactible;

    public bool m_AutoStart;
    public string m_AutoStartKnot = string.Empty;

    /// <summary>
    /// When set, the story state is neither loaded at Start nor saved on destroy.
    /// </summary>
    public bool DisableSave { get; set; }

    /// <summary>
    /// Global switch checked by both Save and Load; false skips all dialogue persistence.
    /// </summary>
    public static bool DialogueSaveLoad = true;

    Ink.Runtime.Story m_Story;
    bool m_IsPlaying;
    bool m_Triggered;

    /// <summary>
    /// Set for lines that carry no shown text. The next step then waits for the cutscene and camera
    /// pan instead of the message window.
    /// </summary>
    bool m_CutscenePendingPass;

    bool m_TopText;

    /// <summary>
    /// True only for the handleMessage call directly after a choice was applied. It is passed to
    /// the message window and then cleared.
    /// </summary>
    bool justSelectedOption = false;

    public static void SetSaveLoad(bool on)
    {
        DialogueSaveLoad = on;
        Debug.Log("DIALOGUE SAVELOAD " + on);
    }

    /// <summary>
    /// Maps an Ink tag to the sound event played when a line carries it; several tags can share one
    /// event.
    /// </summary>
    readonly Dictionary<string, string> soundTags = new Dictionary<string, string>
    {
        {"thump", "cutscene/thump"},
        {"sinister", "cutscene/sinister"},
        {"dlaugh", "cutscene/dlaugh"},
        {"echo", "cutscene/echo"},
        {"suspense", "pizzaStreet/erase_suspense"},
        {"intense", "cutscene/punch"},
        {"slam", "cutscene/punch"},
        {"ding", "cutscene/ding"},
        {"shock", "cutscene/shock"},
        {"oops", "cutscene/oop"},
        {"new_item", "effects/new_item"},
        {"newitem", "effects/new_item"},

        {"quack", "cutscene/quack"},
        {"drumkit", "residentialStreet/ba_dum_tss"},
    };

    /// <summary>
    /// Maps a tag to an emote. Element 0 is a '|'-separated list of entity names tried in order,
    /// and element 1 is the animator state to play.
    /// </summary>
    readonly Dictionary<string, List<string>> emoteTags = new Dictionary<string, List<string>>
    {
        {"decansigh", new List<string>{"Decan|MysteryMan|GoldSuit", "shrug"} },
    };

    // message processing
    Regex m_NewTaskRE = new Regex(@"^Task: (.*)$");
    /// <summary>
    /// Matches tags like "portrait(Decan)" and captures "Decan" as the portrait name.
    /// </summary>
    Regex m_PortraitRE = new Regex(@"^portrait\(([^\)]+)\)$");

    List<string> m_Knots;

    private void Awake()
    {
        if (m_Interactible != null)
        {
            m_Interactible.onInteractCallback = this.OnInteracted;
        }
    }

    // Use this for initialization
    void Start()
    {
        // The story is built only once, so a later Start on the same object keeps the existing
        // story.
        if (m_Story == null)
        {
            m_Story = new Ink.Runtime.Story(m_InkJSONAsset.text);
            if (!DisableSave)
            {
                Load();
            }

            Game.Instance.m_Cutscene.setStoryHandlers(m_Story);

            m_Knots = m_Story.getKnots();
        }

        if (m_AutoStart)
        {
            // An autostart tied to a named knot is skipped when the player has already triggered
            // that knot, so it plays once. With no knot, it starts on every Start from the story's
            // current position.
            if (!string.IsNullOrEmpty(m_AutoStartKnot) && Game.Instance.m_Player.knotTriggered(m_InkJSONAsset, m_AutoStartKnot))
            {
            }
            else
            {
                // Play dialogue.
                StartDialogue(m_AutoStartKnot);
            }
        }

    }

    void OnInteracted()
    {
        Debug.Log("START DIALOGUE " + name);
        StartDialogue();
    }

    /// <summary>
    /// True once Start has built the story and read its knot names.
    /// </summary>
    public bool loaded => m_Knots != null;
    public bool containsTrigger(string triggerName)
    {
        if (m_Knots == null)
        {
            return false;
        }

        return m_Knots.Contains(triggerName);
    }

    public bool KnotVisited(string knotName)
    {
        // Needs Start to have run first, because m_Story is created there.
        bool isVisited = (m_Story.state.VisitCountAtPathString(knotName) > 0);

        Debug.Log(name + " test knot " + knotName + " visited " + isVisited);

        return isVisited;
    }

    public bool isPlaying => m_IsPlaying;

    /// <summary>
    /// Only flags the dialogue as playing and positions the story; the text itself comes from the
    /// following Update calls. A knot is recorded in the player's triggered list before jumping to
    /// it, which is what later lets autostart skip it.
    /// </summary>
    public void StartDialogue(string knot = null)
    {
        m_Triggered = true;
        m_IsPlaying = true;

        Debug.Log("DIALOGUE START " + name);
        // Start dialogue
        if (Game.UI.m_TaskUI.visible)
        {
            Game.UI.m_TaskUI.Hide();
        }

        // Player movement and interaction stay blocked while this is non-null.
        Game.Instance.m_Cutscene.currentDialogue = this;

        if (!string.IsNullOrEmpty(knot))
        {
            Game.Instance.m_Player.addKnotTriggered(m_InkJSONAsset, knot);
            m_Story.ChoosePathString(knot);
        }

        m_TopText = false;
    }

    //---------------------------------

    public void Stop()
    {
        Debug.Log(name + " STOP");

        m_IsPlaying = false;
        m_CutscenePendingPass = false;
        m_TopText = false;
    }

    //---------------------------------

    void Update()
    {
        if (m_IsPlaying)
        {
            bool bContinue = false;
            if (m_CutscenePendingPass)
            {
                // Pass lines wait for the cutscene to stop waiting and for any camera pan to
                // finish.
                bContinue = !Game.Instance.m_Cutscene.isWaiting && !Game.Instance.m_CameraController.isPanInProgress();
            }
            else
            {
                bContinue = !Game.UI.m_Message.showingMessage;
            }

            if (bContinue)
            {
                if ((m_Story.currentChoices.Count > 0) && (Game.UI.m_Message.selectedOption != -1))
                {
                    // selectedOption indexes currentChoices, and the chosen entry's Ink index is
                    // what ChooseChoiceIndex needs.
                    int idx = m_Story.currentChoices[Game.UI.m_Message.selectedOption].index;
                    justSelectedOption = true;
                    m_Story.ChooseChoiceIndex(idx);
                }

                if (m_Story.canContinue)
                {
                    // Continue story one step and print out text.
                    string message = m_Story.Continue();

                    // Empty lines without choices never reach handleMessage, so their tags are not
                    // processed either; the next Update simply continues again.
                    if(!string.IsNullOrEmpty(message) || (m_Story.currentChoices.Count>0))
                    {
                        handleMessage(message);
                    }
                }
                else
                {
                    // Nothing is left to continue, so the dialogue ends and frees the cutscene's
                    // current-dialogue slot.
                    m_IsPlaying = false;

                    Game.Instance.m_Cutscene.currentDialogue = null;

                    m_TopText = false;
                }
            }
        }
    }

    /// <summary>
    /// Interprets one continued line in a fixed order. Global tags come first (task done, wobble,
    /// top text, sounds, task UI switches, shake, press A), then the task-line check, hint and
    /// emote. Last, it decides whether to show a message, wait for a pass, or do nothing.
    /// </summary>
    void handleMessage(string message)
    {
        List<string> choices = null;

        if (message != null)
        {
            message = message.Trim();
        }

        if (m_Story.currentTags.Contains("taskdone"))
        {
            Game.SaveData.task = string.Empty;
            Game.UI.m_TaskUI.OnTaskCompleted();
        }

        if (m_Story.currentTags.Contains("wobbleStart"))
        {
            Game.Instance.m_CameraController.wobble = true;
        }

        if (m_Story.currentTags.Contains("wobbleStop"))
        {
            Game.Instance.m_CameraController.wobble = false;
        }

        if (m_Story.currentTags.Contains("texttop"))
        {
            m_TopText = true;
        }

        // any audio tags?
        string sound = null;
        // Every matching tag plays its sound, and sound ends up holding the last one. Any sound
        // also shakes the camera below.
        for (int i = 0; i < m_Story.currentTags.Count; ++i)
        {
            if (soundTags.ContainsKey(m_Story.currentTags[i]))
            {
                sound = soundTags[m_Story.currentTags[i]];
                Game.Audio.PlaySound(sound);
            }
        }

        if (m_Story.currentTags.Contains("tasksoff"))
        {
            Game.UI.m_TaskUI.SetEnabled(false);
        }
        if (m_Story.currentTags.Contains("taskson"))
        {
            Game.UI.m_TaskUI.SetEnabled(true);
        }

        if (m_Story.currentTags.Contains("shake") || (sound != null))
        {
            Game.Instance.m_CameraController.shake(0f);
        }

        if (m_Story.currentTags.Contains("press_A"))
        {
            Game.Instance.m_Cutscene.pendingPressA = true;
        }

        // A "Task: ..." line sets the task text and skips the message window; isTaskLine marks that
        // case for the display branch below.
        Match match = m_NewTaskRE.Match(message);
        bool isTaskLine = false;
        if (match.Success)
        {
            // For "Task: Find the key", group 1 is "Find the key"; it is saved as the current task
            // and the task UI is notified.
            Game.SaveData.task = match.Groups[1].Value;
            message = Game.SaveData.task;
            Game.UI.m_TaskUI.OnTaskReceived();
            isTaskLine = true;
        }
        else
        {
            if (m_Story.currentChoices.Count > 0)
            {
                // Choice texts are trimmed and kept in story order, so they match the indices
                // selectedOption later uses in Update.
                choices = new List<string>();
                for (int i = 0; i < m_Story.currentChoices.Count; ++i)
                {
                    Ink.Runtime.Choice choice = m_Story.currentChoices[i];
                    choices.Add(choice.text.Trim());
                }
            }

            Debug.Log(name + " Dialogue " + message);
        }

        // hint
        string hint = m_Story.currentTags.Find(x => x.StartsWith("hint"));
        // A tag such as "hint:jump" shows "jump", because Substring(5) drops "hint" plus one
        // separator character. Without a hint tag, the hint display is cleared.
        if (hint != null)
        {
            Game.UI.m_Hints.Show(hint.Substring(5));
        }
        else
        {
            Game.UI.m_Hints.Show(null);
        }

        // do we have an emote?
        string emoteTag = m_Story.currentTags.Find(x => emoteTags.ContainsKey(x));
        // Uses the first tag that has an emote entry. The first of its names that getEntity finds
        // is animated; nothing happens if no name is found or the entity has no Animator.
        if (emoteTag != null)
        {
            List<string> emote = emoteTags[emoteTag];
            var names = emote[0].Split('|');
            GameObject entity = null;

            for (int i = 0; i < names.Length; ++i)
            {
                entity = Cutscene.getEntity(names[i], true);
                if (entity != null)
                {
                    break;
                }
            }
            if (entity != null)
            {
                var anim = entity.GetComponentInChildren<Animator>();
                if (anim != null)
                {
                    Debug.Log("EMOTE " + anim.name + " " + emote[1]);
                    anim.Play(emote[1]);
                }
            }
        }

        m_CutscenePendingPass = false;
        bool hasChoice = ((choices != null) && (choices.Count > 0));
        // A line containing "<pass>" or starting with "^" is never displayed. With no choices, it
        // instead makes the next Update wait for the cutscene.
        bool requirePass = (message.Contains("<pass>") || message.StartsWith("^"));
        if (requirePass)
        {
            message = string.Empty;
        }

        if (isTaskLine)
        {
            // do nothing.
        }
        else if (!hasChoice && requirePass)
        {
            m_CutscenePendingPass = true;
        }
        else if (!string.IsNullOrEmpty(message) || hasChoice)
        {
            string portrait = null;

            // do we have a portrait?
            string ptag = m_Story.currentTags.Find(x => m_PortraitRE.IsMatch(x));
            if (ptag != null)
            {
                Match pmatch = m_PortraitRE.Match(ptag);
                portrait = pmatch.Groups[1].Value;
            }

            // The "past" tag turns an absent or Tris portrait into "TrisPast"; other speakers keep
            // their portrait.
            if (string.IsNullOrEmpty(portrait) || portrait.Contains("Tris"))
            {
                if (m_Story.currentTags.Contains("past"))
                {
                    portrait = "TrisPast";
                }
            }
            
            if (MessageWindow.FULL_PORTRAITS)
            {
                // ignore
            }
            else
            {
                // Whisper and cry variants apply only when no portrait was chosen and full
                // portraits are off. Whisper is checked first, so it wins when both tags are
                // present.
                if (string.IsNullOrEmpty(portrait) && m_Story.currentTags.Contains("whisper"))
                {
                    portrait = "TrisWhisper";
                }
                if (string.IsNullOrEmpty(portrait) && m_Story.currentTags.Contains("cry"))
                {
                    portrait = "TrisCry";
                }
            }

            // A "[run]" marker in the text enables sprinting and records it in the save data.
            if (message.Contains("[run]"))
            {
                Game.player.SetSprintAllowed(true);
            }

            // m_TopText stays set by a "texttop" tag until the dialogue starts, stops or ends.
            Game.UI.m_Message.show(message, choices, m_TopText, portrait, m_Story.currentTags, justSelectedOption);
        }

        justSelectedOption = false;
    }

    void OnDestroy()
    {
        // Only dialogues that were started at least once are saved, and never when DisableSave is
        // set.
        if (m_Triggered)
        {
            if (!DisableSave)
            {
                Save();
            }
        }
    }

    public void Save()
    {
        if (!DialogueSaveLoad)
        {
            return;
        }
        if ((Game.Instance != null) && (Game.SaveData != null))
        {
            // The token key is the asset name, so Dialogue components that use the same asset
            // share one saved state.
            string stateString = m_Story.state.ToJson();
            Game.SaveData.SetToken(m_InkJSONAsset.name, stateString);
        }
    }

    public void Load()
    {
        if (!DialogueSaveLoad)
        {
            return;
        }
        string stateString = Game.SaveData.GetToken(m_InkJSONAsset.name);
        // A missing or empty token leaves the story at its fresh initial state.
        if (!string.IsNullOrEmpty(stateString))
        {
            m_Story.state.LoadJson(stateString);
        }
    }
}
