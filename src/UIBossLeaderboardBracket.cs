using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using I2.Loc;

/// <summary>
/// Basic UI item for showing and sorting BossPopup leaderboards.
/// </summary>
public class UIBossLeaderboardBracket : MonoBehaviour
{
    /// <summary>
    /// Main item, holds data for single leaderboards bracket.
    /// </summary>
    public Image headerImage;
    public Text headerTitle;

    public LayoutElement bracketElement;
    public LayoutElement scoresElement;

    public Transform scoreItemPrefab;
    public Image reward;

    public Material[] gradientMats;

    private List<UIBossLeaderboardItem> scores = new List<UIBossLeaderboardItem>();

    /// <summary>
    /// Inits the single brakcet item. It inits bracket and score items depending on percentage value.
    /// </summary>
    /// <param name="percentage">Percentage criteria - will upgrade over time.</param>
    /// <param name="scores">List of scores to generate items from.</param>
    /// <param name="rewardIndex">Chest index for bracket tier reward - will upgrade over time.</param>
    /// <param name="areaIndex">Index of current area for assigning player data.</param>
    public void Init(int percentage, List<LeaderboardRecord> scores, int rewardIndex, int areaIndex)
    {
        GameSettings gs = Singleton<GameSettings>.Instance;

        headerTitle.text = string.Format(ScriptLocalization.Get("bossLeaderboardTier"), percentage.ToString());

        // More than three scores need the taller list height. Otherwise the prefab height is kept.
        if (scores.Count > 3)
        {
            scoresElement.preferredHeight = 290f;
        }

        // Headers alternate between two gradient materials by reward index parity, so gradientMats
        // needs at least two entries.
        int idx = rewardIndex % 2;
        headerImage.material = gradientMats[idx];
        reward.sprite = Resources.Load(Functions.GetRewardChestSpriteNameByIndex(rewardIndex), typeof(Sprite)) as Sprite;

        bool flip = true;
        for (int i = 0; i < scores.Count; i++)
        {
            bool localPlayer = false;

            // The local player's record is stored on the area for later use, and the boss popup
            // scrolls to this bracket.
            if (scores[i].playerID == Singleton<GameSettings>.Instance.playerData.id)
            {
                // Find local player and asign a special record
                localPlayer = true;
                gs.areas[areaIndex].playerBossRecord = scores[i];

                if (Singleton<PopupManager>.Instance.GetActualPopup is BossPopup)
                {
                    (Singleton<PopupManager>.Instance.GetActualPopup as BossPopup).ScrollToItem(gameObject.GetComponent<RectTransform>());
                }
            }

            // Local data
            Transform scoreItem = Instantiate(scoreItemPrefab);
            scoreItem.SetParent(scoresElement.transform);
            scoreItem.localScale = Vector3.one;

            UIBossLeaderboardItem item = scoreItem.GetComponent<UIBossLeaderboardItem>();
            item.Init(scores[i].rank, scores[i].name, scores[i].score.ToString(), flip, localPlayer);

            // Rows alternate shading, starting with the first row flipped.
            flip = !flip;
        }
    }
}
