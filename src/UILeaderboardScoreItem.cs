/*
 * Fills one leaderboard row from a LeaderboardRecord: rank, upper-cased name, score, optional
 * count, rank change arrows and badge. The player's own row is tinted yellow, and its profile id
 * is kept or cleared by the face option. The picture is either a loaded profile picture or a rank
 * sprite with a rank number. The top four rows get larger sizes and a reward chest.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILeaderboardScoreItem : MonoBehaviour 
{
    #region Inspector

    public Text rank;
    public Text rankImageText;
    public Text nickname;
    public Text score;
    public Text count;
    public Text rankDifference;
    public Text badgeNumber;
    public Image rankStatusUp;
    public Image rankStatusDown;
    public GameObject badge;
    public GameObject chestReward;
    public GameObject badgeReward;
    public Image chest;
    public Image horizontalLine;

    public Image picture;
    public RectTransform pictureRect;
    public RectTransform rankImageTextRect;
    public LayoutElement layoutElement;

    [Header("Resources")]
    public Sprite[] ranks;
	/// <summary>
	/// Font, row height and picture sizes for ranks 1 to 3; the rank 2 and 3 pictures take the top
	/// spot width and their own height.
	/// </summary>
	private int topSpotFontSize = 50;
	private int topSpotLayoutHeight = 80;
	private int topSpotImageSize = 60;
	private int secondSpotFontSize = 43;
	private int secondSpotLayoutHeight = 70;
	private int secondSpotImageSize = 55;
	private int thirdSpotFontSize = 36;
	private int thirdSpotLayoutHeight = 65;
	private int thirdSpotImageSize = 50;
    #endregion

    public void Init(LeaderboardRecord data, bool separator = false)
    {
        rankStatusUp.enabled = false;
        rankStatusDown.enabled = false;
        rankDifference.enabled = false;

        rank.text = data.rank.FormatToCurrency() + ".";
        nickname.text = data.name.ToUpper();
        score.text = data.score.FormatToCurrency();

        if (data.count > 0)
            count.text = data.count.FormatToCurrency();
        else
        {
            // Without a count, the count label is hidden and the score is moved to anchored x -68.
            count.enabled = false;
            Vector2 pos = score.rectTransform.anchoredPosition;
            pos.x = -68f;
            score.rectTransform.anchoredPosition = pos;
        }

        if (data.playerID == Singleton<GameSettings>.Instance.playerData.id)
        {
			rank.color = score.color = nickname.color = Color.yellow;

			// On the player's own row, faceType 1 reads the player's id from player data, and a
			// failed parse leaves 0; any other option forces 0, so the rank sprite is used instead
			// of a picture.
			if (Singleton<GameSettings>.Instance.saveData.options.faceType == 1)
				long.TryParse(Singleton<GameSettings>.Instance.playerData.fbID, out data.fbID);
			else data.fbID = 0; //fbID is known by later checks. We don't want to download that profile!
		}

        if (data.rankDifference != 0)
        {
            if (data.rankDifference > 0)
            {
                rankStatusUp.enabled = true;
            }
            else if (data.rankDifference < 0)
            {
                rankStatusDown.enabled = true;
            }

            // A positive difference shows the up arrow and a negative one the down arrow; the
            // number is shown unsigned and capped at 999, so -1500 displays as 999 with the down
            // arrow.
            rankDifference.text = Mathf.Clamp(Mathf.Abs(data.rankDifference), 0, 999).ToString();
            rankDifference.enabled = true;
        }

        if (data.badge > 0)
        {
            badgeNumber.text = data.badge.ToString();
        }
        else
        {
            badge.SetActive(false);
        }
            

        if (separator)
            horizontalLine.color = Color.white;

		// A positive profile id loads that picture and hides the rank number; otherwise the rank
		// sprite and number are used.
		if (data.fbID > 0)
		{
			rankImageText.enabled = false;
			Singleton<SocialManager>.Instance.AssignPicture(picture, data.fbID);
		}
		else
		{
			// Use player rank data instead
			RankData rankData = Singleton<GameSettings>.Instance.GetRankDataFromExp(data.exp > 0 ? data.exp : data.score);

			// Rank comes from exp, or from score when exp is 0 or less. Sprites change every ten
			// ranks: rank 9 uses ranks[0], rank 25 ranks[2], rank 40 and above ranks[4], so the
			// array needs five entries.
			rankImageText.text = rankData.rank.ToString();

			if (rankData.rank < 10)
			{
				picture.sprite = ranks[0];
			}
			else if (rankData.rank < 20)
			{
				picture.sprite = ranks[1];
			}
			else if (rankData.rank < 30)
			{
				picture.sprite = ranks[2];
			}
			else if (rankData.rank < 40)
			{
				picture.sprite = ranks[3];
			}
			else
				picture.sprite = ranks[4];
		}

        // Rows 1 to 3 set fontSize and resizeTextMaxSize to the spot size for rank, name and
        // score, shrink the rank number and nudge it left, and set the picture size and row
        // height. Only rank 1 shows the badge reward, and row 4 only resizes the chest.
        if (data.rank == 1)
        {
            rank.fontSize = score.resizeTextMaxSize = score.fontSize = nickname.resizeTextMaxSize = nickname.fontSize = rank.resizeTextMaxSize = topSpotFontSize;
			rankImageText.fontSize = 20;
			rankImageTextRect.anchoredPosition = new Vector2(rankImageTextRect.anchoredPosition.x - 2f, rankImageTextRect.anchoredPosition.y);
			pictureRect.sizeDelta = new Vector2(this.topSpotImageSize, this.topSpotImageSize);
            layoutElement.preferredHeight = topSpotLayoutHeight;
            if(chest)
            chest.rectTransform.sizeDelta = new Vector2(70, 70);
            if (badgeReward)
                badgeReward.SetActive(true);
        }
		else if (data.rank == 2)
		{
			rank.fontSize = score.resizeTextMaxSize = score.fontSize = nickname.resizeTextMaxSize = nickname.fontSize = rank.resizeTextMaxSize = secondSpotFontSize;
			rankImageText.fontSize = 20;
			rankImageTextRect.anchoredPosition = new Vector2(rankImageTextRect.anchoredPosition.x - 2f, rankImageTextRect.anchoredPosition.y);
			pictureRect.sizeDelta = new Vector2(this.topSpotImageSize, this.secondSpotImageSize);
			layoutElement.preferredHeight = secondSpotLayoutHeight;
            if (chest)
                chest.rectTransform.sizeDelta = new Vector2(60, 60);
        }
		else if (data.rank == 3)
		{
			rank.fontSize = score.resizeTextMaxSize = score.fontSize = nickname.resizeTextMaxSize = nickname.fontSize = rank.resizeTextMaxSize = thirdSpotFontSize;
			rankImageText.fontSize = 18;
			rankImageTextRect.anchoredPosition = new Vector2(rankImageTextRect.anchoredPosition.x - 1f, rankImageTextRect.anchoredPosition.y);
			pictureRect.sizeDelta = new Vector2(this.topSpotImageSize, this.thirdSpotImageSize);
			layoutElement.preferredHeight = thirdSpotLayoutHeight;
            if(chest)
            chest.rectTransform.sizeDelta = new Vector2(55, 55);
        }
		else if (data.rank == 4)
         {
            if(chest)
            chest.rectTransform.sizeDelta = new Vector2(55, 55);
        }

        // Rows ranked below 5 show a chest sprite chosen by 4 - rank: rank 1 asks for index 3 and
        // rank 4 for index 0.
        if (data.rank < 5)
        {
            if (chest)
            {
                chest.enabled = true;
                chest.sprite = Resources.Load(Functions.GetRewardChestSpriteNameByIndex(4 - data.rank), typeof(Sprite)) as Sprite;
            }
        }
    }
}
