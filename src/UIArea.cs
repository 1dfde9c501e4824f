using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using I2.Loc;
using System.Collections.Generic;

/// <summary>
/// Base UI class for showing an area icon for Map/Battlefield.
/// </summary>
public class UIArea : MonoBehaviour
{
    public Area area;
    public AreaState state;
    public Text title;
    public GameObject areaCells;
    public GameObject bossCell;
    public GameObject lockedImage;
    public GameObject generate;
    public GameObject attackerGO;
    public GameObject consumablesGO;
    public GameObject rewardChestGO;
    public GameObject bossRewardChestGO;
    public GameObject shieldTimeGO;
    public GameObject[] cells;

    public Image rewrdChest;
    public Image bossRewardChest;
    public Image shieldOk;
    public Image shieldBroken;
    public Image coinsIcon;
    public Image attackerChar;
    public Image shieldChar;

    public Text generatedCoins;
    public Text shieldTime;
    public Text consumables;
    public Text generatedMax;
    public Text attackerName;

    public Color unlockedColor;
    public Color textColor;

    public Button claim;
    public TweenAlpha bossCellAlpha;
    public TweenAlpha bossRewardAlpha;

    public CanvasGroup bossCellGroup;
    public CanvasGroup bossRewardGroup;

    public Image bossLocked;
    public Image bossRewardLocked;

    [Header("Chest chance refs")]
    public Text chanceText;

    private int generateTime;
    private int maxGeneratedCoins;
    private int unlockedTournaments;
    private bool isBossPlayable = true;
    private int currentGeneratedCoins;

    private ChestRarity chestType;
    private ChestRarity bossChestType;
    private bool chestAvailable;
    private int keysPrice;
    private int gemsPrice;

    private int bossKeysPrice;
    private int bossGemsPrice;

    private bool gettingFreeChest = false;
    private bool gettingCoins = false;

    private Coroutine updateCoroutine;

    public bool IsBossPlayable
    {
        get { return isBossPlayable; }
    }

    /// <summary>
    /// Main handler for cell clicked. It checks if that cell is unlocked and then shows the TournamentListPopup.
    /// </summary>
    /// <param name="index"></param>
    public void OnAreaCellClicked(int index)
    {
        // Cells at or beyond the unlocked count ignore clicks, so tournament indices from 0 to
        // unlockedTournaments - 1 are the only ones that reach the popup.
        if (index < unlockedTournaments)
        {
            Singleton<GameSettings>.Instance.SelectArea((int)area);
            Singleton<GameSettings>.Instance.SelectTournament(index);
            Singleton<PopupManager>.Instance.ShowTournamentListPopup((int)area, index);
        }
    }

    /// <summary>
    /// Called when employees generate area. Shows ConsumablePopup for user to pick consumables.
    /// </summary>
    public void OnAreaGenerateAddClicked()
    {
        // The area is selected before the popup opens so that the consumables popup reads the same
        // area.
        Singleton<GameSettings>.Instance.SelectArea((int)area);
        Singleton<PopupManager>.Instance.ShowConsumablesPopup((int)area, null);
    }

    /// <summary>
    /// Called when user presses trophies - aka CLAIM icon. It simply sends  aclaim area request to the server.
    /// NOTE
    /// Server deposits users generated coins to the area. Keep in mind that server IS the time manager.
    /// Second step is to return the result to the user so he gets the coins client side.
    /// Only tournaments (battlefields) that were finished are saved in database. The rest is gathered when user enters the
    /// game. If user quits the app, those battles are reverted and not deposited to server.
    /// </summary>
    public void OnAreaGenerateClaimClicked()
    {
        // gettingCoins blocks a second claim while one is pending. It is cleared only at the end
        // of IE_ResetCoins, which runs once Init sees the coins drop to zero.
        if(currentGeneratedCoins > 0 && !gettingCoins) {

            // If is map area (not first tutorial) and DOBULE reward is available
            if ((int)area > 0 && Singleton<GameSettings>.Instance.saveData.doubleClaimed == false && Singleton<AdsController>.Instance.IsRewardedAdsReady())
            {
                // The double offer is skipped for area 0 and appears at most once per save,
                // because doubleClaimed is set on both the accept and the decline paths.
                Singleton<PopupManager>.Instance.ShowDoubleCoinPopup(currentGeneratedCoins, currentGeneratedCoins * 2, ClaimDoubled, DidNotClaimed);
            }
            else
            {
                Claim();
            }
        }        
    }

