/*
 * Offers the plain coin reward or a doubled one in return for a rewarded ad. Show locks hiding and
 * fills in both amounts. Each button sets noCancel so Hide skips afterCancel. The plain path then
 * runs afterCancel itself, and the double path gives afterOk to AdsController. Closing any other
 * way runs afterCancel inside Hide.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DoubleCoinPopup : PopupTemplate
{
    public Text valueNormal;
    public Text valueDouble;

    /// <summary>
    /// Set by both buttons before they call Hide.
    /// </summary>
    private bool noCancel;

    public override void Show()
    {
        base.Show();
        Singleton<PopupManager>.Instance.CanHide = false;
        valueNormal.text = popupData.coins.ToString();
        // The diamonds field carries the doubled coin amount; it is also logged as coins_earned.
        valueDouble.text = popupData.diamonds.ToString();
    }

    public void ExecuteContinueNormal()
    {
        Singleton<PopupManager>.Instance.CanHide = true;
        noCancel = true;
        Hide();
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
        popupData.afterCancel();
    }

    public void ExecuteContinueDouble()
    {
        Singleton<PopupManager>.Instance.CanHide = true;
        noCancel = true;
        Hide();
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
        Singleton<AdsController>.Instance.ShowRewardedAd(AdsController.VideoReward.doubleCoin);
        // afterOk is handed to AdsController rather than run here.
        Singleton<AdsController>.Instance.SetAfterVideoAction(popupData.afterOk);
        Dictionary<string, object> dict = new Dictionary<string, object> {
            {"source", "double coins"},
            {"island_number", popupData.areaIndex},
            {"tournament_number", popupData.tourneyIndex + 1},
            {"matches_won", string.Empty},
            {"match_count", string.Empty},
            {"coins_earned", popupData.diamonds},
            {"gems_earned", string.Empty}
        };


        // Fields that do not apply are sent as empty strings, and the tournament number is logged
        // one-based.
        Analytics.Instance.VideoStart(dict);
    }

    public override void Hide()
    {
        base.Hide();
        if (!noCancel)
        {
            popupData.afterCancel();
        }
    }

    public override void ShowAnimationComplete()
    {
        base.ShowAnimationComplete();
    }
}
