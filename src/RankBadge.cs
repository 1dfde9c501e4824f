/*
 * Shows one badge from the serialized ranks list for a given exp value, or for the player's stored
 * exp when the value is negative. Exp is turned into rank data through GameSettings. The first
 * entry whose RankLimit is at least that rank is chosen, so the list is expected in ascending
 * limit order.
 */
using UnityEngine;
using System.Collections.Generic;

public class RankBadge : MonoBehaviour
{
    [SerializeField]
    List<Rank> ranks;

    public void SetBadge(float exp = -1)
    {
        Debug.Log("SEtting badge " + exp);
        InstantUpdateBadgeUI(exp);
        GetRankFromExp(exp).transform.localScale = Vector3.one;
    }

    public void InstantUpdateBadgeUI(float exp)
    {
        for (int i = 0; i < ranks.Count; i++)
        {
            ranks[i].gameObject.SetActive(false);
        }

        Rank rank = null;
        if (exp < 0)
        {
            rank = GetLocalRank();
        }
        else
        {
            rank = GetRankFromExp(exp);
        }

        rank.gameObject.SetActive(true);
        rank.SetRankText(GetRankDataFromExp(exp).rank);
    }

    /// <summary>
    /// Example with limits 5, 10 and 15: rank 7 picks the 10 entry, and rank 20 falls through to
    /// the last entry.
    /// </summary>
    public Rank GetLocalRank()
    {
        RankData rankData = GetRankDataFromExp();

        for (int i = 0; i < ranks.Count; i++)
        {
            if (ranks[i].RankLimit >= rankData.rank)
            {
                return ranks[i];
            }
        }

        return ranks[ranks.Count - 1];
    }

    public Rank GetPrevLocalRank()
    {
        RankData rankData = GetRankDataFromExp();

        // Searches from the end for the last entry whose RankLimit is at most the rank. With
        // limits 5, 10 and 15, rank 7 returns the 5 entry, and rank 3 falls back to the first.
        for (int i = ranks.Count - 1; i >= 0; i--)
        {
            if (ranks[i].RankLimit <= rankData.rank)
            {
                return ranks[i];
            }
        }

        return ranks[0];
    }

    RankData GetRankDataFromExp(float exp = -1)
    {
        return Singleton<GameSettings>.Instance.GetRankDataFromExp(exp < 0 ? Singleton<GameSettings>.Instance.playerData.exp : exp);
    }

    Rank GetRankFromExp(float exp)
    {
        RankData rankData = GetRankDataFromExp(exp);

        for (int i = 0; i < ranks.Count; i++)
        {
            if (ranks[i].RankLimit >= rankData.rank)
            {
                return ranks[i];
            }
        }

        // Past the last limit the last entry is used, as in GetLocalRank.
        return ranks[ranks.Count - 1];
    }
}
