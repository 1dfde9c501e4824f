/*
 * Shows the player's key state: a rewarded-ad button for a free key, and a countdown to the next
 * key while below CurrencyBar.maxKeys. Initialize sets every element from GameSettings and
 * CurrencyBar each time it runs. The timer calls OnTimerExpire, which requests fresh player data
 * and reinitialises in reset mode. At maxKeys the ad button is swapped for an OK button and the
 * text shows the full count.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using I2.Loc;

public class KeysPopup : PopupTemplate
{
    public Text timeValue;
    public Text nextTitle;
    public Timer timer;

    public Text descriptionAvailable;
    public Text descriptionLater;

    public Button watchAdButton;
    public Button okButton;

    private GameSettings gs;

    //Template Methods
    public override void Show()
    {
        base.Show();

        Initialize();
    }

    public void Initialize(bool reset = false)
    {
        gs = Singleton<GameSettings>.Instance;
        this.watchAdButton.gameObject.SetActive(true);
        this.okButton.gameObject.SetActive(false);

        // The ad is offered only while free key ads remain and a rewarded ad is loaded; otherwise
        // the "later" text shows and the button is greyed out.
        if (gs.freeKeyAds > 0 && Singleton<AdsController>.Instance.IsRewardedAdsReady())
        {
            this.descriptionAvailable.gameObject.SetActive(true);
            this.descriptionLater.gameObject.SetActive(false);
            this.watchAdButton.interactable = true;
        }
        else
        {
            this.descriptionAvailable.gameObject.SetActive(false);
            this.descriptionLater.gameObject.SetActive(true);
            this.watchAdButton.interactable = false;
        }

        if (gs.playerData.keys < CurrencyBar.maxKeys)
        {
            this.nextTitle.enabled = true;
            this.timeValue.enabled = true;
            // After a timer expiry one more key is assumed, so with maxKeys 5 and 4 keys, 4 + 1 >=
            // 5 and no countdown is shown.
            if (reset && Singleton<GameSettings>.Instance.playerData.keys + 1.0f >= CurrencyBar.maxKeys)
            {
                this.nextTitle.enabled = false;
                this.timeValue.enabled = false;
            }
            else
            {
                // The remaining fraction of the refill is scaled by 60 * 60: with Percentage 0.25
                // the timer gets (1 - 0.25) * 3600 = 2700; in reset mode Percentage is ignored and
                // the full 3600 is used.
                int timeCost = (int)((1.0f - (reset ? 0.0f : Singleton<CurrencyBar>.Instance.Percentage)) * 60.0f * 60.0f);
                timer.Init(timeCost, this.timeValue, true, OnTimerExpire, false);
            }
        }
        else
        {
            this.nextTitle.enabled = false;
            this.timeValue.enabled = false;
        }

        // Checked after the countdown block so this full state overrides the label settings made
        // above.
        if (Singleton<GameSettings>.Instance.playerData.keys >= CurrencyBar.maxKeys)
        {
            this.watchAdButton.gameObject.SetActive(false);
            this.okButton.gameObject.SetActive(true);
            this.descriptionAvailable.gameObject.SetActive(false);
            this.descriptionLater.gameObject.SetActive(false);
            this.timeValue.enabled = true;
            this.timeValue.text = ScriptLocalization.Get("maxKeys") + "\n" + CurrencyBar.maxKeys.ToString() + "/" + CurrencyBar.maxKeys.ToString();
        }
    }

    private void OnTimerExpire()
    {
        Singleton<DatabaseHandler>.Instance.RequestPlayerData();
        Initialize(true);
    }

    public void ExecuteContinueWithoutHide()
    {
        Singleton<AdsController>.Instance.ShowRewardedAd(AdsController.VideoReward.key);
        Analytics.Instance.logRewardedVideoEvent("FreeKey");
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1.0f);

        // Every field besides source is sent empty, as a free key has no match context.
        Dictionary<string, object> eventValues = new Dictionary<string, object>
            {
                {"source", "free key"},
                {"island_number", string.Empty},
                {"tournament_number", string.Empty},
                {"matches_won",string.Empty},
                {"match_count", string.Empty},
                {"coins_earned", string.Empty},
                {"gems_earned", string.Empty}
            };

            Analytics.Instance.VideoStart(eventValues);
    }

    public void ExecuteContinue()
    {
        ExecuteContinueWithoutHide();
        // Hide is this class's override, which plays the tap sound again before hiding.
        Hide();
    }

    public override void Hide()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1.0f);
        base.Hide();
    }
}
