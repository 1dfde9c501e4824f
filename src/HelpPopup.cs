/*
 * Static help panel: Show only defers to the base popup, and Continue plays a tap sound, then
 * hides.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class HelpPopup: PopupTemplate
{
    public HelpPopup() { }

    public override void Show()
    {
        base.Show();
    }

    public void ExecuteContinue()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
        Hide();
    }
}
