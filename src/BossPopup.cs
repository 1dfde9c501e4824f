using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

/// <summary>
/// An area's boss: the leaderboard brackets of the running boss round (request 16), the time left
/// in it, the fight button and the reward chest won in the last round.
/// </summary>
public class BossPopup : PopupTemplate
{
    public Text bossName;
    public Image bossIcon;
    public Text timeLeft;
    public Timer timer;
    public Button fightButton;

    [Header("Leaderboard")]
    public ScrollRect scroll;
    public Transform content;
    public Transform bracketPrefab;
    public GameObject loading;
    public Text playerScore;

    [Header("Reward")]
    public GameObject rewardGroup;
    public Image rewardChest;
    public Text rewardPrice;
    public Button claimButton;

    private int area;
    private RectTransform scrollTarget;

    public override void Show()
    {
        base.Show();

        GameSettings gs = Singleton<GameSettings>.Instance;
        area = popupData.areaIndex;
        AreaSettings a = gs.areas[area];
        BossData boss = gs.GetBossData(area);

        bossName.text = boss.bossName.ToUpper();
        bossIcon.sprite = Resources.Load("icon_" + gs.GetUnitPrefab(boss.uniqueID).Split('/')[1].ToLower(), typeof(Sprite)) as Sprite;

        // The boss round lasts bossDuration minutes from bossLastStart; only an occupied area can
        // fight its boss.
        int secondsLeft = a.bossLastStart + a.bossDuration * 60 - Singleton<TimeManager>.Instance.ServerTime;
        fightButton.interactable = secondsLeft > 0 && a.state == AreaState.occupied;
        timer.Init(Mathf.Max(secondsLeft, 0), timeLeft, true, BossExpired, true);

        rewardGroup.SetActive(a.bossReward >= 0);
        if (a.bossReward >= 0)
        {
            rewardChest.sprite = Resources.Load(Functions.GetRewardChestSpriteNameByIndex(a.bossReward), typeof(Sprite)) as Sprite;
            rewardPrice.text = a.bossKeysPrice.ToString();
            UpdateExecuteClaim(true);
        }

        StartCoroutine(RequestData());
    }

    private IEnumerator RequestData()
    {
        loading.SetActive(true);
        Functions.RemoveAllChildren(content, 0);
        scrollTarget = null;

        yield return StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestBossLeaderboard(area));
        loading.SetActive(false);

        // Each bracket stores the player's own record on the area and asks to be scrolled to.
        AreaSettings a = Singleton<GameSettings>.Instance.areas[area];
        List<BossLeaderboardBracket> brackets = a.bossLeaderboard ?? new List<BossLeaderboardBracket>();
        for (int i = 0; i < brackets.Count; i++)
            Functions.AddItem<UIBossLeaderboardBracket>(bracketPrefab, content).Init(brackets[i].bracketPercentage, brackets[i].scores, brackets[i].reward, area);

        // Read from the array: AreaSettings is a struct, and the brackets set the record there, not in a.
        LeaderboardRecord record = Singleton<GameSettings>.Instance.areas[area].playerBossRecord;
        playerScore.text = record.rank > 0 ? record.rank + ". " + record.score : "-";

        // Waits for the layout of the new brackets before scrolling to the player's one.
        yield return null;
        if (scrollTarget != null)
            Functions.ScrollTo(scroll, scrollTarget);
    }

    public void ScrollToItem(RectTransform item)
    {
        scrollTarget = item;
    }

    private void BossExpired()
    {
        fightButton.interactable = false;
        timeLeft.text = ScriptLocalization.Get("timerEnded");
    }

    public void ExecuteFight()
    {
        // A negative tournament makes the next match the boss fight of the selected area.
        PlayFight(area, -1);
    }

    public void ExecuteClaim()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
        UpdateExecuteClaim(false);
        Singleton<DatabaseHandler>.Instance.SendChestRewardRequest(area, 0, (int)ChestType.boss, Singleton<GameSettings>.Instance.areas[area].bossReward);
        StartCoroutine(IE_CloseWhenClaimed());
    }

    // A successful claim clears the area's boss reward and queues the chest opening, which waits
    // for this popup to close.
    private IEnumerator IE_CloseWhenClaimed()
    {
        while (Singleton<GameSettings>.Instance.areas[area].bossReward >= 0)
        {
            yield return null;
        }
        Hide();
    }

    public void UpdateExecuteClaim(bool state)
    {
        claimButton.interactable = state;
    }

    public void ExecuteClose()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
        Hide();
    }
}
