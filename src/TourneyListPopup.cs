/*
 * Popup listing the opponents of one tournament in an area. Show resets the list and buttons.
 * RequestData then waits for pending battle-result and area requests, snapshots the cached
 * tournament, refreshes it from the server and builds one list item per opponent. Comparing the
 * snapshot with the fresh data plays a win, loss or tournament-end sequence, or else scrolls to
 * the current opponent. The save button methods are gated by turnOffSave. Show and the save
 * tutorial turn off the popup manager's CanHide; play, the tutorial's end and, when wasDelayed is
 * set, close turn it back on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class TourneyListPopup : PopupTemplate 
{
    public Text tourneyIndex;
    public Text free;
    public Image tourneyCell;
    public GameObject playGO;
    public GameObject saveGO;
    public GameObject okayGO;
    public Button playButton;
    public Button saveButton;
    public TweenPosition saveTween;
    public UISimpleFollow saveFollow;
    public GameObject saveCostContainer;
    public GameObject coinsCostGO;
    public GameObject gemsCostGO;
    public GameObject videoCostGO;

    [Header("Tutorial")]
    public GameObject saveStep;
    public GameObject saveTutorial;
    public TweenScale saveScale;
    public Animation saveClickAnimation;

    public Text coinsCost;
    public Text gemsCost;
    public Transform loading;
    public ScrollRect scroll;
    public Transform scrollViewContent;
    public Transform listItemPrefab;
    public ParticleSystem fireworks;

    /// <summary>
    /// One entry per opponent, in the order of the tournament's opponent list; cleared in Show,
    /// refilled by RequestData and indexed by currentOpponentIndex and the save index.
    /// </summary>
    public List<UITourneyListItem> opponentsList = new List<UITourneyListItem>();

    /// <summary>
    /// Set when a tournament win fades the music down, so ExecuteClose knows to restore it.
    /// </summary>
    private bool fadedMusic;
    /// <summary>
    /// While true, its starting value, UpdateSaveStatus and SetSavebuttonState return at once and
    /// ShowSaveTutorialText only marks the tutorial as shown.
    /// </summary>
    private bool turnOffSave = true;
    private int saveIndex;
    private int currentOpponentIndex;
    private GameSettings gs;

    public override void Show()
    {
        base.Show();

        // CanHide is only taken over if it was on. During the MenuTourney1 step it is just turned
        // off; otherwise wasDelayed records the takeover so ExecuteClose hands it back, and the
        // inherited IE_DelayCanHide coroutine is started.
        if (Singleton<PopupManager>.Instance.CanHide)
        {
            if (Singleton<GameSettings>.Instance.saveData.tutorialState == TutorialState.MenuTourney1)
            {
                Singleton<PopupManager>.Instance.CanHide = false;
            }
            else
            {
                wasDelayed = true;
                Singleton<PopupManager>.Instance.CanHide = false;
                StartCoroutine(IE_DelayCanHide());
            }
        }

        Singleton<AnimationSequenceController>.Instance.ResetTweens(AnimationSequenceType.TournamentEnd);

        gs = Singleton<GameSettings>.Instance;
        opponentsList.Clear();

        // Delete old list items
        int childCount = scrollViewContent.childCount;

        // Removes every list item left from the previous opening, last child first.
        for (int i = childCount-1; i >= 0; --i)
            Destroy(scrollViewContent.GetChild(i).gameObject);

        saveTween.ResetToStart();
        saveTutorial.SetActive(false);
        playGO.SetActive(false);
        saveGO.SetActive(false);
        okayGO.SetActive(false);

        if (saveCostContainer)
        {
            coinsCostGO.SetActive(false);
            gemsCostGO.SetActive(false);
            videoCostGO.SetActive(false);
        }

        tourneyIndex.text = (popupData.tourneyIndex + 1).ToString();

        // Cell colors come from the world map's area only when the popup opens over the world map;
        // otherwise they keep their last values.
        if (UIScreenController.IsCurrentScreen(UIScreenType.WorldMap))
        {
            tourneyCell.color = (Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap).areas[popupData.areaIndex].unlockedColor;
            tourneyIndex.color = (Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap).areas[popupData.areaIndex].textColor;
        }

        StartCoroutine(RequestData());
    }

    private IEnumerator RequestData()
    {
        loading.gameObject.SetActive(true);

        // Polls each frame until neither a battle result send nor an area data load is in flight,
        // so the snapshot below is taken after them.
        while (Singleton<DatabaseHandler>.Instance.waitingForSendBattleResults || Singleton<DatabaseHandler>.Instance.waitingForAreasData)
        {
            yield return null;
        }


        // Snapshot of the cached tournament before the refresh; it is compared with the fresh data
        // further down to tell a win from a loss.
        TournamentSettings oldTS = gs.areas[popupData.areaIndex].tournaments[popupData.tourneyIndex];

        yield return StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestTournamentData(popupData.areaIndex, popupData.tourneyIndex));

        // After the refresh, an area or tournament index outside the lists closes the popup
        // instead of reading past them.
        if (!Functions.IsIndexValid(Singleton<GameSettings>.Instance.areas, popupData.areaIndex) || !Functions.IsIndexValid(Singleton<GameSettings>.Instance.areas[popupData.areaIndex].tournaments, popupData.tourneyIndex))
        {
            
            Hide();
            yield break;
        }

        TournamentSettings ts = gs.areas[popupData.areaIndex].tournaments[popupData.tourneyIndex];

        // With no opponent data the coroutine stops here and the loading indicator stays visible.
        if (ts.opponents == null)
            yield break;

        loading.gameObject.SetActive(false);

        List<OpponentSettings> os = ts.opponents;

        // Instantiate tourney list items
        for (int i = 0; i < os.Count; ++i)
        {
            // Spawn new list item
            Transform newItem = Instantiate(listItemPrefab);

            newItem.SetParent(scrollViewContent);
            newItem.localScale = Vector3.one;

            UITourneyListItem tli = newItem.GetComponent<UITourneyListItem>();

            // Display numbers count down, so the first opponent gets os.Count and the last gets 1.
            // With currentOpponentIndex 2, item 2 gets the current flag, items 0 and 1 the next
            // flag, and only item 0 the last flag, which holds for items below
            // currentOpponentIndex - 1.
            tli.Init(ts.charID, os[i].fbID, os[i].charID, os[i].name, os.Count - i, os[i].exp, os[i].score, i == ts.currentOpponentIndex ? true : false, i < ts.currentOpponentIndex ? true : false, false, i < ts.currentOpponentIndex - 1);

            opponentsList.Add(tli);
        }

        currentOpponentIndex = ts.currentOpponentIndex;

        // show play button
        if (currentOpponentIndex < os.Count)
        {
            // An index still inside the opponent list means a match remains, so play and save are
            // offered; once every opponent is passed, only the okay button shows.
            playGO.SetActive(true);
            saveGO.SetActive(true);

            // Save state and costs are set up only after the save tutorial has been shown once.
            if (Singleton<GameSettings>.Instance.saveData.saveTutorialShowed)
            {
                UpdateSaveStatus(ts.saveIndex);

                // search cost of type
                if (saveCostContainer != null && currentOpponentIndex > 0)
                {

                    // Costs appear only when at least one opponent has been beaten. The first
                    // areaSavesData entry for this area is used and the loop stops there, even
                    // when the area's saveType is outside its cost list, in which case no cost is
                    // shown.
                    for (int i = 0; i < gs.areaSavesData.Length; ++i)
                    {
                        if (gs.areaSavesData[i].area == popupData.areaIndex)
                        {
                            if (gs.areas[popupData.areaIndex].saveType < gs.areaSavesData[i].saveCost.Count)
                            {
                                Currency type = gs.areaSavesData[i].GetCurrency(gs.areas[popupData.areaIndex].saveType);
                                int cost = gs.areaSavesData[i].GetCost(gs.areas[popupData.areaIndex].saveType);

                                if (type == Currency.coins)
                                {
                                    // If the player cannot afford the save, the button is disabled
                                    // without moving the cost container, but the price is still
                                    // displayed.
                                    if (cost > gs.playerData.coins)
                                        SetSavebuttonState(false, false);

                                    coinsCostGO.SetActive(true);
                                    coinsCost.text = cost.ToString();
                                }
                                else if (type == Currency.gems)
                                {
                                    if (cost > gs.playerData.gems)
                                        SetSavebuttonState(false, false);

                                    gemsCostGO.SetActive(true);
                                    gemsCost.text = cost.ToString();
                                }
                                else
                                {
                                    // Any currency other than coins or gems is shown as a video
                                    // cost.
                                    videoCostGO.SetActive(true);
                                }
                            }

                            break;
                        }
                    }
                }

            }
        }
        else
        {
            okayGO.SetActive(true);
        }

        // Send scoll to bottom
        scroll.normalizedPosition = Vector2.zero;


        // The list starts scrolled to the bottom; other marks the cases that reposition the scroll
        // at the end instead of playing a win or loss sequence.
        bool other = false;

        // Compare old and new tourney, to check if won, or lost
        if (oldTS.initialized)
        {
            // A higher opponent index after the refresh means a match was won, and a lower one
            // that progress fell back. This comparison runs only when the snapshot was
            // initialized; otherwise the opening counts as unchanged.
            if (oldTS.currentOpponentIndex < ts.currentOpponentIndex)
            {
                Singleton<AnimationSequenceController>.Instance.PlayAnimationSequence(AnimationSequenceType.TourneyWon, null);

                if (ts.tournamentStatus == TournamentStatus.Won)
                {
                    Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.tourneyWin);
                    fireworks.Play();
                    // The music is faded down for the win, and fadedMusic lets ExecuteClose bring
                    // it back.
                    Singleton<AudioManager>.Instance.FadeSource(AudioManager.SourceType.music, 0.2f, 0.1f);
                    fadedMusic = true;

                    Singleton<AnimationSequenceController>.Instance.ResetToStart(AnimationSequenceType.TournamentEnd);
                    Singleton<AnimationSequenceController>.Instance.PlayAnimationSequence(AnimationSequenceType.TournamentEnd, null);

                    Debug.Log("<color=red>PLAYING</color>");
                }

            }
            else if (oldTS.currentOpponentIndex > ts.currentOpponentIndex)
            {
                Singleton<AnimationSequenceController>.Instance.PlayAnimationSequence(AnimationSequenceType.TourneyLost, null);
            }
            else
            {
                // No change, normal scroll
                other = true;
            }
                
        }
        else
        {
            other = true;
        }


        if (other)
        {
            if (ts.tournamentStatus == TournamentStatus.Won)
            {
                // A tournament already won jumps to its end state, then waits for the end of the
                // frame before scrolling to the top, so the new items are part of the content when
                // the position is set.
                Singleton<AnimationSequenceController>.Instance.ResetToEnd(AnimationSequenceType.TournamentEnd);

                yield return new WaitForEndOfFrame();
                scroll.normalizedPosition = new Vector2(0, 1);
            }
            else
            {
                // The position is the current index over the opponent count, plus one step of
                // 1/(count-1) past the fourth opponent: with 10 opponents and index 5 that is 0.5
                // + 0.111 = 0.611. Index 0 stays at 0, the bottom.
                yield return new WaitForEndOfFrame();

                // Depending on current opponent position, scroll to next opponent

                scroll.verticalNormalizedPosition = (float)currentOpponentIndex / os.Count + (currentOpponentIndex > 3 ? 1f / (os.Count - 1) : 0f);
            }
        }
    }

    /// <summary>
    /// Puts the save marker on opponent sIndex and enables the save button unless that save is at
    /// the current opponent. With no save, 0 or less, the button is enabled only if an opponent has
    /// been beaten. A visible free label means the tutorial is still up, so it is closed first.
    /// </summary>
    public void UpdateSaveStatus(int sIndex)
    {
        if (turnOffSave)
            return;

        for (int i = 0; i < opponentsList.Count; ++i)
            opponentsList[i].SetSaveIcon(false);

        if (free.gameObject.activeInHierarchy)
            HideSaveTutorial();

        saveIndex = sIndex;

        if (saveIndex > 0)
        {
            if (saveIndex == currentOpponentIndex)
            {
                SetSavebuttonState(false);
            }
            else
            {
                SetSavebuttonState(true);
            }

            if (saveIndex < opponentsList.Count)
                opponentsList[saveIndex].SetSaveIcon(true);
        }
        else
        {
            if (currentOpponentIndex > 0)
            {
                SetSavebuttonState(true);
            }
            else
            {
                SetSavebuttonState(false);
            }
        }
    }

    /// <summary>
    /// Sets the save button's interactivity and its EventTrigger together. With setContainer and a
    /// container assigned, enabling slides the cost container in and makes it follow the current
    /// opponent's item, which needs currentOpponentIndex to be a valid list index. Disabling
    /// reverses the slide only if it had ended, and stops following.
    /// </summary>
    private void SetSavebuttonState(bool state, bool setContainer = true)
    {
        if (turnOffSave)
            return;

        saveButton.interactable = state;
        saveButton.GetComponent<UnityEngine.EventSystems.EventTrigger>().enabled = state;

        if (setContainer && saveCostContainer != null)
        {
            if (state)
            {
                saveTween.PlayForward();

                saveFollow.objectToFollow = opponentsList[currentOpponentIndex].GetComponent<RectTransform>();
            }
            else
            {
                if (saveTween.IsEnded())
                    saveTween.PlayReverse();

                saveFollow.objectToFollow = null;
            }
        }
    }

    /// <summary>
    /// Marks the unit selection screen with lastArea -2, switches to it, then gives hide control
    /// back to the popup manager before closing.
    /// </summary>
    public void ExecutePlay()
    {
        
        UnitSelectionScreen us = Singleton<UIScreenController>.Instance.GetScreen<UnitSelectionScreen>(UIScreenType.UnitSelection);
        if (us != null)
            us.lastArea = -2;

        Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.UnitSelection);

        Singleton<PopupManager>.Instance.CanHide = true;

        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonPlay);

        Hide();
    }

    /// <summary>
    /// Records the save, then either plays a rewarded ad or sends the save request to the server;
    /// analytics are logged afterwards according to the path taken.
    /// </summary>
    public void ExecuteSave()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);

        // log save info
        string logText = "Area: " + popupData.areaIndex.ToString() + " Tournament: " + (popupData.tourneyIndex+1).ToString() + " Opponent: " + gs.areas[popupData.areaIndex].tournaments[popupData.tourneyIndex].currentOpponentIndex;
        Analytics.Instance.logSaveTournamentEvent(logText);

        // save a free save flag
        gs.saveData.savedTournament = true;
        // The saved flag and update request are set and written to disk before any ad or server
        // request goes out.
        gs.shouldUpdateSavedStates = true;

        // save visited save list
        Singleton<GameSettings>.Instance.SaveAll();

        string currencyToExpendString = string.Empty;
        int costToExpend = 0;

        // Each areaSavesData entry matching this area is handled in turn, so the logged cost and
        // currency come from the last match.
        for (int i = 0; i < gs.areaSavesData.Length; ++i)
        {
            if (gs.areaSavesData[i].area == popupData.areaIndex)
            {
                Currency type = gs.areaSavesData[i].GetCurrency(gs.areas[popupData.areaIndex].saveType);
                costToExpend = gs.areaSavesData[i].GetCost(gs.areas[popupData.areaIndex].saveType);


                bool freeButton = false;

                // A visible free label means the save tutorial is active. The save is then free:
                // the request is sent with the free flag and no ad is shown, even for a video-type
                // save.
                if (free.gameObject.activeInHierarchy)
                    freeButton = true;

                if (type == Currency.free && freeButton == false)
                {
                    // Play rewarded AD
                    Singleton<AdsController>.Instance.ShowRewardedAd(AdsController.VideoReward.save);

                    Dictionary<string, object> eventValues = new Dictionary<string, object>
                        {
                         {"source","save" },
                         {"island_number", popupData.areaIndex},
                         {"tournament_number", popupData.tourneyIndex+1},
                         {"matches_won", gs.areas[popupData.areaIndex].tournaments[popupData.tourneyIndex].currentOpponentIndex},
                         {"match_count", gs.areas[popupData.areaIndex].tournaments[popupData.tourneyIndex].opponents.Count},
                         {"coins_earned", string.Empty},
                         {"gems_earned", string.Empty},
                        };

                    // Analytics log
                    Analytics.Instance.VideoStart(eventValues);

                    Analytics.Instance.logRewardedVideoEvent("SaveTourney");

                    currencyToExpendString = "video";
                    costToExpend = 0;
                }
                else
                {
                    Singleton<DatabaseHandler>.Instance.SendRequestSaveTournament(popupData.areaIndex, popupData.tourneyIndex, freeButton);

                    if (type == Currency.coins)
                        currencyToExpendString = "coins";

                    else if (type == Currency.gems)
                        currencyToExpendString = "gems";

                }
            }
        }

        // empty string if didn't meet resource requeriments
        bool executeAnalytics = false;

        // Purchase analytics fire only if the player's balance covers the cost at this point; the
        // server request has already been sent either way, and an empty currency string logs
        // nothing.
        if (currencyToExpendString.Equals("coins"))
        {
            // coins log
            if (Singleton<GameSettings>.Instance.playerData.coins >= costToExpend)
            {
                Analytics.Instance.logPurchaseEvent("save progress", Currency.coins, costToExpend, "save");
                executeAnalytics = true;
            }

        }
        else if (currencyToExpendString.Equals("gems"))
        {
            // gems log
            if (Singleton<GameSettings>.Instance.playerData.gems >= costToExpend)
            {
                Analytics.Instance.logPurchaseEvent("save progress", Currency.gems, costToExpend, "save");
                executeAnalytics = true;
            }

        }
        else if (currencyToExpendString.Equals("video"))
        {
            // reward video was shown
            executeAnalytics = true;

        }

        // log Save overall
        if (executeAnalytics)
        {
            // saved_before is true when the tournament already had a save index above zero.
            Dictionary<string, object> eventValues = new Dictionary<string, object>
             {
                 {"cost_type", currencyToExpendString}, // "coins", "gems", "video"
                 {"cost_amount", costToExpend},
                 {"island_number", popupData.areaIndex},
                 {"tournament_number", popupData.tourneyIndex+1},
                 {"matches_won", gs.areas[popupData.areaIndex].tournaments[popupData.tourneyIndex].currentOpponentIndex},
                 {"match_count", gs.areas[popupData.areaIndex].tournaments[popupData.tourneyIndex].opponents.Count},
                 {"saved_before", gs.areas[popupData.areaIndex].tournaments[popupData.tourneyIndex].saveIndex > 0 ? true : false}
             };

            Analytics.Instance.Save(eventValues);
        }
    }

    /// <summary>
    /// Hands hide control back only if Show took it over, and restores the music if a win faded it.
    /// </summary>
    public void ExecuteClose()
    {
        if (wasDelayed)
            Singleton<PopupManager>.Instance.CanHide = true;

        if (fadedMusic)
        {
            Singleton<AudioManager>.Instance.FadeSource(AudioManager.SourceType.music, 1f, 0.5f);
            fadedMusic = false;
        }

        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
        Hide();
    }

    /// <summary>
    /// Starts the save tutorial. It blocks hiding and clears wasDelayed so ExecuteClose will not
    /// re-enable hiding. It also enables the save button, shows the free label instead of any price
    /// and locks the play button until HideSaveTutorial.
    /// </summary>
    public void ShowSaveTutorialText()
    {
        if (turnOffSave)
        {
            gs.saveData.saveTutorialShowed = true;
            return;
        }
            

        Singleton<PopupManager>.Instance.CanHide = false;
        wasDelayed = false;

        SetSavebuttonState(true);
        saveStep.SetActive(true);
        saveClickAnimation.Play();
        saveTutorial.SetActive(true);
        saveScale.PlayForward();
        free.gameObject.SetActive(true);
        coinsCostGO.SetActive(false);
        gemsCostGO.SetActive(false);
        videoCostGO.SetActive(false);

        playButton.interactable = false;
    }

    /// <summary>
    /// Undoes the tutorial display and gives back hide control and the play button;
    /// UpdateSaveStatus calls it while the free label is visible.
    /// </summary>
    public void HideSaveTutorial()
    {
        saveStep.SetActive(false);
        saveScale.PlayReverse();
        free.gameObject.SetActive(false);
        Singleton<PopupManager>.Instance.CanHide = true;
        playButton.interactable = true;
    }
}
