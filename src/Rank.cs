/*
 * Holds a rank threshold set in the Inspector and writes a rank number into its label.
 */
using UnityEngine;
using UnityEngine.UI;

public class Rank : MonoBehaviour
{

    [SerializeField] private int rankLimit;
    [SerializeField] private Text rankText;

    public int RankLimit { get { return rankLimit; } }

    public void SetRankText(int rank)
    {
        rankText.text = rank.ToString();
    }
}
