using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Scene-wide dialog queue. Requests are appended to a list, and at most one dialog is on screen at
/// a time. The next one starts on the first frame after the current dialog clears its reference.
/// </summary>
public class PopupManager : Singleton<PopupManager>
{
    public TweenAlpha faderAlpha;
    public TweenState faderState;
    public Image fader;
    public SimplePopup simplePopup;
    public ChestUnlockPopup chestUnlockPopup;
    public TourneyListPopup tourneyListPopup;
    public BattleResultsPopup battleResultsPopup;
    public BossPopup bossPopup;
    public NameChangePopup nameChangePopup;
    public ChestOpenPopup chestOpenPopup;
    public OptionsPopup optionsPopup;
    public DebugPopup debugPopup;
    public KeysPopup keysPopup;
    public FreeGemsPopup freeGemsPopup;
    public HelpPopup helpPopup;
    public HelpUpgradePopup helpUpgradePopup;
    public ConsumablePopup consumablesPopup;
    public ConfirmationPopup confirmationPopup;
    public QuitPopup quitPopup;
    public RatePopup ratePopup;
    public NotificationsPopup notificationsPopup;
    public StarterPackPopup starterpackPopup;
    public DoubleCoinPopup doubleCoinPopup;
    public ChallengePopup challengePopup;
    public InviteChallengePopup inviteChallengePopup;
    public MaintenanceWarningPopup maintenanceWarningPopup;
    public NewsPopup newsPopup;
    public LeaderboardScorePopup leaderboardScorePopup;
    public DailyBonusPopup dailyBonusPopup;
    public OneTimeOfferPopup oneTimeOfferPopup;
    public SkinPopup skinPopup;
    public MpInvitePopup mpInvitePopup;


    /// <summary>
    /// FIFO queue of pending requests. Every Show* method only appends here, so nothing appears
    /// until Update takes the head entry.
    /// </summary>
    List<PopupData> popupPool;

    /// <summary>
    /// The dialog now on screen, or null. A new entry is taken from the queue only while this is
    /// null.
    /// </summary>
    PopupTemplate actualPopup;
    [HideInInspector]
    public PopupTemplate lastPopup;
    Coroutine periodicUpdateHandle;
    /// <summary>
    /// Close handler for the back key. It is cleared on use and reset by ShowPopup, so one key
    /// press closes at most one dialog.
    /// </summary>
    System.Action popupBackAction;

    /// <summary>
    /// Each entry here cancels exactly one future queued request of that type. Adding a type twice
    /// cancels the next two.
    /// </summary>
    List<PopupType> blockedTypes = new List<PopupType>();

    [Space(20)]
    public Image popupBackground;

    public PopupTemplate GetActualPopup
    {
        get
        {
            return actualPopup;
        }
    }
    public bool IsShowingPopUp { get; set; }
    public bool CanHide { get; set; }
    /// <summary>
    /// Assigns the singleton instance here so that callers in other Awake or Start methods find an
    /// empty queue and a hideable state.
    /// </summary>
    void Awake()
    {
        instance = this;
        popupPool = new List<PopupData>();
        IsShowingPopUp = false;
        CanHide = true;
    }

    // Update is called once per frame
    void Update()
    {
        CheckPopupPool();
        CheckPopupBG();
        UpdateBackButton();
    }

    void UpdateBackButton()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Requires both flags. NameChange and Debug set no handler, so the back key does
            // nothing for them.
            if (IsShowingPopUp && popupBackAction != null)
            {
                popupBackAction();
                // Cleared after one use so that a held or repeated key cannot run the close
                // handler again on the same dialog.
                popupBackAction = null;
            }
        }
#if UNITY_EDITOR
        if (Input.GetKeyDown(KeyCode.Keypad5))
        {
            ShowDailyBonusPopup();
        }
