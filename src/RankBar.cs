/*
 * Drives the animated rank progress bar, where actualExp is the value shown and finalExp is the
 * player's stored exp; Update starts IE_Progress whenever the two differ. IE_Progress either fills
 * the bar within one rank or, when the rank changes, runs IE_RankUp. IE_RankUp dims the
 * background, scales the bar up and steps through IE_RankUpProgress and IE_BadgeScale for each
 * rank crossed. The shown value is written to saveData.lastActualExp as it moves, so Start on a
 * new instance resumes from it. canUpdate and canShowSummary gate the fill and the summary popup,
 * and ResetRankScalePos returns the overlay to rest when an animation is cut off.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class RankBar : MonoBehaviour
{
    [SerializeField]
    RankBadge rankBadge;
    public RankBadge GetRankBadge { get { return rankBadge; } }
    public int finalExp;
    public float actualExp;
    [Space]
    public int actualRank = 1;
    /// <summary>
    /// Seconds the bar takes to cover one rank segment; CalculateStep derives the per-frame step
    /// from it.
    /// </summary>
    float duration = 0.5f;
    /// <summary>
    /// Exp added per frame, recomputed at every ExpChanged and after each rank crossed.
    /// </summary>
    float step = 1;
    /// <summary>
    /// Non-null while IE_Progress runs; Update starts a new run only when this is null.
    /// </summary>
    Coroutine progressEffect;
    Coroutine badgeEffect;

    /// <summary>
    /// False while the rank-up overlay plays, which makes ShowHideSummary keep the summary closed.
    /// </summary>
    bool canShowSummary = true;
    public bool canUpdate = true;
    Vector3 origPos = Vector3.zero;

    [Header("Progress")]
    [SerializeField]
    HorizontalLayoutGroup[] horizontalGroups;
    [SerializeField]
    Image progressImage;
    [SerializeField]
    ParticleSystem rankUpParticles;
    [SerializeField]
    Image dimmBG;
    [SerializeField]
    Transform rankUpTextTransform;
    [SerializeField]
    AnimationCurve rankUpTextScaleCurve;
    [SerializeField]
    Text rankExpText;
    [SerializeField]
    TweenTransform moveTween;

    [Header("Summary")]
    public bool summaryShowing;
    public TweenScale summaryScale;
    [SerializeField]
    [Header("Currency effect")]
    RewardEffectAfterscreen rewardEffect;
    [SerializeField]
    Transform gemsTarget;
    [SerializeField]
    Transform keysTarget;
    [SerializeField]
    Sprite[] rewardSprites;
    [SerializeField]
    Image rewardIconImage;
    [SerializeField]
    Text rewardText;
    [SerializeField]
    Transform rewardIconContainer;
    [SerializeField]
    Image rewardIconBG;
    [SerializeField]
    Color gemsColor;
    [SerializeField]
    Color keysColor;

    public CanvasGroup summaryGroup;
    public Text summaryRankText;
    public Button summaryRankHideButton;
    public Text summaryExpRange;
    public Text summaryNextRankExp;
    public GameObject[] summaryRewards;
    public Text summaryGemsText;

    Vector2 origAnchoredPos;
    TutorialManager tutorialManager;
    float summaryT;
    /// <summary>
    /// Seconds the summary stays open before Update closes it.
    /// </summary>
    float summaryTimeout = 7f;

    void Awake()
    {
        tutorialManager = FindObjectOfType<TutorialManager>();
        // Starts hidden; summaryScale grows it when ShowHideSummary opens it.
        summaryGroup.transform.localScale = Vector3.zero;
    }

    void Start()
    {
        origAnchoredPos = GetComponent<RectTransform>().anchoredPosition;

        // The target is the stored exp, while the shown value resumes from lastActualExp, so exp
        // gained elsewhere is animated by Update after start.
        finalExp = Singleton<GameSettings>.Instance.playerData.exp;
        actualExp = Singleton<GameSettings>.Instance.saveData.lastActualExp;
        actualRank = GetRankFromExp().rank;
        UpdatePercent();
        ActualizeBadge();
        RefreshRankExpText();
        RefreshSummaryUI();

        RankData nextData = Singleton<GameSettings>.Instance.GetNextRankDataFromExp(actualExp);
        // When the stored exp already reaches the next rank's requirement, the localized rank-up
        // title replaces the numbers at a smaller scale until the fill refreshes the text.
        if (finalExp >= nextData.reqXP)
        {
            rankExpText.transform.localScale = Vector3.one * 0.85f;
            rankExpText.text = I2.Loc.ScriptLocalization.Get("rankUpTitle");
        }
        else
        {
            rankExpText.transform.localScale = Vector3.one;
        }

        // Started on the GameSettings object, so deactivating this object does not stop it during
        // its one-frame wait.
        Singleton<GameSettings>.Instance.StartCoroutine(IE_FixWidth());
    }

    /// <summary>
    /// Lets the layout groups size their children for one frame, then stops them from controlling
    /// width, so later text changes keep those widths.
    /// </summary>
    IEnumerator IE_FixWidth()
    {
        yield return null;
        for (int i = 0; i < horizontalGroups.Length; i++)
        {
            horizontalGroups[i].childControlWidth = false;
        }
    }

    void RefreshRankExpText()
    {
        // Shows progress within the current rank. With rank reqXP 100, next rankStep 50 and
        // actualExp 125.7, the text reads 25/50 as formatted by FormatToCurrency.
        int exp = Mathf.FloorToInt(actualExp);
        RankData rankData = Singleton<GameSettings>.Instance.GetRankDataFromExp(actualExp);
        RankData nextRank = Singleton<GameSettings>.Instance.GetNextRankDataFromExp(actualExp);
        rankExpText.text = Functions.FormatToCurrency(exp - rankData.reqXP) + "/" + Functions.FormatToCurrency(nextRank.rankStep);
        rankExpText.transform.localScale = Vector3.one;
    }

    void RefreshSummaryUI()
    {
        // The rank and floored exp come from the shown value, but the exp still needed is computed
        // from the player's stored exp.
        RankData r = GetRankFromExp();
        summaryRankText.text = r.rank.ToString();
        int nextRankReqXP = Singleton<GameSettings>.Instance.GetNextRankDataFromExp(actualExp).reqXP;
        summaryExpRange.text = Functions.FormatToCurrency(Mathf.FloorToInt(actualExp));
        summaryNextRankExp.text = Functions.FormatToCurrency(nextRankReqXP - Singleton<GameSettings>.Instance.playerData.exp);

        RankData nextRankData = Singleton<GameSettings>.Instance.GetNextRankDataFromExp(actualExp);
        // summaryRewards 0 and 1 show the next rank's gem and key rewards. Entry 2 is shown when
        // the next rank gives neither, or when the next-rank data has the same rank as the current
        // one.
        if (nextRankData.gems > 0 && r.rank != nextRankData.rank)
        {
            summaryRewards[0].SetActive(true);
            summaryGemsText.text = nextRankData.gems.ToString();
        }
        else
        {
            summaryRewards[0].SetActive(false);
        }

        if (nextRankData.refillKeys && r.rank != nextRankData.rank)
        {
            summaryRewards[1].SetActive(true);
        }
        else
        {
            summaryRewards[1].SetActive(false);
        }

        if ((nextRankData.gems == 0 && nextRankData.refillKeys == false) || r.rank == nextRankData.rank)
        {
            summaryRewards[2].SetActive(true);
        }
        else
        {
            summaryRewards[2].SetActive(false);
        }
    }

    void Update()
    {
        // Stopping mid rank-up would leave the bar scaled and dimmed with the summary blocked, so
        // the overlay is reset here.
        if (!canUpdate)
        {
            if (progressEffect != null)
            {
                StopCoroutine(progressEffect);
                progressEffect = null;

                ResetRankScalePos();
            }
            return;
        }

        // Compares the floored shown value, so a fraction left over from stepping does not restart
        // the effect.
        if (Mathf.FloorToInt(actualExp) != finalExp && progressEffect == null)
        {
            finalExp = Singleton<GameSettings>.Instance.playerData.exp;

            // Large jumps are not animated: from zero to beyond rank 2, or across more than two
            // ranks either way, the bar, badge and texts are set at once and the saved value is
            // updated. Example: shown at rank 1 and stored at rank 5 gives a difference of 4, so
            // the bar snaps.
            if ((actualExp == 0 && Singleton<GameSettings>.Instance.GetRankDataFromExp(finalExp).rank > 2) || 
                Mathf.Abs(Singleton<GameSettings>.Instance.GetRankDataFromExp(finalExp).rank - Singleton<GameSettings>.Instance.GetRankDataFromExp(actualExp).rank) > 2)
            {
                actualExp = finalExp;
                Singleton<GameSettings>.Instance.saveData.lastActualExp = Mathf.FloorToInt(actualExp);
                UpdatePercent();
                ActualizeBadge();
                RefreshRankExpText();
                RefreshSummaryUI();
                return;
            }
            else
            {
                ExpChanged();
            }
        }

        if (summaryShowing)
        {
            // When the timer runs out the summary closes, reversing the tween only if it is
            // growing or idle, so a reverse already under way is not restarted.
            summaryT -= Time.deltaTime;
            if (summaryT <= 0)
            {
                summaryT = 0;
                summaryShowing = false;
                if (summaryScale.isMovingForward || !summaryScale.isRunning)
                {
                    summaryScale.PlayReverse(true);
                }
            }
        }
    }

    [ContextMenu("AddExp")]
    void AddExp()
    {
        // Editor helper from the component context menu; it adds 2 exp and starts the fill at
        // once.
        Singleton<GameSettings>.Instance.playerData.exp += 2;
        ExpChanged();
    }

    void CalculateStep()
    {
        RankData nextRankData = Singleton<GameSettings>.Instance.GetNextRankDataFromExp(actualExp);
        // Distance to the smaller of finalExp and the next rank's requirement, spread over
        // duration at the current frame time. Example: shown 100, final 160, next reqXP 150,
        // duration 0.5 and deltaTime 0.02 give (150 - 100) / 0.5 * 0.02 = 2 per frame, about 25
        // frames. The frame time is sampled once, so the real duration follows the frame rate.
        step = (Mathf.Min(finalExp, nextRankData.reqXP) - actualExp) / duration * Time.deltaTime;
    }

    public void ExpChanged()
    {
        finalExp = Singleton<GameSettings>.Instance.playerData.exp;
        CalculateStep();

        // The handle is kept so Update, OnDisable and the canUpdate check can stop this run.
        progressEffect = StartCoroutine(IE_Progress());
    }

    void OnDisable()
    {
        if (progressEffect != null)
            StopCoroutine(progressEffect);

        // Clearing the handle lets Update start a fresh fill after re-enable, and the reset undoes
        // any half-played rank-up overlay.
        progressEffect = null;
        ResetRankScalePos();
    }

    IEnumerator IE_Progress()
    {
        int i = 0;
        // Waits five frames and then the 0.5 wait before checking whether the fill may play.
        while (i < 5)
        {
            yield return null;
            i++;
        }
        yield return new WaitForSeconds(0.5f, true);
        // Plays only on the world map or unit selection, with no popup and no active tutorial.
        // Otherwise the handle is cleared, and while the values still differ Update starts a new
        // attempt on the next frame, which waits again.
        if ((Singleton<UIScreenController>.Instance.currentScreen.screenType != UIScreenType.WorldMap
            && Singleton<UIScreenController>.Instance.currentScreen.screenType != UIScreenType.UnitSelection) ||
           Singleton<PopupManager>.Instance.GetActualPopup != null ||
           Singleton<PopupManager>.Instance.IsShowingPopUp ||
           (tutorialManager != null && tutorialManager.isActive))
        {
            progressEffect = null;
            yield break;
        }

        // A target in a different rank from the shown value takes the rank-up path; otherwise the
        // bar fills within the current rank.
        if (Singleton<GameSettings>.Instance.GetRankDataFromExp(finalExp).rank != GetRankFromExp().rank)
        {
            yield return StartCoroutine(IE_RankUp());
        }
        else
        {
            while (true)
            {
                actualExp += step;
                Singleton<GameSettings>.Instance.saveData.lastActualExp = Mathf.FloorToInt(actualExp);
                bool shouldStop = false;

                // Clamps the last step to finalExp; the loop yields once more, so the final value
                // is drawn before it ends.
                if (actualExp > finalExp)
                {
                    actualExp = finalExp;
                    Singleton<GameSettings>.Instance.saveData.lastActualExp = Mathf.FloorToInt(actualExp);
                    shouldStop = true;
                }

                UpdatePercent();
                RefreshRankExpText();
                RefreshSummaryUI();
                yield return null;

                if (shouldStop)
                    break;
            }
        }

        progressEffect = null;
    }

    IEnumerator IE_RankUp()
    {
        // Closes an open summary, then blocks it while the rank-up overlay plays;
        // ResetRankScalePos also sets this back if the sequence is interrupted.
        if (summaryShowing)
        {
            ShowHideSummary();
        }
        canShowSummary = false;

        dimmBG.enabled = true;
        float startAlpha = 0;
        // Dims the background to 165 of 255 alpha while the whole bar grows to twice its size over
        // half a second.
        float targetAlpha = 165 / 255f;
        Vector3 wholeFromScale = Vector3.one;
        Vector3 wholeToScale = Vector3.one * 2;

        moveTween.PlayForward(true);
        float duration = 0.5f;
        float t = 0;
        while (t < duration)
        {
            Color bgColor = dimmBG.color;
            bgColor.a = Mathf.Lerp(startAlpha, targetAlpha, t / duration);
            dimmBG.color = bgColor;

            transform.localScale = Vector3.Lerp(wholeFromScale, wholeToScale, t / duration);

            t += Time.deltaTime;
            yield return null;
        }

        // Fills through every rank crossed, then holds briefly before the dim and scale play
        // backwards from full to zero.
        yield return StartCoroutine(IE_RankUpProgress());
        yield return new WaitForSeconds(0.75f, true);

        moveTween.PlayReverse(true);

        rankUpTextTransform.localScale = Vector3.zero;
        duration = 0.5f;
        t = duration;
        while (t > 0)
        {
            Color bgColor = dimmBG.color;
            bgColor.a = Mathf.Lerp(startAlpha, targetAlpha, t / duration);
            dimmBG.color = bgColor;

            transform.localScale = Vector3.Lerp(wholeFromScale, wholeToScale, t / duration);

            t -= Time.deltaTime;
            yield return null;
        }

        // Snaps to the exact rest values, because the reverse loop stops on a partial step.
        transform.localScale = wholeFromScale;
        dimmBG.enabled = false;

        // Saves once the sequence has finished, then allows the summary again.
        Singleton<GameSettings>.Instance.SaveAll();
        canShowSummary = true;
    }

    void ResetRankScalePos()
    {
        // Puts back everything the rank-up sequence changes, so it can be called at any point of
        // that sequence.
        rankUpTextTransform.localScale = Vector3.zero;

        FinalizePosition();
        moveTween.ResetToStart();
        dimmBG.SetColorAlpha(0);
        dimmBG.enabled = false;

        transform.localScale = Vector3.one;
        canShowSummary = true;
    }

    /// <summary>
    /// Works like the plain fill loop, but after each step checks whether the rank of the shown
    /// value changed.
    /// </summary>
    IEnumerator IE_RankUpProgress()
    {
        while (true)
        {
            actualExp += step;
            Singleton<GameSettings>.Instance.saveData.lastActualExp = Mathf.FloorToInt(actualExp);
            bool shouldStop = false;

            if (actualExp >= finalExp)
            {
                actualExp = finalExp;
                Singleton<GameSettings>.Instance.saveData.lastActualExp = Mathf.FloorToInt(actualExp);
                shouldStop = true;
            }

            UpdatePercent();
            RefreshRankExpText();
            RefreshSummaryUI();

            int nextRank = GetRankFromExp().rank;
            if (actualRank != nextRank)
            {
                // The reward request runs on the GameSettings object; IE_BadgeScale waits on its
                // waitingForRankReward flag before showing rewards.
                Singleton<GameSettings>.Instance.StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestRankUpReward(nextRank));
                actualRank = nextRank;
                yield return StartCoroutine(IE_BadgeScale());
                // The old step was capped at the crossed rank's requirement, so it is recomputed
                // toward the next cap or finalExp.
                CalculateStep();
            }

            if (shouldStop)
                yield break;

            yield return null;
        }
    }

    IEnumerator IE_BadgeScale()
    {
        // Both badges are looked up from the player's stored exp. The new badge grows to 1.5
        // times, the rank-up text pops along rankUpTextScaleCurve, and then the two badges swap.
        Rank oldRank = rankBadge.GetPrevLocalRank();
        Rank newRank = rankBadge.GetLocalRank();

        float duration = 0.5f;
        float t = 0;
        Vector3 badgeFromScale = Vector3.one;
        Vector3 badgeToScale = Vector3.one * 1.5f;
        while (t <= duration)
        {
            newRank.transform.localScale = Vector3.Lerp(badgeFromScale, badgeToScale, t / duration);
            t += Time.deltaTime;
            yield return null;
        }

        yield return new WaitForSeconds(0.1f, true);

        duration = 0.5f;
        t = 0;
        while (t < duration)
        {
            rankUpTextTransform.localScale = Vector3.one * rankUpTextScaleCurve.Evaluate(t / duration);
            t += Time.deltaTime;
            yield return null;
        }
        rankUpTextTransform.localScale = Vector3.one;
        oldRank.gameObject.SetActive(false);
        newRank.gameObject.SetActive(true);
        newRank.SetRankText(GetRankFromExp().rank);
        rankUpParticles.Play();
        Singleton<AudioManager>.Instance.PlayEffectDelayed(Singleton<AudioMenu>.Instance.championshipWin, 0.4f);

        yield return new WaitForSeconds(0.15f, true);

        // Rewards are shown only after the rank reward request has finished.
        while (Singleton<DatabaseHandler>.Instance.waitingForRankReward)
            yield return null;

        // Gems and keys are read from GetPrevRankDataFromExp at the new shown value. The currency
        // bar's counter is paused for 1.2 before the particles fly to their target.
        if (Singleton<GameSettings>.Instance.GetPrevRankDataFromExp(actualExp).gems > 0)
        {
            Singleton<CurrencyBar>.Instance.PauseGemsUpdate(1.2f);
            yield return Singleton<GameSettings>.Instance.StartCoroutine(IE_ShowRewardContainerEffect(
                rewardSprites[1], gemsColor, Singleton<GameSettings>.Instance.GetPrevRankDataFromExp(actualExp).gems));

            yield return rewardEffect.Play(RewardEffectType.gem, gemsTarget, default(Afterscreen.Shake), () => { Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.coinCollect); }, offsetX: new ParticleSystem.MinMaxCurve(45, 50));
            rewardIconContainer.localScale = Vector3.zero;
        }

        yield return new WaitForSeconds(0.1f, true);

        if (Singleton<GameSettings>.Instance.GetPrevRankDataFromExp(actualExp).refillKeys)
        {
            Singleton<CurrencyBar>.Instance.PauseKeysUpdate(1.2f);
            // Stops any gem particles before the key effect reuses rewardEffect.
            rewardEffect.Stop();
            yield return Singleton<GameSettings>.Instance.StartCoroutine(IE_ShowRewardContainerEffect(
                rewardSprites[2], keysColor, CurrencyBar.maxKeys));

            yield return rewardEffect.Play(RewardEffectType.keys, keysTarget, default(Afterscreen.Shake), () => { Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.coinCollect); }, offsetX: new ParticleSystem.MinMaxCurve(45, 50));
            rewardIconContainer.localScale = Vector3.zero;
        }

        // Shrinks the badge back from 1.5 to 1 over the last duration of 0.5.
        t = duration;
        while (t > 0)
        {
            newRank.transform.localScale = Vector3.Lerp(badgeFromScale, badgeToScale, t / duration);
            t -= Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Shows the currency icon with a +amount label and pops its container along
    /// rankUpTextScaleCurve over 0.35. Callers set the scale back to zero after their particles
    /// play.
    /// </summary>
    IEnumerator IE_ShowRewardContainerEffect(Sprite currencyIcon, Color textColor, int rewardAmount)
    {
        float duration = 0.35f;
        float t = 0;
        rewardIconImage.sprite = currencyIcon;
        rewardText.color = textColor;
        rewardText.text = "+" + rewardAmount;
        while (t < duration)
        {
            rewardIconContainer.localScale = Vector3.one * rankUpTextScaleCurve.Evaluate(t / duration);
            t += Time.deltaTime;
            yield return null;
        }
        rewardIconContainer.localScale = Vector3.one;
    }

    public void AddXPEffect(int xpGain)
    {
        // Started on the GameSettings object, so deactivating this object does not stop the
        // effect.
        Singleton<GameSettings>.Instance.StartCoroutine(IE_AddXPEffect(xpGain));
    }

    IEnumerator IE_AddXPEffect(int xpGain)
    {
        Vector3 originalPosition = rewardEffect.transform.position;
        Vector3 originalScale = rewardEffect.transform.localScale;
        // Moves the reward effect to the world point under the screen center for the duration of
        // the effect; position and scale are restored at the end.
        Vector3 pos = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f));
        pos.z = 0;
        rewardEffect.transform.position = pos;
        rewardEffect.transform.localScale = Vector3.one;
        rewardIconBG.enabled = true;
        yield return Singleton<GameSettings>.Instance.StartCoroutine(IE_ShowRewardContainerEffect(rewardSprites[3], Color.white, xpGain));

        yield return rewardEffect.Play(RewardEffectType.exp, rankBadge.transform, default(Afterscreen.Shake), () => { Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.coinCollect); }, offsetX: new ParticleSystem.MinMaxCurve(45, 50));

        float duration = 0.35f;
        // Plays the pop curve backwards from 1 to 0 over 0.35, with t falling by deltaTime /
        // duration each frame.
        float t = 1;
        while (t > 0)
        {
            rewardIconContainer.localScale = Vector3.one * rankUpTextScaleCurve.Evaluate(t);
            t -= Time.deltaTime / duration;
            if (t <= 0)
            {
                break;
            }
            yield return null;
        }

        rewardIconBG.enabled = false;

        rewardEffect.transform.position = originalPosition;
        rewardEffect.transform.localScale = originalScale;

        rewardIconContainer.localScale = Vector3.zero;
        // Re-enables Update, which then animates any difference between the shown and stored exp.
        canUpdate = true;
    }

    void FinalizePosition()
    {
    }

    public void ActualizeBadge()
    {
        rankBadge.InstantUpdateBadgeUI(actualExp);
        // GetLocalRank resolves from the player's stored exp rather than from actualExp.
        rankBadge.GetLocalRank().transform.localScale = Vector3.one;
    }

    // Calculate circle percent fill amount
    public void UpdatePercent()
    {
        float expPercent = GetExpPercent();
        progressImage.fillAmount = expPercent;
    }

    float GetExpPercent()
    {
        RankData nextRankData = Singleton<GameSettings>.Instance.GetNextRankDataFromExp(actualExp);
        RankData curRankData = Singleton<GameSettings>.Instance.GetRankDataFromExp(actualExp);

        // Fraction of the current rank filled: reqXP 100, rankStep 50 and actualExp 125 give 0.5.
        return (actualExp - curRankData.reqXP) / (nextRankData.rankStep);
    }

    RankData GetRankFromExp()
    {
        return Singleton<GameSettings>.Instance.GetRankDataFromExp(actualExp);
    }

    public void ShowHideSummary()
    {
        // During a rank-up the summary stays closed, and a click only clears the flag.
        if (!canShowSummary)
        {
            summaryShowing = false;
            return;
        }
        summaryShowing = !summaryShowing;
        if (summaryShowing)
        {
            // Update counts this down and closes the summary after summaryTimeout seconds.
            summaryT = summaryTimeout;
            summaryScale.PlayForward(false);
            summaryRankHideButton.interactable = true;
        }
        else
        {
            summaryScale.PlayReverse(false);
            summaryRankHideButton.interactable = false;
        }
    }
}
