/*
 * Holds the game's data tables (units, bosses, areas, ranks, challenges, skins) along with the
 * current selection state and the persistent SaveData, and answers lookups on them by uniqueID,
 * area or experience. Most lookups fall back to a fixed prefab path or to the first array entry
 * when nothing matches, so callers rarely see a miss. Awake loads the save before anything else
 * reads saveData. SaveAll copies area and unit state into saveData by index, serializes it and
 * stores it in PlayerPrefs with both key and value passed through AESKrypto, and LoadAll reverses
 * this. OnApplicationPause saves and schedules local notifications on leaving, and on return it
 * resumes, rechecks connectivity or reloads. LoadLevel chooses a scene and starts IE_LoadGame,
 * which sends match analytics, then loads the level and an additive GameGUI scene.
 */
#pragma warning disable 0660, 0661
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameSettings : Singleton<GameSettings>
{
    public const int gameVersion = 18;
    private static GameSettings previousInstance;

    /// <summary>
    /// Buy spends its coins, SaveAll and LoadAll copy fbID to and from saveData, LoadAll zeroes
    /// usdSpent on first start, and boughtInapp turns off ShouldShowCommercialBreak.
    /// </summary>
    public PlayerData playerData;
    public List<ChestData> chestData = new List<ChestData>();
    public List<ChallengeData> challengesData = new List<ChallengeData>();
    /// <summary>
    /// The rank lookups scan this list in order and stop at the first entry whose reqXP is above
    /// the given experience, so entries must be sorted by ascending reqXP. PopulateRanksData
    /// replaces the whole list.
    /// </summary>
    public List<RankData> ranksData = new List<RankData>();
    public List<NewsData> newsData = new List<NewsData>();
    public List<LeaderboardRecord> leaderboardScoreData = new List<LeaderboardRecord>();
    public List<LeaderboardRecord> leaderboardChallengeData = new List<LeaderboardRecord>();
    public List<LeaderboardRecord> leaderboardChallengeResultsData = new List<LeaderboardRecord>();
    public List<CharacterSkin> characterSkins = new List<CharacterSkin>();

    public int freeKeyAds;

    [Header("Debug References")]
    public string debugDefaultPrefab = "Medium/Thor";

    /// <summary>
    /// Awake copies this into Debug.unityLogger.logEnabled before LoadAll runs, so when it is false
    /// every Debug.Log in this class, including the load and save messages, is silenced.
    /// </summary>
    public bool DEBUG_LOGS;
    public StackTraceLogType stackLogType = StackTraceLogType.ScriptOnly;

    /// <summary>
    /// Indexed by selectedArea through Area and Tournament. Index 0 is skipped by the achievement
    /// and double-claim loops, and its shieldTime drives the free-chest notification. SaveAll
    /// copies boss fields and claimState from here into saveData.areas at the same index.
    /// </summary>
    public AreaSettings[] areas;

    /// <summary>
    /// Looked up by uniqueID, with unitsData[0] as the fallback, so it must not be empty. SaveAll
    /// writes saveData.units[i] from unitsData[i], and SetUnitData depends on that index alignment
    /// when it restores combos.
    /// </summary>
    public UnitData[] unitsData;
    public BossData[] bossesData;
    public ConsumableData[] consumablesData;
    public ConsumableData[] challengeConsumablesData;
    public AreaSavesData[] areaSavesData;
    public BotSettingsData[] botSettingsData;

    /// <summary>
    /// Created or deserialized in LoadAll from Awake. Update and most methods dereference it
    /// without a null check, so they rely on Awake having run first.
    /// </summary>
    public SaveData saveData;
    public ChallengeLeaderboardSettings challengeLeaderboardSettings;

    public int selectedArea;
    /// <summary>
    /// A negative value marks a non-tournament game. GetStars returns 1 for it, IE_LoadGame treats
    /// it as a boss fight unless isChallengeGame is set, and Tournament cannot be read while it
    /// holds.
    /// </summary>
    public int selectedTournament;
	/// <summary>
	/// Starts at -1, which matches no unit, so until a unit is chosen the selected-unit getters
	/// fall back to unitsData[0] or return -1. Getters called with index 0 use this field, and any
	/// other index uses selectedUnit2UniqueID.
	/// </summary>
	public int selectedUnitUniqueID = -1;
    /// <summary>
    /// Overwritten by GetOpponent, GetOpponentSelectedUnitData and GetOpponentSelectedUnitLevelData
    /// whenever the current tournament has an opponent at currentOpponentIndex. Otherwise it keeps
    /// whatever SelectOpponent last stored.
    /// </summary>
    public int selectedOpponentUniqueID;
    public int selectedUnit2UniqueID = -1;

    public int activeUnitSelectionIndex = 0;

    /// <summary>
    /// Must equal the number of cases in GetRandomLevel: Random.Range(0, 11) yields 0 to 10, one
    /// value per named scene.
    /// </summary>
    public const int numOfLevels = 11;

    public ControllerType multiplayerControls;

    /// <summary>
    /// When set, GetStars returns multiplayerRounds and GetOpponentSelectedUnitData skips the
    /// tournament skin override.
    /// </summary>
    public bool isLocalMultiplayerGame = false;
    public bool isOnlineMultiplayerGame = false;
    public int challengeAvgTime = 200;

	public int multiplayerRounds = 2;
    /// <summary>
    /// GetBattleResultsAreas reduces this list to its distinct areaIDs.
    /// </summary>
    public List<AttackResult> battleResults = new List<AttackResult>();
    public BattleResults lastBattleResults;
    public bool showLastBattleResults;
    public bool showBossLeaderboard = false;

    public ChallengeGameData challengeGameData = new ChallengeGameData();

    public GlobalSettings globals;

    /// <summary>
    /// These three flags are static, so their values belong to the class and not to any one
    /// GameSettings object. LoadAll sets showGuide from the saved aimingLine option.
    /// </summary>
    public static bool obstacles = true;
    public static bool showGuide = true;
    public static bool debugAlone = false;

    /// <summary>
    /// AddCoin, AddDiamond and AddExp increment its counters one at a time, and ResetDropData
    /// replaces it with a fresh object.
    /// </summary>
    public GameDropCollectedData dropCollectedData = new GameDropCollectedData();

    public GameAnalyticsData gameAnalyticsData = new GameAnalyticsData();

    /// <summary>
    /// Reads and writes the private iOSHomeAction field declared further down, which starts as an
    /// empty string.
    /// </summary>
    public string IOSHomeAction
    {
        get { return iOSHomeAction; }
        set { iOSHomeAction = value; }
    }

    public AreaSettings Area
    {
        // Indexes areas directly, so selectedArea must be a valid index before this is read.
        get { return areas[selectedArea]; }
    }

    public TournamentSettings Tournament
    {
        // Both indices must be valid. The boss-fight path in IE_LoadGame, where selectedTournament
        // is negative, skips the analytics block that reads this property.
        get { return areas[selectedArea].tournaments[selectedTournament]; }
    }

    public int GetExpFromRank(int rank)
    {
        // A rank that passes Functions.IsIndexValid for ranksData returns that rank's reqXP. Any
        // other rank returns the fixed 6.
        if (Functions.IsIndexValid<RankData>(ranksData, rank))
        {
            return ranksData[rank].reqXP;
        }
        else
        {
            return 6;
        }
    }

    public RankData GetRankDataFromExp(float exp)
    {
        // Negative experience is treated as zero before the scan.
        if (exp < 0f)
        {
            exp = 0f;
        }

        // Returns the entry just before the first threshold above exp. With reqXP values 0, 100
        // and 250: exp 150 first fails at i = 2 (150 < 250) and returns ranksData[1], and exp 0
        // skips i = 0 (0 < 0 is false) and returns ranksData[0] at i = 1.
        for (int i = 0; i < ranksData.Count; i++)
        {
            if (exp < ranksData[i].reqXP)
            {
                return ranksData[i - 1];
            }
        }

        // At or above the highest threshold the player holds the top rank.
        if (ranksData.Count > 0)
        {
            return ranksData[ranksData.Count - 1];
        }

        // Reached only when ranksData is empty. A new default RankData is returned, not null.
        Debug.Log("<color=red>not found, returning null rankData!!!</color>");
        return new RankData();
    }

    /// <summary>
    /// Runs the same scan as GetRankDataFromExp but checks i - 1. With reqXP 0, 100 and 250, exp
    /// 150 returns ranksData[1], the same entry the current-rank lookup gives. Experience below the
    /// first threshold, or at or above the last one (exp 300), returns a new default RankData.
    /// </summary>
    public RankData GetPrevRankDataFromExp(float exp)
    {
        if (exp < 0f)
        {
            exp = 0f;
        }

        for (int i = 0; i < ranksData.Count; i++)
        {
            if (exp < ranksData[i].reqXP)
            {
                return i - 1 >= 0 ? ranksData[i - 1] : new RankData();
            }
        }

        return new RankData();
    }

    /// <summary>
    /// Returns the first rank whose reqXP is strictly above exp. With reqXP 0, 100 and 250, exp 150
    /// gives the 250 entry and exp 100 gives it too. At or beyond the top threshold there is no
    /// next rank, so a default RankData comes back.
    /// </summary>
    public RankData GetNextRankDataFromExp(float exp)
    {
        if (exp < 0f)
        {
            exp = 0f;
        }
        for (int i = 0; i < ranksData.Count; i++)
        {
            if (ranksData[i].reqXP > exp)
            {
                return ranksData[i];
            }
        }

        return new RankData();
    }

    public string GetOpponent()
    {
        // Changes shared state as a side effect: while the tournament still has an opponent at
        // currentOpponentIndex, that opponent's charID becomes the selected opponent for every
        // later opponent lookup.
        if (Tournament.currentOpponentIndex < Tournament.opponents.Count)
        {
            selectedOpponentUniqueID = Tournament.opponents[Tournament.currentOpponentIndex].charID;
        }

        for (int i = 0; i < unitsData.Length; i++)
        {
            if (unitsData[i].uniqueID == selectedOpponentUniqueID)
            {

                return unitsData[i].prefab;
            }
        }

        // The fallback path when no unit carries the selected opponent's uniqueID. GetBoss,
        // GetSelectedUnit and GetUnitPrefab use the same string.
        return "Medium/Thor";
    }

    /// <summary>
    /// Returns the prefab of the first boss whose area field equals the argument. The argument is
    /// compared with a boss field and is not used as an array index.
    /// </summary>
    public string GetBoss(int area)
    {
        for (int i = 0; i < bossesData.Length; i++)
        {
            if (bossesData[i].area == area)
            {
                return bossesData[i].prefab;
            }
        }

        return "Medium/Thor";
    }

    /// <summary>
    /// Index 0 resolves selectedUnitUniqueID and any other value resolves selectedUnit2UniqueID.
    /// The first unit with that uniqueID supplies the prefab path.
    /// </summary>
    public string GetSelectedUnit(int index = 0)
    {
        for (int i = 0; i < unitsData.Length; i++)
        {
            if (unitsData[i].uniqueID == (index == 0 ? selectedUnitUniqueID : selectedUnit2UniqueID))
            {
                return unitsData[i].prefab;
            }
        }
        return "Medium/Thor";
    }

    /// <summary>
    /// Falls back to bossesData[0] when no boss belongs to the area, so the array must not be
    /// empty.
    /// </summary>
    public BossData GetBossData(int area)
    {
        for (int i = 0; i < bossesData.Length; i++)
        {
            if (bossesData[i].area == area)
            {
                return bossesData[i];
            }
        }

        return bossesData[0];
    }

    public BossLevelData GetBossLevelData(int area, int level)
    {
        for (int i = 0; i < bossesData.Length; i++)
        {
            if (bossesData[i].area == area)
            {
                // Only the upper end is clamped: with 5 level entries, level 7 reads index 4.
                // Level must not be negative.
                return bossesData[i].levelData[level >= bossesData[i].levelData.Count ? bossesData[i].levelData.Count - 1 : level];
            }
        }

        // With no boss for the area, the requested level is ignored and the first boss's current
        // level data is returned.
        return bossesData[0].GetCurrentLevelData();
    }

    /// <summary>
    /// Returns the first unit with the given uniqueID. On a miss it returns unitsData[0], so
    /// callers such as GetStars and CheckSkinOffer cannot tell a miss from a match.
    /// </summary>
    public UnitData GetUnitData(int uniqueID)
    {
        for (int i = 0; i < unitsData.Length; i++)
        {
            if (unitsData[i].uniqueID == uniqueID)
            {
                return unitsData[i];
            }
        }

        return unitsData[0];
    }

    /// <summary>
    /// Replaces the first unit whose uniqueID matches newData. When nothing matches, nothing
    /// changes.
    /// </summary>
    public void SetUnitData(UnitData newData)
    {
        for (int i = 0; i < unitsData.Length; i++)
        {
            if (unitsData[i].uniqueID == newData.uniqueID)
            {
                unitsData[i] = newData;
                // Runs after the assignment, so the combo kept in saveData.units at the same
                // position wins over the one in newData. This depends on SaveAll having written
                // saveData.units in unitsData order.
                if (saveData != null && saveData.units != null && i < saveData.units.Length)
                {
                    unitsData[i].SelectedCombo = saveData.units[i].selectedCombo;
                }
                break;
            }
        }
    }

    /// <summary>
    /// Reads the first matching entry, sets its skinIndex and stores it back at the same index. An
    /// unknown uniqueID leaves the array untouched.
    /// </summary>
    public void SetUnitSkin(int uniqueID, int skinIndex)
    {
        for (int i = 0; i < unitsData.Length; i++)
        {
            if (unitsData[i].uniqueID == uniqueID)
            {
                var unit = unitsData[i];
                unit.skinIndex = skinIndex;
                unitsData[i] = unit;
                break;
            }
        }
    }

    /// <summary>
    /// Falls back to unitsData[0] when no unit matches, for example while selectedUnitUniqueID is
    /// still -1.
    /// </summary>
    public UnitData GetPlayerSelectedUnitData(int index = 0)
    {
        for (int i = 0; i < unitsData.Length; i++)
        {
            if (unitsData[i].uniqueID == (index == 0 ? selectedUnitUniqueID : selectedUnit2UniqueID))
            {

                return unitsData[i];
            }
        }

        return unitsData[0];
    }

    /// <summary>
    /// Unlike the data getter, reports a miss by returning -1 instead of a fallback entry.
    /// </summary>
    public int GetPlayerSelectedUnitIndex(int index = 0)
    {
        for (int i = 0; i < unitsData.Length; i++)
        {
            if (unitsData[i].uniqueID == (index == 0 ? selectedUnitUniqueID : selectedUnit2UniqueID))
            {

                return i;
            }
        }
        return -1;
    }

    public UnitLevelData GetPlayerSelectedUnitLevelData(int index = 0, int level = -1)
    {
        for (int i = 0; i < unitsData.Length; i++)
        {
            if (unitsData[i].uniqueID == (index == 0 ? selectedUnitUniqueID : selectedUnit2UniqueID))
            {

                // An explicit level is clamped into the unit's levelData range: with 10 entries,
                // level 12 reads index 9 and level 0 reads index 0. The default -1 uses
                // GetCurrentLevelData.
                return level > -1 ? unitsData[i].levelData[Mathf.Clamp(level, 0, unitsData[i].levelData.Count - 1)] : unitsData[i].GetCurrentLevelData();
            }
        }

        return unitsData[0].GetCurrentLevelData();
    }

    /// <summary>
    /// Syncs the opponent id from the tournament the same way GetOpponent does. When no unit
    /// matches, unitsData[0] comes back with its own skin.
    /// </summary>
    public UnitData GetOpponentSelectedUnitData()
    {
        if (Tournament.currentOpponentIndex < Tournament.opponents.Count)
        {
            selectedOpponentUniqueID = Tournament.opponents[Tournament.currentOpponentIndex].charID;
        }

        for (int i = 0; i < unitsData.Length; i++)
        {
            if (unitsData[i].uniqueID == selectedOpponentUniqueID)
            {
                var opponentUnit = unitsData[i];
                if (!isLocalMultiplayerGame && Tournament.currentOpponentIndex < Tournament.opponents.Count)
                {
                    // Works on a copy and sets the tournament's skin on it, so the stored unit
                    // keeps its own skin. In a local multiplayer game, or past the tournament's
                    // last opponent, the copy keeps the stored skin.
                    opponentUnit.skinIndex = Tournament.opponents[Tournament.currentOpponentIndex].skin;
                }
                return opponentUnit;
            }
        }

        return unitsData[0];
    }

    public UnitLevelData GetOpponentSelectedUnitLevelData()
    {
        // charLvl counts from 1, so charLvl 3 becomes levelData[2]. When the tournament has no
        // opponent at the current index, the level stays 0, which is the first entry. No clamp is
        // applied, so charLvl must lie between 1 and the unit's levelData.Count.
        int charLevel = 0;
        if (Tournament.currentOpponentIndex < Tournament.opponents.Count)
        {
            selectedOpponentUniqueID = Tournament.opponents[Tournament.currentOpponentIndex].charID;
            charLevel = Tournament.opponents[Tournament.currentOpponentIndex].charLvl - 1;
        }

        for (int i = 0; i < unitsData.Length; i++)
        {
            if (unitsData[i].uniqueID == selectedOpponentUniqueID)
            {

                return unitsData[i].levelData[charLevel];
            }
        }

        return unitsData[0].GetCurrentLevelData();
    }

    /// <summary>
    /// Neither loop breaks, so the last match wins, and a boss whose uniqueID equals a unit's
    /// overrides that unit's prefab.
    /// </summary>
    public string GetUnitPrefab(int unitID)
    {
        string prefabPath = "Medium/Thor";
        for (int i = 0; i < unitsData.Length; i++)
        {
            if (unitsData[i].uniqueID == unitID)
            {
                prefabPath = unitsData[i].prefab;
            }
        }

        for (int i = 0; i < bossesData.Length; i++)
        {
            if (bossesData[i].uniqueID == unitID)
            {
                prefabPath = bossesData[i].prefab;
            }
        }

        return prefabPath;
    }

    public int GetBotLevel()
    {
        // Converts the 1-based botLvl to a 0-based level. currentOpponentIndex is used without a
        // range check, so a current opponent must exist.
        return Tournament.opponents[Tournament.currentOpponentIndex].botLvl - 1;
    }

    /// <summary>
    /// Checks run in order: a local multiplayer game returns multiplayerRounds; otherwise
    /// tutorialState Off returns 1; otherwise a negative selectedTournament returns 1; otherwise
    /// the result is the selected opponent's numOfRounds.
    /// </summary>
    public int GetStars()
    {
        if (isLocalMultiplayerGame)
        {
            return multiplayerRounds;
        }

        if (Singleton<GameSettings>.Instance.saveData.tutorialState == TutorialState.Off)
        {
            return 1;
        }

        if (selectedTournament < 0)
        {
            return 1;
        }
        else
        {
            // Uses selectedOpponentUniqueID as it currently stands, without syncing it from the
            // tournament first. An id that matches no unit reads numOfRounds from unitsData[0].
            return GetUnitData(selectedOpponentUniqueID).numOfRounds;
        }
    }

    /// <summary>
    /// Collects distinct areaIDs in first-seen order, growing the array by one for each new id.
    /// Areas 2, 1, 2, 3 give [2, 1, 3], and an empty battleResults gives an empty array.
    /// </summary>
    public int[] GetBattleResultsAreas()
    {
        int[] areaIDs = new int[0];
        for (int i = 0; i < battleResults.Count; i++)
        {
            bool containsArea = false;
            for (int j = 0; j < areaIDs.Length; j++)
            {
                if (battleResults[i].areaID == areaIDs[j])
                {
                    containsArea = true;
                    break;
                }
            }

            if (!containsArea)
            {
                Array.Resize(ref areaIDs, areaIDs.Length + 1);
                areaIDs[areaIDs.Length - 1] = battleResults[i].areaID;
            }
        }

        return areaIDs;
    }

    public int GetUnlockedAreasCount()
    {
        int count = 0;
        for (int i = 0; i < areas.Length; i++)
        {
            // Counts every area whose state is above zero, including index 0, which the
            // achievement loops skip.
            if (areas[i].state > 0)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Returns the index of the first challenge of the given type, or -1. ContainsChallenge and
    /// GetChallengeData both build on this.
    /// </summary>
    public int GetChallengeDataIndex(ChallengeType type)
    {
        int i = -1;
        for (int j = 0; j < challengesData.Count; j++)
        {
            if (challengesData[j].type == type)
            {
                i = j;
                break;
            }
        }
        return i;
    }

    public bool ContainsChallenge(ChallengeType type)
    {
        return (GetChallengeDataIndex(type) != -1);
    }

    public ChallengeData GetChallengeData(ChallengeType type)
    {
        int challengeIndex = GetChallengeDataIndex(type);
        if (challengeIndex != -1)
        {
            return challengesData[challengeIndex];
        }
        else
        {
            // A missing challenge type yields a new default ChallengeData, not null.
            return new ChallengeData();
        }
    }

    /// <summary>
    /// Both the skin id and the owning charID must match, because skin ids are only unique within
    /// one character. A miss returns a new default CharacterSkin.
    /// </summary>
    public CharacterSkin GetCharacterSkinInfo(int id, int charID)
    {
        for (int i = 0; i < characterSkins.Count; i++)
        {
            if (characterSkins[i].charID == charID && characterSkins[i].id == id)
            {
                return characterSkins[i];
            }
        }
        return new CharacterSkin();
    }

    void Awake()
    {
        // Set before LoadAll so the load messages follow the logging flag.
        Debug.unityLogger.logEnabled = DEBUG_LOGS;
        // Must come before anything that reads saveData, including Update and SetBatterySaver in
        // Start.
        LoadAll();

        Notifications.ClearLocalNotifications();

        // Both deal records are cleared at every launch.
        starterPackSaleData = default(DealSaleData);
        oneTimeOfferData = default(DealSaleData);

        Singleton<Analytics>.Instance.logStartEvent();
    }

    void Start()
    {
        // SetBatterySaver, called below, may lower this to 30 when the saved battery-saver option
        // is on.
        Application.targetFrameRate = 60;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // The integer Random.Range excludes its upper bound, so the first free diamond becomes due
        // 180 to 899 seconds after Start and the multi version 320 to 1799 seconds after Start.
        freeDiamondWaitTime = Time.time + UnityEngine.Random.Range(180, 900);
        freeDiamondMultiWaitTime = Time.time + UnityEngine.Random.Range(320, 1800);
        SetBatterySaver();
    }

    string iOSHomeAction = string.Empty;

    /// <summary>
    /// Leaving the app schedules notifications, saves and records when the player left. Returning
    /// chooses between showing the pause menu, reloading purchases, checking the connection or
    /// reloading the whole game.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            // Clears earlier local notifications before the upgrade and free-chest ones are
            // scheduled again from current state, so each pause builds the set afresh.
            Notifications.ClearLocalNotifications();
            SetNotificationUpgradeTime();
            SetNotificationFreeChest();
            // Saves while leaving, because the process may be stopped in the background.
            SaveAll();

            // Paired with the AddRecurringEvent on resume under the same EventID.keepAlive, so the
            // keep-alive requests stop while the app is in the background.
            Singleton<TimeManager>.Instance.RemoveRecurringEvent(TimeManager.EventID.keepAlive);
            // Returning more than 30 seconds of realtimeSinceStartup after this point triggers a
            // full reload instead of an internet check.
            reloadTimeout = Time.realtimeSinceStartup + 30f;
            Singleton<Analytics>.Instance.logCloseEvent();
        }
        else
        {
            if (Singleton<GameController>.Instance)
            {
                // The pause menu is shown only when no tutorial is running and the after-match
                // screen is not active.
                if (Singleton<GameController>.Instance.tutorial == null && !Singleton<GameController>.Instance.afterscreenRef.gameObject.activeSelf)
                {
                    Singleton<GameController>.Instance.pauseManager.OnButtonShow();
                }
            }
            else
            {
                // An ad, a purchase or a Facebook login can pause the app by itself, so while any
                // of those flags is set, returning only reloads in-app products and skips the
                // reload or connectivity check.
                if (isAdShowing == false && isPurchasingIApp == false && isLoggingFB == false)
                {
                    if (reloadTimeout < Time.realtimeSinceStartup)
                    {
                        Singleton<CheckingInternetPopup>.Instance.ReloadWholeGameNonStatic();
                    }
                    else
                    {
                        Singleton<CheckingInternetPopup>.Instance.CheckInternetStatus();
                    }
                }
                else
                {
                    Singleton<Purchaser>.Instance.ReloadInApps();
                }
            }

            // Only isAdShowing is cleared here. isPurchasingIApp and isLoggingFB stay as they
            // were.
            isAdShowing = false;

            // Re-registers the keep-alive so DatabaseHandler.KeepAliveRequest runs every 60
            // seconds while the app is in the foreground.
            Singleton<TimeManager>.Instance.AddRecurringEvent
            (
                60,
                delegate
                {
                    Singleton<DatabaseHandler>.Instance.KeepAliveRequest();
                },
                -1,
                TimeManager.EventID.keepAlive
            );
        }
    }

    /// <summary>
    /// saveData.unlockedAreas is a comma-separated list of area indices. Empty pieces are skipped,
    /// so "1,,3," gives 1 and 3, while a non-numeric piece makes int.Parse throw.
    /// </summary>
    public void CheckAreaAchievements()
    {
        List<int> unlockedAreaIDs = new List<int>();
        if (saveData.unlockedAreas.Length > 0)
        {
            var split = saveData.unlockedAreas.Split(',');
            for (int i = 0; i < split.Length; i++)
            {
                if (split[i].Length > 0)
                {
                    unlockedAreaIDs.Add(int.Parse(split[i]));
                }
            }
        }

        // Starts at index 1 and reports achievement i - 1, so area 1 maps to achievement 0. Only
        // areas that are occupied or taken and not already listed are reported, and nothing is
        // reported while isPausedAchievementUpdate is set.
        for (int i = 1; i < areas.Length; i++)
        {
            if (areas[i].state == AreaState.occupied || areas[i].state == AreaState.taken)
            {
                bool alreadyUnlocked = false;
                for (int j = 0; j < unlockedAreaIDs.Count; j++)
                {
                    if (i == unlockedAreaIDs[j])
                    {
                        alreadyUnlocked = true;
                        break;
                    }
                }

                if (!isPausedAchievementUpdate && !alreadyUnlocked)
                {
                    Singleton<SocialManager>.Instance.ReportAreaAchievementProgress(i - 1, 100);
                }
            }
        }

        // Saves even when nothing was reported.
        SaveAll();
    }

    /// <summary>
    /// unlockedHeroes holds unit uniqueIDs, not array positions. charID -1 checks every unit, and
    /// any other value checks only the unit with that uniqueID.
    /// </summary>
    public void CheckCharacterAchievements(int charID = -1)
    {
        List<int> unlockedHeroesIDs = new List<int>();
        if (saveData.unlockedHeroes.Length > 0)
        {
            var split = saveData.unlockedHeroes.Split(',');
            for (int i = 0; i < split.Length; i++)
            {
                if (split[i].Length > 0)
                {
                    unlockedHeroesIDs.Add(int.Parse(split[i]));
                }
            }
        }

        for (int i = 0; i < unitsData.Length; i++)
        {
            bool alreadyUnlocked = false;
            for (int j = 0; j < unlockedHeroesIDs.Count; j++)
            {
                if (unitsData[i].uniqueID == unlockedHeroesIDs[j])
                {
                    alreadyUnlocked = true;
                    break;
                }
            }

            if (charID == -1 || (charID > -1 && charID == unitsData[i].uniqueID))
            {
                if (!isPausedAchievementUpdate && !alreadyUnlocked)
                {
                    // A unit counts as unlocked when its Level is above 1, it holds cards, or
                    // justUnlocked is set.
                    if (unitsData[i].Level > 1 || unitsData[i].cards > 0 || unitsData[i].justUnlocked)
                    {
                        Singleton<SocialManager>.Instance.ReportCharacterUnlockedAchievement(unitsData[i].uniqueID);
                    }
                }
            }
        }

        SaveAll();
    }

    /// <summary>
    /// Skips area 0. It counts areas with any claimState above 0 and areas with claimState exactly
    /// 1, and clears doubleClaimed when the two counts match. States 1, 2 and 0 give 2 and 1, so
    /// doubleClaimed stays. With no claims at all, 0 equals 0 and it is cleared.
    /// </summary>
    public void CheckDoubleClaimStatus()
    {
        int areasWithClaim = 0;
        int claimedAreas = 0;
        for (int i = 1; i < saveData.areas.Length; i++)
        {
            if (saveData.areas[i].claimState > 0)
            {
                areasWithClaim++;
            }
            if (saveData.areas[i].claimState == 1)
            {
                claimedAreas++;
            }
        }

        if (claimedAreas == areasWithClaim)
        {
            saveData.doubleClaimed = false;
        }
    }

    /// <summary>
    /// Start calls this after setting 60 fps, so the saved option decides the final frame rate and
    /// vSyncCount.
    /// </summary>
    public void SetBatterySaver()
    {
        if (saveData.options.batterySaver)
        {
            Application.targetFrameRate = 30;
            QualitySettings.vSyncCount = 2;
        }
        else
        {
            Application.targetFrameRate = 60;
            QualitySettings.vSyncCount = 1;
        }
    }

    /// <summary>
    /// Overwrites positions 0 to data.Count - 1 and grows the array one slot at a time as needed.
    /// With 3 existing entries and 5 incoming, it resizes to 4 and then 5. With 2 incoming, the
    /// third existing entry is kept.
    /// </summary>
    public void PopulateUnitsData(List<UnitData> data)
    {
        for (int i = 0; i < data.Count; i++)
        {
            if (i >= unitsData.Length)
            {
                Array.Resize(ref unitsData, unitsData.Length + 1);
            }
            unitsData[i] = data[i];
        }

        // Restores each saved combo by matching uniqueID rather than array position, so it still
        // works when the incoming order differs from the saved one.
        if (saveData.units != null)
        {
            for (int i = 0; i < saveData.units.Length; i++)
            {
                for (int j = 0; j < unitsData.Length; j++)
                {
                    if (saveData.units[i].uniqueID == unitsData[j].uniqueID)
                    {
                        unitsData[j].SelectedCombo = saveData.units[i].selectedCombo;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uses the same grow-and-overwrite step as PopulateUnitsData, without the combo restore.
    /// Entries past data.Count survive.
    /// </summary>
    public void PopulateBossesData(List<BossData> data)
    {
        for (int i = 0; i < data.Count; i++)
        {
            if (i >= bossesData.Length)
            {
                Array.Resize(ref bossesData, bossesData.Length + 1);
            }
            bossesData[i] = data[i];
        }
    }

    /// <summary>
    /// Same grow-and-overwrite as the other Populate methods. Shorter input leaves the old tail in
    /// place.
    /// </summary>
    public void PopulateConsumablesData(List<ConsumableData> data)
    {
        for (int i = 0; i < data.Count; i++)
        {
            if (i >= consumablesData.Length)
            {
                Array.Resize(ref consumablesData, consumablesData.Length + 1);
            }
            consumablesData[i] = data[i];
        }
    }

    /// <summary>
    /// Fills the challenge-only consumables array the same way as PopulateConsumablesData.
    /// </summary>
    public void PopulateChallengeConsumablesData(List<ConsumableData> data)
    {
        for (int i = 0; i < data.Count; i++)
        {
            if (i >= challengeConsumablesData.Length)
            {
                Array.Resize(ref challengeConsumablesData, challengeConsumablesData.Length + 1);
            }
            challengeConsumablesData[i] = data[i];
        }
    }

    /// <summary>
    /// Same grow-and-overwrite pattern, applied to areaSavesData.
    /// </summary>
    public void PopulateAreaSavesData(List<AreaSavesData> data)
    {
        for (int i = 0; i < data.Count; i++)
        {
            if (i >= areaSavesData.Length)
            {
                Array.Resize(ref areaSavesData, areaSavesData.Length + 1);
            }
            areaSavesData[i] = data[i];
        }
    }

    /// <summary>
    /// Same grow-and-overwrite pattern, applied to botSettingsData.
    /// </summary>
    public void PopulateBotSettingsData(List<BotSettingsData> data)
    {
        for (int i = 0; i < data.Count; i++)
        {
            if (i >= botSettingsData.Length)
            {
                Array.Resize(ref botSettingsData, botSettingsData.Length + 1);
            }
            botSettingsData[i] = data[i];
        }
    }

    public void PopulateRanksData(List<RankData> data)
    {
        // Clear empties the old list object before the field is pointed at the caller's list.
        // Anyone still holding the old reference sees it empty, and later changes the caller makes
        // to data show up here because the list is shared.
        ranksData.Clear();
        ranksData = data;
    }

    public void SelectArea(int index)
    {
        selectedArea = index;
    }

    public void SelectTournament(int index)
    {
        selectedTournament = index;
    }

    /// <summary>
    /// Stores the argument as the opponent's uniqueID, not as an index. The opponent getters
    /// overwrite it whenever the current tournament has an opponent at currentOpponentIndex.
    /// </summary>
    public void SelectOpponent(int index)
    {
        selectedOpponentUniqueID = index;
    }

    /// <summary>
    /// Spends only when coins cover the price. With 100 coins, price 100 succeeds and leaves 0,
    /// while price 101 fails and leaves the coins unchanged.
    /// </summary>
    public bool Buy(int price)
    {
        if (price <= playerData.coins)
        {
            playerData.coins -= price;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Counts one collected coin. The count stays in dropCollectedData until ResetDropData.
    /// </summary>
    public void AddCoin()
    {
        dropCollectedData.coinsCollected++;
    }

    public void AddDiamond()
    {
        dropCollectedData.diamonsCollected++;
    }

    public void AddExp()
    {
        dropCollectedData.expCollected++;
    }

    public void ResetDropData()
    {
        // Zeroes the counters on the current object before replacing it, so any other code still
        // holding the old object also sees zeros.
        dropCollectedData.coinsCollected = dropCollectedData.diamonsCollected = dropCollectedData.expCollected = 0;
        dropCollectedData = new GameDropCollectedData();
    }

    void Update()
    {
        // sessionTime restarts with each run. sessionTimeCum lives in saveData and is saved, so it
        // keeps growing across runs. Both use scaled deltaTime.
        sessionTime += Time.deltaTime;
        saveData.sessionTimeCum += Time.deltaTime;
    }

    public void UnlockArea(int id)
    {
        // SaveAll copies only boss fields and claimState from areas, so this state change is not
        // written by it.
        areas[id].state = AreaState.unlocked;
    }

    /// <summary>
    /// Calls for the game to load a level. If no level given or its an empty string it will select a random level.
    /// </summary>
    /// <param name="level">Optional level string can be called for a specific level.</param>
    public void LoadLevel(string level = "")
    {
        // Each level load counts toward the skin offer, and CheckSkinOffer compares this counter
        // against the skinOfferCounts threshold.
        saveData.skinOfferCount++;
        if (Singleton<GameSettings>.Instance.saveData.tutorialState > TutorialState.Off)
        {
            Singleton<AudioManager>.Instance.StopMusic();
        }

        // IE_LoadGame waits 0.35 seconds under the same condition, giving the loading screen time
        // to appear before the scene changes.
        if (Singleton<UIScreenController>.Instance)
        {
            Singleton<UIScreenController>.Instance.ShowLoadingScreen();
        }
        StartCoroutine(IE_LoadGame(level));
    }

    /// <summary>
    /// It gets a random level from the known level scenes.
    /// </summary>
    /// <returns>Returns the level</returns>
    public string GetRandomLevel()
    {
        // The default case is unreachable while numOfLevels is 11. Adding a level needs both a new
        // case and a higher numOfLevels.
        int levelIndex = UnityEngine.Random.Range(0, numOfLevels);
        string level = string.Empty;
        switch (levelIndex)
        {
            case 0:
                level = "Stadion";
                break;
            case 1:
                level = "City_Train";
                break;
            case 2:
                level = "City_Roof";
                break;
            case 3:
                level = "City_Street";
                break;
            case 4:
                level = "Industrial_Scrapyard";
                break;
            case 5:
                level = "Industrial_Spalovna";
                break;
            case 6:
                level = "Olympus_Tennis";
                break;
            case 7:
                level = "Wildlands_Cave";
                break;
            case 8:
                level = "Wildlands_Cliff";
                break;
            case 9:
                level = "Wildlands_Forest";
                break;
            case 10:
                level = "Wildlands_Village";
                break;
            default:
                level = "Stadion";
                break;
        }
        return level;
    }

    public IEnumerator IE_LoadGame(string level = "")
    {
        // The two-argument WaitForSeconds is used here, and only when a UIScreenController exists.
        if (Singleton<UIScreenController>.Instance)
        {
            yield return new WaitForSeconds(0.35f, true);
        }

        // In a non-tournament game, areas 1, 2 and 3 force a fixed scene and override any level
        // the caller passed. Other areas keep the argument or fall through to a random level.
        if (selectedTournament < 0)
        {
            if (selectedArea == 1)
            {
                level = "Wildlands_Forest";
            }
            else if (selectedArea == 2)
            {
                level = "Stadion";
            }
            else if (selectedArea == 3)
            {
                level = "City_Roof";
            }
        }

        if (level == string.Empty)
        {
            level = GetRandomLevel();
        }

        // A non-tournament game is a boss fight unless it is a challenge game.
        bool bossfight = false;
        if (selectedTournament < 0 && !isChallengeGame)
        {
            bossfight = true;
        }

        //Dispatch analytics
        if (!bossfight && !Singleton<GameSettings>.Instance.isChallengeGame && !isOnlineMultiplayerGame && !isLocalMultiplayerGame)
        {
            Dictionary<string, System.Object> parameters;

            // The tournament-start event fires only before the first opponent. tournament_number
            // is sent 1-based.
            if (Tournament.currentOpponentIndex == 0)
            {
                parameters = new Dictionary<String, System.Object>()
                {
                    { "island_number", selectedArea },
                    { "tournament_number", (selectedTournament + 1) },
                    { "match_count", Tournament.opponents.Count },
                    { "tournament_count", Singleton<GameSettings>.Instance.Area.tournaments.Length }
                };

                Singleton<Analytics>.Instance.TournamentStart(parameters);
            }

            // A saveIndex above 0 marks the match as saved.
            bool savedMatch = Tournament.saveIndex > 0 ? true : false;

            parameters = new Dictionary<String, System.Object>(){
                { "match_number", (Tournament.currentOpponentIndex + 1) },
                { "rounds_to_win", GetOpponentSelectedUnitData().numOfRounds },
                { "map_name", level },
                { "island_number", selectedArea },
                { "tournament_number", (selectedTournament + 1) },
                { "tournament_count", Area.tournaments.Length },
                { "match_count", Tournament.opponents.Count },
                { "saved_match", savedMatch }
            };

            Singleton<Analytics>.Instance.MatchStart(parameters);
        }

        // The level replaces the open scenes, and GameGUI is then loaded additively on top of it.
        // levelName is recorded after both loads have been requested.
        SceneManager.LoadScene(level);
        AsyncOperation asyncLoadGameGui = SceneManager.LoadSceneAsync("GameGUI", LoadSceneMode.Additive);
        asyncLoadGameGui.allowSceneActivation = true;
        levelName = level;
    }

    /// <summary>
    /// Schedules one notification for each unit with a pending upgrade, after the seconds left
    /// until upgradeCompleteTime by ServerTime. A unit whose area is occupied, or whose area index
    /// is past the end of areas, gets none.
    /// </summary>
    void SetNotificationUpgradeTime()
    {
        foreach (UnitData unit in unitsData)
        {
            if (unit.upgradeCompleteTime > 0)
            {
                var timeLeft = unit.upgradeCompleteTime - Singleton<TimeManager>.Instance.ServerTime;
                bool areaTaken = unit.area < areas.Length ? (areas[unit.area].state == AreaState.occupied) : true;
                if (!areaTaken)
                {
                    Notifications.ScheduleLocalNotificationAndroid(Notifications.NotificationUID(), timeLeft, "Fling Fighters", "Upgrading completed!", new Color32(1, 1, 1, 1));
                }
            }
        }
    }

    void SetNotificationFreeChest()
    {
        // Schedules the free-chest notification after areas[0].shieldTime when that value is
        // positive.
        if (areas[0].shieldTime > 0)
        {
            Notifications.ScheduleLocalNotificationAndroid(Notifications.NotificationUID(), areas[0].shieldTime, "Fling Fighters", "Free chest available!", new Color32(1, 1, 1, 1));
        }
    }

    /// <summary>
    /// Keys and values are both passed through AESKrypto, so a lookup matches only if Encrypt
    /// returns the same text for the same key each time. The stored text is compared with
    /// defaultValue before decryption. Unparsable text leaves the result at 0 through TryParse.
    /// </summary>
    public int GetIntValue(string stringKey, bool hasDefaultValue = false, string defaultValue = "0")
    {
        int result = 0;
        if (hasDefaultValue)
        {
            string storedValue = PlayerPrefs.GetString(new AESKrypto().Encrypt(stringKey), defaultValue);
            if (storedValue.Equals(defaultValue))
            {
                int.TryParse(defaultValue, out result);
            }
            else
            {
                int.TryParse(new AESKrypto().Decrypt(storedValue), out result);
            }
        }
        else
        {
            // Without a default, the raw stored text, or whatever PlayerPrefs returns for a
            // missing key, goes straight to Decrypt.
            int.TryParse(new AESKrypto().Decrypt(PlayerPrefs.GetString(new AESKrypto().Encrypt(stringKey))), out result);
        }
        return result;
    }

    /// <summary>
    /// SetBoolValue stores "True" or "False", which bool.TryParse accepts. The default "0" is not a
    /// valid bool string, so a missing key with the default still gives false.
    /// </summary>
    public bool GetBoolValue(string stringKey, bool hasDefaultValue = false, string defaultValue = "0")
    {
        bool result = false;
        if (hasDefaultValue)
        {
            var storedValue = PlayerPrefs.GetString(new AESKrypto().Encrypt(stringKey), defaultValue);
            if (storedValue.Equals(defaultValue))
            {
                bool.TryParse(defaultValue, out result);
            }
            else
            {
                bool.TryParse(new AESKrypto().Decrypt(storedValue), out result);
            }
        }
        else
        {
            bool.TryParse(new AESKrypto().Decrypt(PlayerPrefs.GetString(new AESKrypto().Encrypt(stringKey))), out result);
        }
        return result;
    }

    /// <summary>
    /// float.ToString in SetFloatValue and float.TryParse here both use the current culture, so a
    /// stored value parses back as written only under the same culture.
    /// </summary>
    public float GetFloatValue(string stringKey, bool hasDefaultValue = false, string defaultValue = "0")
    {
        float result = 0;
        if (hasDefaultValue)
        {
            var storedValue = PlayerPrefs.GetString(new AESKrypto().Encrypt(stringKey), defaultValue);
            if (storedValue.Equals(defaultValue))
            {
                float.TryParse(defaultValue, out result);
            }
            else
            {
                float.TryParse(new AESKrypto().Decrypt(storedValue), out result);
            }
        }
        else
        {
            float.TryParse(new AESKrypto().Decrypt(PlayerPrefs.GetString(new AESKrypto().Encrypt(stringKey))), out result);
        }
        return result;
    }

    /// <summary>
    /// The default "-1" doubles as the marker LoadAll uses to detect a first start.
    /// </summary>
    public string GetStringValue(string stringKey, bool hasDefaultValue = false, string defaultValue = "-1")
    {
        if (hasDefaultValue)
        {
            var value = PlayerPrefs.GetString(new AESKrypto().Encrypt(stringKey), defaultValue);
            return value.Equals(defaultValue) ? defaultValue : new AESKrypto().Decrypt(value);
        }
        return new AESKrypto().Decrypt(PlayerPrefs.GetString(new AESKrypto().Encrypt(stringKey)));
    }

    public void SetIntValue(string stringKey, int value)
    {
        // Writes into PlayerPrefs without flushing. In this class only SaveAll calls
        // PlayerPrefs.Save.
        PlayerPrefs.SetString(new AESKrypto().Encrypt(stringKey), new AESKrypto().Encrypt(value.ToString()));
    }

    public void SetBoolValue(string stringKey, bool value)
    {
        PlayerPrefs.SetString(new AESKrypto().Encrypt(stringKey), new AESKrypto().Encrypt(value.ToString()));
    }

    public void SetFloatValue(string stringKey, float value)
    {
        PlayerPrefs.SetString(new AESKrypto().Encrypt(stringKey), new AESKrypto().Encrypt(value.ToString()));
    }

    public void SetStringValue(string stringKey, string value)
    {
        PlayerPrefs.SetString(new AESKrypto().Encrypt(stringKey), new AESKrypto().Encrypt(value));
    }

    public void SaveAll()
    {
        Debug.Log("Save All");

        // Grows saveData.areas to match areas and never shrinks it. Array.Resize also creates the
        // array when it is null.
        if (saveData.areas == null || saveData.areas.Length < areas.Length)
        {
            System.Array.Resize<SL_Area>(ref saveData.areas, areas.Length);
        }

        for (int i = 0; i < areas.Length; i++)
        {
            saveData.areas[i].bossLevel = areas[i].bossLevel;
            saveData.areas[i].bossPlays = areas[i].bossPlays;
            saveData.areas[i].bossTimestamp = areas[i].bossTimestamp;
            saveData.areas[i].claimState = areas[i].claimState;
        }

        // Grows saveData.units to match unitsData and fills any null slots, so saveData.units[i]
        // always lines up with unitsData[i] afterwards.
        if (saveData.units == null || saveData.units.Length < unitsData.Length)
        {
            System.Array.Resize<SL_Unit>(ref saveData.units, unitsData.Length);
        }

        for (int i = 0; i < unitsData.Length; i++)
        {
            if (saveData.units[i] == null)
            {
                saveData.units[i] = new SL_Unit();
            }

            saveData.units[i].uniqueID = unitsData[i].uniqueID;
            saveData.units[i].selectedCombo = unitsData[i].SelectedCombo;
            // The unlocked flag is set only while online and is never cleared here.
            // IsLocallyUnlocked reads it only while offline.
            if (Singleton<ConnectivityCheck>.Instance.InternetAvailable)
            {
                if (unitsData[i].cards > 0 || unitsData[i].Level > 1)
                {
                    saveData.units[i].unlocked = true;
                }
            }
        }

        saveData.fbID = playerData.fbID;

        SetStringValue("savedata", Serializer.SerializeObject<SaveData>(saveData));

        // The flag is cleared before the request, so each flagged change triggers one database
        // update.
        if (shouldUpdateSavedStates)
        {
            shouldUpdateSavedStates = false;
            Singleton<DatabaseHandler>.Instance.RequestUpdateSavedStates();
        }

        // Flushes all PlayerPrefs writes, including the encrypted save, to storage.
        PlayerPrefs.Save();
    }

    public void LoadAll()
    {
        string savedData = GetStringValue("savedata", true, "-1");
        // "-1" means no save was found, so default save data is built.
        if (savedData.Equals("-1"))
        {
            saveData = new SaveData();
            Debug.Log("Load All First start");

            saveData.options = new SL_Options();

            // Creates one SL_Area for each configured area, so SaveAll can write into every slot.
            saveData.areas = new SL_Area[areas.Length];



            for (int i = 0; i < saveData.areas.Length; i++)
            {
                saveData.areas[i] = new SL_Area();
            }

            // Starts empty. The first SaveAll grows it to one entry per unit.
            saveData.units = new SL_Unit[0];

            playerData.usdSpent = 0;

            Singleton<Analytics>.Instance.logFirstRun();

            // Saving at once means the next launch finds a save and takes the load branch.
            SaveAll();

        }
        else
        {
            Debug.Log("Load All");
            saveData = Serializer.DeserializeObject<SaveData>(savedData);

            // Older saves may lack these members, so options and both analytics lists are filled
            // in with defaults, and each list gets a single default entry when it is null or
            // empty.
            if (saveData.options == null)
            {
                saveData.options = new SL_Options();
            }

            if (saveData.analyticsData.challengeStartList == null || saveData.analyticsData.challengeStartList.Count == 0)
            {
                saveData.analyticsData.challengeStartList = new List<AnalyticsData.challenge_start> { new AnalyticsData.challenge_start() };
            }

            if (saveData.analyticsData.challengeEndList == null || saveData.analyticsData.challengeEndList.Count == 0)
            {
                saveData.analyticsData.challengeEndList = new List<AnalyticsData.challenge_end> { new AnalyticsData.challenge_end() };
            }

            // Copies the boss fields back into areas for each saved area, which requires
            // saveData.areas to be no longer than areas. claimState is saved but not restored
            // here.
            for (int i = 0; i < saveData.areas.Length; i++)
            {
                areas[i].bossLevel = saveData.areas[i].bossLevel;
                areas[i].bossPlays = saveData.areas[i].bossPlays;
                areas[i].bossTimestamp = saveData.areas[i].bossTimestamp;
            }

            playerData.fbID = saveData.fbID;

            GameSettings.showGuide = saveData.options.aimingLine;
        }
    }

    /// <summary>
    /// Replaces saveData wholesale, without the default backfill or the copy into areas that
    /// LoadAll performs.
    /// </summary>
    public void LoadAllWithData(string dataString)
    {
        saveData = Serializer.DeserializeObject<SaveData>(dataString);
    }

    public bool IsLocallyUnlocked(int index)
    {
        // True only while offline, for an index inside saveData.units whose unlocked flag SaveAll
        // set. The index is an array position in unitsData order, not a uniqueID.
        return !Singleton<ConnectivityCheck>.Instance.InternetAvailable && (index < saveData.units.Length && saveData.units[index].unlocked);
    }

    public void CheckStarterPackOffer()
    {
        if (saveData != null)
        {
            // An offer time of 0 means the starter pack timer has not started. It starts at the
            // current ServerTime once tournament 1 of area 1 is won, and is never reset here.
            if (saveData.starterPackOfferTime == 0)
            {
                if (Singleton<GameSettings>.Instance.areas != null)
                {
                    if (!Singleton<GameSettings>.Instance.areas[1].Equals(default(AreaSettings)) && Singleton<GameSettings>.Instance.areas[1].tournaments != null)
                    {
                        if (!Singleton<GameSettings>.Instance.areas[1].tournaments[1].Equals(default(TournamentSettings)) && Singleton<GameSettings>.Instance.areas[1].tournaments[1].tournamentStatus == TournamentStatus.Won)
                        {
                            if (TimeManager.Instance != null)
                            {
                                saveData.starterPackOfferTime = Singleton<TimeManager>.Instance.ServerTime;
                            }
                        }
                    }
                }
            }
        }

        if (Singleton<GameSettings>.Instance.saveData.starterPackClaimed == false)
        {
            if (UIMenuBar.Instance != null)
            {
                // The starter pack is shown while it is unclaimed and its deal still has time
                // left.
                if (!(Singleton<UIMenuBar>.Instance.dealController.GetRemainingTime(DealController.DealType.StarterPack) <= 0))
                {
                    Singleton<UIMenuBar>.Instance.ShowStarterPack();
                }
            }
        }
    }

    public void CheckOneTimeOffer()
    {
        if (saveData != null)
        {
            // Mirrors CheckStarterPackOffer, keyed on tournament 1 of area 2. The timer does not
            // start while the starter pack is the active deal.
            if (saveData.oneTimeOfferTime == 0)
            {
                if (Singleton<GameSettings>.Instance.areas != null)
                {
                    if (!Singleton<GameSettings>.Instance.areas[2].Equals(default(AreaSettings)) && Singleton<GameSettings>.Instance.areas[2].tournaments != null)
                    {
                        if (!Singleton<GameSettings>.Instance.areas[2].tournaments[1].Equals(default(TournamentSettings)) && Singleton<GameSettings>.Instance.areas[2].tournaments[1].tournamentStatus == TournamentStatus.Won)
                        {
                            if (UIMenuBar.Instance != null && UIMenuBar.Instance.dealController != null && TimeManager.Instance != null && UIMenuBar.Instance.dealController.ActiveDeal != DealController.DealType.StarterPack)
                            {
                                saveData.oneTimeOfferTime = Singleton<TimeManager>.Instance.ServerTime;
                            }
                        }
                    }
                }
            }
        }

        if (Singleton<GameSettings>.Instance.saveData.oneTimeOfferClaimed == false)
        {
            if (UIMenuBar.Instance != null)
            {
                if (!(Singleton<UIMenuBar>.Instance.dealController.GetRemainingTime(DealController.DealType.OneTimeOffer) <= 0))
                {
                    Singleton<UIMenuBar>.Instance.ShowOneTimeOffer();
                }
            }
        }
    }

    public void CheckDailyBonus()
    {
        // Rounds ServerTime down to a multiple of 86400, the number of seconds in a day. For
        // example, 90000 becomes 86400.
        int truncatedTimestamp = Singleton<TimeManager>.Instance.ServerTime - (Singleton<TimeManager>.Instance.ServerTime % 86400);

        // During the MenuTourney2 and MenuTourneyWon tutorial steps, the bonus appears once
        // tournament 0 of area 1 is won and it was last taken before today.
        if (saveData.tutorialState == TutorialState.MenuTourney2 || saveData.tutorialState == TutorialState.MenuTourneyWon)
        {
            if (areas != null)
            {
                if (!areas[1].Equals(default(AreaSettings)) && areas[1].tournaments != null)
                {
                    if (!areas[1].tournaments[0].Equals(default(TournamentSettings)) && areas[1].tournaments[0].tournamentStatus == TournamentStatus.Won && saveData.dailyBonusLastDay < truncatedTimestamp)
                    {
                        Singleton<PopupManager>.Instance.ShowDailyBonusPopup();
                        return;
                    }
                }
            }
        }

        // From MenuWorldMap3 on, only the day comparison matters. dailyBonusLastDay is not updated
        // here.
        if (saveData.tutorialState >= TutorialState.MenuWorldMap3 && saveData.dailyBonusLastDay < truncatedTimestamp)
        {
            Singleton<PopupManager>.Instance.ShowDailyBonusPopup();
        }
        else
        {
            Debug.Log("Not showing daily");
        }
    }

    /// <summary>
    /// ContextMenu lets this run from the Inspector as "Check Offer".
    /// </summary>
    [ContextMenu("Check Offer")]
    public void CheckSkinOffer()
    {
        if (skinOfferCounts.Count == 0)
        {
            return;
        }

        // Once every threshold has been used, the index stays on the last one, so later offers
        // reuse its count.
        if (saveData.skinOfferIndex > skinOfferCounts.Count - 1)
        {
            saveData.skinOfferIndex = skinOfferCounts.Count - 1;
        }

        // With thresholds 3 and 5, the fourth LoadLevel makes the count 4, which exceeds 3. The
        // check then runs, resets the count and moves to threshold 5, whether or not a popup
        // appears.
        if (saveData.skinOfferCount > skinOfferCounts[saveData.skinOfferIndex])
        {
            bool showSkinOfferScreen = false;

            List<int> charIds = new List<int>();

            // Gathers characters the player owns (cards above 0 or Level above 1) that still have
            // at least one locked skin.
            for (int i = 0; i < characterSkins.Count; i++)
            {
                UnitData data = GetUnitData(characterSkins[i].charID);
                if (data.cards > 0 || data.Level > 1)
                {
                    if (data.unlockedSkins != null)
                    {
                        if (data.unlockedSkins.Contains(characterSkins[i].id))
                        {
                            continue;
                        }
                    }

                    showSkinOfferScreen = true;

                    if (!charIds.Contains(data.uniqueID))
                    {
                        charIds.Add(data.uniqueID);
                    }
                }
            }

            saveData.skinOfferCount = 0;
            saveData.skinOfferIndex++;
            if (showSkinOfferScreen)
            {
                // Picks a random eligible character and offers its first locked skin in
                // characterSkins order.
                int id = charIds[UnityEngine.Random.Range(0, charIds.Count)];
                int skinID = -1;

                UnitData data = GetUnitData(id);

                for (int i = 0; i < characterSkins.Count; i++)
                {
                    if (id == characterSkins[i].charID)
                    {
                        if (data.unlockedSkins == null || !data.unlockedSkins.Contains(characterSkins[i].id))
                        {
                            skinID = characterSkins[i].id;
                            break;
                        }
                    }
                }

                if (skinID > -1)
                {
                    // Loads the unit prefab from Resources under "Units/", and uses the skin id as
                    // an index into its skinParents.
                    BaseUnit prefab = Resources.Load("Units/" + data.prefab, typeof(BaseUnit)) as BaseUnit;
                    Singleton<PopupManager>.Instance.ShowSkinPopup(skinID, id, prefab.skinParents[skinID].transform);
                }
            }
        }
    }

    /// <summary>
    /// Parses each string as NewsData JSON and derives timestamp from its date through
    /// DateTime.Parse, which throws on unreadable dates.
    /// </summary>
    public void PopulateNewsData(List<string> separedNews)
    {
        for (int i = 0; i < separedNews.Count; i++)
        {
            Debug.Log(separedNews[i]);
            NewsData d = JsonUtility.FromJson<NewsData>(separedNews[i]);
            d.timestamp = (long)Functions.ToUnixTimestamp(DateTime.Parse(d.date));
            newsData.Add(d);
        }
        // Reverses the whole list, including entries from earlier calls. Adding a, b and c to an
        // empty list gives c, b, a.
        newsData.Reverse();
    }

    public static void ReloadWholeGame()
    {
        // Loads scene 0 only when another scene is active.
        if (SceneManager.GetActiveScene().buildIndex > 0)
        {
            SceneManager.LoadScene(0);
        }
    }

    public void ReloadWholeGameNonStatic()
    {
        // Unpauses the game, then loads scene 0 whichever scene is active.
        GameStateManager.GamePaused.Value = false;
        SceneManager.LoadScene(0);
    }

    public int GetCumulativeBossPlays()
    {
        int result = 0;

        // Sums boss plays over every area, including index 0.
        for (int i = 0; i < areas.Length; i++)
        {
            result += areas[i].bossPlays;
        }

        return result;
    }

    public bool ShouldShowCommercialBreak()
    {
        // With commercialBreakAfter 3, gamesPlayed 6 gives true and 7 gives false, and gamesPlayed
        // 0 also gives true. commercialBreakAfter must not be 0, since integer modulo by zero
        // throws.
        return !playerData.boughtInapp && saveData.gamesPlayed % Singleton<GameSettings>.Instance.globals.commercialBreakAfter == 0;
    }

    public ChestRarity freeChestActiveType = ChestRarity.none;

    public List<NewsData> mails = new List<NewsData>();
    /// <summary>
    /// Play-count thresholds for CheckSkinOffer, read in order through saveData.skinOfferIndex.
    /// </summary>
    public List<int> skinOfferCounts = new List<int>();

    public float sessionTime;
    /// <summary>
    /// Set in Start to Time.time plus a random delay, so the value is a point in game time, not a
    /// duration.
    /// </summary>
    public float freeDiamondWaitTime;
    public float freeDiamondMultiWaitTime;
    public float lastFreeDiamondTime;
    public float lastFreeDiamondMultiTime;
    public bool isFreeDiamondActive;
    public bool isFreeDiamondMultiActive;
    public int freeDiamondSpawnIndex;
    public int freeDiamondMultiSpawnIndex;

    public DealSaleData starterPackSaleData;
    public DealSaleData oneTimeOfferData;
    /// <summary>
    /// These flags suppress the reload and connectivity check when the app resumes.
    /// OnApplicationPause clears only isAdShowing.
    /// </summary>
    public bool isAdShowing;
    public bool isPurchasingIApp;
    public bool isPausedAchievementUpdate;
    public bool isLoggingFB;
    /// <summary>
    /// A point in realtimeSinceStartup, 30 seconds after the last pause, that separates a plain
    /// resume from a full reload.
    /// </summary>
    public float reloadTimeout;
    public bool isLocalGameOnly;
    /// <summary>
    /// In IE_LoadGame it turns a non-tournament game into something other than a boss fight and
    /// skips the match analytics.
    /// </summary>
    public bool isChallengeGame;
    public bool showedStarterPackAfterStart;
    public bool showedOneTimeOfferAfterStart;

    public MaintenanceData maintenanceData;

    public const int flawlessExpBonus = 5;

    /// <summary>
    /// SaveAll consumes this flag, requesting one database update and clearing it.
    /// </summary>
    public bool shouldUpdateSavedStates;
    public bool invitedFriendToMultiplayer;
    public int playersOnline;
    /// <summary>
    /// Set by IE_LoadGame to the scene it loaded.
    /// </summary>
    public string levelName;
    public bool isIphoneX = false;
}
