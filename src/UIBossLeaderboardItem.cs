/*
 * Fills one leaderboard row from its arguments, so rank 3 shows as "3.", and shows the row
 * background when either bg or isPlayer is set.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class UIBossLeaderboardItem : MonoBehaviour
{
    public Image background;

    public Text rank;
    public Text name;
    public Text score;

    public void Init(int rank, string name, string score, bool bg, bool isPlayer)
    {
        this.rank.text = rank.ToString() + ".";
        this.name.text = name.ToUpper();
        this.score.text = score;

        // Only the player case sets a colour; any other row keeps the image's existing colour.
        if (bg || isPlayer)
        {
            background.enabled = true;

            if (isPlayer)
            {
                background.color = Color.yellow;
            }
        }
        else
        {
            background.enabled = false;
        }
    }
}