    /// <summary>
    /// When user doesn't claim the double claim this method is called and it sets the local doubleClaimed flag to true because
    /// he has seen the cutscene.
    /// </summary>
    private void DidNotClaimed()
    {
         // If is map area (not first tutorial)
            if ((int)area > 0)
            {
                // The flag is persisted here so that a declined offer is not shown again, even if
                // the claim request never completes.
                if(Singleton<GameSettings>.Instance.saveData.doubleClaimed == false) {
                    Singleton<GameSettings>.Instance.saveData.doubleClaimed = true;
                    Singleton<GameSettings>.Instance.SaveAll();
                }                    
            }
            Claim();
    }

    /// <summary>
    /// Method called when user claimed a double coin reward.
    /// </summary>
    private void ClaimDoubled()
    {
        Claim(true);
    }

    /// <summary>
    /// Claim method that send the claim request to the server.
    /// </summary>
    /// <param name="doubleCoin"></param>
    private void Claim(bool doubleCoin = false)
    {
        // If is map area (not first tutorial)
        if ((int)area > 0 && Singleton<GameSettings>.Instance.saveData.doubleClaimed == false)
        {
            // Any claim on a map area uses up the one-time double offer. The change is persisted
            // by the SaveAll call at the end of this method.
            Singleton<GameSettings>.Instance.saveData.doubleClaimed = true;
        }

        // The claim button stays blocked from here until the reset animation finishes.
        gettingCoins = true;

        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.claimCoins, false, 1f);
        // Currency bar updates are paused for the length of the claim sound and effect.
        Singleton<CurrencyBar>.Instance.PauseCoinsUpdate(1.2f);

        Singleton<DatabaseHandler>.Instance.SendClaimArea((int)area, doubleCoin);

        // claimState 1 marks a claim as sent for this area in the local save, before the server
        // replies.
        Singleton<GameSettings>.Instance.saveData.areas[(int)area].claimState = 1;

