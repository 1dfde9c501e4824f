/*
 * Lists the score leaderboard held in GameSettings, refreshing it from the server at most once a
 * minute when the popup opens. RequestData clears the list, waits on DatabaseHandler's download,
 * then builds a one-time tutorial text, a leading separator, one item per entry and extra
 * separators, and finally resets scrolling to the top once the layout is rebuilt. Two buttons open
 * the platform's online leaderboard and achievements through SocialManager.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class LeaderboardScorePopup : PopupTemplate 
{
    public ScrollRect leaderboardsScroll;
    public Transform leaderboardsContent;
    public Transform leaderboardItemPrefab;
    public Transform leaderboardItemSeparator;
    public Transform loading;

    [Header("Tutorial")]
    public GameObject tutorialTextPrefab;

    /// <summary>
    /// Starts at DateTime.MinValue, so the first Show always downloads; within a minute of the last
    /// download the list already built is kept.
    /// </summary>
    private System.DateTime lastRequestStamp;

    public override void Show()
    {
        base.Show();

        // Reset to the top on every Show, also when no new download starts.
        leaderboardsScroll.StopMovement();
        leaderboardsScroll.verticalNormalizedPosition = 0.999f;
        leaderboardsScroll.verticalScrollbar.value = 0.999f;

        if(lastRequestStamp + System.TimeSpan.FromMinutes(1) < System.DateTime.Now)
        {
            StartCoroutine(RequestData());
        }
    }

    /// <summary>
    /// Download data from server
    /// </summary>
    /// <returns></returns>
    private IEnumerator RequestData()
    {
        // Scrolling stays off while items are rebuilt and is turned back on at the end.
        leaderboardsScroll.vertical = false;
        Functions.RemoveAllChildren(this.leaderboardsContent, 0);

        this.loading.gameObject.SetActive(true);
        yield return StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestScoreLeaderboard());
        // Stamped after the download finishes, so the one-minute wait counts from its completion.
        lastRequestStamp = System.DateTime.Now;
        this.loading.gameObject.SetActive(false);

        // Check for tutorial show
        if(Singleton<GameSettings>.Instance.saveData.leaderboardPopupShowed == false)
        {
            // Shown only the first time; the flag is saved at once so later openings skip it.
            GameObject item = Transform.Instantiate(tutorialTextPrefab);
            item.SetActive(true);
            item.transform.SetParent(leaderboardsContent);
            item.transform.localScale = Vector3.one;

            // Update popup show 
            Singleton<GameSettings>.Instance.saveData.leaderboardPopupShowed = true;
            Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
            Singleton<GameSettings>.Instance.SaveAll();
        }

        // Show separator if needed
        if(Singleton<GameSettings>.Instance.leaderboardScoreData.Count > 0)
        {
            Transform separator = Transform.Instantiate(leaderboardItemSeparator);
            separator.SetParent(leaderboardsContent);
            separator.localScale = Vector3.one;
        }

        for(int i = 0; i < Singleton<GameSettings>.Instance.leaderboardScoreData.Count; i++)
        {
            Transform item = Transform.Instantiate(leaderboardItemPrefab);
            item.SetParent(leaderboardsContent);
            item.localScale = Vector3.one;

            UILeaderboardScoreItem uiItem = item.GetComponent<UILeaderboardScoreItem>();

            bool withSeparator = false;
            // Index 2 (the third entry) always gets a separator, and index 99 gets one only when
            // there are exactly 101 entries; && binds before ||, so the 101 test applies to index
            // 99 alone.
            if(i == 99 && Singleton<GameSettings>.Instance.leaderboardScoreData.Count == 101 || i == 2)
                withSeparator = true;

            uiItem.Init(Singleton<GameSettings>.Instance.leaderboardScoreData[i], withSeparator);

            // After the third entry a separate separator object is also added to the list.
            if(i == 2)
            {
                // Instantiate again
                item = Transform.Instantiate(leaderboardItemSeparator);
                item.SetParent(leaderboardsContent);
                item.localScale = Vector3.one;
            }

        }

        // Waits one frame so layout can size the new children before the scroll position is set.
        yield return null;
        Canvas.ForceUpdateCanvases();

        // Update scrollbars
        leaderboardsScroll.verticalNormalizedPosition = 0.999f;
        leaderboardsScroll.verticalScrollbar.value = 0.999f;
        leaderboardsScroll.vertical = true;
        Canvas.ForceUpdateCanvases();
    }

    public void ExecuteClose()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1.0f);
        Hide();
    }

    public override void ShowAnimationComplete()
    {
        base.ShowAnimationComplete();
    }

    public void ExecuteShowOnlineLeaderboard()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1.0f);
        Singleton<SocialManager>.Instance.ShowLeaderboard();
    }

    public void ExecuteShowOnlineAchievements()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1.0f);
        Singleton<SocialManager>.Instance.ShowAchievements();
    }
}
