/*
 * Fills one news entry from a NewsData record and handles collecting its reward. Init copies the
 * text, picks the normal or video background, shows only the reward parts whose amounts are set,
 * colours the header and starts an image download when a path is given. CollectReward locks the
 * popup and the button and starts a server request for the stored id. CollectRewardSuccess or
 * CollectRewardFailed is then expected to unlock the popup again; on success, each non-zero
 * currency reward also plays an effect.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using MiniJSON;

public class UINewsItem : MonoBehaviour
{
    public Text title, date, description;
    public Image image;
    public Image header;
    public GameObject imageParent;
    public HorizontalLayoutGroup descriptionGroup;
    public LayoutElement descriptionLayout;

    public Color[] headerColors;
    public Color[] headerTextColors;

    public GameObject normalBG, youtubeBG;
    public Image youtubeImage;

    [Header("Rewards refs")]

    public GameObject rewardsBG;
    public GameObject rewardChest, rewardCoins, rewardGems, rewardKeys;
    public Button collectRewards;

    public Image rewardChestImage;
    public Text coins, gems, keys;
    
    /// <summary>
    /// Set by Init when the record has a non-empty youtube string, and read by Init's later
    /// branches and by ShowYoutubeVideo.
    /// </summary>
    private bool isYoutubeNews;

    /// <summary>
    /// Applied to descriptionLayout.minHeight only for normal (non-video) entries that have an
    /// image path.
    /// </summary>
    public float minDescriptionHeightWithImage = 138f;

    private int id;
    /// <summary>
    /// Kept so that ShowYoutubeVideo and CollectRewardSuccess can read the link and the reward
    /// amounts after Init.
    /// </summary>
    private NewsData myNewsData;
    public void Init(NewsData item)
    {
        myNewsData = item;
        id = item.id;
        
        title.text = item.title;
        date.text = Functions.ConvertDateTimeToDate(item.date);
        description.text = item.text;

        if(item.youtube != null && item.youtube.Length > 0)
        {
            isYoutubeNews = true;
        }

        if(isYoutubeNews)
        {
            normalBG.SetActive(false);
            youtubeBG.SetActive(true);
        }
        else
        {
            normalBG.SetActive(true);
            youtubeBG.SetActive(false);
        }

        // A reward id above zero marks a reward entry. Such entries replace the date text with the
        // day of the Unix timestamp instead of item.date.
        if(item.rewards.id > 0)
        {
            date.text = Functions.ConvertDateTimeToDate(Functions.UnixTimeStampToDateTime(item.timestamp).Date.ToString());
            rewardsBG.SetActive(true);
            // A chest value of -1 means no chest. Other values are clamped to 0..3 before the
            // sprite name is chosen, so 7 shows the sprite for index 3.
            if(item.rewards.rewardChest > -1)
            {
                rewardChest.SetActive(true);
                rewardChestImage.sprite = Resources.Load(Functions.GetRewardChestSpriteNameByIndex(Mathf.Clamp(item.rewards.rewardChest, 0, 3)),typeof(Sprite)) as Sprite;
            }
            // Coins, gems and keys are each shown only when above zero. Init only switches these
            // sub-objects on and never off.
            if(item.rewards.rewardCoins > 0)
            {
                rewardCoins.SetActive(true);
                coins.text = Functions.FormatToCurrency(item.rewards.rewardCoins);
            }
            if(item.rewards.rewardGems > 0)
            {
                rewardGems.SetActive(true);
                gems.text = Functions.FormatToCurrency(item.rewards.rewardGems);
            }
            if(item.rewards.rewardKeys > 0)
            {
                rewardKeys.SetActive(true);
                keys.text = Functions.FormatToCurrency(item.rewards.rewardKeys);
            }
        } 
        else
        {
            rewardsBG.SetActive(false);
        }

        // An out-of-range headerColor falls back to index 0. The same index picks the title and
        // date colours from headerTextColors.
        if(Functions.IsIndexValid(headerColors,item.headerColor))
        {
            header.color = headerColors[item.headerColor];
            title.color = headerTextColors[item.headerColor];
            date.color = headerTextColors[item.headerColor];
        }
        else
        {
            header.color = headerColors[0];
            title.color = headerTextColors[0];
            date.color = headerTextColors[0];
        }
            
        image.enabled = false;

        if(item.imagePath == null || item.imagePath.Length == 0)
        {
            imageParent.SetActive(false);
        }
        else
        {
            // Video entries load the picture into youtubeImage with the last argument true and
            // leave the description height alone. Normal entries raise the description's minimum
            // height and load into image with false. Both prefix the path with /news/ and use
            // imageSize for width and height.
            if(isYoutubeNews)
            {
                StartCoroutine(WebDataDownloader.AssignPicture(youtubeImage,"/news/"+item.imagePath,item.imageSize,item.imageSize,true));
            }
            else
            {
                descriptionLayout.minHeight = minDescriptionHeightWithImage;
                StartCoroutine(WebDataDownloader.AssignPicture(image,"/news/"+item.imagePath,item.imageSize,item.imageSize,false));
            }
        }
    }

    /// <summary>
    /// Does nothing for non-video entries; otherwise it opens the stored youtube string as a URL.
    /// </summary>
    public void ShowYoutubeVideo()
    {
        if(isYoutubeNews)
        {
            Application.OpenURL(myNewsData.youtube);
        }
    }

    /// <summary>
    /// Blocks popup hiding and the button while the request runs. CollectRewardFailed re-enables
    /// both, while CollectRewardSuccess allows hiding again but leaves the button off.
    /// </summary>
    public void CollectReward()
    {
        Singleton<PopupManager>.Instance.CanHide = false;
        collectRewards.interactable = false;
        StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestMailReward(id));
    }

    /// <summary>
    /// Each non-zero currency pauses its counter on the currency bar for 1.2 seconds and starts an
    /// effect from that reward's icon position. A chest reward then closes the current popup.
    /// </summary>
    public void CollectRewardSuccess()
    {
        Singleton<PopupManager>.Instance.CanHide = true;

        if(myNewsData.rewards.rewardCoins > 0)
        {
            //+ coins
            Singleton<CurrencyBar>.Instance.PauseCoinsUpdate(1.2f);
            Singleton<CurrencyBar>.Instance.MakeCurrencyEffect(Currency.coins, rewardCoins.transform.position, transform ,gameObject.layer);
        }
        if(myNewsData.rewards.rewardGems > 0)
        {
            // + gems
            Singleton<CurrencyBar>.Instance.PauseGemsUpdate(1.2f);
            Singleton<CurrencyBar>.Instance.MakeCurrencyEffect(Currency.gems, rewardGems.transform.position, transform ,gameObject.layer);
        }
        if(myNewsData.rewards.rewardKeys > 0)
        {
            // + keys
            Singleton<CurrencyBar>.Instance.PauseKeysUpdate(1.2f);
            Singleton<CurrencyBar>.Instance.MakeCurrencyEffect(Currency.keys, rewardKeys.transform.position, transform ,gameObject.layer);
        }
        if(myNewsData.rewards.rewardChest > -1)
        {
            Singleton<PopupManager>.Instance.CanHide = true;
            Singleton<PopupManager>.Instance.HideActualPopupByTappingElsewhere();
            //+ chest
        }
    }

    public void CollectRewardFailed()
    {
        Singleton<PopupManager>.Instance.CanHide = true;
        collectRewards.interactable = true;
    }

    public NewsData MyNewsData
    {
        get{ return myNewsData; }

    }
}
