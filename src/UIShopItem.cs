/*
 * Drives one shop card for a chest, a coin pack or a gem pack. Init hides every optional section,
 * copies the product's name and price, then branches on the item type to choose the sprite, button
 * style, content rows and price. Chests may become free behind a cooldown timer or free for a
 * rewarded video. Init also stores the type, id, key, price and free flags that OnBuyClicked later
 * reads to route the purchase. For chests with more than four content rows, a coroutine
 * auto-scrolls the rows, and OnScrollDown and OnScrollUp stop and restart it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using I2.Loc;
using FyberPlugin;

public class UIShopItem : MonoBehaviour
{
    #region references
    /// <summary>
    /// Init overwrites this from the product, and OnBuyClicked branches on it. A value set in the
    /// inspector only matters if Init is never called.
    /// </summary>
    public ShopItemType type;

    public Image product;
    public Image titleBG;
    public RectTransform contentBG;
    public Text productTitle;
    public Text price;
    public Text priceSale;
    public Text description;
    public Text coinsValue;
    public Text gemsValue;
    public Text commonValue;
    public Text rareValue;
    public Text epicValue;
    public Text consumablesValue;
    public Text mpValue;
    public Text timerValue;
    public GameObject saleGO;
    public GameObject contentCoinsGO;
    public GameObject contentGemsGO;
    public GameObject contentCommonGO;
    public GameObject contentRareGO;
    public GameObject contentEpicGO;
    public GameObject contentConsumablesGO;
    public GameObject contentMPGO;
    public GameObject salePriceGO;
    public GameObject bestSellerGO;
    public GameObject specialOfferGO;
    public GameObject gemsIconGO;
    public GameObject timerGO;
    public HorizontalLayoutGroup coinsHLGroup;
    public HorizontalLayoutGroup gemsHLGroup;
    public Button buy;
    public Text buyText;
    public ScrollRect scroll;
    public SmoothShake buyShake;
	public ScalePulseUIObject buyPulse;

    public GameObject particlesCoins1;
    public GameObject particlesCoins2;
    public GameObject particlesCoins3;
    public GameObject particlesCoins4;
    public GameObject particlesGems1;
    public GameObject particlesGems2;
    public GameObject particlesGems3;
    public GameObject particlesGems4;

    [Header("Resources")]
    public Sprite chestsHeader;
    public Sprite coinsHeader;
    public Sprite gemsHeader;

    public Color oldPrice;
    public Color diamondPrice;
    public Color moneyPrice;
    public Color coinsHeaderColor;
    public Color gemsHeaderColor;

    public Sprite buttonGreen;
    public Sprite buttonGreenPressed;
    public Sprite buttonPink;
    public Sprite buttonPinkPressed;
    public Sprite buttonWhite;
    public Sprite buttonWhitePressed;
    public Sprite iconWhiteButton;
    public Sprite cameraIcon;

    /// <summary>
    /// Init hands this component the outer scroll rect passed in as parentSR.
    /// </summary>
    public ScrollViewEventsUpsender mySRUpsender;
    #endregion

    #region accessors
    public int Id
    {
        get { return id; }
    }
    #endregion

    #region private members
    /// <summary>
    /// Holds the product id. For chests it is the index into GameSettings.chestData and is compared
    /// against freeChestActiveType. It is passed to the reward, buy and popup calls.
    /// </summary>
    private int id;
    /// <summary>
    /// First parsed from the store price string, and left at 0 by TryParse when that string is not
    /// a plain integer. Chest and coin cards then overwrite it with a gem amount. Only coin packs
    /// compare it against the player's gems.
    /// </summary>
    private int priceValue;
    /// <summary>
    /// Store product key, used by gem packs for Purchaser.BuyProductID.
    /// </summary>
    private string key;
    /// <summary>
    /// Set only when the chest's gemsPrice is 0, which makes OnBuyClicked send the reward request
    /// directly.
    /// </summary>
    private bool isFree;
    private bool isFreeForVideo;
    /// <summary>
    /// Handle of the running auto-scroll coroutine. It stays null unless a chest card showed more
    /// than four content rows or OnScrollUp ran.
    /// </summary>
    private Coroutine scrollRoutine;
    #endregion

    /// <summary>
    /// Must run before OnBuyClicked, since the type, id, key and priceValue used there are only set
    /// here. parentSR is the list this card sits in.
    /// </summary>
    public void Init(Purchaser.IAPProduct item, ScrollRect parentSR)
    {
        // Every optional section starts hidden, so each type branch below switches on only what it
        // needs.
        saleGO.SetActive(false);
        contentCoinsGO.SetActive(false);
        contentGemsGO.SetActive(false);
        contentCommonGO.SetActive(false);
        contentRareGO.SetActive(false);
        contentEpicGO.SetActive(false);
        contentConsumablesGO.SetActive(false);
        contentMPGO.SetActive(false);
        bestSellerGO.SetActive(false);
        specialOfferGO.SetActive(false);
        gemsIconGO.SetActive(false);
        timerGO.SetActive(false);
        salePriceGO.SetActive(false);
        description.enabled = false;

        mySRUpsender.parentScrollRect = parentSR;

        key = item.key;

        productTitle.text = item.productName.ToUpper();
        // The suffix is removed after upper-casing, so it is matched against the upper-case title.
        productTitle.text = productTitle.text.Replace("(FLING FIGHTERS)", string.Empty);
        description.text = (item.description != null) ? item.description.ToUpper() : string.Empty;
        price.text = item.price;
        // Gem packs keep this parsed value. Chest and coin branches replace it further down.
        int.TryParse(item.price, out priceValue);
        priceSale.text = item.price;

        if (item.bestSeller)
        {
            bestSellerGO.SetActive(true);
        }
        
        // The offer badge and countdown appear only while the offer end lies after the server
        // time. The timer gets the remaining span, for example end 1000 and now 940 gives 60.
        if(item.offerEndTime > Singleton<TimeManager>.Instance.ServerTime)
        {
            specialOfferGO.SetActive(true);
            timerGO.SetActive(true);

            Timer t;
            // An existing Timer is reused, so calling Init again on the same card does not stack
            // components.
            if (timerGO.GetComponent<Timer>())
                t = timerGO.GetComponent<Timer>();
            else
                t = timerGO.AddComponent<Timer>();

            t.Init(item.offerEndTime - Singleton<TimeManager>.Instance.ServerTime, timerValue, true, null, true);
        }

        id = item.id;
        type = item.type;
        
        if(item.type == ShopItemType.chest)
        {
            // With no chest data or an id past the end of the list, the card removes itself. The
            // return matters because Destroy is deferred and the rest of setup would still run.
            if(Singleton<GameSettings>.Instance.chestData.Count <= 0 || id >= Singleton<GameSettings>.Instance.chestData.Count)
            {
                Destroy(gameObject);
                return;
            }

            ChestData chestData = Singleton<GameSettings>.Instance.chestData[id];
            // Free chests (gemsPrice 0) use sprite index 100 and paid chests use their id; an
            // imageRes of 0 or more overrides both. For example, id 2 with price 50 and imageRes
            // -1 gives 2, and imageRes 5 gives 5.
            int spriteID = chestData.gemsPrice == 0 ? 100 : id;

            if(item.imageRes > -1)
            {
                spriteID = item.imageRes;
            }

            product.sprite = Resources.Load(Functions.GetRewardChestSpriteNameByIndex(spriteID), typeof(Sprite)) as Sprite;

            // SpriteState is a struct, so the copy is edited and then assigned back; editing the
            // copy alone would not change the button.
            SpriteState chestBuySS = buy.spriteState;
            buy.image.sprite = buttonPink;
            chestBuySS.pressedSprite = buttonPinkPressed;
            buy.spriteState = chestBuySS;

            // Counts the content rows switched on below. Five or more start the auto-scroll, and
            // fewer disable scrolling.
            int numOfRealViableContent = 0;

            // Each row reads "min - max", or only min when max is 0. Coins and common rows need
            // min above 0. The other rows also show when only max is above 0, which gives text
            // such as "0 - 3" plus the rarity word.
            if (chestData.coinsMin > 0)
            {
                contentCoinsGO.SetActive(true);
                coinsValue.text = Functions.FormatToCurrency(chestData.coinsMin) + ((chestData.coinsMax > 0) ? " - " + Functions.FormatToCurrency(chestData.coinsMax) : string.Empty);
                numOfRealViableContent++;
            }
            if (chestData.gemsMin > 0 || chestData.gemsMax > 0)
            {
                contentGemsGO.SetActive(true);
                gemsValue.text = Functions.FormatToCurrency(chestData.gemsMin) + ((chestData.gemsMax > 0) ? " - " + Functions.FormatToCurrency(chestData.gemsMax) : string.Empty);
                numOfRealViableContent++;
            }
            if (chestData.commonMin > 0)
            {
                contentCommonGO.SetActive(true);
                commonValue.text = chestData.commonMin + ((chestData.commonMax > 0) ? " - " + chestData.commonMax : string.Empty) + " " + ScriptLocalization.Get("rarityCommon");
                numOfRealViableContent++;
            }
            if (chestData.rareMin > 0 || chestData.rareMax > 0)
            {
                contentRareGO.SetActive(true);
                rareValue.text = chestData.rareMin + ((chestData.rareMax > 0) ? " - " + chestData.rareMax : string.Empty) + " " + ScriptLocalization.Get("rarityRare");
                numOfRealViableContent++;
            }
            if (chestData.epicMin > 0 || chestData.epicMax > 0)
            {
                contentEpicGO.SetActive(true);
                epicValue.text = chestData.epicMin + ((chestData.epicMax > 0) ? " - " + chestData.epicMax : string.Empty) + " " + ScriptLocalization.Get("rarityEpic");
                numOfRealViableContent++;
            }
            if (chestData.consumabesMin > 0 || chestData.consumablesMax > 0)
            {
                contentConsumablesGO.SetActive(true);
                consumablesValue.text = chestData.consumabesMin + ((chestData.consumablesMax > 0) ? " - " + chestData.consumablesMax : string.Empty) + " " + ScriptLocalization.Get("consumablesShortTitle");
                numOfRealViableContent++;
            }
            if (chestData.mpMin > 0 || chestData.mpMax > 0)
            {
                contentMPGO.SetActive(true);
                mpValue.text = chestData.mpMin + ((chestData.mpMax > 0) ? " - " + chestData.mpMax : string.Empty);
                numOfRealViableContent++;
            }

            // For example, coins, gems, common, rare and epic rows give 5, so the rows scroll;
            // four rows stay still.
            if (numOfRealViableContent > 4)
            {
                scrollRoutine = StartCoroutine(IE_ScrollContent());
            }
            else
            {
                scroll.enabled = false;
            }

            // Chests are priced in gems from chestData. The price text moves to x = -17 next to
            // the gem icon switched on below.
            price.color = diamondPrice;
            price.text = Functions.FormatToCurrency(chestData.gemsPrice);
            priceValue = chestData.gemsPrice;

            Vector2 pos = price.rectTransform.anchoredPosition;
            pos.x = -17;
            price.rectTransform.anchoredPosition = pos;

            gemsIconGO.SetActive(true);

            // A free chest hides all content rows again and uses the enlarged description for the
            // cooldown or ready text.
            if (chestData.gemsPrice == 0)
            {
                isFree = true;

                price.text = ScriptLocalization.Get("freeTitle");
                price.color = Color.white;
                buyText.text = ScriptLocalization.Get("buttonOpen");

                contentCoinsGO.SetActive(false);
                contentGemsGO.SetActive(false);
                contentCommonGO.SetActive(false);
                contentRareGO.SetActive(false);
                contentEpicGO.SetActive(false);
                contentConsumablesGO.SetActive(false);
                contentMPGO.SetActive(false);

                description.enabled = true;
                description.fontSize = 70;
                description.resizeTextMaxSize = 70;
                description.rectTransform.sizeDelta = new Vector2(description.rectTransform.sizeDelta.x, 250f);

                // The cooldown is still running when shieldTime is positive and updatedAtTime +
                // shieldTime - now is above 0. For example, 1000 + 300 - 1200 = 100 left: the
                // description counts down 100, and the button stays locked until
                // FreeChestTimerExpired. Otherwise the chest is ready at once.
                if (Singleton<GameSettings>.Instance.areas[0].shieldTime > 0 && Singleton<GameSettings>.Instance.areas[0].updatedAtTime + Singleton<GameSettings>.Instance.areas[0].shieldTime - Singleton<TimeManager>.Instance.ServerTime > 0)
                {
                    Timer t;

                    if (description.GetComponent<Timer>())
                        t = description.GetComponent<Timer>();
                    else
                        t = description.gameObject.AddComponent<Timer>();

                    t.Init(Singleton<GameSettings>.Instance.areas[0].updatedAtTime + Singleton<GameSettings>.Instance.areas[0].shieldTime - Singleton<TimeManager>.Instance.ServerTime, description, true, FreeChestTimerExpired);
                    buy.interactable = false;
                }
                else
                {
                    FreeChestTimerExpired();
                }
            }
            else if(id == (int)Singleton<GameSettings>.Instance.freeChestActiveType && Singleton<GameSettings>.Instance.freeChestActiveType != ChestRarity.none)
            {
                // The chest whose id equals the active free-chest rarity, cast to int, is opened
                // by watching a rewarded video. Its button is restyled white with a blue tint.
                isFreeForVideo = true;
                price.text = ScriptLocalization.Get("freeTitle");
                price.color = Color.white;
                buyText.text = ScriptLocalization.Get("buttonOpen");

                Color blue = new Color(0, 138 / 255f, 1, 1);

                buy.image.color = blue;
                buy.image.sprite = buttonWhite;
                chestBuySS.pressedSprite = buttonWhitePressed;
                buy.spriteState = chestBuySS;
                gemsIconGO.GetComponent<Image>().sprite = iconWhiteButton;

                // A camera icon is created on top of the gem icon slot once; a later Init on the
                // same card reuses it.
                Transform oldCameraIcon = gemsIconGO.transform.Find("cameraIconGo");
                // A camera icon is placed over the gem icon slot, sized to 39 by 47 and raised by
                // 5 units.
                GameObject cameraIconGo = oldCameraIcon != null ? oldCameraIcon.gameObject : new GameObject("cameraIconGo", typeof(Image));
                cameraIconGo.transform.SetParent(gemsIconGO.transform, false);
                Image cameraIconImage = cameraIconGo.GetComponent<Image>();
                cameraIconImage.color = blue;
                cameraIconImage.sprite = cameraIcon;
                cameraIconImage.SetNativeSize();
                RectTransform cameraIconRT = cameraIconGo.GetComponent<RectTransform>();
                cameraIconRT.sizeDelta = new Vector2(39, 47);
                cameraIconImage.preserveAspect = true;
                cameraIconRT.anchoredPosition = new Vector2(0, 5);
            }
        }
        else if(item.type == ShopItemType.coin)
        {
            // Coin packs use a 475-high content area and the sprite "CoinsIAP_" plus the id or
            // imageRes. They never scroll and get the pink button.
            contentBG.sizeDelta = new Vector2(contentBG.sizeDelta.x, 475);

            int spriteID = item.id;

            if (item.imageRes > -1)
            {
                spriteID = item.imageRes;
            }

            product.sprite = Resources.Load("CoinsIAP_" + spriteID.ToString(), typeof(Sprite)) as Sprite;
            titleBG.sprite = coinsHeader;
            productTitle.color = coinsHeaderColor;

            SpriteState coinsBuySS = buy.spriteState;
            buy.image.sprite = buttonPink;
            coinsBuySS.pressedSprite = buttonPinkPressed;
            buy.spriteState = coinsBuySS;

            scroll.enabled = false;
            description.enabled = false;

            contentCoinsGO.SetActive(true);
            coinsHLGroup.childAlignment = TextAnchor.MiddleCenter;
            coinsHLGroup.childControlWidth = true;
            coinsHLGroup.padding = new RectOffset(-10,coinsHLGroup.padding.right,coinsHLGroup.padding.top,coinsHLGroup.padding.bottom);
            // The coin amount is also written into the description, which OnBuyClicked passes as
            // body text to the confirmation popup.
            coinsValue.text = description.text = Functions.FormatToCurrency(item.rewardCoins);

            // The coin pack's price comes from rewardGems, and the gem icon is shown with it;
            // OnBuyClicked checks this value against the player's gems.
            price.color = diamondPrice;
            price.text = Functions.FormatToCurrency(item.rewardGems);
            priceValue = item.rewardGems;

            Vector2 pos = price.rectTransform.anchoredPosition;
            pos.x = -17;
            price.rectTransform.anchoredPosition = pos;
			gemsIconGO.SetActive(true);

            // Layout is tuned per pack id. Id 0 shrinks to 80 percent. Id 1 moves to y = 242 with
            // height 390. Id 2 and above move the same way with width 336. Id 2 gets the third
            // particle set and higher ids share the fourth.
            if (item.id == 0)
            {
                product.rectTransform.sizeDelta *= 0.8f;
                particlesCoins1.SetActive(true);
            }
            else if (item.id == 1)
            {
                product.rectTransform.localPosition = new Vector2(0, 242);
                product.rectTransform.sizeDelta = new Vector2(product.rectTransform.sizeDelta.x, 390);
                particlesCoins2.SetActive(true);
            }
            else if(item.id >= 2)
            {
                product.rectTransform.localPosition = new Vector2(0, 242);
                product.rectTransform.sizeDelta = new Vector2(336, product.rectTransform.sizeDelta.y);
                if(item.id == 2)
                {
                    particlesCoins3.SetActive(true);
                }
                else
                {
                    particlesCoins4.SetActive(true);
                }
            }
        }
        else if(item.type == ShopItemType.gem)
        {
            contentBG.sizeDelta = new Vector2(contentBG.sizeDelta.x, 475);

            int spriteID = item.id;

            if (item.imageRes > -1)
            {
                spriteID = item.imageRes;
            }

            // Gem packs keep the store price string in the money colour, and scrolling is
            // disabled.
            product.sprite = Resources.Load("GemsIAP_" + spriteID.ToString(), typeof(Sprite)) as Sprite;
            price.color = moneyPrice;
            titleBG.sprite = gemsHeader;
            scroll.enabled = false;

            // The bonus line shows only while salePercent is above 0 and the offer has not ended,
            // and the card grows to 600 to fit it. A salePercent of 20 fills the localized format
            // with "20".
            if (item.salePercent > 0 && item.offerEndTime > Singleton<TimeManager>.Instance.ServerTime)
            {
                description.enabled = true;
                description.text = string.Format(ScriptLocalization.Get("shopIapBonus"), item.salePercent.ToString());
                contentBG.sizeDelta = new Vector2(contentBG.sizeDelta.x, 600);
            }

            contentGemsGO.SetActive(true);
            gemsHLGroup.childAlignment = TextAnchor.MiddleCenter;
            gemsHLGroup.childControlWidth = true;
            gemsHLGroup.padding = new RectOffset(-10, gemsHLGroup.padding.right, gemsHLGroup.padding.top, gemsHLGroup.padding.bottom);
            gemsValue.text = Functions.FormatToCurrency(item.rewardGems);

            // Ids 1 to 3 enlarge the product by 1.2, 1.3 and 1.4; ids above 3 keep their size and
            // get no particles.
            if (item.id == 0)
            {
                particlesGems1.SetActive(true);
            }
            else if (item.id == 1)
            {
                product.rectTransform.sizeDelta *= 1.2f;
                particlesGems2.SetActive(true);
            }
            else if (item.id == 2)
            {
                product.rectTransform.sizeDelta *= 1.3f;
                particlesGems3.SetActive(true);
            }
            else if (item.id == 3)
            {
                product.rectTransform.sizeDelta *= 1.4f;
                particlesGems4.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Runs when the free-chest cooldown Timer finishes, or directly from Init when no cooldown is
    /// left. It shows the ready text, unlocks the button and starts the shake and pulse.
    /// </summary>
    private void FreeChestTimerExpired()
    {
        description.text = ScriptLocalization.Get("freeChestReady");
        description.rectTransform.sizeDelta = new Vector2(description.rectTransform.sizeDelta.x, 230f);
        description.fontSize = 60;
        description.resizeTextMaxSize = 60;
        buy.interactable = true;
        buyShake.enabled = true;
		buyPulse.enabled = true;
    }

    /// <summary>
    /// On success, it restarts the cooldown from area 0's updatedAtTime and shieldTime as they
    /// stand when called, and locks and stills the button. On failure, it only makes the button
    /// clickable again.
    /// </summary>
    public void FreeChestCollected(bool success)
    {
        if(success)
        {
            Timer t;

            if (description.GetComponent<Timer>())
                t = description.GetComponent<Timer>();
            else
                t = description.gameObject.AddComponent<Timer>();

            t.Init(Singleton<GameSettings>.Instance.areas[0].updatedAtTime + Singleton<GameSettings>.Instance.areas[0].shieldTime - Singleton<TimeManager>.Instance.ServerTime, description, true, FreeChestTimerExpired);
            buy.interactable = false;
            buyShake.enabled = false;
			buyPulse.enabled = false;
        }
        else
        {
            buy.interactable = true;
        }
    }

    /// <summary>
    /// After one frame, the view moves from its current position at a third of a unit per second.
    /// SmoothStep clamps to 0..1, so overshooting to -0.5 or 1.5 holds the end for about 1.5
    /// seconds. Then t resets to 0 or 1, and the 0.5 delay, also drained at deltaTime/3, adds
    /// another 1.5-second pause before reversing.
    /// </summary>
    private IEnumerator IE_ScrollContent()
    {
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        yield return wait;

        float t = scroll.verticalNormalizedPosition;
        float delay = 0.5f;
        bool down = false;

        while (true)
        {
            if (delay > 0)
            {
                delay -= Time.deltaTime / 3f;
                yield return wait;
                continue;
            }

            if (down)
            {
                t += (Time.deltaTime / 3f);
            }
            else
            {
                t -= (Time.deltaTime / 3f);
            }

            scroll.verticalNormalizedPosition = Mathf.SmoothStep(0f, 1f, t);

            if(t >= 1.5f || t <= -0.5f)
            {
                if(down)
                {
                    down = false;
                    t = 1f;
                    delay = 0.5f;
                }
                else
                {
                    down = true;
                    t = 0f;
                    delay = 0.5f;
                }
            }

            yield return wait;
        }
    }

    /// <summary>
    /// Stops the auto-scroll. The handle is kept, so OnScrollUp can start a fresh run from the
    /// current position.
    /// </summary>
    public void OnScrollDown()
    {
        if (scrollRoutine != null)
            StopCoroutine(scrollRoutine);
    }

    public void OnScrollUp()
    {
        scrollRoutine = StartCoroutine(IE_ScrollContent());
    }

    public void OnBuyClicked()
    {
        // Chests and coin packs pass coins as the currency and gem packs pass gems. defID maps
        // chest, coin and gem to 0, 1 and 2 for the popup.
        Currency priceCurrency = (type == ShopItemType.chest || type == ShopItemType.coin) ? Currency.coins : Currency.gems;
        int defID = (type == ShopItemType.chest) ? 0 : (type == ShopItemType.coin) ? 1 : 2;

        if(type == ShopItemType.gem)
        {
            // A gem pack is a store purchase. UI raycasts are disabled, the shop fader is shown
            // and the purchasing flag is set, then the product is bought by its key.
            Singleton<UIScreenController>.Instance.raycaster.enabled = false;
            (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).iapFader.SetActive(true);
            Singleton<GameSettings>.Instance.isPurchasingIApp = true;
            Singleton<Purchaser>.Instance.BuyProductID(key);
        }
        else
        {
            // A coin pack costing more gems than the player holds plays the no-money sound,
            // switches the shop to nav tab 2, shows a hint and stops.
            if(type == ShopItemType.coin && priceValue > Singleton<GameSettings>.Instance.playerData.gems)
            {
                Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.noMoney);
                (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).OnNavBarClicked(2);
                Singleton<TextMessage>.Instance.ShowMessage(ScriptLocalization.Get("hintNoGems"));
                return;
            }

            if (type == ShopItemType.chest && isFree)
            {
                // A free chest sends its reward request at once and puts every shop item into the
                // non-buy state.
                Singleton<DatabaseHandler>.Instance.SendChestRewardRequest(0, 0, 0, -1);
                (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).SetItemsBuyState(false);
            }
            else if(type == ShopItemType.chest && isFreeForVideo)
            {
                // The handler subscribes before the ad is shown, and FreeVideoChestCallback
                // unsubscribes itself.
                FyberCallback.AdFinished += FreeVideoChestCallback;
                Singleton<AdsController>.Instance.ShowRewardedAd(AdsController.VideoReward.freeChest);
            }
            else
            {
                // Paid chests and coin packs go through a confirmation popup. The delegate handed
                // to it puts all items into the buy state, then sends the chest or money request
                // for this id; coin packs also record the id as the last coin purchase.
                Singleton<PopupManager>.Instance.ShowConfirmationPopup(productTitle.text, description.text, id, priceValue, priceCurrency, defID, delegate
                {
                    // BUY STATE
                    (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).SetItemsBuyState(false);
                    switch (type)
                    {
                        case ShopItemType.chest:
                            Singleton<DatabaseHandler>.Instance.SendChestRewardRequest(-1, 1, 2, id);
                            break;
                        case ShopItemType.coin:
                            (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).SetLastCoinsIDPurchase(id);
                            Singleton<DatabaseHandler>.Instance.SendBuyMoneyRequest(id);
                            break;
                    }
                });
            }
        }
    }

    /// <summary>
    /// Handles the end of the rewarded ad. It removes the world map's chest video, grants the chest
    /// only when the ad reports "CLOSE_FINISHED", and unsubscribes. It then switches to the last
    /// screen and back to the Shop.
    /// </summary>
    private void FreeVideoChestCallback(AdResult result)
    {
        if(Singleton<UIScreenController>.Instance != null)
        {
            Singleton<UIScreenController>.Instance.GetScreen<UIWorldMap>(UIScreenType.WorldMap).itemSpawner.RemoveChestVideo();
        }

        if (result.Message.Equals("CLOSE_FINISHED"))
        {
            Singleton<DatabaseHandler>.Instance.SendChestRewardRequest(-1, -1, 2, id);
        }
        FyberCallback.AdFinished -= FreeVideoChestCallback;

        Singleton<UIScreenController>.Instance.SwitchToScreen(Singleton<UIScreenController>.Instance.lastScreen);
        Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.Shop);
    }
}
