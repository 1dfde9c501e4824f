using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The challenge season leaderboard (request 44) with the time left in the season, and the
/// player's place in the last season (request 48) with its reward chest to claim. The data is
/// downloaded again at most once a minute, or after a claim.
/// </summary>
public class LeaderboardTab : MonoBehaviour
{
    const float requestInterval = 60f;

    public Transform content;
    public Transform itemPrefab;
    public GameObject loading;
    public Text seasonTime;
    public Timer timer;

    [Header("Last season")]
    public GameObject resultGroup;
    public Text resultRank;
    public Image resultChest;
    public Button claimButton;

    private float nextRequestTime;
    private int rewardRarity;

    // DatabaseHandler reaches the claim handling through the tab's leaderboard, which is the tab itself.
    public LeaderboardTab leaderboard
    {
        get { return this; }
    }

    void OnEnable()
    {
        if (Time.realtimeSinceStartup >= nextRequestTime)
            StartCoroutine(RequestData());
    }

    private IEnumerator RequestData()
    {
        loading.SetActive(true);
        resultGroup.SetActive(false);
        Functions.RemoveAllChildren(content, 0);

        yield return StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestChallengeLeaderboard());
        yield return StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestChallengeLeaderboardResults());
        nextRequestTime = Time.realtimeSinceStartup + requestInterval;
        loading.SetActive(false);

        GameSettings gs = Singleton<GameSettings>.Instance;
        for (int i = 0; i < gs.leaderboardChallengeData.Count; i++)
            Functions.AddItem<UILeaderboardScoreItem>(itemPrefab, content).Init(gs.leaderboardChallengeData[i]);

        // The season ends seasonDuration seconds after lastStart; its end brings new results.
        int secondsLeft = gs.challengeLeaderboardSettings.lastStart + gs.challengeLeaderboardSettings.seasonDuration - Singleton<TimeManager>.Instance.ServerTime;
        timer.enabled = secondsLeft > 0;
        if (secondsLeft > 0)
            timer.Init(secondsLeft, seasonTime, true, SeasonEnded, true);
        else
            seasonTime.text = string.Empty;

        ShowResult();
    }

    private void SeasonEnded()
    {
        StartCoroutine(RequestData());
    }

    /// <summary>
    /// The first four of the last season win a chest, rank 1 the biggest one.
    /// </summary>
    private void ShowResult()
    {
        GameSettings gs = Singleton<GameSettings>.Instance;
        List<LeaderboardRecord> results = gs.leaderboardChallengeResultsData;
        int index = results.FindIndex(r => r.playerID == gs.playerData.id);
        if (index < 0 || results[index].rank < 1 || results[index].rank > 4)
            return;

        rewardRarity = 4 - results[index].rank;
        resultRank.text = results[index].rank + ".";
        resultChest.sprite = Resources.Load(Functions.GetRewardChestSpriteNameByIndex(rewardRarity), typeof(Sprite)) as Sprite;
        claimButton.interactable = true;
        resultGroup.SetActive(true);
    }

    /// <summary>
    /// The popup stays until the server answers; a claimed chest then closes it to be opened.
    /// </summary>
    public void ExecuteClaim()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
        claimButton.interactable = false;
        Singleton<PopupManager>.Instance.CanHide = false;
        Singleton<DatabaseHandler>.Instance.SendChestRewardRequest(-1, 0, (int)ChestType.challenge, rewardRarity);
    }

    public void OnFailedClaim()
    {
        Singleton<PopupManager>.Instance.CanHide = true;
        claimButton.interactable = true;
    }

    public void ResetRequestTimer()
    {
        nextRequestTime = 0f;
    }
}