        Singleton<GameSettings>.Instance.SaveAll();
    }

    /// <summary>
    /// Called when user claims free reward chest. This is not Boss Reward, it's a simple reward chest spawned in the list once
    /// across main chain.
    /// </summary>
    public void OnAreaGenerateRewardChestClicked()
    {
        // Area 0 gets its free chest once, during the tutorial. After that, the same button opens
        // the shop on the chest category instead.
        if (area == Area.area1)
        {
            // Only once
            if (Singleton<GameSettings>.Instance.saveData.tutorialState <= TutorialState.AreaTutorial1)
            {
                if (!gettingFreeChest)
                {
                    // This guard prevents repeated free chest requests until Init clears it again.
                    gettingFreeChest = true;
                    Singleton<DatabaseHandler>.Instance.SendChestRewardRequest(0, 0, 0, -1);
                    Analytics.Instance.logFreeChest("Free Tutorial Reward Chest", Currency.free, 0);
                }
            }
            else
            {
                (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).SetCategory(ShopItemType.chest);
                (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).SetScrollToItem(100);
                Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.Shop);
                Analytics.Instance.logClickEvent("Free Reward Chest");
            }
        }
        else
        {
            // Area chests open through the unlock popup, using the key and gem prices captured in
            // Init.
            Singleton<PopupManager>.Instance.ShowChestUnlockPopup((int)area, ChestType.area, chestType, keysPrice, gemsPrice);
        }

                    
    }

    /// <summary>
    /// Called when user clicks on boss cell. It opens up the BossPopup.
    /// </summary>
    public void OnAreaBossCellClicked()
    {
        if (isBossPlayable)
        {
            Singleton<PopupManager>.Instance.ShowBossPopup((int)area);
        }
        else
        {
            Singleton<TextMessage>.Instance.ShowMessage(ScriptLocalization.Get("hintBossCell"));
            Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.noMoney, false, 1f);
        }
    }

    /// <summary>
    /// Most important method that initialization all the data and fills all active gameobjects.
    /// </summary>
    /// <param name="areaSettings"></param>
    public void Init(AreaSettings areaSettings)
    {
        state = areaSettings.state;
        title.text = areaSettings.name;
        title.transform.GetChild(0).GetComponent<Text>().text = areaSettings.name;
        chestType = (ChestRarity)areaSettings.chestType;
        chestAvailable = areaSettings.chestAvailable;

        keysPrice = areaSettings.keysPrice;
        gemsPrice = areaSettings.gemsPrice;
        generateTime = areaSettings.generateTime;
        maxGeneratedCoins = areaSettings.generateCoinsMax;

        // Show coins and not show max boxes
        TweenAlpha tweenAlphaCurrent = generatedCoins.GetComponent<TweenAlpha>();
        TweenAlpha tweenAlphaMax = generatedMax.GetComponent<TweenAlpha>();

        // The tweens are reset so that the current value is visible and the max label hidden, even
        // if IE_Update left them partway through a toggle.
        tweenAlphaCurrent.from = 1f;
        tweenAlphaCurrent.Reset();

        tweenAlphaMax.from = 0f;
        tweenAlphaMax.Reset();

        //Set chance of drop text
        if (chanceText != null && Singleton<GameSettings>.Instance.chestData.Count > 0 && Singleton<GameSettings>.Instance.chestData.Count > 3)
        {
            float chance = Singleton<GameSettings>.Instance.chestData[3].areaRates[(int)areaSettings.type] * 100f;
            chanceText.text = string.Format(ScriptLocalization.Get("dropChanceTitle"), chance.ToString("#.#"));
        }


        // The alpha values are set directly as well, because a reset tween may not apply its start
        // value until it plays.
        Functions.SetColorAlpha(generatedMax, 0);
        Functions.SetColorAlpha(generatedCoins, 1);

        generatedMax.enabled = true;
        generatedCoins.enabled = true;

        // This re-arms the free chest button each time the area is refreshed.
        gettingFreeChest = false;

        unlockedTournaments = areaSettings.unlockedTournaments;

        if (rewrdChest)
        {
            rewrdChest.sprite = Resources.Load(Functions.GetRewardChestSpriteNameByIndex(areaSettings.chestType), typeof(Sprite)) as Sprite;
        }

        if (bossCell != null)
        {
            // Init boss area
            bossCell.SetActive(false);
            if(bossRewardChestGO) {
                bossRewardChestGO.SetActive(false);
            }
        }

        if (lockedImage)
        {
            lockedImage.SetActive(false);
        }

        if (shieldOk)
        {
            shieldOk.enabled = false;
        }

        if (shieldBroken)
        {
            shieldBroken.enabled = false;
        }

        if (attackerGO)
        {
            attackerGO.SetActive(false);
        }

        if (consumables)
        {
            consumables.text = areaSettings.activeConsumables.ToString();
        }

        // Every effect is cleared first, so only the cells chosen below shake or pulse after a
        // refresh.
        StopAllShakeEffects();

        bool hasNotWon = false;

        for (int i = 0; i < areaSettings.tournaments.Length; i++)
        {
            // Child cells are named from one, so tournament i maps to "Cell(i+1)". A missing child
            // would make cell null.
            Transform cell = areaCells.transform.Find("Cell" + (i + 1));
            // This is the same as i < unlockedTournaments, matching the click guard in
            // OnAreaCellClicked.
            if (i <= unlockedTournaments - 1)
            {
                cell.Find("Image").GetComponent<Image>().color = unlockedColor;
                cell.Find("Text").gameObject.SetActive(true);
                cell.GetComponent<Button>().enabled = true;

                Transform lockIcon = cell.Find("Lock");
                if (lockIcon)
                {
                    lockIcon.gameObject.SetActive(false);
                }

                TournamentStatus ts = areaSettings.tournaments[i].tournamentStatus;

                Transform gotIcon = cell.Find("OkayImage");
                if (gotIcon)
                {
                    gotIcon.gameObject.SetActive(ts == TournamentStatus.Won);
                }

                Transform lostIcon = cell.Find("LostImage");
                if (lostIcon)
                {
                    lostIcon.gameObject.SetActive(ts == TournamentStatus.Lost);
                }

                // For an area marked won, a tournament that is not Won is shown as lost and shaken
                // when its opponent index is within the opponent count.
                if (areaSettings.tournaments[i].opponents != null
                    && areaSettings.tournaments[i].currentOpponentIndex <= areaSettings.tournaments[i].opponents.Count
                    && areaSettings.won == true && ts != TournamentStatus.Won)
                {

                    if (lostIcon)
                    {
                        lostIcon.gameObject.SetActive(true);
                    }

                    List<int> cells = new List<int>();
                    cells.Add(i);
                    PlayTourneysShakeEffect(cells);
                }

                // Pulse only first not Won tourney
                if (hasNotWon == false && ts != TournamentStatus.Won)
                {
                    hasNotWon = true;
                    List<int> cells = new List<int>();
                    cells.Add(i);
                    PlayTourneysShakeEffect(cells);
                }

                // Also determines if event trigger is available or not.
                cell.GetComponent<EventTrigger>().enabled = true;
            }
            else
            {
                cell.GetComponent<Button>().enabled = false;
                cell.GetComponent<EventTrigger>().enabled = false;

                Transform gotIcon = cell.Find("OkayImage");
                if (gotIcon)
                {
                    gotIcon.gameObject.SetActive(false);
                }

                Transform lostIcon = cell.Find("LostImage");
                if (lostIcon)
                {
                    lostIcon.gameObject.SetActive(false);
                }
            }
        }

        // The cells start hidden. Only the unlocked state shows them again below.
        areaCells.SetActive(false);

        if (generate)
        {
            generate.SetActive(false);
        }

        // Set area status
        if (areaSettings.state == AreaState.locked)
        {
            lockedImage.SetActive(true);

            if (bossCell)
            {
                bossCell.SetActive(false);
            }
        }
        else if (areaSettings.state == AreaState.occupied || areaSettings.state == AreaState.taken)
        {
            // Show generates
            if (generate)
            {
                generate.SetActive(true);

                // Animate reset coins
                if (currentGeneratedCoins != 0 && areaSettings.generatedCoins == 0)
                {
                    StartCoroutine(IE_ResetCoins());
                }
                else
                {
                    generatedCoins.text = areaSettings.generatedCoins.ToString();
                    currentGeneratedCoins = areaSettings.generatedCoins;

                    // The claim button is enabled only while there are coins to collect.
                    if(currentGeneratedCoins > 0 && !claim.interactable) {
                        claim.interactable = true;
                    } else if (currentGeneratedCoins == 0 && claim.interactable) {
                        claim.interactable = false;
                    }
                }

                if (consumablesGO != null)
                {
                    consumablesGO.SetActive(true);
                }

                if (shieldTimeGO != null)
                {
                    // Remaining shield time is the last update plus the shield length minus server
                    // time. For example, 1000 + 3600 - 4000 leaves 600 seconds.
                    if (areaSettings.shieldTime > 0 && areaSettings.updatedAtTime + areaSettings.shieldTime - Singleton<TimeManager>.Instance.ServerTime > 0)
                    {
                        shieldTimeGO.SetActive(true);
                        if (shieldOk)
                        {
                            shieldOk.enabled = true;
                        }

                        if (shieldBroken)
                        {
                            shieldBroken.enabled = false;
                        }

                        int timeLeft = areaSettings.updatedAtTime + areaSettings.shieldTime - Singleton<TimeManager>.Instance.ServerTime;


                        // An existing Timer is reused, so repeated Init calls do not stack
                        // countdowns.
                        Timer countdownComponent = generate.GetComponent<Timer>() ? generate.GetComponent<Timer>() : generate.AddComponent<Timer>();
                        countdownComponent.Init(timeLeft, shieldTime, true, ShieldExpired, true);
                    }
                    else
                    {
                        ShieldExpired();
                    }

                    if (shieldChar)
                    {
                        if (areaSettings.defendingCharID < 0)
                        {
                            shieldChar.enabled = false;
                        }
                        else
                        {
                            shieldChar.enabled = true;
                            // The unit prefab path must contain a '/'. The part after it,
                            // lowercased, names the icon; for example, "Units/Knight" loads
                            // "icon_knight".
                            shieldChar.sprite = Resources.Load("icon_" + Singleton<GameSettings>.Instance.GetUnitPrefab(areaSettings.defendingCharID).Split('/')[1].ToLower(), typeof(Sprite)) as Sprite;
                        }
                    }


                }

                // Free chest timer call
                if (area == Area.area1)
                {
                    // Area 0 drives the menu bar free chest countdown from the same expiry
                    // expression as the shield.
                    Singleton<UIMenuBar>.Instance.SetFreeChestTimer(areaSettings.updatedAtTime + areaSettings.shieldTime - Singleton<TimeManager>.Instance.ServerTime);
                }

                if (rewardChestGO != null)
                {
                    // A taken area never shows its reward chest.
                    if (!chestAvailable || areaSettings.state == AreaState.taken)
                        rewardChestGO.SetActive(false);
                    else
                        rewardChestGO.SetActive(true);
                }

                if (areaSettings.state == AreaState.taken)
                {
                    // Taken areas use both objects without a null check, so they must be assigned
                    // on any area that can become taken.
                    consumablesGO.SetActive(false);
                    shieldTimeGO.SetActive(false);


                    // Because of the battle results we have to parse attackers and find one that DID defeat use.
                    // Important!
                    // With new tournaments each attacker an earn unique battle coins only once, that's why this works.
                    bool hasAttacker = false;
                    int attackerCharID = -1;
                    long attackerFBID = 0;
                    string attackerName = "TUTORIAL";

                    // The first attacker whose score counts as a defeat is taken, and both loops
                    // stop there.
                    for (int i=0; i<areaSettings.tournaments.Length; i++) {
                        for (int k=0; k<areaSettings.tournaments[i].attackers.Count; k++) {
                            if (DatabaseHandler.CheckScoreDefeated(areaSettings.tournaments[i].attackers[k].score)) {
                                hasAttacker = true;
                                attackerCharID = areaSettings.tournaments[i].attackers[k].charID;
                                attackerName = areaSettings.tournaments[i].attackers[k].name;
                                attackerFBID = areaSettings.tournaments[i].attackers[k].fbID;

                                break;
                            }
                        }

                        if (hasAttacker) {
                            break;
                        }
                    }

                    // A social profile picture takes priority. Next comes the unknown icon when
                    // there is no character, and otherwise the unit icon.
                    if (attackerFBID > 0) {
                        Singleton<SocialManager>.Instance.AssignPicture(attackerChar, attackerFBID);
                    } else if (attackerCharID < 0) {
                        attackerChar.sprite = Resources.Load("Icon_Unknown", typeof(Sprite)) as Sprite;
                    } else {
                        attackerChar.sprite = Resources.Load("icon_" + Singleton<GameSettings>.Instance.GetUnitPrefab(attackerCharID).Split('/')[1].ToLower(), typeof(Sprite)) as Sprite;
                    }

                    this.attackerName.text = attackerName;
                    attackerGO.SetActive(true);
                }

                // Any earlier coroutine is stopped so that repeated Init calls never run two
                // generation loops at once.
                if(updateCoroutine != null) {
                    StopCoroutine(updateCoroutine);
                    updateCoroutine = null;
                }

                // Taken areas do not generate coins, so no loop is started for them.
                if(areaSettings.state != AreaState.taken) {
                    updateCoroutine = StartCoroutine(IE_Update());
                }

               
            }
        }
        else if (areaSettings.state == AreaState.unlocked)
        {
            areaCells.SetActive(true);

            // Animate reset coins - happens when new battle has finished and coins are reseted
            if (generate && currentGeneratedCoins != 0 && areaSettings.generatedCoins == 0)
            {
                StartCoroutine(IE_ResetCoins());
            }
        }

        // The boss cell only appears for area types below 3.
        if (bossCell && areaSettings.bossUnlocked && (int)areaSettings.type < 3)
        {
            bossChestType = (ChestRarity)areaSettings.bossReward;
            bossKeysPrice = areaSettings.bossKeysPrice;
            bossGemsPrice = areaSettings.bossGemsPrice;

            bossCell.SetActive(true);
            bossCellGroup.alpha = 1f;

            Text t = bossCell.transform.Find("Timer").Find("Text").GetComponent<Text>();

            // bossDuration is in minutes. For example, a start of 10000 with a duration of 30 ends
            // at 11800, and server time is subtracted from that. The clamp only stops negative
            // values.
            int end = areaSettings.bossLastStart + (areaSettings.bossDuration * 60) - Singleton<TimeManager>.Instance.ServerTime;
            end = Mathf.Clamp(end, 0, end);

            Timer countdownComponent = bossCell.GetComponent<Timer>() ? bossCell.GetComponent<Timer>() : bossCell.AddComponent<Timer>();
            countdownComponent.Init(end, t, true, BossExpired, true);

            bossCellGroup.blocksRaycasts = true;
            bossRewardGroup.blocksRaycasts = true;

            isBossPlayable = true;

            // The boss is only playable on an occupied area. This must be set before
            // InitBossReward, which reads it.
            if (areaSettings.state != AreaState.occupied)
            {
                bossLocked.enabled = true;
                isBossPlayable = false;
            }
            else
                bossLocked.enabled = false;

            InitBossReward(areaSettings.bossReward);
        }




    }

    /// <summary>
    /// Callback for the TIMER that has been finished. It changes the boss text and removes the Timer component.
    /// </summary>
    public void BossExpired()
    {
        // The finished Timer is removed so the next Init adds a fresh one.
        Timer timer = bossCell.GetComponent<Timer>();
        Destroy(timer);

        Text t = bossCell.transform.Find("Timer").Find("Text").GetComponent<Text>();
        t.text = ScriptLocalization.Get("timerEnded");
    }

    /// <summary>
    /// Callback for the TIMER that has been fineshed. It changes the shield icon to broken icon.
    /// </summary>
    public void ShieldExpired()
    {
        if (shieldOk)
        {
            shieldOk.enabled = false;
        }

        if (shieldBroken)
        {
            shieldBroken.enabled = true;
        }

        shieldTime.text = ScriptLocalization.Get("timerExpired");
    }

    /// <summary>
    /// Hides the locked image and shows the area cells and the boss cell.
    /// </summary>
    public void Unlock()
    {
        lockedImage.SetActive(false);

        areaCells.SetActive(true);

        if (bossCell)
        {
            bossCell.SetActive(true);
        }
    }

    /// <summary>
    /// Animate coins field Math.Lerp with current value and the final value.
    /// </summary>
    /// <returns></returns>
    IEnumerator IE_ResetCoins()
    {
        Singleton<CurrencyBar>.Instance.MakeCurrencyEffect(Currency.coins, coinsIcon.transform.position + Vector3.right * 0.3f, null, -1);

        // The animation runs for at most two seconds. Each frame keeps about 1 - 5·deltaTime of
        // the value, and the int cast truncates it. For example, 100 becomes 90 at a deltaTime of
        // 0.02.
        float t = 2f;
        while (t > 0f)
        {
            t -= Time.deltaTime;

            currentGeneratedCoins = (int)Mathf.Lerp(currentGeneratedCoins, 0f, Time.deltaTime * 5f);
            generatedCoins.text = currentGeneratedCoins.ToString();

            if (currentGeneratedCoins == 0)
                break;

            yield return new WaitForEndOfFrame();
        }

        // The value is forced to zero in case the time limit ended the animation before it got
        // there.
        currentGeneratedCoins = 0;
        claim.interactable = false;
        gettingCoins = false;
    }

    /// <summary>
    /// UPDATE coroutine for checking coins generation, it also triggers a visual effect if DISPLAY show MAX value flag is true.
    /// Coins are generated based on battle.generatedatTime, this method checks current time on server and calculates
    /// number of coins generated. Max coins can have is capped to battle.maxcoins. Keep in mind that in local games (not on server)
    /// this value is predetermined. When user clicks claim it batch sends RESTING result to tournament (defender).
    /// </summary>
    /// <returns></returns>
    IEnumerator IE_Update()
    {
        WaitForSeconds pollWait = new WaitForSeconds(1f, true);
        WaitForSeconds toggleWait = new WaitForSeconds(2.5f, true);

        // Show Max visual effect
        bool showingMax = false;
        TweenAlpha taCurrent = generatedCoins.GetComponent<TweenAlpha>();
        TweenAlpha taMax = generatedMax.GetComponent<TweenAlpha>();

        int perSec = Singleton<GameSettings>.Instance.globals.coinsGenerateSeconds;
        // A setting of zero would mean division by zero below, so the rate falls back to 120
        // seconds per coin.
        perSec = perSec == 0 ? 120 : perSec;

        yield return toggleWait;

        while (true)
        {
            // Animate max
            if (currentGeneratedCoins == maxGeneratedCoins)
            {
                if (!showingMax)
                {
                    showingMax = true;

                    taCurrent.from = 1f;
                    taCurrent.to = 0f;
                    taCurrent.delay = 0f;
                    taCurrent.PlayForward(true);

                    taMax.from = 0f;
                    taMax.to = 1f;
                    taMax.delay = 0.45f;
                    taMax.PlayForward(true);
                }
                else
                {
                    showingMax = false;

                    taCurrent.from = 0f;
                    taCurrent.to = 1f;
                    taCurrent.delay = 0.45f;
                    taCurrent.PlayForward(true);

                    taMax.from = 1f;
                    taMax.to = 0f;
                    taMax.delay = 0f;
                    taMax.PlayForward(true);
                }
            }

            // Generate points
            if (generateTime > 0 && currentGeneratedCoins < maxGeneratedCoins)
            {
                // The division is integer division, so partial periods are dropped before
                // rounding. For example, 650 s / 120 gives 5 coins.
                int timePassed = Singleton<TimeManager>.Instance.ServerTime - generateTime;

                currentGeneratedCoins = Mathf.RoundToInt(timePassed / perSec);
                // The clamp keeps the count between 0 and the cap, even if the server clock is
                // behind generateTime.
                currentGeneratedCoins = Mathf.Clamp(currentGeneratedCoins, 0, maxGeneratedCoins);

                generatedCoins.text = currentGeneratedCoins.ToString();
            }

            if(currentGeneratedCoins > 0 && !claim.interactable) {
                claim.interactable = true;
            } else if (currentGeneratedCoins == 0 && claim.interactable) {
                claim.interactable = false;
            }

            // The loop polls every second while generating and slows to the toggle interval once
            // the cap is reached.
            yield return currentGeneratedCoins == maxGeneratedCoins ? toggleWait : pollWait;
        }
    }

    /// <summary>
    /// Called when user clicks on boss reward. It opens up the BossRewardPopup.
    /// </summary>
    public void OnAreaBossRewardClicked()
    {
        if (isBossPlayable)
        {
            Singleton<PopupManager>.Instance.ShowChestUnlockPopup((int)area, ChestType.boss, bossChestType, bossKeysPrice, bossGemsPrice);
        }
        else
        {
            Singleton<TextMessage>.Instance.ShowMessage(ScriptLocalization.Get("hintBossReward"));
            Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.noMoney, false, 1f);
        }
    }

    /// <summary>
    /// Called on INIT to display Boss status (locked/unlocked) and different reward chest based on reward type.
    /// </summary>
    /// <param name="reward"></param>
    public void InitBossReward(int reward)
    {
        // A negative reward means the boss has no chest, so the chest object is hidden.
        if (reward > -1)
        {
            bossRewardChest.sprite = Resources.Load(Functions.GetRewardChestSpriteNameByIndex(reward), typeof(Sprite)) as Sprite;
            bossRewardChestGO.SetActive(true);

            if (isBossPlayable)
            {
                bossRewardLocked.enabled = false;
            }
            else
            {
                bossRewardLocked.enabled = true;
            }
        }
        else
        {
            bossRewardChestGO.SetActive(false);
        }
    }

    /// <summary>
    /// Method for triggering shake and pulse visual effects. It's called on init and every battle refresh.
    /// LostIcon and Special rules are more important than shake and pulse icons, that's why we use StopAll and
    /// PlayTourneysShakeEffect methods.
    /// </summary>
    /// <param name="tourneys"></param>
    public void PlayTourneysShakeEffect(List<int> tourneys)
    {
        for (int i = 0; i < tourneys.Count; i++)
        {
            // Out-of-range indices are skipped, so a tournament count larger than the cells array
            // does not throw.
            if (tourneys[i] < cells.Length)
            {
                if (cells[tourneys[i]].GetComponent<SmoothShake>())
                {
                    cells[tourneys[i]].GetComponent<SmoothShake>().enabled = true;
                }

                if (cells[tourneys[i]].GetComponent<ScalePulseUIObject>())
                {
                    cells[tourneys[i]].GetComponent<ScalePulseUIObject>().enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// Turns off shake and pulse on every cell. Every entry of cells must be assigned.
    /// </summary>
    public void StopAllShakeEffects()
    {
        for (int i = 0; i < cells.Length; i++)
        {
            if (cells[i].GetComponent<SmoothShake>())
            {
                cells[i].GetComponent<SmoothShake>().enabled = false;
            }

            if (cells[i].GetComponent<ScalePulseUIObject>())
            {
                cells[i].GetComponent<ScalePulseUIObject>().enabled = false;
            }
        }
    }

    public void UpdateConsumables()
    {
        if (consumables)
        {
            // This reads the current count from game settings, not from the data last passed to
            // Init.
            consumables.text = Singleton<GameSettings>.Instance.areas[(int)area].activeConsumables.ToString();
        }
    }
}
