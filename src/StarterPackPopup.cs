/*
 * Popup for the starter pack deal. Show asks the purchaser to reload in-app products, fills the
 * chest, currency and price labels from the sale data and the two store products, and starts a
 * per-frame countdown that Hide stops. Continuing hides the popup, saves, blocks further taps and
 * starts the purchase of the starter pack product.
 */
using UnityEngine;
using UnityEngine.UI;
using Security;
using System.Collections;

public class StarterPackPopup : PopupTemplate 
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

    /// <summary>
    /// Handle of the countdown started in Show; Hide stops it, so Hide expects Show to have run
    /// first.
    /// </summary>
    private Coroutine updateCoroutine;

    public override void Show()
    {
        base.Show();

        Singleton<Purchaser>.Instance.ReloadInApps();

        InitStarterPack();
        updateCoroutine = StartCoroutine(IE_Update());
    }

    private void InitStarterPack()
    {
        DealSaleData data = Singleton<GameSettings>.Instance.starterPackSaleData;

        // The chest rarity value doubles as the sprite index, so chestSprites must be ordered by
        // rarity.
        chestImage.sprite = chestSprites[(int)data.chestRarity];

        // Get Chest name
        for (int i = 0; i < Singleton<Purchaser>.Instance.iapList.Count; ++i)
        {
            Purchaser.IAPProduct product = Singleton<Purchaser>.Instance.iapList[i];

            if (product.type != ShopItemType.chest)
                continue;

            // Chest products are matched by an id equal to the rarity's integer value; if none
            // matches, the name label keeps its previous text.
            if (product.id == (int)data.chestRarity)
            {
                chestNameText.text = product.productName;
                chestNameText.text = chestNameText.text.Replace("(FLING FIGHTERS)", string.Empty);
                break;
            }

        }

        coinsText.text = data.coins.ToString();
        gemsText.text = data.gems.ToString();

        // Calculate
        int discount = Mathf.CeilToInt((1f - (float)Singleton<Purchaser>.Instance.starterPackIAP.priceDecimal /
                                                     (float)Singleton<Purchaser>.Instance.starterPackOriginalIAP.priceDecimal) * 100f);

        // The discount is the percentage off the original price, rounded up: 4.99 against 9.99
        // gives (1 - 0.4995) * 100 = 50.05, shown as 51.
        discountText.text = string.Format(I2.Loc.ScriptLocalization.Get("starterPackDiscount"), discount.ToString());
        newPriceText.text = Singleton<Purchaser>.Instance.starterPackIAP.price;
        oldPriceText.text = Singleton<Purchaser>.Instance.starterPackOriginalIAP.price;

    }

    public void ExecuteContinue()
    {
        Hide();

        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);

        Singleton<GameSettings>.Instance.SaveAll();

        Singleton<UIScreenController>.Instance.raycaster.enabled = false; // hide pointer raycaster to prevent second taps while wating for replay response
        (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).iapFader.SetActive(true); // show loader on shop while waiting for response
        // The input block, shop loader and purchasing flag are all set before the purchase request
        // is made.
        Singleton<GameSettings>.Instance.isPurchasingIApp = true;

        Singleton<Purchaser>.Instance.BuyProductID(Singleton<Purchaser>.Instance.starterPackIAP.key);
    }

    public override void ShowAnimationComplete()
    {
        base.ShowAnimationComplete();

        // The popup manager may hide popups again only once the show animation has finished.
        Singleton<PopupManager>.Instance.CanHide = true;
    }

    public override void Hide()
    {
        base.Hide();

        StopCoroutine(updateCoroutine);
    }

    private IEnumerator IE_Update()
    {
        GameSettings gs = Singleton<GameSettings>.Instance;

        while (true)
        {
            // Time left is the offer start plus the sale duration minus server time, clamped at
            // zero: a start of 1000 with duration 3600 at server time 4000 leaves 600, and past
            // the end it shows 0 rather than a negative value.
            int timeLeft = (gs.saveData.starterPackOfferTime + Singleton<GameSettings>.Instance.starterPackSaleData.duration) - Singleton<TimeManager>.Instance.ServerTime;
            timeLeft = Mathf.Max(timeLeft, 0);

            string finalText = string.Format(I2.Loc.ScriptLocalization.Get("starterPackOfferTitle"), Functions.FormatToTime(timeLeft, true, false, true));
            limitedTimeOfferText.text = finalText;

            // Refreshes every frame until Hide stops the coroutine.
            yield return null;
        }

    }

}
