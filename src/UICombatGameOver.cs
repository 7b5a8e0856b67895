/*
 * Shows the combat game-over screen and, after three seconds, an optional two-item menu: item 0
 * retries the fight, item 1 loads the title. Update reads left, right and action input only while
 * the menu is shown and no message is visible, StepMenu moves the focus image onto the chosen
 * option, and CombatRetry reloads the room of the current combat.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UICombatGameOver : MonoBehaviour
{
    public GameObject MenuContents;
    public Text[] m_MenuOptions;
    public Image m_MenuFocus;

    private int m_CurrentItem;

    public void Show(bool allowMenu = true)
    {
        this.MenuContents.SetActive(false);
        StartCoroutine(ShowGameOver(allowMenu));
    }

    IEnumerator ShowGameOver(bool allowMenu)
    {
        yield return new WaitForSeconds(3);

        if (allowMenu)
        {
            this.MenuContents.SetActive(true);
            m_CurrentItem = 0;
            // A step of 0 only snaps the focus image onto item 0.
            StepMenu(0);
        }
    }

    void Update()
    {
        if (this.MenuContents.activeSelf && !Game.UI.m_Message.isVisible)
        {
            int step = 0;
            if (Game.Input.gui_left.WasPressed)
                step = -1;
            // If both directions are pressed in one frame, right wins.
            if (Game.Input.gui_right.WasPressed)
            {
                step = 1;
            }
            if (step != 0)
            {
                StepMenu(step);
            }
            if (Game.Input.action.WasPressed)
            {
                switch (m_CurrentItem)
                {
                    case 0:
                        CombatRetry();
                        break;
                    case 1:
                        Loading.LoadTitle();
                        break;
                }
            }
        }
    }

    public void CombatRetry()
    {
        Debug.Log("COMBAT RETRY");
        gameObject.SetActive(false);
        Game.UI.m_CombatUI.gameObject.SetActive(false);
        string loadingFromScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

        string retryRoom = Game.UI.m_CombatUI.combat.CombatRoom.name;

        // A combat's GameOverTargetRoom, when set, replaces its own room as the retry destination.
        if (Game.UI.m_CombatUI.combat.GameOverTargetRoom)
        {
            retryRoom = Game.UI.m_CombatUI.combat.GameOverTargetRoom.name;

        }

        Loading.LoadRemote(loadingFromScene, retryRoom, false, false);
    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
    }

    private void StepMenu(int step)
    {
        // Clamped, not wrapped: pressing left on item 0 stays on 0.
        this.m_CurrentItem = Mathf.Clamp(this.m_CurrentItem + step, 0, 1);

        this.m_MenuFocus.rectTransform.anchoredPosition = this.m_MenuOptions[this.m_CurrentItem].rectTransform.anchoredPosition;
    }
}
