/*
 * Builds and runs the pre-match unit picker: a scrollable list of unit cards, filtered by one area
 * or, with area -1, by the units the player has. Show resets state and calls ShowForArea, which
 * stops any running rebuild, animates the area buttons and starts IE_ShowUnitsForArea. That
 * coroutine destroys the old cards, waits while IE_PopulateScrollRectForArea adds one card per
 * frame, then scrolls to a target card and places player markers. SelectUnit, GoToGame and
 * ExecuteBackButton write choices into GameSettings, and in local multiplayer they step through
 * player one's pick and then player two's, tracked by choosingFirstPlayer. The last unit chosen in
 * each area is kept in unitSelectionData and saved to PlayerPrefs as a serialized string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.UI.Extensions;

/// <summary>
/// One remembered choice, pairing an area with the unit last picked there; SetUnitSelectionData
/// keeps at most one entry per areaID.
/// </summary>
[Serializable]
public struct UnitSelectionData
{

    public int unitID;
    public int areaID;
}

public class UnitSelectionScreen : UIScreen
{
    #region INSPECTOR_VARIABLES
    [Header ("Prefabs")]
	public UnitMenuSettings cardPrefab;

	[Header ("Other")]
	public Transform scrollItemsParent;
	public GameObject loadingIcon;
	public GameObject player1GO;
	public GameObject player2GO;
	public GameObject playerChooseGO;
	public Text playerChoose;
	public UnityEngine.UI.Extensions.UI_TweenScale playerChooseScale;
	public UnityEngine.UI.ScrollRect scrollRect;
	/// <summary>
	/// Cards currently in the list; rebuilt on every area change, with the old entries destroyed
	/// and cleared in IE_ShowUnitsForArea before new ones are added.
	/// </summary>
	public List<UnitMenuSettings> instantiatedUnits = new List<UnitMenuSettings>();
    /// <summary>
    /// Set after each rebuild only while the upgrade tutorial has not been shown: the first card
    /// ready to level up whose next level's coin price the player can pay, otherwise null.
    /// </summary>
    public UnitMenuSettings upgradeableUnit;
    /// <summary>
    /// Zero-based index of the area button whose tween was last played forward; it can hold -2 or
    /// -1 for non-area views, and IsIndexValid guards every use.
    /// </summary>
    private int activeAreaButtonIndex;
    [Header("Area Button Tweens")]
    public GameObject areaSelectionGo;
    [SerializeField] private AreaButtonComponents[] areaButtons;
    #endregion

    #region PRIVATE_VARIABLES
    /// <summary>
    /// Marker instances parented to the cards chosen by player one and player two; they are
    /// destroyed before new ones are made so at most one of each exists.
    /// </summary>
    private GameObject p1, p2;
	/// <summary>
	/// Local multiplayer step: true while player one picks. GoToGame sets it false and
	/// ExecuteBackButton sets it back; Show does not reset it, so re-entering the screen resumes
	/// the same step.
	/// </summary>
	private bool choosingFirstPlayer = true;
    private bool shouldShowTryCharacters;
    private bool canUpdateCounter;
    private Coroutine showForAreaCoroutine;
    private Coroutine populateScrollRectCoroutine;
    public List<UnitSelectionData> unitSelectionData = new List<UnitSelectionData>();
    /// <summary>
    /// Area shown by the last finished rebuild; it starts at -2, which differs from every value
    /// passed in, so the first ShowAreaButtonClicked always rebuilds.
    /// </summary>
    public int lastArea = -2;
    #endregion

    /// <summary>
    /// Visual parts of one area button; array index i belongs to area i + 1.
    /// </summary>
    [Serializable]
    struct AreaButtonComponents
    {
        public Tween tween;
        public GameObject exclamationMark;
        public SmoothShake smoothShake;
        public ScalePulseUIObject scalePulse;
        public Text name;
    }

    public override void Show ()
	{
		base.Show ();

        // The try-character offer needs a single-player tournament with at least one opponent
        // after the current one and a rewarded ad ready; with 3 opponents, index 1 passes (1 < 2)
        // and index 2, the last, fails.
        shouldShowTryCharacters = false;
        if (!Singleton<GameSettings>.Instance.isLocalMultiplayerGame &&
            !Singleton<GameSettings>.Instance.isOnlineMultiplayerGame &&
            !Singleton<GameSettings>.Instance.isChallengeGame &&
            Singleton<GameSettings>.Instance.selectedTournament > -1)
        {
            var tournament = Singleton<GameSettings>.Instance.Tournament;
            if (tournament.currentOpponentIndex < tournament.opponents.Count - 1 &&
                Singleton<AdsController>.Instance.IsRewardedAdsReady())
            {
                shouldShowTryCharacters = true;
            }
        }


        // Each button is reset and titled by key "area" + (i+1) + "Title"; only the selected
        // area's button shows the exclamation mark, e.g. selectedArea 2 lights index 1.
        for (int i = 0; i < areaButtons.Length; i++)
        {
            var areaButton = areaButtons[i];
            areaButton.tween.ResetToStart();
            areaButton.exclamationMark.SetActive(i == Singleton<GameSettings>.Instance.selectedArea - 1);
            areaButton.name.text = ScriptLocalization.Get("area" +(i+1) + "Title");
        }

        // Looked up among the children, inactive ones included, and this replaces the inspector
        // value.
        scrollRect = GetComponentInChildren<UnityEngine.UI.ScrollRect> (true);
        scrollRect.enabled = true;
		player1GO.SetActive (false);
		player2GO.SetActive (false);

        // Old cards are hidden right away so they stay out of sight until the rebuild destroys
        // them.
        for (int i = 0; i < instantiatedUnits.Count; i++)
        {
            instantiatedUnits [i].gameObject.SetActive(false);
        }


        Singleton<CurrencyBar>.Instance.ClearBackButtonAction ();
		Singleton<CurrencyBar>.Instance.SetBackButtonAction (ExecuteBackButton);

        // Picks survive only when coming back from the controls-select or upgrade screens; from
        // anywhere else both are cleared to -1.
        if (!(Singleton<UIScreenController>.Instance.lastScreen is UIControlsSelect) &&
            !(Singleton<UIScreenController>.Instance.lastScreen is UpgradeScreen))
        {
            Singleton<GameSettings>.Instance.selectedUnitUniqueID = -1;
		    Singleton<GameSettings>.Instance.selectedUnit2UniqueID = -1;
        }

        if (PlayerPrefs.HasKey ("unitSelectionData")) {
			unitSelectionData = Serializer.DeserializeObject<List<UnitSelectionData>> (PlayerPrefs.GetString ("unitSelectionData"));
		}
			
		// The prompt is moved under the currency bar while this screen is up; Hide moves it back
		// under this screen.
		if (Singleton<GameSettings>.Instance.isLocalMultiplayerGame) {
			Singleton<GameSettings>.Instance.saveData.multiplayerTutorialShowed = true;
			playerChooseGO.transform.SetParent (Singleton<CurrencyBar>.Instance.transform);
			playerChooseGO.SetActive (true);

			if (choosingFirstPlayer) {
				playerChoose.text = string.Format (ScriptLocalization.Get ("playerChooseTitle"), "1");

				// In local-only games player one gets no back button; GoToGame sets it again for
				// player two.
				if (Singleton<GameSettings>.Instance.isLocalGameOnly) {
					Singleton<CurrencyBar>.Instance.ClearBackButtonAction ();
				}
			} else {
				playerChoose.text = string.Format (ScriptLocalization.Get ("playerChooseTitle"), "2");
				// Re-entering on player two's step discards player two's pick and marker.
				Singleton<GameSettings>.Instance.selectedUnit2UniqueID = -1;

				if (p2)
					Destroy (p2);
			}

			Singleton<CurrencyBar>.Instance.SetVisibility (false, true);
			playerChooseScale.ResetTween ();
            // Area -1 lists owned, unlocked and index-1 units instead of a single area.
            ShowForArea(-1);
        } else if (Singleton<GameSettings>.Instance.isOnlineMultiplayerGame) {
            ShowForArea(-1);
        } else
        {
            playerChooseGO.SetActive(false);

            // A positive last-shown area wins over the selected area, so returning keeps the
            // player's view.
            if (lastArea > 0)
                ShowForArea(lastArea);
            else
                ShowForArea(Singleton<GameSettings>.Instance.selectedArea);
        }
    }

    /// <summary>
    /// Both coroutines are stopped because the populate coroutine is started on its own and would
    /// keep adding cards after its caller is stopped; without this, quick clicks could mix two
    /// areas' cards in one list.
    /// </summary>
    public void ShowForArea(int area)
    {
        if (showForAreaCoroutine != null)
        {
            StopCoroutine(showForAreaCoroutine);
            showForAreaCoroutine = null;
        }

        if (populateScrollRectCoroutine != null)
        {
            StopCoroutine(populateScrollRectCoroutine);
            populateScrollRectCoroutine = null;
        }

        StartAreaButtonTween(area);
        SetAreaButtonShake(area);
        showForAreaCoroutine = StartCoroutine(IE_ShowUnitsForArea(area));
    }

    /// <summary>
    /// Clicks on the shown area are ignored; lastArea changes only when a rebuild ends, so clicking
    /// the area that is still loading restarts the load.
    /// </summary>
    public void ShowAreaButtonClicked(int area)
    {
        if (lastArea == area)
            return;
        ShowForArea(area);
    }

    /// <summary>
    /// Only the selected area's button is touched: its pulse and shake run unless that area is the
    /// one shown.
    /// </summary>
    void SetAreaButtonShake(int area)
    {
        for (int i = 0; i < areaButtons.Length; i++)
        {
            if (i == Singleton<GameSettings>.Instance.selectedArea - 1)
            {
                areaButtons[i].scalePulse.enabled = !(i == (area - 1));
                areaButtons[i].smoothShake.enabled = !(i == (area - 1));
            }
        }
    }

    /// <summary>
    /// The area strip is visible only for positive areas; the old active button tweens back and the
    /// new one forward, and area -1 (index -2) plays nothing forward.
    /// </summary>
    void StartAreaButtonTween(int area)
    {
        areaSelectionGo.SetActive(area > 0);

        if (areaButtons.IsIndexValid(activeAreaButtonIndex))
        {
            areaButtons[activeAreaButtonIndex].tween.PlayReverse(true);
        }

        if (areaButtons.IsIndexValid(area - 1))
        {
            areaButtons[area - 1].tween.PlayForward(true);
        }

        // Kept even when out of range; the next call's IsIndexValid check skips it.
        activeAreaButtonIndex = area - 1;
    }

    public override void Hide ()
	{
		base.Hide ();

		playerChooseGO.transform.SetParent (transform);
		playerChooseGO.SetActive (false);
	}

	IEnumerator IE_ShowUnitsForArea (int area) {

		// One frame passes before the old cards are destroyed.
		yield return null;
		
        if (instantiatedUnits != null) {
            // DestroyImmediate removes old cards before the new ones are parented to the same
            // scroll content.
            instantiatedUnits.ForEach(x => { if (x != null) { DestroyImmediate(x.gameObject); } });
            instantiatedUnits.Clear();
        }
	
        populateScrollRectCoroutine = StartCoroutine(IE_PopulateScrollRectForArea(area));
		
        // Resumes only after every card for the area has been created.
        yield return populateScrollRectCoroutine;

        ScrollToSelectedUnit();

        upgradeableUnit = null;

        if (!Singleton<GameSettings>.Instance.saveData.upgradeTutorialShowed)
        {
            for (int i = 0; i < instantiatedUnits.Count; i++)
            {
                if (instantiatedUnits[i].IsReadyToLevelUp())
                {
                    if(instantiatedUnits[i].unitData.GetNextLevelData().coinsPrice <= Singleton<GameSettings>.Instance.playerData.coins)
                    {
                        upgradeableUnit = instantiatedUnits[i];
                        break;
                    }
                }
            }
        }

        lastArea = area;

        // On player one's step only p1 is placed; on player two's step both are, and when both
        // chose the same unit p2 sits lower (y 64 instead of 140) so the markers do not overlap.
        if(Singleton<GameSettings>.Instance.isLocalMultiplayerGame)
        {
            playerChooseScale.Play();

            if (choosingFirstPlayer)
            {
                if (p1)
                    Destroy(p1);
                if (p2)
                    Destroy(p2);

                for (int i = 0; i < instantiatedUnits.Count; i++)
                {
                    if (instantiatedUnits[i].unitData.uniqueID == Singleton<GameSettings>.Instance.selectedUnitUniqueID)
                    {
                        p1 = Instantiate(player1GO, instantiatedUnits[i].transform);
                        p1.transform.localPosition = new Vector3(146, 140);
                        p1.SetActive(true);
                    }
                }
            }
            else
            {
                if (p1)
                    Destroy(p1);
                if (p2)
                    Destroy(p2);

                for (int i = 0; i < instantiatedUnits.Count; i++)
                {
                    if (instantiatedUnits[i].unitData.uniqueID == Singleton<GameSettings>.Instance.selectedUnitUniqueID)
                    {
                        p1 = Instantiate(player1GO, instantiatedUnits[i].transform);
                        p1.transform.localPosition = new Vector3(146, 140);
                        p1.SetActive(true);
                    }
                    if (instantiatedUnits[i].unitData.uniqueID == Singleton<GameSettings>.Instance.selectedUnit2UniqueID)
                    {
                        p2 = Instantiate(player2GO, instantiatedUnits[i].transform);
                        p2.transform.localPosition = new Vector3(146, (Singleton<GameSettings>.Instance.selectedUnit2UniqueID == Singleton<GameSettings>.Instance.selectedUnitUniqueID ? 64 : 140));
                        p2.SetActive(true);
                    }
                }
            }
        }
        showForAreaCoroutine = null;
    }

    /// <summary>
    /// The target is the unit remembered for the selected area (not the area shown), or the current
    /// player's pick in local multiplayer, or 0 when nothing is remembered. Every card is also made
    /// visible and refreshed here.
    /// </summary>
    void ScrollToSelectedUnit()
    {
        bool doesDataContain = Singleton<GameSettings>.Instance.isLocalMultiplayerGame? true: UnitSelectionDataContains(Singleton<GameSettings>.Instance.selectedArea);
        int unitID = doesDataContain ? GetUnitSelectionData(Singleton<GameSettings>.Instance.selectedArea).unitID : 0;

        if (Singleton<GameSettings>.Instance.isLocalMultiplayerGame)
        {
            unitID = choosingFirstPlayer ? Singleton<GameSettings>.Instance.selectedUnitUniqueID : Singleton<GameSettings>.Instance.selectedUnit2UniqueID;
        }

        // With no matching card the index stays 0, so the first card becomes the target.
        int index = 0;

        // The last card flagged to play an upgrade animation wins, and it takes priority over the
        // remembered unit.
        int upgradeIndex = -1;
        for (int i = 0; i < instantiatedUnits.Count; i++)
        {
            if (instantiatedUnits[i].unitData.uniqueID == unitID)
            {
                index = i;
            }
            if(instantiatedUnits[i].unitData.playUpgradeAnim)
            {
                upgradeIndex = i;
            }
            instantiatedUnits[i].gameObject.SetActive(true);
            instantiatedUnits[i].RefreshData();
        }


        if (doesDataContain && upgradeIndex == -1)
        {
            if (instantiatedUnits.IsIndexValid(index))
            {
                // The canvas layout is updated before ScrollTo so the card's rect reflects its
                // place in the freshly filled list.
                Canvas.ForceUpdateCanvases();
                Functions.ScrollTo(scrollRect, instantiatedUnits[index].GetComponent<RectTransform>());
            }
        }
        else
        if (upgradeIndex > -1)
        {
            if (instantiatedUnits.IsIndexValid(upgradeIndex))
            {
                Canvas.ForceUpdateCanvases();
                Functions.ScrollTo(scrollRect, instantiatedUnits[upgradeIndex].GetComponent<RectTransform>());
                // The upgrade card gets its level-up animation with a 0.5 value after scrolling.
                instantiatedUnits[upgradeIndex].PlayLevelUpAnimation(0.50f);
            }
        }
        else
        {
            // With no remembered unit and no upgrade card, the list is reset to the (0, 0)
            // normalized position.
            scrollRect.normalizedPosition = new Vector2(0f, 0f);
        }
    }

    /// <summary>
    /// Re-inits every card with fresh data from GameSettings: playable when it has cards or level
    /// above 1, with the try-character offer off.
    /// </summary>
    public void RefreshInstantiatedUnitsData()
    {
        for (int i = 0; i < instantiatedUnits.Count; i++)
        {
            UnitMenuSettings unit = instantiatedUnits[i];
            UnitData currentData = Singleton<GameSettings>.Instance.GetUnitData(unit.unitData.uniqueID);
            instantiatedUnits[i].Init(currentData, currentData.cards > 0 || currentData.Level > 1, false);
        }
    }

    IEnumerator IE_PopulateScrollRectForArea(int areaID) {

        yield return null;
		
		loadingIcon.SetActive (true);
	
        Debug.Log("AREA: " + areaID);

        UnitData[] unitsData = Singleton<GameSettings>.Instance.unitsData;
		SL_Unit[] savedData = Singleton<GameSettings>.Instance.saveData.units;

        bool wasFirstChecked = false;

        for (int i = 0; i < unitsData.Length; i++)
        {
            // A unit is listed when its area matches, or for area -1 when it has cards, its save
            // entry at the same index is unlocked, or it sits at index 1; savedData is read by
            // position in parallel with unitsData.
            if (unitsData[i].area == areaID || ((areaID == -1) && (unitsData[i].cards > 0 || (savedData.IsIndexValid(i) && savedData[i].unlocked) || i == 1)))
            {
				if (unitsData[i].uniqueID != 100)
                {
                    UnitMenuSettings ums = Instantiate(cardPrefab, Vector3.zero, Quaternion.identity);
                    ums.transform.SetParent(scrollItemsParent, false);
                    ums.selectionScreen = this;
                    bool isPlayable = (unitsData[i].cards > 0 || unitsData[i].Level > 1);

                    // In challenge games the first listed card is shown as playable even if not
                    // owned; wasFirstChecked turns true after the first card on either path.
                    if (!wasFirstChecked && !isPlayable && Singleton<GameSettings>.Instance.isChallengeGame)
                    {
                        ums.Init(unitsData[i], true, false);
                    }
                    else
                    {
                        // The try-character offer applies only to units of the selected area.
                        ums.Init(unitsData[i], isPlayable, Singleton<GameSettings>.Instance.selectedArea == unitsData[i].area ? shouldShowTryCharacters : false);
                    }

                    // Cards stay hidden until ScrollToSelectedUnit shows them all together.
                    ums.gameObject.SetActive(false);

                    instantiatedUnits.Add(ums);
                    wasFirstChecked = true;
                    // One card per frame spreads instantiation across frames while the loading
                    // icon is up.
                    yield return null;
                }
            }
        }

		loadingIcon.SetActive (false);
        populateScrollRectCoroutine = null;
	}

	/// <summary>
	/// Player one's pick replaces both markers; player two's pick replaces only p2. In single
	/// player the pick is stored and remembered per area, and all cards are hidden; TryVideoFailed
	/// shows them again.
	/// </summary>
	public void SelectUnit(int unitID) {
		if (Singleton<GameSettings>.Instance.isLocalMultiplayerGame) {
			if(choosingFirstPlayer) {
				Singleton<GameSettings>.Instance.selectedUnitUniqueID = unitID;
                Singleton<GameSettings>.Instance.activeUnitSelectionIndex = 0;

                if (p1)
					Destroy (p1);
				if (p2)
					Destroy (p2);

                for (int i = 0; i < instantiatedUnits.Count; i++)
                {
                    if (instantiatedUnits[i].unitData.uniqueID == unitID)
                    {
                        p1 = Instantiate(player1GO, instantiatedUnits[i].transform);
                        p1.transform.localPosition = new Vector3(146, 140);
                        p1.SetActive(true);
                    }
                }
            }
			else {
				Singleton<GameSettings>.Instance.selectedUnit2UniqueID = unitID;
                Singleton<GameSettings>.Instance.activeUnitSelectionIndex = 1;

                if (p2)
					Destroy (p2);

                for (int i = 0; i < instantiatedUnits.Count; i++)
                {
                    if (instantiatedUnits[i].unitData.uniqueID == unitID)
                    {
                        p2 = Instantiate(player2GO, instantiatedUnits[i].transform);
                        p2.transform.localPosition = new Vector3(146, (Singleton<GameSettings>.Instance.selectedUnit2UniqueID == Singleton<GameSettings>.Instance.selectedUnitUniqueID ? 64 : 140));
                        p2.SetActive(true);
                    }
                }
            }
		}
		else {
			Singleton<GameSettings>.Instance.selectedUnitUniqueID = unitID;
            Singleton<GameSettings>.Instance.activeUnitSelectionIndex = 0;
            SaveUnitSelectionData (unitID);

            //Hide all
            if (instantiatedUnits != null)
            {
                instantiatedUnits.ForEach(x => { if (x != null) { x.gameObject.SetActive(false); } });
            }
		}
	}

	/// <summary>
	/// Units with zero cards are not remembered. The key is the selected area, not the shown one,
	/// and the whole list is rewritten to PlayerPrefs on each save.
	/// </summary>
	void SaveUnitSelectionData(int unitID) {
		if (Singleton<GameSettings>.Instance.GetUnitData (unitID).cards == 0) {
			return;
		}

		int key = Singleton<GameSettings>.Instance.selectedArea;
		SetUnitSelectionData (key, unitID);


		PlayerPrefs.SetString ("unitSelectionData", Serializer.SerializeObject<List<UnitSelectionData>> (unitSelectionData));
	}

	public void ExecuteBackButton() {
		// On player two's step, back returns to player one's step and removes both markers instead
		// of leaving the screen.
		if (Singleton<GameSettings>.Instance.isLocalMultiplayerGame && !choosingFirstPlayer) {
			choosingFirstPlayer = true;
			playerChoose.text = string.Format (ScriptLocalization.Get ("playerChooseTitle"), "1");
			playerChooseScale.Play();

			if (p1)
				Destroy (p1);
			if (p2)
				Destroy (p2);
			
			if (Singleton<GameSettings>.Instance.isLocalGameOnly) {
				Singleton<CurrencyBar>.Instance.ClearBackButtonAction ();
			}
		} else {
			// Read before the flags are cleared below, so it still reflects the mode that was
			// active.
			bool isMultiplayerGameType = Singleton<GameSettings>.Instance.isLocalMultiplayerGame || Singleton<GameSettings>.Instance.isOnlineMultiplayerGame;

			if (Singleton<GameSettings>.Instance.isLocalMultiplayerGame || Singleton<GameSettings>.Instance.isOnlineMultiplayerGame) {
				Singleton<UIScreenController>.Instance.SwitchToScreen (UIScreenType.MultiplayerSelect);
			} else {
				Singleton<UIScreenController>.Instance.SwitchToScreen (UIScreenType.WorldMap);
			}

			// Leaving the screen always clears both picks to -1.
			Singleton<GameSettings>.Instance.selectedUnitUniqueID = -1;
			Singleton<GameSettings>.Instance.selectedUnit2UniqueID = -1;

			if (!isMultiplayerGameType) {
				// Single player returns to the world map and reopens the tournament list for the
				// selected area and tournament.
				if (Singleton<GameSettings>.Instance.selectedTournament > -1) {
					Singleton<PopupManager>.Instance.ShowTournamentListPopup (Singleton<GameSettings>.Instance.selectedArea, Singleton<GameSettings>.Instance.selectedTournament);
				}
			} else {
				// Multiplayer exits restore the currency bar and clear all three mode flags.
				Singleton<CurrencyBar>.Instance.SetVisibility (true, false);
				Singleton<GameSettings>.Instance.isLocalMultiplayerGame = false;
				Singleton<GameSettings>.Instance.isOnlineMultiplayerGame = false;
				Singleton<GameSettings>.Instance.isChallengeGame = false;
			}
		}
	}

    public void TryVideoFailed()
    {
        //Show all
        if (instantiatedUnits != null)
        {
            instantiatedUnits.ForEach(x => { if (x != null) { x.gameObject.SetActive(true); } });
        }
    }

    public void GoToGame () {
		
		if (Singleton<GameSettings>.Instance.isLocalMultiplayerGame) {
			if(choosingFirstPlayer) {
				choosingFirstPlayer = false;
				playerChoose.text = string.Format (ScriptLocalization.Get ("playerChooseTitle"), "2");
				playerChooseScale.Play();

				if (Singleton<GameSettings>.Instance.isLocalGameOnly) {
					Singleton<CurrencyBar>.Instance.SetBackButtonAction (ExecuteBackButton);
				}

				// Player two starts with player one's unit already picked.
				Singleton<GameSettings>.Instance.selectedUnit2UniqueID = Singleton<GameSettings>.Instance.selectedUnitUniqueID;
			} else {


				Singleton<UIScreenController>.Instance.SwitchToScreen (UIScreenType.ControlsSelect);

			}
		} else if (Singleton<GameSettings>.Instance.isOnlineMultiplayerGame) {


			Singleton<UIScreenController>.Instance.SwitchToScreen (UIScreenType.Lobby);
		} else {
			// With the debug levels option on, a level select screen comes before the level load.
			if (Singleton<GameSettings>.Instance.saveData.options.debugLevels) {
				Singleton<UIScreenController>.Instance.SwitchToScreen (UIScreenType.LevelSelect);
			} else {
				Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonPlay);
				Singleton<GameSettings>.Instance.LoadLevel (string.Empty);
			}
		}
	}
    
    public void ShowAdBeforeGame()
    {
        // The after-video action is registered first so it is in place before the ad is shown.
        Singleton<AdsController>.Instance.SetAfterVideoAction(GoToGame);
        Singleton<AdsController>.Instance.ShowRewardedAd(AdsController.VideoReward.tryCharacter);
    }

    public bool UnitSelectionDataContains(int areaID) {
        for(int i = 0; i < unitSelectionData.Count; i++) {
            if (unitSelectionData[i].areaID == areaID)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns a default entry (area 0, unit 0) when none matches, so callers check
    /// UnitSelectionDataContains first.
    /// </summary>
    public UnitSelectionData GetUnitSelectionData(int areaID) {
        for (int i = 0; i < unitSelectionData.Count; i++)
        {
            if (unitSelectionData[i].areaID == areaID)
            {
                return unitSelectionData[i];
            }
        }
        return new UnitSelectionData();
    }

    public void SetUnitSelectionData(int areaID, int unitID)
    {
        for (int i = 0; i < unitSelectionData.Count; i++)
        {
            if (unitSelectionData[i].areaID == areaID)
            {
                // The List indexer returns a copy of the struct, so the change is written back by
                // assigning the element.
                UnitSelectionData data = unitSelectionData[i];

                data.unitID = unitID;
                unitSelectionData[i] = data;
                return;
            }
        }
        
        UnitSelectionData newData = new UnitSelectionData();
        newData.areaID = areaID;
        newData.unitID = unitID;
        // An area with no entry yet is added at the end.
        unitSelectionData.Add(newData);
    }

    /// <summary>
    /// Returns the first card whose unit has this uniqueID, or null if no card matches.
    /// </summary>
    public UnitMenuSettings GetUnitMenuSettings(int charID)
    {
        UnitMenuSettings settings = null;

        for (int i = 0; i < instantiatedUnits.Count; i++)
        {
            if (instantiatedUnits[i].unitData.uniqueID == charID)
            {
                settings = instantiatedUnits[i];
                break;
            }
        }

        return settings;
    }
}
