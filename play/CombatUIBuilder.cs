// Completes the fight's UI that GameUIBuilder makes (CombatUI, its screens and popups): what its
// clips show and hide, as the Unity clips animate them (AnimationActivator events).
using UnityEngine;

public static class CombatUIBuilder
{
    public static CombatUI Complete(CombatUI ui)
    {
        // The guard break popup hides itself at its clip's end.
        Shows(ui.m_PopupGuardBreak, "guardBreak", ui.m_PopupGuardBreak.gameObject);

        // The turn banners.
        var turn = ui.m_TurnTransition.gameObject;
        Shows(ui.m_TurnTransition, "combatTurnPlayer", Make.Text("PlayerTurn", turn, "YOUR TURN", 0, 200, false).gameObject);
        Shows(ui.m_TurnTransition, "combatTurnEnemy", Make.Text("EnemyTurn", turn, "ENEMY TURN", 0, 200, false).gameObject);

        // The damage total shows from damagePop until damageHide.
        var total = ui.m_DamageText.gameObject;
        total.SetActive(false);
        Activator(ui.m_DamageAnimation.gameObject, total);
        ui.m_DamageAnimation.GetClip("damagePop").AddEvent(0, "Activate", total.name);
        ui.m_DamageAnimation.GetClip("damageHide").AddEvent(0, "Deactivate", total.name);

        // Smak talk: its banner, then each word while its clip plays.
        var smak = ui.smakTalkAnimation;
        Shows(smak, "smakTalkIntro", Make.Text("Intro", smak.gameObject, "SMAK TALK!", 0, 300, false).gameObject);
        ui.smakTalkWord.gameObject.SetActive(false);
        Shows(smak, "smakTalkWord", ui.smakTalkWord.gameObject);
        return ui;
    }

    /// <summary>The clip shows target at its start and hides it at its end.</summary>
    static void Shows(Animation animation, string clip, GameObject target)
    {
        Activator(animation.gameObject, target);
        var c = animation.GetClip(clip);
        c.AddEvent(0, "Activate", target.name);
        c.AddEvent(c.length, "Deactivate", target.name);
    }

    static void Activator(GameObject go, GameObject target)
    {
        var activator = go.GetComponent<AnimationActivator>() ?? go.AddComponent<AnimationActivator>();
        activator.targets.Add(target);
    }
}
