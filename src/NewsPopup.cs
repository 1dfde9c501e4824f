using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Popup that displays News posted on the Backoffice.
/// </summary>
public class NewsPopup : PopupTemplate
{
    /// <summary>
    /// Instantiated news items are kept so mail reward results can be routed to their items.
    /// </summary>
    public ScrollRect newsScroll;
    public Transform newsContent;
    public Transform newsItemPrefab;
    public GameObject loading;

    private List<UINewsItem> instantiatedNews = new List<UINewsItem>();

    //Template Methods
    public override void Show()
    {
        base.Show();

        // Keeps the first two children of the content and removes the rest.
        Functions.RemoveAllChildren(this.newsContent, 2);
        newsScroll.vertical = false;
        StartCoroutine(RequestData());
    }

    /// <summary>
    /// News are sorted by date, newer are always displayed at the top.
    /// However, when the player collect his mail, its reward should be displayed
    /// with a date of the moment it was collected, so it needs to reorganized the
    /// news list taking into consideration interleaving mails and news.
    /// </summary>
    /// <returns></returns>
    private IEnumerator RequestData()
    {
        this.instantiatedNews.Clear();
        // Request day rewards
        loading.SetActive(true);
        yield return StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestMailRewards());
        // Update News UI
        loading.SetActive(false);

        // Merges two lists by time: before each news entry, every remaining mail newer than it is
        // shown and removed, so mails appear in order among the news.
        for (int i = 0; i < Singleton<GameSettings>.Instance.newsData.Count; i++)
        {
            for (int j = 0; j < Singleton<GameSettings>.Instance.mails.Count; j++)
            {
                //Check news and mails date
                if (Singleton<GameSettings>.Instance.mails[j].timestamp > Singleton<GameSettings>.Instance.newsData[i].timestamp)
                {
                    InitNewsItem(Singleton<GameSettings>.Instance.mails[j]);
                    Singleton<GameSettings>.Instance.mails.RemoveAt(j);
                    // Stepping back after RemoveAt makes sure the element that moved into slot j
                    // is not skipped.
                    j--;
                }
            }

            //Print news, the mails at this time are older than the current news
            InitNewsItem(Singleton<GameSettings>.Instance.newsData[i]);
        }

        // Mails older than every news entry, or all mails when there is no news, go last.
        for (int i = 0; i < Singleton<GameSettings>.Instance.mails.Count; i++)
        {
            InitNewsItem(Singleton<GameSettings>.Instance.mails[i]);
        }

        // Check if first time opened
        if (Singleton<GameSettings>.Instance.saveData.newNewsViewed == false)
        {
            Singleton<GameSettings>.Instance.saveData.newNewsViewed = true;
            Singleton<GameSettings>.Instance.SaveAll();

            // Check if we're standing on world map (we might have opened the news popup from anywhere)
            if (Singleton<UIScreenController>.Instance != null && UIScreenController.IsCurrentScreen(UIScreenType.WorldMap))
            {
                // Clear notification icon
                Singleton<UIMenuBar>.Instance.CheckNewsNotification();
            }
        }

        //After coroutine converges, fix scroll bug
        yield return null;
        // Two frames pass so the layout settles before the scroll is set to the top.
        yield return null;

        Canvas.ForceUpdateCanvases();

        // Update scrollbars
        this.newsScroll.verticalNormalizedPosition = 1;
        this.newsScroll.verticalScrollbar.value = 1;
        this.newsScroll.vertical = true;
        Canvas.ForceUpdateCanvases();
    }

    private void InitNewsItem(NewsData data)
    {
        Transform item = Transform.Instantiate(this.newsItemPrefab);
        item.SetParent(this.newsContent);
        item.localScale = Vector3.one;
        
        UINewsItem uiItem = item.GetComponent<UINewsItem>();
        uiItem.Init(data);
        this.instantiatedNews.Add(uiItem);
    }

    /// <summary>
    /// Only the first item whose reward id matches is updated; an id with no match does nothing.
    /// </summary>
    public void CollectMailReward(int mailID)
    {
        for (int i = 0; i < this.instantiatedNews.Count; i++)
        {
            NewsData dataItem = this.instantiatedNews[i].MyNewsData;

            if (dataItem.rewards.id == mailID)
            {
                this.instantiatedNews[i].CollectRewardSuccess();
                break;
            }
        }
    }

    public void CollectFailed(int mailID)
    {
        for (int i = 0; i < this.instantiatedNews.Count; i++)
        {
            NewsData dataItem = this.instantiatedNews[i].MyNewsData;

            if (dataItem.rewards.id == mailID)
            {
                this.instantiatedNews[i].CollectRewardFailed();
                break;
            }
        }
    }
    
    //Events
    public void ExecuteClose()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1.0f);
        Hide();
    }

    public override void ShowAnimationComplete()
    {
        base.ShowAnimationComplete();
    }
}
