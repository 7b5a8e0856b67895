/*
 * Shows a victory image, reveals the Continue prompt after three seconds, then waits for the
 * action input before hiding itself and reporting the win to the combat.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UICombatVictory : MonoBehaviour
{
    public Image m_VictoryImage;
    public GameObject Continue;

    public void Show(Sprite sprite)
    {
        m_VictoryImage.sprite = sprite;

        this.Continue.SetActive(false);
        StartCoroutine(ShowVictory());
    }

    IEnumerator ShowVictory()
    {
        yield return new WaitForSeconds(3);

        this.Continue.SetActive(true);

        while (true)
        {
            if (Game.Input.action.WasPressed)
            {
                this.gameObject.SetActive(false);
                Game.UI.m_CombatUI.combat.OnCombatWin(true);
                yield break;
            }

            // Polls once per frame; a press before the prompt appears is not read.
            yield return null;
        }
    }
}
