/*
 * Drives the main menu bar: it slides the bar in and out, sets button interactability, and updates
 * the free chest, challenge, news and shop badges. Show refreshes the shop, news and challenge
 * badges each time the bar appears, and does nothing in local-only games. CheckChallengeStatus
 * only works out a challenge state and raises a flag. Update later applies the matching tweens and
 * title, once no popup is open. The free chest switches between a countdown Timer and a shaking,
 * pulsing claim state, and two coroutines animate a padlock opening and fading out.
 */
using UnityEngine;
using System;
using System.Collections;
using I2.Loc;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class UIMenuBar : Singleton<UIMenuBar>
{
    public TweenPosition barTween;

    public Button freeChestButton;
    public Button challengesButton;
    public Button multiplayerButton;
    public Button leaderboardButton;
    public Button newsButton;
    public Button shopButton;

    /// <summary>
    /// Set by Show and cleared by Hide; in local-only games Show returns before setting it.
    /// </summary>
    public bool isShown;

	[Header("Free Chest")]
    public GameObject freeChestGO;
    public GameObject freeChestTimerGO;

    public SmoothShake freeChestShake;
    public ScalePulseUIObject freeChestPulse;
    public Text freeChestTime;
    public Text freeChestClaim;

    public TweenPosition freeChestHeaderTween;
    public TweenPosition freeChestArrowTween;
    public TweenAlpha freeChestClaimTween;

    public GameObject freeChestTutorialArrow;
    public CanvasGroup arrowGroup;

    [Header("Challenges")]
    public TweenPosition challengeIconTween;
    public SmoothShake challengeIconShake;
    public TweenScale challengeRewardIconTween;
    public TweenScale challengeJoinIconTween;
    public TweenScale challengeReadyIconTween;
    public Text challengeTitle;
    public NicerOutline challengeTextOutline;
    public GameObject challengeGlareGO;

    /// <summary>
    /// Highest challenge state found by CheckChallengeStatus: -1 none, 0 a challenge to join, 1 an
    /// active challenge with fewer than 3 scores, 2 an ended challenge. It starts at -1, so the
    /// first non-negative result flags a refresh.
    /// </summary>
    private int lastChallengeState = -1;
    /// <summary>
    /// Raised when lastChallengeState changes; Update consumes it only while no popup is showing,
    /// so the change waits until popups close.
    /// </summary>
    private bool shouldUpdateChallengeGFX;

    public CanvasGroup lockGroup;
    public Image lockLoop;
    public Image lockBody;
    public Transform lockUpVector;
    /// <summary>
    /// Shared by both unlock coroutines; its value at t/duration, from 0 to 1, scales how far the
    /// padlock loop moves.
    /// </summary>
    public AnimationCurve lockCurve;

    [Header("MP")]
    public CanvasGroup lockGroupMP;
    public Image lockLoopMP;
    public Image lockBodyMP;
    public Transform lockUpVectorMP;

    [Header("News")]
    public GameObject newsNotification;

    [Header("Shop")]
    public GameObject shopNotification;
    public DealController dealController;

    /// <summary>
    /// Set by ShowFreeChestTutorial; while it is set, an expiring timer leaves the tutorial arrow
    /// showing and the normal arrow object inactive.
    /// </summary>
    bool freeChestTutorial;

    void Start()
    {
        // Local-only games keep the bar at its tween start; otherwise the bar slides in at startup
        // through Show.
        if (Singleton<GameSettings>.Instance.isLocalGameOnly)
        {
            barTween.Stop();
            barTween.ResetToStart();
        }
        else
        {
            Show();
        }
    }

    public void SetFreeChestTimer(int timeLeft)
    {
        // Shake and pulse mark the claimable look, so both are off while counting down;
        // FreeChestTimerExpired turns them back on.
        freeChestShake.enabled = false;
        freeChestPulse.enabled = false;

        if (timeLeft > 0)
        {
            freeChestTimerGO.SetActive(true);

            if(!freeChestHeaderTween.IsEnded())
                freeChestHeaderTween.PlayForward(true);

            freeChestClaimTween.ResetToStart();

            // Reuses a Timer already on the chest object instead of adding another one on every
            // call.
            Timer t = freeChestGO.GetComponent<Timer>() ? freeChestGO.GetComponent<Timer>() : freeChestGO.AddComponent<Timer>();
            // FreeChestTimerExpired is passed as the callback, so the chest switches to its
            // claimable state when the count ends.
            t.Init(timeLeft, freeChestTime, true, FreeChestTimerExpired, true);
        }
        else
        {
            // Zero or negative time goes straight to the claimable state without a Timer.
            FreeChestTimerExpired();
        }
    }

    void FreeChestTimerExpired()
    {
        if (!freeChestTutorial)
        {
            freeChestTutorialArrow.SetActive(false);

            freeChestArrowTween.gameObject.SetActive(true);

            freeChestTutorial = false;
        }

        freeChestTimerGO.SetActive(false);

        // The header tween is reversed only when IsEnded is true, while the tweens below are
        // played forward only while it is false.
        if(freeChestHeaderTween.IsEnded())
            freeChestHeaderTween.PlayReverse(false);

        if (!freeChestArrowTween.IsEnded())
            freeChestArrowTween.PlayForward(true);

        if(!freeChestClaimTween.IsEnded())
            freeChestClaimTween.PlayForward(true);

        freeChestShake.enabled = true;
        freeChestShake.Activate();

        freeChestPulse.enabled = true;

        // Compares by enum order: up to and including FirstChest the label reads buttonOpen, and
        // after it buttonClaim.
        if (Singleton<GameSettings>.Instance.saveData.tutorialState <= TutorialState.FirstChest)
        {
            freeChestClaim.text = ScriptLocalization.Get("buttonOpen");
        }
        else
        {
            freeChestClaim.text = ScriptLocalization.Get("buttonClaim");
        }
    }

    public void ShowFreeChestTutorial()
    {
        freeChestTutorial = true;

        freeChestTutorialArrow.SetActive(true);

        freeChestArrowTween.gameObject.SetActive(false);
    }

    public void Show()
    {
        // Local-only games never show the bar, and the badge checks below are skipped as well.
        if (Singleton<GameSettings>.Instance.isLocalGameOnly) return;

        isShown = true;

        // Duration is set in both Show and Hide, so the slide takes 0.2 s either way, whatever
        // value it had before.
        barTween.duration = 0.2f;
        barTween.PlayForward();

    	arrowGroup.alpha = 1;

    	CheckShopNotification();
        CheckNewsNotification();
        CheckChallengeStatus();

        // Once the multiplayer tutorial has been shown, the padlock is hidden outright, without
        // IE_UnlockMultiplayer's animation.
        if(Singleton<GameSettings>.Instance.saveData.multiplayerTutorialShowed)
            lockGroupMP.gameObject.SetActive(false);
    }

    public void Hide()
    {
        isShown = false;

        barTween.duration = 0.2f;
        // Stops any running slide before playing it in reverse.
        barTween.Stop();
        barTween.PlayReverse();

        // arrowGroup is hidden along with the bar and set back to 1 by Show.
        arrowGroup.alpha = 0;
    }

    public void SetButtonsInteractable(bool state)
    {
        freeChestButton.interactable = state;
        challengesButton.interactable = state;
        multiplayerButton.interactable = state;
        leaderboardButton.interactable = state;
        newsButton.interactable = state;
        shopButton.interactable = state;
    }

    public void SetButtonInteractable(Button b, bool state)
    {
        b.interactable = state;
    }

    public void OnMultiplayerClicked()
    {
		Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.MultiplayerSelect);
    }

    public void OnShopClicked()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);

        // Opening the shop clears the gem badge that CheckShopNotification may have set.
        Singleton<CurrencyBar>.Instance.gemsNotification.SetActive(false);

        ((UIShop)Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop)).SetCategory(ShopItemType.chest);

        // The chest category is set just before this switch, so the shop opens on chests;
        // GetScreen must return a UIShop here or the cast throws.
        Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.Shop);
    }

    public void OnDealClicked()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);

        Singleton<PopupManager>.Instance.ShowStarterpackOffer();
    }

    public void OnOneTimeOfferClicked()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);

        Singleton<PopupManager>.Instance.ShowOneTimeOfferPopup();
    }

    public void OnChallengesClicked()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);

        Singleton<PopupManager>.Instance.ShowChallengePopup(ChallengeType.Main);
    }

    public void OnNewsClicked()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);

        Singleton<PopupManager>.Instance.ShowNewsPopup();
        Analytics.Instance.logOpenNewsEvent();
    }

    public void OnScoreLeaderboardClicked()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);

        Singleton<PopupManager>.Instance.ShowScoreLeaderboardPopup();
    }

    void CheckShopNotification()
    {
    	// Both badges are cleared first, so each call reflects only the current state.
    	shopNotification.SetActive(false);
        Singleton<CurrencyBar>.Instance.gemsNotification.SetActive(false);

        // The shop badge shows when the first area's shieldTime is 0 or below; the gem badge needs
        // that and also an active Purchaser offer.
        if (Singleton<GameSettings>.Instance.areas[0].shieldTime <= 0)
        {
            shopNotification.SetActive(true);

			if(Singleton<Purchaser>.Instance.IsOfferActive())
				Singleton<CurrencyBar>.Instance.gemsNotification.SetActive(true);
        }
    }

    public void CheckNewsNotification()
    {
        newsNotification.SetActive(false);

        if (!Singleton<GameSettings>.Instance.saveData.newNewsViewed)
            newsNotification.SetActive(true);
    }

    public void CheckChallengeStatus()
    {
        // Until the challenge tutorial has been shown, the lock stays in place and only the plain
        // title is set, leaving lastChallengeState unchanged.
        if (!Singleton<GameSettings>.Instance.saveData.challengeTutorialShowed)
        {
            challengeTitle.text = ScriptLocalization.Get("menuChallengesTitle");

            return;
        }

		lockGroup.gameObject.SetActive(false);

		int state = -1;

		// Scans every challenge type below Count that GameSettings holds and keeps the highest
		// state, so ended beats active and active beats join. For example, one challenge to join
		// and one ended challenge give 2.
		for(int i = 0; i < (int)ChallengeType.Count; i++)
		{
			if(!Singleton<GameSettings>.Instance.ContainsChallenge((ChallengeType)i))
				continue;

			ChallengeData cData = Singleton<GameSettings>.Instance.GetChallengeData((ChallengeType)i);

            if (cData.GetCurrentState() == ChallengeStateEnum.Join)
            {
                if (state < 0)
                    state = 0;
            }
            else 
            {
                if (cData.isActive)
                {
                    // An active challenge with a non-null score list of fewer than 3 entries
                    // counts as 1 and skips the Ended test through continue. With 3 or more
                    // scores, or a null list, it falls through to the Ended test.
                    if (cData.GetMyPlayerData().scores != null && cData.GetMyPlayerData().scores.Count < 3)
                    {
                        if (state < 1)
                            state = 1;

                        continue;
                    }
                }

                if (cData.GetCurrentState() == ChallengeStateEnum.Ended)
                {
                    if (state < 2)
                        state = 2;
                }
            }
		}
        
        // Only a change raises the flag for Update; an unchanged -1 resets the title here at once,
        // because there is no animation to run.
        if (lastChallengeState != state)
        {
    		lastChallengeState = state;

            shouldUpdateChallengeGFX = true;
        }
		else if (lastChallengeState == -1)
		{
            challengeTitle.text = ScriptLocalization.Get("menuChallengesTitle");   
        }
	}

    void Update()
    {
        // The flag is cleared first, so the animation runs once per state change.
        if (shouldUpdateChallengeGFX && !Singleton<PopupManager>.Instance.IsShowingPopUp)
        {
            shouldUpdateChallengeGFX = false;
            challengeTextOutline.enabled = false;

            // State -1 reverses every icon tween whose IsEnded is true and drops the glare and
            // shake, returning the button to its plain look.
            if (lastChallengeState == -1)
            {
                 challengeGlareGO.SetActive(false);

                 challengeIconShake.enabled = false;

                 if (challengeIconTween.IsEnded())
                     challengeIconTween.PlayReverse(true);

                if (challengeRewardIconTween.IsEnded())
                    challengeRewardIconTween.PlayReverse(true);

                if (challengeJoinIconTween.IsEnded())
                    challengeJoinIconTween.PlayReverse(true);

                if (challengeReadyIconTween.IsEnded())
                    challengeReadyIconTween.PlayReverse(true);

                challengeTitle.text = ScriptLocalization.Get("menuChallengesTitle");
            }
            else
            {
                challengeIconShake.enabled = true;

                 // States 0, 1 and 2 each play the shared icon tween forward along with their own
                 // tween (join, ready and reward) and reverse the other two when IsEnded is true.
                 // Only state 2 enables the text outline.
                 if (lastChallengeState == 0)
                 {
                     challengeGlareGO.SetActive(true);

                     if(!challengeIconTween.IsEnded())
                          challengeIconTween.PlayForward(true);

                    if(!challengeJoinIconTween.IsEnded())
                        challengeJoinIconTween.PlayForward(true);

                    if(challengeRewardIconTween.IsEnded())
                         challengeRewardIconTween.PlayReverse(true);

                    if(challengeReadyIconTween.IsEnded())
                        challengeReadyIconTween.PlayReverse(true);

                     challengeTitle.text = ScriptLocalization.Get("menuChallengesJoin");
                 }
         else if (lastChallengeState == 1)
             {
                     challengeGlareGO.SetActive(true);

                     if(!challengeIconTween.IsEnded())
                          challengeIconTween.PlayForward(true);  

                    if(challengeRewardIconTween.IsEnded())
                        challengeRewardIconTween.PlayReverse(true);

                    if(challengeJoinIconTween.IsEnded())
                        challengeJoinIconTween.PlayReverse(true);

                    if(!challengeReadyIconTween.IsEnded())
                        challengeReadyIconTween.PlayForward(true);

                     challengeTitle.text = ScriptLocalization.Get("menuChallengesReady");
                 }
         else if (lastChallengeState == 2)
             {
                     challengeGlareGO.SetActive(true);

                     challengeTitle.text = ScriptLocalization.Get("buttonClaimReward");
                     challengeTextOutline.enabled = true;

                     if(!challengeRewardIconTween.IsEnded())
                        challengeRewardIconTween.PlayForward(true);

                     if(!challengeIconTween.IsEnded())
                          challengeIconTween.PlayForward(true);

                    if(challengeJoinIconTween.IsEnded())
                        challengeJoinIconTween.PlayReverse(true);

                    if(challengeReadyIconTween.IsEnded())
                        challengeReadyIconTween.PlayReverse(true);
                 }   
            }
        }
    }

    public void ShowStarterPack()
    {
        dealController.Show(DealController.DealType.StarterPack);
    }

     public void ShowOneTimeOffer()
    {
        dealController.Show(DealController.DealType.OneTimeOffer);
    }

    public void UnlockChallenges()
    {
        StartCoroutine(IE_UnlockChallenges());
    }

    IEnumerator IE_UnlockChallenges()
    {
        // Turned off at the start, so clicks pass through the lock group for the whole animation.
        lockGroup.blocksRaycasts = false;
        
        float duration = 0.6f;
        float t = 0;
        
        Vector2 bp = lockLoop.rectTransform.anchoredPosition;
        float offset = 25;
        
        while(t < duration)
        {
            // Moves the loop from its start position along lockUpVector's up direction by
            // lockCurve(t/duration) times 25, so a curve value of 1 lifts it 25 units.
            lockLoop.rectTransform.anchoredPosition = new Vector2(bp.x + lockUpVector.up.x * lockCurve.Evaluate(t / duration) * offset, bp.y + lockUpVector.up.y * lockCurve.Evaluate(t / duration) * offset);
            t += Time.deltaTime;
            
            yield return null;
        }

        yield return new WaitForSeconds(0.2f, true);

        
        t = 0;
        duration = 0.5f;
        
        while(t < duration)
        {
            // Fades alpha linearly from 1 toward 0 over 0.5 s. The loop can end with alpha
            // slightly above 0, so afterwards alpha is set to 0 and the object is deactivated.
            lockGroup.alpha = 1.0f - (t / duration);
            t += Time.deltaTime;

            yield return null;
        }

        lockGroup.alpha = 0;
        lockGroup.gameObject.SetActive(false);
    }

    public void UnlockMultiplayer()
    {
        StartCoroutine(IE_UnlockMultiplayer());
    }

    IEnumerator IE_UnlockMultiplayer()
    {
        // Runs the same two-phase animation as IE_UnlockChallenges on the multiplayer padlock,
        // reusing lockCurve.
        lockGroupMP.blocksRaycasts = false;
        
        float duration = 0.6f;
        float t = 0;
        
        Vector2 bp = lockLoopMP.rectTransform.anchoredPosition;
        float offset = 25;
        
        while(t < duration)
        {
            lockLoopMP.rectTransform.anchoredPosition = new Vector2(bp.x + lockUpVectorMP.up.x * lockCurve.Evaluate(t / duration) * offset, bp.y + lockUpVectorMP.up.y * lockCurve.Evaluate(t / duration) * offset);
            t += Time.deltaTime;
            
            yield return null;
        }

        yield return new WaitForSeconds(0.2f, true);

        
        t = 0;
        duration = 0.5f;
        
        while(t < duration)
        {
            lockGroupMP.alpha = 1.0f - (t / duration);
            t += Time.deltaTime;

            yield return null;
        }

        lockGroupMP.alpha = 0;
        lockGroupMP.gameObject.SetActive(false);
    }

    public void OnLockedChallengesClicked()
    {
        // Locked buttons play the noMoney sound and show a localized hint instead of opening
        // anything.
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.noMoney);
        Singleton<TextMessage>.Instance.ShowMessage(ScriptLocalization.Get("hintLockedChallenges"));
    }

    public void OnLockedMultiplayerClicked()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.noMoney);
        Singleton<TextMessage>.Instance.ShowMessage(ScriptLocalization.Get("hintLockedMultiplayer"));
    }
}
