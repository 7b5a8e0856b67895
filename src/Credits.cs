/*
 * Ends the credits and records a completed playthrough. Start counts a run only if the ending knot
 * was visited. It also notes whether this run first unlocked New Game+ or finished a newGamePlus
 * save, and it saves options and mastery. The credits end when the roll animation sends "end", or
 * when the player presses action after ConfirmDelay. The single OnCreditsEnded call then either
 * fires a story trigger or loads the title screen.
 */
using UnityEngine;

public class Credits : MonoBehaviour
{
    public AnimationEventListener CreditRollAnimation;
    public float ConfirmDelay = 5.0f;
    public bool AllowConfirm = true;
    public Dialogue Dialogue;
    public bool GotMastery;
    private float timer;
    private bool newGamePlusJustUnlocked;
    private bool hardmodeFinished;
    public bool FullRunCompleted = true;
    private bool creditsEnded;

    // Use this for initialization
    void Start()
    {
        CreditRollAnimation.onEvent = OnEvent;

        // The inspector flag alone is not enough. Without the visited ending knot the flag is
        // cleared, so no counters change.
        if (FullRunCompleted && !Game.cutscene.KnotVisited("Ch13Ending/enter_Limbic_CouncilLounge"))
        {
            Debug.Log("FULL run incomplete!");
            FullRunCompleted = false;
        }

        if (FullRunCompleted)
        {
            // A count of 0 marks the first completion. It must be read before the increment below.
            if (Game.Options.RunCompleted == 0)
            {
                newGamePlusJustUnlocked = true;
                Debug.Log("NEW GAME+ just unlocked!");
            }
            else if (Game.SaveData.newGamePlus)
            {
                hardmodeFinished = true;
                Debug.Log("HARD MODE just finished!");
            }

            Game.Options.RunCompleted++;
            Debug.Log("RUN COMPLETED " + Game.Options.RunCompleted);
            Game.Options.Save();
        }

        if (GotMastery)
        {
            Game.Options.Mastery = true;
            Game.Options.Save();

            Game.Stats.AddAchievement(Stats.Achievement.DEFEAT_THE_MASTA);
        }

        if (Dialogue != null)
        {
            Dialogue.DisableSave = true;
        }
    }

    // Update is called once per frame
    void Update()
    {
        timer += Time.deltaTime;
        // With AllowConfirm false, neither this path nor the animation event ends the credits.
        if ((timer > ConfirmDelay) && Game.Input.action.WasPressed && AllowConfirm)
        {
            OnCreditsEnded();
        }
    }

    private void OnEvent(string eventName)
    {
        switch (eventName)
        {
            case "end":
                if (AllowConfirm)
                {
                    OnCreditsEnded();
                }
                break;
        }
    }

    private void OnCreditsEnded()
    {
        // Update and the animation event can both get here, so this guard keeps the trigger or
        // title load to a single run.
        if (creditsEnded)
            return;
        creditsEnded = true;
        if (newGamePlusJustUnlocked)
        {
            Game.cutscene.wait(0.0f);
            Game.trigger("newGamePlusUnlocked");
        }
        else if (hardmodeFinished)
        {
            Game.cutscene.wait(0.0f);
            Game.trigger("hardmodeFinished");
        }
        else
        {
            Loading.LoadTitle();
        }
    }
}
