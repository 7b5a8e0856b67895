/*
 * Fires its trigger once, after the player has walked more than the set number of steps since this
 * component started.
 */
using UnityEngine;

public class QuestStepCounter : MonoBehaviour {

    public string Trigger;
    public float AfterWalkedSteps = 30;

    float startSteps;
    bool triggered;

    void Start()
    {
        startSteps = Game.player.WalkedSteps;
    }

    void Update()
    {
        if (!triggered && Game.player.WalkedSteps - startSteps > AfterWalkedSteps)
        {
            triggered = true;
            Game.trigger(Trigger);
        }
    }
}
