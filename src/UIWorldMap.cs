/*
 * Runs the world map screen. Show refreshes the area widgets from GameSettings, opens at most one
 * popup chosen from flags left by the game that just ended, schedules boss-reward refreshes and
 * starts a repeating challenge refresh that Hide stops. The entries in `areas` are matched by
 * index to GameSettings.areas. OnBandClicked toggles an enlarged view of the band model with
 * tweens and locks horizontal map scrolling while it is enlarged.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using Facebook.Unity;
using MediationRewardedVideos;

public class UIWorldMap : UIScreen {

    public UIArea[] areas;
    public ScrollRect mapScroll;

    [Header("Band")]
    public TweenScale bandScale;
    public TweenTransform bandPosition;
    public TweenAlpha bandAlpha;
    public GameObject bandGO;
    public GameObject bandModel;
    public Animator bandAnimator;

    [Space]
    public FreeItemSpawner itemSpawner;

    /// <summary>
    /// Set only by OnBandClicked; its inverse is written to mapScroll.horizontal.
    /// </summary>
    private bool isBandScaled = false;

    public bool IsBandScaled { get { return isBandScaled; } }

    /// <summary>
    /// Kept so Hide can stop the refresh loop that Show started.
    /// </summary>
    private Coroutine challengesUpdate = null;

    //--------------------------------------------------------------------------

    #region Screen

    public override void Show() {
        base.Show();

        if (Singleton<GameSettings>.Instance.battleResults.Count > 0) {
            Singleton<PopupManager>.Instance.ShowBattleResultsPopup();
        }

        UpdateAreas();

        Singleton<GameSettings>.Instance.CheckDailyBonus();

        Singleton<DatabaseHandler>.Instance.SendAreasDataRequest();

        // Set true only in the challenge-game branch, so the main-challenge popup below is not
        // opened on top of that challenge popup.
        bool specificPopupShowed = false;

        // These flags are checked in priority order and only the first true one acts; each is
        // reset once used so it does not fire again on the next Show, except
        // waitingToUnlockNextArea, which WaitToUnlockArea polls until it clears.
        if (Singleton<GameSettings>.Instance.showLastBattleResults) {

            Singleton<GameSettings>.Instance.showLastBattleResults = false;
            Singleton<PopupManager>.Instance.ShowTournamentListPopup(Singleton<GameSettings>.Instance.selectedArea, Singleton<GameSettings>.Instance.selectedTournament);
            CenterOnArea(Singleton<GameSettings>.Instance.selectedArea);
        }
        else if (Singleton<DatabaseHandler>.Instance.waitingToUnlockNextArea) {
            StartCoroutine(WaitToUnlockArea());
        }
        else if (Singleton<GameSettings>.Instance.showBossLeaderboard) {
            Singleton<GameSettings>.Instance.showBossLeaderboard = false;

            bool playedBossFight = Singleton<GameSettings>.Instance.saveData.playedBossFight;
            bool alreadyRateUs = Singleton<GameSettings>.Instance.saveData.rateUsAfterBossShowed;

            // The rate-us popup after a boss fight is shown once; its flag is saved when the popup
            // opens.
            if (playedBossFight && !alreadyRateUs) {
                Singleton<GameSettings>.Instance.saveData.rateUsAfterBossShowed = true;
                Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
                Singleton<PopupManager>.Instance.ShowRateUsPopup();
                Singleton<GameSettings>.Instance.SaveAll();
            }

            Singleton<PopupManager>.Instance.ShowBossPopup(Singleton<GameSettings>.Instance.selectedArea);
        }
        else if (Singleton<GameSettings>.Instance.isChallengeGame) {
            specificPopupShowed = true;

            Singleton<GameSettings>.Instance.isChallengeGame = false;
            Singleton<PopupManager>.Instance.ShowChallengePopup(Singleton<GameSettings>.Instance.challengeGameData.challengeType);
        }
        else if (Singleton<GameSettings>.Instance.isOnlineMultiplayerGame) {
            // Returning here skips the boss timers, challenge refresh, offer checks, menu bar and
            // ad requests below; the coroutine clears the flag a frame later and opens
            // multiplayer.
            StartCoroutine(IE_GoToMultiplayer());
            return;
        }

        // Shown at most once after joining, and only while the main challenge is in progress and
        // the player can still play.
        if (!specificPopupShowed && !Singleton<GameSettings>.Instance.saveData.challengeShowedAfterJoin && Singleton<GameSettings>.Instance.ContainsChallenge(ChallengeType.Main)) {

            if (Singleton<GameSettings>.Instance.GetChallengeData(ChallengeType.Main).GetCurrentState() == ChallengeStateEnum.InProgress) {

                if (Singleton<GameSettings>.Instance.GetChallengeData(ChallengeType.Main).GetMyPlayerData().CanPlay()) {
                    Singleton<GameSettings>.Instance.saveData.challengeShowedAfterJoin = true;
                    Singleton<PopupManager>.Instance.ShowChallengePopup(ChallengeType.Main);
                }
            }
        }

        Singleton<GameSettings>.Instance.isLocalMultiplayerGame = false;

        // Clears any earlier boss event so calling Show again does not leave an old one behind.
        Singleton<TimeManager>.Instance.RemoveEvent(TimeManager.EventID.mapBoss);

        bool area4Won = false;
        AreaSettings[] areas = Singleton<GameSettings>.Instance.areas;
        // Starts at 1, so area 0 never gets a boss event.
        for (int a = 1; a < areas.Length; a++) {

            if (areas[a].bossUnlocked) {

                // Duration is in minutes: a start of 1000 with a duration of 5 gives 1300, and
                // 1304 after the margin.
                int bossEndTimestamp = areas[a].bossLastStart + areas[a].bossDuration * 60;
                int secondsRemaining = bossEndTimestamp + 4; // 4 seconds to ensure server updated
                // With the value itself as the upper bound, the clamp only raises negative results
                // to 0, and the check below then skips them.
                secondsRemaining = Mathf.Clamp(secondsRemaining, 0, secondsRemaining);

                if (secondsRemaining > 0) {

                    Singleton<TimeManager>.Instance.AddEvent(
                        secondsRemaining,
                        delegate () {
                            Singleton<DatabaseHandler>.Instance.RequestBossRewards();
                            Singleton<DatabaseHandler>.Instance.SendAreasDataRequest();                            
                        },
                        TimeManager.EventID.mapBoss
                    );
                }
            }

            // Index 3 is the fourth area, counting from zero.
            if (a == 3 && areas[a].won) {
                area4Won = true;
            }
        }

        // Skipped while another popup is open. The flag is not set then, so a later Show can still
        // show it.
        if (!Singleton<GameSettings>.Instance.saveData.rateUsArea4Showed && area4Won && !Singleton<PopupManager>.Instance.IsShowingPopUp) {
            Singleton<GameSettings>.Instance.saveData.rateUsArea4Showed = true;
            Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
            Singleton<GameSettings>.Instance.SaveAll();
            Singleton<PopupManager>.Instance.ShowRateUsPopup();
        }
       
        itemSpawner.StartFreeCoroutine();

        challengesUpdate = StartCoroutine(IE_ChallengesRefresh());

        Singleton<GameSettings>.Instance.CheckStarterPackOffer();
        Singleton<GameSettings>.Instance.CheckOneTimeOffer();
        Singleton<GameSettings>.Instance.CheckSkinOffer();

        Singleton<UIMenuBar>.Instance.Show();

        Singleton<AdsController>.Instance.RequestVideo();
        Singleton<AdsController>.Instance.RequestSkippableVideo();
    }
    IEnumerator IE_GoToMultiplayer() {
        yield return new WaitForEndOfFrame();

        Singleton<GameSettings>.Instance.isOnlineMultiplayerGame = false;
        Singleton<UIMenuBar>.Instance.OnMultiplayerClicked();
    }
    IEnumerator WaitToUnlockArea() {

        // Disabling the raycaster blocks map input until the unlock data arrives.
        raycaster.enabled = false;

        while (Singleton<DatabaseHandler>.Instance.waitingToUnlockNextArea) {
            yield return null;
        }

        AreaSettings[] areas = Singleton<GameSettings>.Instance.areas;
        for (int a = 0; a < areas.Length; a++) {
            // Only widgets that are still locked, while the settings already mark their area
            // unlocked, play Unlock. The bounds check covers a widget array shorter than the
            // settings array.
            if (a < this.areas.Length && areas[a].state == AreaState.unlocked && this.areas[a].state == AreaState.locked) {
                this.areas[a].Unlock();
            }
        }

        raycaster.enabled = true;
    }

    public void CenterOnArea(int area, bool force = false) {

        // Areas 0 and 1 leave the scroll unchanged unless force is set.
        if (area > 1 || force) {

            var areaRt = areas[area].GetComponent<RectTransform>();

            // Brings the rect sizes and positions up to date before they are read.
            Canvas.ForceUpdateCanvases();

            // Holds half the viewport size.
            var viewportSize = mapScroll.viewport.rect.size * 0.5f;
            var contentSize = mapScroll.content.rect.size;

            // The area's position in content space, moved by a quarter of the area's size.
            var viewportPoint = mapScroll.content.InverseTransformPoint(areaRt.position);
            viewportPoint += new Vector3(areaRt.rect.size.x, areaRt.rect.size.y, 0f) * 0.25f;

            // Divides by the content size minus half the viewport. For content width 2000 and
            // viewport width 800, an area at x 800 gives 800/1600 = 0.5. Content y is negative
            // downward, so y is divided by the negated range and then inverted.
            var normalizedPosition = new Vector2(
                Mathf.Clamp01(viewportPoint.x / (contentSize.x - viewportSize.x)),
                1f - Mathf.Clamp01(viewportPoint.y / -(contentSize.y - viewportSize.y))
                );

            var normalizedScrollView = new Vector2(
                viewportSize.x / contentSize.x,
                viewportSize.y / contentSize.y
            );

            // x moves left by (1 - x) times the visible fraction: 0.5 - 0.5 * 0.2 = 0.4 when the
            // half viewport is 400 of 2000. y grows in proportion to itself. Both are then kept
            // within 0 to 1.
            normalizedPosition.x -= (1f - normalizedPosition.x) * normalizedScrollView.x;
            normalizedPosition.y += normalizedPosition.y * normalizedScrollView.y;
            normalizedPosition.x = Mathf.Clamp01(normalizedPosition.x);
            normalizedPosition.y = Mathf.Clamp01(normalizedPosition.y);

            mapScroll.normalizedPosition = normalizedPosition;
        }
    }

    /// <summary>
    /// Unlike UpdateAreas, there is no bounds or null check, so id must be valid in both arrays.
    /// </summary>
    public void UpdateArea(int id) {

        AreaSettings[] areas = Singleton<GameSettings>.Instance.areas;
        this.areas[id].Init(areas[id]);
    }

    public void UpdateAreas() {

        AreaSettings[] areas = Singleton<GameSettings>.Instance.areas;

        for (int a = 0; a < areas.Length; a++) {
            // Skips indexes with no widget and settings beyond the widget array.
            if (a < this.areas.Length && this.areas[a] != null) {
                this.areas[a].Init(areas[a]);
            }
        }
    }

    public void PlayTourneysShakeEffect(int areaID, List<int> tourneys) {
        areas[areaID].PlayTourneysShakeEffect(tourneys);
    }

    public void OnChestButtonTest(int index) {
        // The index is cast directly to ChestRarity; the other arguments are fixed.
        Singleton<PopupManager>.Instance.ShowChestUnlockPopup(1, ChestType.shop, (ChestRarity)index, 0, 0);
    }

    public void OnHelpAreaClicked() {
        Singleton<PopupManager>.Instance.ShowHelpPopup(PopupType.HelpArea);
    }

    public void OnBandClicked() {

        // Clicks are ignored until the tutorial has reached BandScaled.
        if(Singleton<GameSettings>.Instance.saveData.tutorialState < TutorialState.BandScaled) {
            return;
        }

        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonPlay);

        if (!isBandScaled) { // Scale

            isBandScaled = true;

            Singleton<CurrencyBar>.Instance.SetVisibility(false);

            if (Singleton<UIScreenController>.Instance != null)
                Singleton<UIScreenController>.Instance.SetBlur(true);

            bandPosition.PlayForward(true);

            // Fades in faster (0.075 s) than it fades out (0.3 s).
            bandAlpha.duration = 0.075f;
            bandAlpha.PlayForward(true);

            // The model goes to layer 24 while enlarged and back to layer 5, Unity's built-in UI
            // layer, on restore.
            Functions.SetLayerRecursive(bandModel, 24);
        }
        else { // Resize

            isBandScaled = false;

            Singleton<CurrencyBar>.Instance.SetVisibility(true);

            if (Singleton<UIScreenController>.Instance != null)
                Singleton<UIScreenController>.Instance.SetBlur(false);

            bandPosition.PlayReverse(true);

            bandAlpha.duration = 0.3f;
            bandAlpha.PlayReverse(true);

            Functions.SetLayerRecursive(bandModel, 5);
        }

        mapScroll.horizontal = !isBandScaled;
    }

    public override void Hide() {
        base.Hide();

        // Null when Show has not run since the screen was created.
        if (challengesUpdate != null) {
            StopCoroutine(challengesUpdate);
        }
    }

    IEnumerator IE_ChallengesRefresh() {
        // The popup check comes before each 10-second wait. The first time a popup is open at that
        // check, the loop ends for good until the next Show starts it again.
        while (true) {
            if (!Singleton<PopupManager>.Instance.IsShowingPopUp) {
                yield return new WaitForSeconds(10, true);
                yield return StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestChallengesData());

                Singleton<UIMenuBar>.Instance.CheckChallengeStatus();
            }
            else {
                break;
            }
        }
    }

    public void OnLockedAreaClicked() {
        // The hint text is looked up through I2 localization by key.
        Singleton<TextMessage>.Instance.ShowMessage(ScriptLocalization.Get("hintLockedArea"));
    }

    #endregion
}
