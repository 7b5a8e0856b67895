/*
 * Yes/no dialog: Show sets the message and optional callbacks, Update keeps the Focus marker on
 * the selected button and treats back as No, and either answer hides the window before running its
 * callback.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIModalWindow : MonoBehaviour
{
  public GameObject Content;
  public TMP_Text MessageLabel;
  public Button ButtonYes;
  public Button ButtonNo;
  public RectTransform Focus;

  private System.Action OnYes;
  private System.Action OnNo;

  public void Show(string message, System.Action yesCallback = null, System.Action noCallback = null)
  {
    this.Content.SetActive(true);

    this.MessageLabel.text = message;
    this.OnYes = yesCallback;
    this.OnNo = noCallback;

    Game.Input.ClearInputState();

    // No is selected first, so an immediate confirm answers no.
    Game.Instance.m_EventSystem.SetSelectedGameObject(ButtonNo.gameObject);
  }

  void Update()
  {
    if (this.Content.activeSelf)
    {
      GameObject go = Game.Instance.m_EventSystem.currentSelectedGameObject;
      if (go != null)
      {
        // The marker's own z is kept so only its screen position follows the button.
        Focus.transform.position = new Vector3(go.transform.position.x, go.transform.position.y, Focus.transform.position.z);
      }

      if (Game.Input.gui_back)
      {
        Game.Input.pause.ClearInputState();
        NoClicked();
      }
    }
  }

  public bool Visible
  {
    get { return this.Content.activeSelf; }
  }

  private void Hide()
  {
    this.Content.SetActive(false);

    Game.Instance.m_EventSystem.SetSelectedGameObject(null);
  }

  public void YesClicked()
  {
    // Hiding before invoking lets the callback open another dialog with Show without it being
    // closed afterwards.
    Hide();

    if (this.OnYes != null)
      this.OnYes.Invoke();
  }

  public void NoClicked()
  {
    Hide();

    if (this.OnNo != null)
      this.OnNo.Invoke();
  }
}
