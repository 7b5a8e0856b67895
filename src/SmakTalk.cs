using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SmakTalk : MonoBehaviour
{
    public List<Sprite> wordSprites;
    bool inProgress = false;
    string pendingMod = string.Empty;

    public void StartSmakTalk()
    {
        StartCoroutine(SmakTalkIntro());
    }

    public CombatPlayer CombatPlayer { get => Combat.Instance.player; }

    IEnumerator SmakTalkIntro()
    {
        inProgress = true;
        Game.cutscene.music("silence");
        yield return new WaitForSeconds(1f);

        // should be defined if alt smack is available 
        // ( for special enemy scenes )
        if (Combat.Instance.AltSmack)
        {
            Combat.Instance.enemy.HideSkin();
            Combat.Instance.AltSmack.transform.position = Combat.Instance.enemy.transform.position;
            Combat.Instance.AltSmack.gameObject.SetActive(true);
            Combat.Instance.AltSmack.Play("leapGrab", 0);
        }
        else
        {
            // Without AltSmack, the player is hidden and smakTalkPlayer is placed where the player
            // stood.
            CombatPlayer.GetTransform().gameObject.SetActive(false);
            CombatPlayer.smakTalkPlayer.transform.position = CombatPlayer.GetTransform().position;
            CombatPlayer.smakTalkPlayer.gameObject.SetActive(true);
            CombatPlayer.smakTalkPlayer.Play("leapGrab", 0);
        }
        yield return new WaitForSeconds(3f);
        Game.cutscene.music("smak_talk");
        yield return new WaitForSeconds(1.5f);
        Game.UI.m_CombatUI.ShowSmakTalkIntro();
        yield return new WaitForSeconds(2f);
        Game.trigger("smak_start");
    }

    public void ShowSmakWord(string word)
    {
        Game.UI.m_CombatUI.ShowSmakTalkWord(
            wordSprites.Find(x => x.name == word));
        if (word.Contains("round"))
        {
            Game.Audio.PlaySound("combat/smakTalk/smak_round");
        }
    }

    public void SmakTalkDone()
    {
        StartCoroutine(SmakTalkStop());
    }

    public void SetMod(string modString)
    {
        // Only the latest string is kept if several arrive before Update applies one.
        pendingMod = modString;
    }
    void ApplyMod(string modString)
    {
        Debug.Log("SMAK MOD: " + modString);
        // Unknown strings have no effect, yet Update still clears them; the two known values shift
        // the enemy modifier by 0.25 in opposite directions.
        switch(modString)
        {
            case "smakmod_good":
                Combat.Instance.enemy.AddSmakMod(-0.25f);
                break;
            case "smakmod_bad":
                Combat.Instance.enemy.AddSmakMod(0.25f);
                break;            
        }
    }
    IEnumerator SmakTalkStop()
    {      
        // "wrap" contains no "round", so the round sound is played explicitly on the next line.
        ShowSmakWord("wrap");
        Game.Audio.PlaySound("combat/smakTalk/smak_round");
        yield return new WaitForSeconds(2f);
        if (Combat.Instance.AltSmack)
        {
            Combat.Instance.enemy.ShowSkin();
            Combat.Instance.AltSmack.gameObject.SetActive(false);
        }
        else
        {
            CombatPlayer.GetTransform().gameObject.SetActive(true);
            CombatPlayer.smakTalkPlayer.gameObject.SetActive(false);
        }
        Game.trigger("after_smak_talk");
        Game.cutscene.music(string.Empty);
        inProgress = false;
    }

    void Update()
    {
        if(!string.IsNullOrEmpty(pendingMod))
        {
            if( Game.UI.m_Message.textType.shownFullText() )
            {
                ApplyMod(pendingMod);
                pendingMod = string.Empty;
            }
        }
        
    }

    public bool IsInProgress
    {
        get
        {
            // && binds tighter than ||, so this is true when the combat's smak talk is playing, or
            // from the start of the intro until SmakTalkStop finishes.
            if(Combat.Instance!=null && 
                Combat.Instance.m_SmakTalk!=null &&
                Combat.Instance.m_SmakTalk.isPlaying ||
                inProgress) return true;
            
            return false;
        }
    }
}