#endif

    }


    /// <summary>
    /// Takes at most one entry per frame. It runs only when no dialog is showing and the active
    /// scene is past build index 0, so requests made in the first scene wait.
    /// </summary>
    void CheckPopupPool()
    {
        // With an empty queue, or while a dialog is open, nothing changes and requests keep piling
        // up in order.
        if (popupPool.Count > 0)
            if (actualPopup == null)
                if (SceneManager.GetActiveScene().buildIndex > 0)
                {
                    if (!blockedTypes.Contains(popupPool[0].popupType))
                    {
                        ShowPopup(popupPool[0]);
                    }
                    else
                    {
                        // A blocked head entry is dropped without being shown. The block is used
                        // up, so later requests of the same type show normally.
                        blockedTypes.Remove(popupPool[0].popupType);
                    }

                    // The head is removed whether it was shown or skipped. This way a blocked
                    // entry cannot stall the queue.
                    popupPool.RemoveAt(0);
                }
    }


    /// <summary>
    /// Turns on the fader and blur, hides the currency bar, activates the matching dialog object
    /// and then calls Show on it. SetData runs before Show so that Show reads the new data.
    /// </summary>
    void ShowPopup(PopupData data)
    {
        // A default-valued PopupData is treated as no request, so effects and state stay
        // untouched.
        if (data.Equals(default(PopupData))) return;
        // ChestOpen gets the fader scaled up 1000 times. HideEffects scales it back to 1.
        ShowEffects(data.popupType == PopupType.ChestOpen);
        IsShowingPopUp = true;
        // The per-request flag decides whether tapping outside closes the dialog. Several dialogs
        // set it back to true when their show animation ends.
        CanHide = data.canHideOnShow;
        // Cleared first, so a type whose case sets no handler is left with none rather than the
        // previous dialog's.
        popupBackAction = null;
        if (AudioMenu.Instance != null && AudioManager.Instance != null)
            AudioManager.Instance.PlayEffect(AudioMenu.Instance.popUp, false);

        if (CurrencyBar.Instance != null)
        {
            CurrencyBar.Instance.SetActive(false);
        }

        switch (data.popupType)
        {
            case PopupType.Simple:

                // Each case activates the object before SetData and Show, so those calls run on an
                // active object.
                simplePopup.MyGameObject.SetActive(true);
                simplePopup.SetData(data);
                actualPopup = simplePopup;
                popupBackAction = simplePopup.ExecuteContinue;
                break;
            case PopupType.ChestUnlock:

                chestUnlockPopup.MyGameObject.SetActive(true);

                actualPopup = chestUnlockPopup;
                actualPopup.SetData(data);

                popupBackAction = chestUnlockPopup.ExecuteNo;
                break;
            case PopupType.TournamentList:

                tourneyListPopup.MyGameObject.SetActive(true);

                actualPopup = tourneyListPopup;
                actualPopup.SetData(data);

                popupBackAction = tourneyListPopup.ExecuteClose;
                break;
            case PopupType.BattleResults:

                battleResultsPopup.MyGameObject.SetActive(true);

                actualPopup = battleResultsPopup;
                actualPopup.SetData(data);

                popupBackAction = battleResultsPopup.ExecuteClose;
                break;
            case PopupType.Boss:

                bossPopup.MyGameObject.SetActive(true);

                actualPopup = bossPopup;
                actualPopup.SetData(data);

                popupBackAction = bossPopup.ExecuteClose;
                break;
            case PopupType.NameChange:

                nameChangePopup.MyGameObject.SetActive(true);

                actualPopup = nameChangePopup;
                actualPopup.SetData(data);

                break;
            case PopupType.ChestOpen:

                chestOpenPopup.MyGameObject.SetActive(true);

                actualPopup = chestOpenPopup;
                actualPopup.SetData(data);
                popupBackAction = chestOpenPopup.ExecuteTap;
                break;
            case PopupType.Options:

                optionsPopup.MyGameObject.SetActive(true);

                actualPopup = optionsPopup;
                actualPopup.SetData(data);
                popupBackAction = optionsPopup.ExecuteContinue;
                break;
            case PopupType.Debug:

                debugPopup.MyGameObject.SetActive(true);

                actualPopup = debugPopup;
                actualPopup.SetData(data);

                break;
            case PopupType.Keys:

                keysPopup.MyGameObject.SetActive(true);

                actualPopup = keysPopup;
                actualPopup.SetData(data);
                popupBackAction = keysPopup.Hide;

                break;
            case PopupType.FreeGems:

                freeGemsPopup.MyGameObject.SetActive(true);

                actualPopup = freeGemsPopup;
                actualPopup.SetData(data);

                popupBackAction = freeGemsPopup.Hide;

                break;
            case PopupType.HelpArea:

                helpPopup.MyGameObject.SetActive(true);

                actualPopup = helpPopup;
                actualPopup.SetData(data);
                popupBackAction = helpPopup.ExecuteContinue;
                break;
            case PopupType.Consumables:

                consumablesPopup.MyGameObject.SetActive(true);

                actualPopup = consumablesPopup;
                actualPopup.SetData(data);

                popupBackAction = consumablesPopup.ExecuteClose;
                break;
            case PopupType.HelpUpgrade:

                helpUpgradePopup.MyGameObject.SetActive(true);

                actualPopup = helpUpgradePopup;
                actualPopup.SetData(data);
                popupBackAction = helpUpgradePopup.ExecuteContinue;
                break;
            case PopupType.Confirmation:

                confirmationPopup.MyGameObject.SetActive(true);

                actualPopup = confirmationPopup;
                actualPopup.SetData(data);
                popupBackAction = confirmationPopup.ExecuteContinue;
                break;
            case PopupType.Quit:

                quitPopup.MyGameObject.SetActive(true);

                actualPopup = quitPopup;
                actualPopup.SetData(data);
                popupBackAction = quitPopup.Hide;
                break;
            case PopupType.Rate:

                ratePopup.MyGameObject.SetActive(true);

                actualPopup = ratePopup;
                actualPopup.SetData(data);
                popupBackAction = ratePopup.Hide;
                break;
            case PopupType.Notifications:

                notificationsPopup.MyGameObject.SetActive(true);

                actualPopup = notificationsPopup;
                actualPopup.SetData(data);
                popupBackAction = notificationsPopup.Hide;
                break;
            case PopupType.StartpackOffer:

                starterpackPopup.MyGameObject.SetActive(true);

                actualPopup = starterpackPopup;
                actualPopup.SetData(data);
                popupBackAction = starterpackPopup.Hide;
                break;
            case PopupType.DoubleCoin:

                doubleCoinPopup.MyGameObject.SetActive(true);

                actualPopup = doubleCoinPopup;
                actualPopup.SetData(data);
                popupBackAction = doubleCoinPopup.Hide;
                break;
            case PopupType.ChallengePopup:

                challengePopup.MyGameObject.SetActive(true);

                actualPopup = challengePopup;
                actualPopup.SetData(data);
                popupBackAction = challengePopup.Hide;
                break;
            case PopupType.InviteChallenge:

                inviteChallengePopup.MyGameObject.SetActive(true);

                actualPopup = inviteChallengePopup;
                actualPopup.SetData(data);
                popupBackAction = inviteChallengePopup.Hide;
                break;
            case PopupType.MaintenanceWarning:

                maintenanceWarningPopup.MyGameObject.SetActive(true);

                // This case and the few after it do not call SetData. The dialog keeps data from
                // its own previous use, or its defaults.
                actualPopup = maintenanceWarningPopup;
                popupBackAction = maintenanceWarningPopup.Hide;
                break;
            case PopupType.News:

                newsPopup.MyGameObject.SetActive(true);

                actualPopup = newsPopup;
                popupBackAction = newsPopup.Hide;
                break;
            case PopupType.ScoreLeaderboard:

                leaderboardScorePopup.MyGameObject.SetActive(true);

                actualPopup = leaderboardScorePopup;
                popupBackAction = leaderboardScorePopup.Hide;
                break;
            case PopupType.DailyBonus:

                dailyBonusPopup.MyGameObject.SetActive(true);

                actualPopup = dailyBonusPopup;
                popupBackAction = dailyBonusPopup.Hide;
                break;
            case PopupType.OneTimeOffer:

                oneTimeOfferPopup.MyGameObject.SetActive(true);
                actualPopup = oneTimeOfferPopup;
                popupBackAction = oneTimeOfferPopup.Hide;

                break;
            case PopupType.Skin:

                skinPopup.MyGameObject.SetActive(true);

                actualPopup = skinPopup;
                // SkinPopup reads its model and IDs from this data in Show, so SetData must come
                // before the Show call below.
                skinPopup.SetData(data);
                popupBackAction = skinPopup.Hide;
                break;

            case PopupType.MpInvite:

                mpInvitePopup.MyGameObject.SetActive(true);

                actualPopup = mpInvitePopup;
                mpInvitePopup.SetData(data);
                popupBackAction = mpInvitePopup.Hide;
                break;


        }

        // Null only when the type matched no case. Effects and flags are already applied by then.
        if (actualPopup != null)
        {
            actualPopup.Show();
        }
    }

    /// <summary>
    /// Keeps the background object active exactly while a dialog is referenced. It only toggles on
    /// a change, to avoid calling SetActive every frame.
    /// </summary>
    void CheckPopupBG()
    {
        if (actualPopup != null)
        {
            if (!popupBackground.gameObject.activeInHierarchy)
                popupBackground.gameObject.SetActive(true);
        }
        else if (actualPopup == null)
        {
            if (popupBackground.gameObject.activeInHierarchy)
                popupBackground.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Drops every pending request of the given type. The decrement keeps the index on the element
    /// that shifted into the removed slot, so adjacent duplicates are all removed.
    /// </summary>
    public void RemoveQueuedPopup(PopupType type)
    {
        for (int i = 0; i < popupPool.Count; i++)
        {
            if (popupPool[i].popupType == type)
                popupPool.RemoveAt(i--);
        }
    }

    /// <summary>
    /// Cancels only a queued request. The currently visible dialog is not affected.
    /// </summary>
    public void DontShowNextPopup(PopupType ofType)
    {
        blockedTypes.Add(ofType);
    }

    public void ShowSimplePopup(string _title, string _text, System.Action afterOk = null)
    {
        PopupData data = new PopupData(PopupType.Simple, _title, _text, afterOk);
        popupPool.Add(data);
    }

    /// <summary>
    /// Rarity and chest type go with area. The 0 fills the tournament slot.
    /// </summary>
    public void ShowChestUnlockPopup(int area, ChestType type, ChestRarity rarity, int keys, int diamonds)
    {
        popupPool.Add(new PopupData(PopupType.ChestUnlock, type, rarity, area, 0, keys, diamonds));
    }

    public void ShowChestOpenPopup(ChestType type, ChestRarity rarity, object customData)
    {
        popupPool.Add(new PopupData(PopupType.ChestOpen, type, rarity, customData));
    }

    public void ShowTournamentListPopup(int areaID, int tournamentID)
    {
        PopupData data = new PopupData(PopupType.TournamentList, areaID, tournamentID, null);
        popupPool.Add(data);
    }

    public void ShowBossPopup(int areaID)
    {
        // Passes -1 as the tournament index because this request has no tournament.
        PopupData data = new PopupData(PopupType.Boss, areaID, -1, null);
        popupPool.Add(data);
    }

    public void ShowBattleResultsPopup()
    {
        PopupData data = new PopupData(PopupType.BattleResults, canHide: true, afterOk: null, afterCancel: null, customData: null);
        popupPool.Add(data);
    }

    public void ShowNameChangePopup()
    {
        PopupData data = new PopupData(PopupType.NameChange, canHide: false, afterOk: null, afterCancel: null, customData: null);
        popupPool.Add(data);
    }

    public void ShowOptionsPopup()
    {
        PopupData data = new PopupData(PopupType.Options, canHide: true, afterOk: null, afterCancel: null, customData: null);
        popupPool.Add(data);
    }

    public void ShowDebugPopup()
    {
        PopupData data = new PopupData(PopupType.Debug, canHide: true, afterOk: null, afterCancel: null, customData: null);
        popupPool.Add(data);
    }

    public void ShowKeysPopup()
    {
        PopupData data = new PopupData(PopupType.Keys, canHide: true, afterOk: null, afterCancel: null, customData: null);
        popupPool.Add(data);
    }

    public void ShowDailyBonusPopup()
    {
        PopupData data = new PopupData(PopupType.DailyBonus, canHide: true, afterOk: null, afterCancel: null, customData: null);
        popupPool.Add(data);
    }

    public void ShowOneTimeOfferPopup()
    {
        PopupData data = new PopupData(PopupType.OneTimeOffer, canHide: true, afterOk: null, afterCancel: null, customData: null);
        popupPool.Add(data);
    }

    public void ShowFreeGemsPopup(FreeGemType type, System.Action afterOk = null)
    {
        // The gem type is stored as an int in the area slot of the data.
        PopupData data = new PopupData(PopupType.FreeGems, (int)type, -1, afterOk);
        popupPool.Add(data);
    }

    /// <summary>
    /// The caller picks the type, so this one method queues either help variant, HelpArea or
    /// HelpUpgrade.
    /// </summary>
    public void ShowHelpPopup(PopupType type)
    {
        PopupData data = new PopupData(type, canHide: true, afterOk: null, afterCancel: null, customData: null);
        popupPool.Add(data);
    }

    public void ShowConsumablesPopup(int areaID, System.Action afterOk = null)
    {
        PopupData data = new PopupData(PopupType.Consumables, areaID, -1, afterOk);
        popupPool.Add(data);
    }

    /// <summary>
    /// The callback is stored in the data and is run by the confirmation dialog.
    /// </summary>
    public void ShowConfirmationPopup(string productTitle, string rewardText, int productID, int price, Currency productType, int imageType, System.Action callback)
    {
        PopupData data = new PopupData(PopupType.Confirmation, productTitle, rewardText, productID, price, productType, imageType, callback);
        popupPool.Add(data);
    }

    public void ShowQuitPopup()
    {
        PopupData data = new PopupData(PopupType.Quit, canHide: false, afterOk: null, afterCancel: null, customData: null);
        popupPool.Add(data);
    }

    public void ShowRateUsPopup()
    {
        Dictionary<string, object> template = new Dictionary<string, object>
		{
			{ "target", "rating" }
		};
        // The analytics prompt fires when the request is queued, not when the dialog appears. A
        // later block or removal does not undo it.
        Analytics.Instance.Prompt(template);
        PopupData data = new PopupData(PopupType.Rate, canHide: true, afterOk: null, afterCancel: null, customData: null);
        popupPool.Add(data);
    }

    public void ShowNotificationsPopup()
    {
        PopupData data = new PopupData(PopupType.Notifications, canHide: true, afterOk: null, afterCancel: null, customData: null);
        popupPool.Add(data);
    }

    public void ShowStarterpackOffer()
    {
        PopupData data = new PopupData(PopupType.StartpackOffer, canHide: true, afterOk: null, afterCancel: null, customData: null);
        popupPool.Add(data);
    }

    public void ShowDoubleCoinPopup(int normalCoins, int doubleCoins, System.Action afterOk = null, System.Action afterCancel = null)
    {
        PopupData data = new PopupData(PopupType.DoubleCoin, canHide: true, afterOk: afterOk, afterCancel: afterCancel, customData: null);
        // PopupData has no double-coin field, so the doubled amount is carried in the diamonds
        // field.
        data.coins = normalCoins;
        data.diamonds = doubleCoins;
        popupPool.Add(data);
    }
    public void ShowChallengePopup(ChallengeType type = ChallengeType.Main)
    {
        Debug.Log("Showing challenge popup");
        PopupData data = new PopupData(PopupType.ChallengePopup, canHide: true, afterOk: null, afterCancel: null, customData: type);
        popupPool.Add(data);
    }

    public void ShowInviteChallengePopup(FacebookRequest request)
    {
        PopupData data = new PopupData(PopupType.InviteChallenge, canHide: true, afterOk: null, afterCancel: null, customData: request);
        popupPool.Add(data);
    }

    public void ShowMaintenanceWarningPopup()
    {
        PopupData data = new PopupData(PopupType.MaintenanceWarning, canHide: true, afterOk: null, afterCancel: null, customData: null);
        popupPool.Add(data);
    }

    public void ShowNewsPopup()
    {
        PopupData data = new PopupData(PopupType.News, canHide: true, afterOk: null, afterCancel: null, customData: null);
        popupPool.Add(data);
    }

    public void ShowScoreLeaderboardPopup()
    {
        PopupData data = new PopupData(PopupType.ScoreLeaderboard, canHide: true, afterOk: null, afterCancel: null, customData: null);
        popupPool.Add(data);
    }

    public void ShowSkinPopup(int id, int charID, Transform model)
    {
        // The skin id goes in the area slot and the character id in the tournament slot. SkinPopup
        // reads them back from those slots, so the order must match.
        PopupData data = new PopupData(PopupType.Skin, string.Empty, string.Empty, 0, 0, 0, ChestType.none, ChestRarity.none, true, id, charID, null, null, model);
        popupPool.Add(data);
    }


    //called from popup templates to empty reference to null
    public void TryClearActualPopup(PopupTemplate p)
    {
        if (p == actualPopup)
        {
            actualPopup = null;
        }
    }

    public void ShowMultiplayerInvitePopup(FacebookRequest request)
    {
        PopupData data = new PopupData(PopupType.MpInvite, canHide: true, afterOk: null, afterCancel: null, customData: request);
        popupPool.Add(data);
    }

    /// <summary>
    /// Closing by tapping outside is never allowed for battle results, and is also blocked while
    /// CanHide is false.
    /// </summary>
    public void HideActualPopupByTappingElsewhere()
    {
        if (CanHide && actualPopup != battleResultsPopup)
            if (actualPopup != null)
            {
                actualPopup.Hide();
            }
    }
    /// <summary>
    /// The scale factor of 1000 makes the fader cover the ChestOpen scene.
    /// </summary>
    void ShowEffects(bool massiveAlphaImage = false)
    {
        if (massiveAlphaImage)
        {
            faderAlpha.transform.localScale = Vector3.one * 1000;
        }
        faderAlpha.gameObject.SetActive(true);
        // Stopping the state tween first keeps a running hide sequence from overriding this fade
        // in.
        faderState.Stop();
        faderAlpha.PlayForward(true);
        if (UIScreenController.Instance != null)
            UIScreenController.Instance.SetBlur(true);
    }

    void HideEffects()
    {
        faderAlpha.Stop();
        faderAlpha.PlayReverse(true);
        // Undoes ShowEffects: the fade plays in reverse and the state tween runs from its start.
        faderState.PlayForwardFromStart();
        if (UIScreenController.Instance != null)
            UIScreenController.Instance.SetBlur(false);
        faderAlpha.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Called by a dialog as it hides. It records lastPopup but does not clear actualPopup; that
    /// happens through TryClearActualPopup.
    /// </summary>
    public void HidePopupCallback()
    {
        if (CurrencyBar.Instance)
        {
            CurrencyBar.Instance.SetActive(true);
        }
        HideEffects();
        lastPopup = actualPopup;
    }

    /// <summary>
    /// Hard reset with no tweens. The fader is switched off at once, flags return to their defaults
    /// and the current dialog's object is deactivated.
    /// </summary>
    public void Reset()
    {
        faderAlpha.gameObject.SetActive(false);
        IsShowingPopUp = false;
        CanHide = true;
        if (UIScreenController.Instance != null)
            UIScreenController.Instance.SetBlur(false);
        faderAlpha.transform.localScale = Vector3.one;
        if (actualPopup)
        {
            actualPopup.DeactivateGameObject();
        }
    }

}
