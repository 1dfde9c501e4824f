/*
 * Asks the player to allow notifications; continuing hides the popup, registers for notifications
 * and saves settings, and hiding is unlocked once the show animation ends.
 */
using UnityEngine;

public class NotificationsPopup : PopupTemplate 
{
    //Template Methods
    public override void Show()
    {
        base.Show();
    }

    //Events
    public void ExecuteContinue()
    {
        Hide();
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1.0f);
        Functions.RegisterForNotifications();
        Singleton<GameSettings>.Instance.SaveAll();
    }

    public override void ShowAnimationComplete()
    {
        base.ShowAnimationComplete();
        Singleton<PopupManager>.Instance.CanHide = true;
    }
}
