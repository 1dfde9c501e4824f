/*
 * Offers free gems for watching a rewarded ad. An areaIndex of 1 selects the single-diamond layout
 * and reward; any other value selects the multi layout. Continue starts the ad, logs it and hides
 * the popup. afterOk runs only when the popup closes without the ad being chosen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FreeGemsPopup : PopupTemplate
{
    public GameObject singleDiamond;
    public GameObject multiDiamond;
    public Text descriptionSingle;
    public Text descriptionMulti;

    private bool isExecuted;

    public override void Show()
    {
        base.Show();
        // Reset on every show so an earlier choice does not suppress afterOk.
        isExecuted = false;
        if (popupData.areaIndex == 1)
        {
            singleDiamond.SetActive(true);
            multiDiamond.SetActive(false);
            descriptionSingle.enabled = true;
            descriptionMulti.enabled = false;
        }
        else
        {
            singleDiamond.SetActive(false);
            multiDiamond.SetActive(true);
            descriptionSingle.enabled = false;
            descriptionMulti.enabled = true;
        }
    }

    public void ExecuteContinue()
    {
        Analytics.Instance.logRewardedVideoEvent("FreeGems");
        Singleton<AdsController>.Instance.ShowRewardedAd((popupData.areaIndex == 1) ? AdsController.VideoReward.diamondSingle : AdsController.VideoReward.diamondMulti);
        // gems_earned is logged as 1 or 3 by the same areaIndex test used to pick the reward.
        Dictionary<string, object> dict = new Dictionary<string, object> {
            {"source", "free gems"},
            {"island_number", string.Empty},
            {"tournament_number", string.Empty},
            {"matches_won", string.Empty},
            {"match_count", string.Empty},
            {"coins_earned", string.Empty},
            {"gems_earned", (popupData.areaIndex == 1) ? 1 : 3}
        };

        Analytics.Instance.VideoStart(dict);

        // Set before Hide so afterOk is skipped on this path.
        isExecuted = true;
        Hide();
    }

    public override void Hide()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
        if (!isExecuted && popupData.afterOk != null) {
            popupData.afterOk();
        }
        base.Hide();
    }
}
