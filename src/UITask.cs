/*
 * Shows the player's current task, choosing the presentation by dress: for any dress other than
 * "subris" it plays the phone animation and reveals the task through a TextType, otherwise it
 * posts the task as a "Subris:" message. OnTaskReceived and OnTaskCompleted animate the matching
 * corner character, and Update idles the phone character once the text is fully out and keeps only
 * the matching corner active.
 */
using FMODUnity;
using UnityEngine;

public class UITask : MonoBehaviour
{
    public Animation m_Phone;
    public AnimatedSprite m_MochiCorner;
    public Animation m_MochiCornerAnimated;
    public AnimatedSprite m_SubrisCorner;
    public Animation m_SubrisCornerAnimated;
    public AnimatedSprite m_MochiPhone;
    public TextType taskTextType;

    [EventRef]
    public string audioTask;

    private bool m_Visible;

    public void SetEnabled(bool enabled)
    {
        gameObject.SetActive(enabled);
    }

    public bool isEnabled
    {
        get { return gameObject.activeSelf; }
    }

    public bool visible
    {
        get { return m_Visible; }
    }

    public void Show()
    {
        // With no task saved, nothing is shown and visible stays unchanged.
        if (string.IsNullOrEmpty(Game.SaveData.task))
        {
            return;
        }

        if(IsTris()) {
            this.m_Phone.Play("taskPhoneShow");

            taskTextType.Stop();
            this.m_MochiPhone.Play("talk");
            taskTextType.Show(Game.SaveData.task);

            m_Visible = true;
        } else {
            Game.UI.m_Message.show("Subris: " + Game.SaveData.task);
        }
    }

    public void Hide()
    {
        this.m_Phone.Play("taskPhoneHide");
        m_Visible = false;
        taskTextType.Stop();
    }

    public void OnTaskReceived()
    {
        // An inactive object plays neither the corner animation nor the sound.
        if (this.isEnabled)
        {
            if(IsTris()) {
                this.m_MochiCorner.Play("shake");
                this.m_MochiCornerAnimated.Play("mochiRock");
            } else {
                this.m_SubrisCorner.Play("shake");
                this.m_SubrisCornerAnimated.Play("subrisTaskHop");
            }
            Game.Audio.PlaySound(audioTask);
        }
    }

    public void OnTaskCompleted()
    {
        if(IsTris()) {
            this.m_MochiCorner.Play("idle");
        } else {
            this.m_SubrisCorner.Play("idle");
        }
    }

    private bool IsTris() {
        return Game.player.CurrentDressName != "subris";
    }

    private void Update()
    {
        if (IsTris() && visible && taskTextType.shownFullText())
        {
            // Checking the current name keeps the idle animation from restarting every frame.
            if(m_MochiPhone.currentAnimation.m_Name != "idle") {
                m_MochiPhone.Play("idle");
            }
        }

        var trisCornerActive = IsTris();
        // Toggles only on a mismatch, which happens when the dress changes or when the corners
        // first disagree with it.
        if(m_MochiCornerAnimated.gameObject.activeSelf != trisCornerActive) {
            m_MochiCornerAnimated.gameObject.SetActive(trisCornerActive);
            m_SubrisCornerAnimated.gameObject.SetActive(!trisCornerActive);   
        }
    }
}
