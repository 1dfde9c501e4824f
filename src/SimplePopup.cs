/*
 * Fills the title and text from the queued request and, on continue, runs the optional afterOk
 * callback before hiding.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimplePopup : PopupTemplate
{
    public Text title;
    public Text text;

    GameSettings gs;

    public override void Show()
    {
        base.Show();
        gs = GameSettings.Instance;
        title.text = popupData.title;
        text.text = popupData.text;
    }

    /// <summary>
    /// PopupManager also binds this to the back key, so Escape runs afterOk too.
    /// </summary>
    public void ExecuteContinue()
    {
        if (popupData.afterOk != null)
            popupData.afterOk();
        Hide();
        AudioManager.Instance.PlayEffect(AudioMenu.Instance.buttonTap);
    }
}
