/*
 * Animates one battle's exp gain on the after-battle screen, starting from the saved
 * lastActualExp. CalculateStep adds the collected exp and bonus, caps the target at the next
 * rank's requirement and stores the new value. IE_Update, started through StartProgressUpdate,
 * then fills the bar to that target. FinalizeAll runs the same calculation when it has not run
 * yet, so the saved value is updated even without the animation.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class RankBarAfterscreen : MonoBehaviour
{
    public RankBadge rank;
    public Image progressImage;
    public Text rankExpText;
    public RectTransform rankUpTextTransform;
    public AnimationCurve rankUpTextCurve;
    public HorizontalLayoutGroup horizontalGroup;

    float actualExp;
    float finalExp;
    bool stepCalculated;
    float step = 1;
    float duration = 1f;

    public void FinalizeAll()
    {
        if(!stepCalculated)
            CalculateStep();
    }

    void Awake()
    {
        actualExp = Singleton<GameSettings>.Instance.saveData.lastActualExp;
    }

    void Start()
    {
        RefreshRankExpText();
        UpdatePercent();
        rank.SetBadge(actualExp);
    }

    void CalculateStep()
    {
        stepCalculated = true;
        RankData nextRankData = Singleton<GameSettings>.Instance.GetNextRankDataFromExp(actualExp);
        finalExp = actualExp + (int)Singleton<GameSettings>.Instance.dropCollectedData.expCollected +
            (int)Singleton<GameSettings>.Instance.dropCollectedData.expBonus;
        // The target never passes the next rank boundary. Example: shown 140, collected 15 and
        // bonus 5 give 160, capped at reqXP 150. The saved value becomes 149, one below the
        // boundary, so RankBar starts from the old rank and plays the rank-up itself, and
        // showLastBattleResults is cleared.
        finalExp = Mathf.Min(finalExp, nextRankData.reqXP);
        // The step covers the gain in about duration, one second, at the current frame time; 10
        // exp at deltaTime 0.02 gives 0.2 per frame.
        step = (Mathf.Min(finalExp, nextRankData.reqXP) - actualExp) / duration * Time.deltaTime;
        Singleton<GameSettings>.Instance.saveData.lastActualExp = finalExp == nextRankData.reqXP ? Mathf.FloorToInt(finalExp - 1) : Mathf.FloorToInt(finalExp);
        if (finalExp == nextRankData.reqXP)
        {
            Singleton<GameSettings>.Instance.showLastBattleResults = false;
        }
    }

    public Coroutine StartProgressUpdate()
    {
        return StartCoroutine(IE_Update());
    }

    IEnumerator IE_Update()
    {
        CalculateStep();
        float oldExp = actualExp;

        RankData oldRank = Singleton<GameSettings>.Instance.GetRankDataFromExp(actualExp);
        RankData oldNextRank = Singleton<GameSettings>.Instance.GetNextRankDataFromExp(actualExp);
        while (true)
        {
            actualExp += step;

            UpdatePercent();
            RefreshRankExpText();

            if (actualExp >= finalExp)
            {
                actualExp = finalExp;
                // At the boundary the bar is shown full, with the localized rank-up title in place
                // of the numbers computed for the value reached.
                if (finalExp == oldNextRank.reqXP)
                {
                    progressImage.fillAmount = 1;
                    rankExpText.text = I2.Loc.ScriptLocalization.Get("rankUpTitle");
                    rankExpText.transform.localScale = Vector3.one * 0.8f;
                }
                else
                {
                    RefreshRankExpText();
                }
                yield break;
            }
            yield return null;
        }
    }

    IEnumerator IE_UpdateRankUpText()
    {
        float duration = 0.5f;
        float t = 0;
        while (t < duration)
        {
            rankUpTextTransform.localScale = Vector3.one * rankUpTextCurve.Evaluate(t / duration);
            t += Time.deltaTime;
            yield return null;
        }

        rankUpTextTransform.localScale = Vector3.one;
    }

    void UpdatePercent()
    {
        float expPercent = GetExpPercent();
        progressImage.fillAmount = expPercent;
    }

    float GetExpPercent()
    {
        RankData nextRankData = Singleton<GameSettings>.Instance.GetNextRankDataFromExp(actualExp);
        RankData curRankData = Singleton<GameSettings>.Instance.GetRankDataFromExp(actualExp);

        return (actualExp - curRankData.reqXP) / (nextRankData.rankStep);
    }

    void RefreshRankExpText(RankData? overrideRank = null)
    {
        if (overrideRank == null)
        {
            int exp = (int)actualExp;
            RankData rankData = Singleton<GameSettings>.Instance.GetRankDataFromExp(actualExp);
            RankData nextRank = Singleton<GameSettings>.Instance.GetNextRankDataFromExp(actualExp);
            rankExpText.text = Functions.FormatToCurrency(exp - rankData.reqXP) + "/" + Functions.FormatToCurrency(nextRank.rankStep);
        }
        else
        {
            RankData rankData = overrideRank.Value;
            // An override shows the given rank's step as a full count, written step/step.
            rankExpText.text = Functions.FormatToCurrency(rankData.rankStep) + "/" + Functions.FormatToCurrency(rankData.rankStep);
        }
    }
}
