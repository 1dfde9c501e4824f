/*
 * Shows the rate dialog: continue hides it, plays a tap, calls Functions.RateGame and saves
 * settings.
 */
using UnityEngine;

public class RatePopup : PopupTemplate
{
    public override void Show()
    {
        base.Show();

    }
    public void ExecuteContinue()
    {

        Hide();
        AudioManager.Instance.PlayEffect(AudioMenu.Instance.buttonTap);
        Functions.RateGame();

        GameSettings.Instance.SaveAll();
    }

    public override void ShowAnimationComplete()
    {
        base.ShowAnimationComplete();
        // Outside taps can close this dialog only after the show animation ends.
        PopupManager.Instance.CanHide = true;
    }
}
