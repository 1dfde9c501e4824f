/*
 * Shows the quit dialog: its continue action hides it, plays a tap, saves settings and quits the
 * application.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuitPopup : PopupTemplate
{
    public override void Show()
    {
        base.Show();
    }

    public void ExecuteContinue()
    {
        Hide();
        AudioManager.Instance.PlayEffect(AudioMenu.Instance.buttonTap);
        GameSettings.Instance.SaveAll();
        Application.Quit();
    }

    public override void ShowAnimationComplete()
    {
        base.ShowAnimationComplete();
        // Outside taps can close this dialog only once the show animation has finished.
        PopupManager.Instance.CanHide = true;
    }
}
