/*
 * Presents the one-time chest offer from GameSettings.oneTimeOfferData with chest art, contents,
 * old and new prices and a countdown, and buys it through Purchaser. Show reloads the in-app
 * products, fills the fields and starts IE_Update, which rewrites the countdown every frame until
 * Hide stops it. Continuing hides the popup, blocks screen input and starts the purchase.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using I2.Loc;

public class OneTimeOfferPopup : PopupTemplate
{
    public Text limitedTimeOfferText;
    public Image chestImage;
    public Text chestNameText;
    public Text coinsText;
    public Text gemsText;
    public Text discountText;
    public Text oldPriceText;
    public Text newPriceText;

    [Header("Sprites")]
    public Sprite[] chestSprites;

    private Coroutine updateCoroutine;

    //Public Methods
    public override void Show()
    {
        base.Show();
        Singleton<Purchaser>.Instance.ReloadInApps();
        InitOneTimeOffer();
        updateCoroutine = StartCoroutine(IE_Update());
    }

    private void InitOneTimeOffer()
    {
        DealSaleData offer = Singleton<GameSettings>.Instance.oneTimeOfferData;

        // chestSprites must be ordered by the chestRarity enum values, since the value is used
        // directly as the index.
        chestImage.sprite = chestSprites[(int)offer.chestRarity];
        coinsText.text = offer.coins.ToString();
        gemsText.text = offer.gems.ToString();
        newPriceText.text = Singleton<Purchaser>.Instance.oneTimeOfferIAP.price;
        oldPriceText.text = Singleton<Purchaser>.Instance.oneTimeOfferOriginalIAP.price;
        // The discount shown is always 50, whatever the two prices are.
        discountText.text = string.Format(ScriptLocalization.Get("starterPackDiscount"), 50);
    }

    //Events
    public void ExecuteContinue()
    {
        // Purchase offer
        Hide();
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1.0f);
        Singleton<GameSettings>.Instance.SaveAll();

        //Disable the Purchase system in screen
        Singleton<UIScreenController>.Instance.raycaster.enabled = false;
        (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).iapFader.SetActive(true);
        // Input is blocked and the shop fader shown beforehand, and isPurchasingIApp marks the
        // pending purchase.
        Singleton<GameSettings>.Instance.isPurchasingIApp = true;
        Singleton<Purchaser>.Instance.BuyProductID(Singleton<Purchaser>.Instance.oneTimeOfferIAP.key);
    }

    public override void ShowAnimationComplete()
    {
        base.ShowAnimationComplete();
        Singleton<PopupManager>.Instance.CanHide = true;
    }

    public override void Hide()
    {
        base.Hide();
        // Stops the per-frame countdown started in Show.
        StopCoroutine(updateCoroutine);
    }

    private IEnumerator IE_Update()
    {
        GameSettings gs = Singleton<GameSettings>.Instance;

        while (true)
        {
            //Update minutes left
            int timeLeft = gs.saveData.oneTimeOfferTime
                        + Singleton<GameSettings>.Instance.oneTimeOfferData.duration
                        - Singleton<TimeManager>.Instance.ServerTime;
            // The offer ends at oneTimeOfferTime plus duration: start 1000, duration 3600 and
            // server time 4000 give 600 left; past the end it stays at 0.
            timeLeft = Mathf.Max(timeLeft, 0);

            string finalText = string.Format(ScriptLocalization.Get("starterPackOfferTitle"), Functions.FormatToTime(timeLeft, true, false, true));
            this.limitedTimeOfferText.text = finalText;

            yield return null;
        }
    }
}
