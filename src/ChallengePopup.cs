using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The challenges: a tab for the main challenge, one for the Facebook challenge among friends and
/// the season leaderboard. A challenge tab shows the state of its challenge: join it, wait for it
/// to start, play its rounds and add consumables while it runs, claim its reward once it ended.
/// </summary>
public class ChallengePopup : PopupTemplate
{
    public GameObject challengePage;
    public LeaderboardTab leaderboardTab;
    public GameObject loading;

    [Header("States")]
    public GameObject joinState;
    public GameObject waitingState;
    public GameObject inProgressState;
    public EndedChallengeState endedState;
    public GameObject facebookConnectState;

    [Header("Challenge")]
    public Button joinButton;
    public Text participants;
    public Text timeLeft;
    public Timer timer;
    public Text roundsPlayed;
    public Text score;
    public Button playButton;
    public Text consumables;
    public Button addConsumableButton;
    public Transform playersContent;
    public Transform playerItemPrefab;

    private ChallengeType type;

    /// <summary>
    /// The tab pages by index (ChallengeType, then the leaderboard). Both challenge tabs show their
    /// challenge on the same page.
    /// </summary>
    public Component[] tabs
    {
        get { return new Component[] { challengePage.transform, challengePage.transform, leaderboardTab }; }
    }

    public override void Show()
    {
        base.Show();
        OnTabClicked((int)(ChallengeType)popupData.customData);
        StartCoroutine(RequestData());
    }

    private IEnumerator RequestData()
    {
        loading.SetActive(true);
        // The reply ends in RefreshChallengesData.
        yield return StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestChallengesData());
        loading.SetActive(false);
    }

    public void OnTabClicked(int index)
    {
        challengePage.SetActive(index < (int)ChallengeType.Count);
        leaderboardTab.gameObject.SetActive(index == (int)ChallengeType.Count);
        if (index < (int)ChallengeType.Count)
        {
            type = (ChallengeType)index;
            RefreshView();
        }
    }

    /// <summary>
    /// Called after every challenge reply, also while the popup is closed. A reward being claimed
    /// stays on screen until the player has seen it.
    /// </summary>
    public void RefreshChallengesData()
    {
        if (gameObject.activeInHierarchy && challengePage.activeSelf && !endedState.IsClaiming)
            RefreshView();
    }

    private void RefreshView()
    {
        GameSettings gs = Singleton<GameSettings>.Instance;
        bool joined = gs.ContainsChallenge(type);
        ChallengeData data = gs.GetChallengeData(type);

        ChallengeStateEnum state = joined ? data.GetCurrentState() : ChallengeStateEnum.Join;
        if (type == ChallengeType.Facebook && !Singleton<SocialManager>.Instance.IsFBInitializedAndLogged())
            state = ChallengeStateEnum.FBConnect;

        joinState.SetActive(state == ChallengeStateEnum.Join);
        waitingState.SetActive(state == ChallengeStateEnum.WaitingForStart || state == ChallengeStateEnum.FBInvite);
        inProgressState.SetActive(state == ChallengeStateEnum.InProgress);
        endedState.gameObject.SetActive(state == ChallengeStateEnum.Ended);
        facebookConnectState.SetActive(state == ChallengeStateEnum.FBConnect);
        joinButton.interactable = true;

        participants.text = data.participants.ToString();

        // The players come sorted by their total score.
        Functions.RemoveAllChildren(playersContent, 0);
        List<ChallengePlayerData> players = joined ? data.playersData : new List<ChallengePlayerData>();
        for (int i = 0; i < players.Count; i++)
            Functions.AddItem<UIBossLeaderboardItem>(playerItemPrefab, playersContent).Init(i + 1, players[i].playerName, players[i].GetTotalScore().ToString(), i % 2 == 0, players[i].playerID == gs.playerData.id);

        // A running challenge counts down to its end; a waiting main challenge to its start.
        int secondsLeft = 0;
        if (state == ChallengeStateEnum.InProgress)
            secondsLeft = data.endTime - Singleton<TimeManager>.Instance.ServerTime;
        else if (state == ChallengeStateEnum.WaitingForStart)
            secondsLeft = data.createdTime + gs.globals.mainChallengeWaiting - Singleton<TimeManager>.Instance.ServerTime;

        timer.enabled = secondsLeft > 0;
        if (secondsLeft > 0)
            timer.Init(secondsLeft, timeLeft, true, OnTimerExpired, true);
        else
            timeLeft.text = string.Empty;

        if (state == ChallengeStateEnum.InProgress)
        {
            ChallengePlayerData me = data.GetMyPlayerData();
            roundsPlayed.text = (me.scores != null ? me.scores.Count : 0) + "/3";
            score.text = me.GetTotalScore().ToString();
            playButton.interactable = me.CanPlay();
            consumables.text = me.consumables.ToString();
            addConsumableButton.interactable = gs.playerData.consumables > 0;
        }
        else if (state == ChallengeStateEnum.Ended)
        {
            endedState.Init(type, data);
        }
    }

    // The map stops polling while a popup shows, so the menu bar's icon is brought up to date here.
    public override void Hide()
    {
        base.Hide();
        Singleton<UIMenuBar>.Instance.CheckChallengeStatus();
    }

    private void OnTimerExpired()
    {
        StartCoroutine(RequestData());
    }

    public void ExecuteJoin()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
        joinButton.interactable = false;
        Singleton<DatabaseHandler>.Instance.RequestJoinChallenge((int)type, -1, RefreshChallengesData);
    }

    public void ExecuteConnectFacebook()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
        Singleton<SocialManager>.Instance.LoginFacebook(RefreshChallengesData);
    }

    /// <summary>
    /// Plays the next round: after picking a unit the player fights the other participants one
    /// after another in the challenge's area.
    /// </summary>
    public void ExecutePlay()
    {
        GameSettings gs = Singleton<GameSettings>.Instance;
        ChallengeData data = gs.GetChallengeData(type);

        ChallengeGameData game = new ChallengeGameData();
        game.challengeType = type;
        game.challengeID = data.id;
        game.roundIndex = data.GetMyPlayerData().scores.Count;
        gs.challengeGameData = game;
        gs.isChallengeGame = true;

        PlayFight((int)data.area + 1, -1);
    }

    /// <summary>
    /// Moves one of the player's consumables into the running challenge.
    /// </summary>
    public void ExecuteAddConsumable()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
        addConsumableButton.interactable = false;
        StartCoroutine(IE_AddConsumable());
    }

    private IEnumerator IE_AddConsumable()
    {
        yield return StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestUpdateChallengeConsumables(1, (int)type));
        RefreshView();
    }
}
