using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Single shared instance through Singleton&lt;DatabaseHandler&gt;; every coroutine runs on it
/// through StartCoroutine, so stopping or disabling this object stops all pending requests and
/// leaves their flags in whatever state they were in at that moment.
/// </summary>
public class DatabaseHandler : Singleton<DatabaseHandler>
{
    /// <summary>
    /// Plain value record for an opponent's name, player id, character id and character level; as a
    /// struct it is copied on assignment.
    /// </summary>
    public struct OpponentData
    {
        public string name;
        public int pid;
        public int charID;
        public int charLevel;
    }

    /// <summary>
    /// Shared by several coroutines (starting data, tournament data, unit upgrade, complete
    /// upgrade, keep-alive, pool cleanup), each setting it false on start and true at the end, so
    /// when two of them overlap it reports only on whichever finished last.
    /// </summary>
    public bool requestFinished;
    /// <summary>
    /// Each waitingFor* flag belongs to one coroutine: it is set true before the form is built and
    /// false only after the reply is parsed, so a caller can yield until it drops to false.
    /// </summary>
    public bool waitingForUpdateName;
    public bool waitingForTourneyResults;
    public bool waitingForSendBattleResults;
    public bool waitingToUnlockNextArea;
    public bool waitingForChestReward;
    public bool waitingForReceiveBattleResults;
    public bool waitingForReceiveBossRewards;
    public bool waitingForReceiveGlobalSettings;
    public bool waitingForAddDropData;
    public bool waitingForAreasData;
    public bool waitingForRankReward;
    /// <summary>
    /// Set false when IE_RequestCollectChestReward starts and true only if the reply says
    /// "success"; a missing key or any other value leaves it false.
    /// </summary>
    public bool collectChestRewardSuccess;
    /// <summary>
    /// False while IE_RequestChallengesData is in flight, true once ParseChallengesData has run and
    /// before the optional callback fires.
    /// </summary>
    public bool challengeDataRequested;
    /// <summary>
    /// Holds the raw updateNameStatus text from the last rename reply, or an empty string if the
    /// reply carried no such key.
    /// </summary>
    public string nameChangeResponse;
    /// <summary>
    /// Becomes true the first time the starting-data reply has any text left after log stripping;
    /// nothing in this class sets it back to false.
    /// </summary>
    public bool validResponse;

    /// <summary>
    /// Snapshot of the saved-state flags last sent by IE_RequestUpdateSavedStates, in the same
    /// fixed order; empty until the first send, which forces that first send to go out.
    /// </summary>
    private List<bool> statesList = new List<bool>();

    /// <summary>
    /// Reacts to the two maintenance keys of a keep-alive reply: "maintenance" equal to "1" asks
    /// Unity to load scene 0, and a positive "warnMaintenance" stores its seconds count and raises
    /// shouldWarn in GameSettings.
    /// </summary>
    private void CheckMaintenance(Dictionary<string, string> receivedData)
    {
        // Only the exact string "1" counts; "0", "true" or a missing key leave the scene alone.
        if (receivedData.ContainsKey("maintenance"))
        {
            if (receivedData["maintenance"].Equals("1"))
            {
                UnityEngine.SceneManagement.SceneManager.LoadScene(0);
            }
        }

        // Runs even after a scene load was requested above, because LoadScene only takes effect
        // later; a non-numeric warnMaintenance value makes int.Parse throw and ends the method.
        if (receivedData.ContainsKey("warnMaintenance"))
        {
            int warnIn = int.Parse(receivedData["warnMaintenance"]);
            if (warnIn > 0)
            {
                Singleton<GameSettings>.Instance.maintenanceData.maintenanceIn = int.Parse(receivedData["warnMaintenance"]);
                Singleton<GameSettings>.Instance.maintenanceData.shouldWarn = true;
            }
        }
    }

    /// <summary>
    /// Login and bootstrap, request ID 0: sends only the identity fields and, if the server
    /// accepts, stores any newly issued pid and secret and fills player, character, skin, global,
    /// area and deal data from the one reply.
    /// </summary>
    public IEnumerator IE_RequestStartingData()
    {
        requestFinished = false;
        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 0);

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        Debug.Log(request.text);

        string requestText = RemoveLogsFromPHP(request.text);

        // Any non-empty cleaned text counts, even if it is not valid key/value data.
        if (requestText.Length > 0)
        {
            validResponse = true;
        }

        // From here on all checks work on the dictionary, so a reply that parsed to no pairs
        // behaves like a server failure below.
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        // No "status" key at all is taken as the server being unreachable or broken, and the same
        // maintenance check screen is shown as for planned maintenance.
        if (receivedData.ContainsKey("status"))
        {
            // The short-circuit ensures warnMaintenance is only parsed when present; either
            // condition stops the coroutine before requestFinished is set, so waiters on that flag
            // keep waiting.
            if ((receivedData.ContainsKey("maintenance") && receivedData["maintenance"].Equals("1")) ||
            (receivedData.ContainsKey("warnMaintenance") && int.Parse(receivedData["warnMaintenance"]) > 0))
            {
                Debug.Log("Maintenance!");
                StartChecks.Instance.ShowMaintenanceCheck();
                yield break;
            }
            else
            {
                // A status other than "success" does not stop the coroutine: the parsing below
                // still runs, only AppLoader.isLoginOk stays unset.
                if (receivedData["status"] == "success")
                {
                    Debug.Log("Login OK. PlayerID: " + PlayerPrefs.GetInt("pid"));
                    AppLoader.isLoginOk = true;
                }
            }
        }
        else
        {
            // yield break here also leaves requestFinished false.
            Debug.Log("SERVERS FAILED");
            StartChecks.Instance.ShowMaintenanceCheck();
            yield break;
        }

        // Save PID,Secret local
        if (receivedData.ContainsKey("pid") && receivedData.ContainsKey("secret"))
        {
            // Credentials are written before the Analytics call so that PlayerPrefs.GetInt("pid")
            // below already returns the newly assigned id.
            SaveUserPid(int.Parse(receivedData["pid"]));
            SaveUserSecret(receivedData["secret"]);

            Debug.Log("Received Pid: " + receivedData["pid"]);

            // Analytics
            Analytics.Instance.IdentifyPlayer(PlayerPrefs.GetInt("pid").ToString(), GameSettings.Instance.playerData.fbID);
        }

        // Server time is parsed first because ParseCharLevelData and ParseAreaData both compare
        // against TimeManager.ServerTime when scheduling upgrades and computing claim states.
        ParseServerTime(receivedData);
        ParsePlayerData(receivedData);
        ParseCharLevelData(receivedData);
        ParseCharSkins(receivedData);
        ParseGlobalSettings(receivedData);
        ParseAreaData(receivedData);
        // The "sa" prefix fills the starter pack product and sale data, "ot" the one-time offer;
        // each is only replaced if its Rarity key is present.
        ParseDealData(receivedData, "sa", ref Purchaser.Instance.starterPackIAP);
        ParseDealData(receivedData, "ot", ref Purchaser.Instance.oneTimeOfferIAP);

        if (receivedData.ContainsKey("onlinePlayers"))
        {
            GameSettings.Instance.playersOnline = int.Parse(receivedData["onlinePlayers"]);
        }

        // Read back from PlayerPrefs, so this is the id stored above when the server issued one,
        // or the one saved on an earlier launch; -1 never reaches here because GetInt returns its
        // own default of 0 when the key is absent.
        GameSettings.Instance.playerData.id = PlayerPrefs.GetInt("pid");
        requestFinished = true;
    }

    /// <summary>
    /// Rename, request ID 1: posts the wanted name and records the server's verdict in
    /// nameChangeResponse; the local nickname only changes on "success".
    /// </summary>
    public IEnumerator IE_RequestUpdateName(string newName )
    {        
        waitingForUpdateName = true;
        nameChangeResponse = string.Empty;
        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 1);
        requestData.AddField("playerName", newName );

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        Debug.Log(request.text);
        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        // A reply without updateNameStatus leaves nameChangeResponse empty, which callers can tell
        // apart from an explicit refusal string.
        if (receivedData.ContainsKey("updateNameStatus"))
        {
            nameChangeResponse = receivedData["updateNameStatus"];
            if (nameChangeResponse.Equals("success"))
            {
                GameSettings.Instance.playerData.nickname = newName;
            }
        }

        waitingForUpdateName = false;
    }

    /// <summary>
    /// Tournament details, request ID 2: the reply's tournamentData and attackers fields are
    /// rebuilt into a TournamentSettings and stored in the area's tournament slot.
    /// </summary>
    public IEnumerator IE_RequestTournamentData( int areaID, int tournamentID)
    {
        requestFinished = false;
        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 2);
        requestData.AddField("areaID", areaID );
        requestData.AddField("tournamentID", tournamentID);

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        Debug.Log(request.text);

        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> splitData = SplitDataFromRequest(requestText);

        // areaID and tournamentID index the local arrays directly; out-of-range values throw
        // before requestFinished is set. If the reply lacks tournamentData a default
        // TournamentSettings is stored in the slot.
        GameSettings.Instance.areas[areaID].tournaments[tournamentID] = SplitTournamentDataFromRequest(splitData);
        // forceUpdate true makes ParseAreaData redraw the world map if it is the current screen,
        // which plain area refreshes do not do.
        ParseAreaData(splitData, true);

        requestFinished = true;
    }


    /// <summary>
    /// Pending battle results, request ID 3: the reply's result0, result1, ... entries are appended
    /// to GameSettings.battleResults.
    /// </summary>
    public IEnumerator IE_RequestBattleResults()
    {
        waitingForReceiveBattleResults = true;

        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 3);

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        Debug.Log(request.text);

        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> splitData = SplitDataFromRequest(requestText);

        // ParseBattleResults appends without clearing, so repeated calls add entries to the list.
        ParseBattleResults(splitData);

        waitingForReceiveBattleResults = false;
    }

    /// <summary>
    /// Reports a finished fight, request ID 4: logs match or boss analytics, then posts the score,
    /// quit flag and optional consumable count and applies the returned player data.
    /// </summary>
    public IEnumerator IE_SendBattleResults(int areaID, int tournamentID, BattleResults br, int usedConsumables = 0)
    {
        waitingForSendBattleResults = true;

        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 4);
        requestData.AddField("areaID", areaID);
        requestData.AddField("tournamentID", tournamentID);
        requestData.AddField("charID", GameSettings.Instance.selectedUnitUniqueID);

        // analytics
        if (tournamentID > -1 && !GameSettings.Instance.isChallengeGame)
        {
            // tournamentID -1 marks a boss fight, so this branch covers tournament matches only,
            // and never challenge games.
            requestData.AddField("opponentIndex", GameSettings.Instance.areas[areaID].tournaments[tournamentID].currentOpponentIndex);

            Analytics.Instance.logBattleEndEvent(
                "Area: " + areaID.ToString() + " Tournament: " + (tournamentID + 1).ToString() + " Opponent: " + (GameSettings.Instance.areas[areaID].tournaments[tournamentID].currentOpponentIndex + 1).ToString(),
                br.myWins > br.opponentWins ? "win" : "loss");

            // A tournament counts as saved when its saveIndex is above zero.
            bool saveTourney = GameSettings.Instance.Tournament.saveIndex > 0 ? true : false;
            // Quit wins over scores; otherwise fewer own wins is "loss" and anything else, a tie
            // included, stays "win".
            string matchResult = "win";
            if (br.quit > 0) matchResult = "quit";
            else if (br.myWins < br.opponentWins) matchResult = "loss";

            // Health values are multiplied by 10 and truncated, e.g. 0.45 becomes 4; the two
            // random-drop damage values are multiplied by 10 but stay floats.
            var matchEndParams = new Dictionary<string, object>()
            {
                { "match_number", GameSettings.Instance.areas[areaID].tournaments[tournamentID].currentOpponentIndex + 1 },
                { "rounds_to_win", GameSettings.Instance.GetOpponentSelectedUnitData().numOfRounds },
                { "map_name", GameSettings.Instance.levelName },
                { "island_number", areaID },
                { "tournament_number", tournamentID + 1 },
                { "tournament_count", GameSettings.Instance.areas[areaID].tournaments.Length },
                { "match_count", GameSettings.Instance.areas[areaID].tournaments[tournamentID].opponents.Count },
                { "saved_match", saveTourney },
                { "combos_used", GameSettings.Instance.gameAnalyticsData.match_data.combos_used },
                { "combos_against", GameSettings.Instance.gameAnalyticsData.match_data.combos_used_against },
                { "rounds_won",  br.myWins },
                { "rounds_lost",  br.opponentWins },
                { "match_result", matchResult },
                { "match_duration", GameSettings.Instance.gameAnalyticsData.match_data.round_duration },
                { "char_end_health", (int)(GameSettings.Instance.gameAnalyticsData.playerHealth * 10) },
                { "enemy_end_health", (int)(GameSettings.Instance.gameAnalyticsData.enemyHealth * 10) },
                { "average_fps", GameSettings.Instance.gameAnalyticsData.match_data.average_fps },
                { "money_dropped", GameSettings.Instance.gameAnalyticsData.match_data.money_dropped },
                { "money_collected", (int)GameSettings.Instance.dropCollectedData.coinsCollected },
                { "xp_dropped", GameSettings.Instance.gameAnalyticsData.match_data.xp_dropped },
                { "xp_collected", (int)GameSettings.Instance.dropCollectedData.expCollected },
                { "gems_dropped", GameSettings.Instance.gameAnalyticsData.match_data.gems_dropped },
                { "gems_collected", (int)GameSettings.Instance.dropCollectedData.diamonsCollected },
                { "random_drops_spawned", GameSettings.Instance.gameAnalyticsData.match_data.random_drops_spawned },
                { "random_drops_char_damage",  GameSettings.Instance.gameAnalyticsData.match_data.random_drops_char_damage * 10f },
                { "random_drops_enemy_damage", GameSettings.Instance.gameAnalyticsData.match_data.random_drops_enemy_damage * 10f },
                { "traps_affected_user",  GameSettings.Instance.gameAnalyticsData.match_data.traps_affected_user},
                { "traps_affected_enemy", GameSettings.Instance.gameAnalyticsData.match_data.traps_affected_enemy }
            };
            Analytics.Instance.MatchEnd(matchEndParams);

            // True after the final opponent: with 5 opponents this fires when currentOpponentIndex
            // is 4.
            if (GameSettings.Instance.areas[areaID].tournaments[tournamentID].currentOpponentIndex + 1 == GameSettings.Instance.areas[areaID].tournaments[tournamentID].opponents.Count)
            {
                // Several total fields are sent as empty strings alongside the real result.
                var tournamentEndParams = new Dictionary<string, object>()
                {
                    { "island_number", areaID },
                    { "tournament_number", tournamentID + 1 },
                    { "match_count", GameSettings.Instance.areas[areaID].tournaments[tournamentID].opponents.Count },
                    { "tournament_result", br.myWins > br.opponentWins ? "win" : "loss" },
                    { "rounds_won_total", string.Empty },
                    { "rounds_lost_total", string.Empty },
                    { "damage_taken_total", string.Empty },
                    { "combos_used_total", string.Empty },
                    { "combos_against_total", string.Empty },
                    { "save_count", string.Empty },
                    { "money_dropped_total", string.Empty },
                    { "money_collected_total", string.Empty },
                    { "xp_dropped_total", string.Empty },
                    { "xp_collected_total", string.Empty }
                };
                Analytics.Instance.TournamentEnd(tournamentEndParams);
            }
        }
        else
        {
            // Boss branch (tournamentID of -1 or less); challenge games log nothing here.
            if (!GameSettings.Instance.isChallengeGame)
            {
                 Analytics.Instance.logBattleEndEvent(
                    "Area: " + areaID.ToString() + " Boss",
                    br.myWins > br.opponentWins ? "win" : "loss");

                // combo1Dmg is the default; only SelectedCombo 1 switches to combo2Dmg, so any
                // other index reports the first combo's damage.
                int selectedCombo = GameSettings.Instance.GetPlayerSelectedUnitData().SelectedCombo;
                float comboDmg = GameSettings.Instance.GetPlayerSelectedUnitData().GetCurrentLevelData().combo1Dmg;

                if (selectedCombo == 1) comboDmg = GameSettings.Instance.GetPlayerSelectedUnitData().GetCurrentLevelData().combo2Dmg;

                var bossParams = new Dictionary<string, object>()
                {
                    { "boss_number", areaID },
                    { "boss_name", GameSettings.Instance.GetBoss(areaID) },
                    { "boss_health", string.Empty },
                    { "boss_kills", GameSettings.Instance.areas[GameSettings.Instance.selectedArea].bossPlays },
                    { "boss_duration" , string.Empty},
                    { "boss_result", br.myWins > br.opponentWins ? "win" : "loss" },
                    { "combos_used", string.Empty },
                    { "hits_number", string.Empty },
                    { "char_name", GameSettings.Instance.GetPlayerSelectedUnitData().unitName },
                    { "char_level", GameSettings.Instance.GetPlayerSelectedUnitData().Level},
                    { "char_health", GameSettings.Instance.GetPlayerSelectedUnitData().GetCurrentLevelData().health * 10 },
                    { "char_damage", GameSettings.Instance.GetPlayerSelectedUnitData().GetCurrentLevelData().damage * 10 },
                    { "char_combo_damage", comboDmg * 10 }
                };

                Analytics.Instance.BossEnd(bossParams);
            }
        }

        // The field is omitted for zero or negative counts, so the server sees no usedConsumables
        // key at all.
        if (usedConsumables > 0)
        {
            requestData.AddField("usedConsumables", usedConsumables);
        }
        requestData.AddField("myScore", br.myWins);
        requestData.AddField("opponentScore", br.opponentWins);

        // Sent only on a quit; a normal finish posts just the two scores.
        if (br.quit > 0) requestData.AddField("quit", 1);

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        Debug.Log(request.text);

        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> splitData = SplitDataFromRequest(requestText);

        // ProcessRequestResponse runs first, so chest, unlock and leaderboard keys are handled
        // before the player totals are overwritten by ParsePlayerData.
        ProcessRequestResponse(splitData);
        ParsePlayerData(splitData);

        waitingForSendBattleResults = false;
    }

    /// <summary>
    /// Unit upgrade, request ID 5: asks the server to upgrade unitID, paying with gems when
    /// upgradeWithGems is true, then plays success effects or routes the player to the shop
    /// depending on the status string.
    /// </summary>
    public IEnumerator IE_RequestUpgradeUnit( int unitID, bool upgradeWithGems ) 
    {

        requestFinished = false;
        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 5);
        requestData.AddField("unitID", unitID );
        requestData.AddField("upgradeWithGems", upgradeWithGems ? 1 : 0);

        WWW request = new WWW( WebSettings.requestHandlerAddr, requestData );
        yield return request;

        Debug.Log(request.text);

        string responseText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> splitData = SplitDataFromRequest(responseText);
        // Success needs both the key and the exact value "success"; a missing key goes to the
        // failure branch with no status-specific handling.
        if ( splitData.ContainsKey("requestUpgradeStatus") && splitData["requestUpgradeStatus"].Equals("success") )
        {
            Debug.Log("Upgrade succeeded");

            ParseCharLevelData(splitData);
            ParsePlayerData(splitData);

            // Called after ParsePlayerData has already lowered the coin total.
            CurrencyBar.Instance.SkipCoinsSoundEffect();

            // "upgradedWithGems" marks an instant upgrade, so the level-up animations play right
            // away; without it the upgrade is timed and only the upgrade sound plays here, the
            // animation coming later from IE_RequestCompleteUpgrade.
            if (splitData.ContainsKey("upgradedWithGems"))
            {
                if (AudioMenu.Instance != null)
                {
                    AudioManager.Instance.PlayEffect(AudioMenu.Instance.buy);
                }

                if (UIScreenController.IsCurrentScreen(UIScreenType.UpgradeScreen))
                {
                    UpgradeScreen upgradeScreen = Singleton<UIScreenController>.Instance.GetScreen<UpgradeScreen>(UIScreenType.UpgradeScreen);
                    upgradeScreen.CelebrateUnitAnimation();
                    upgradeScreen.InstantiatedUnitCard.PlayLevelUpAnimation();

                    if (!upgradeScreen.CheckComboUnlock())
                    {
                        upgradeScreen.PlayStatsUpgrade();
                    }
                }
            }
            else
            {
                // Timed upgrade path.
                if (AudioMenu.Instance != null)
                {
                    AudioManager.Instance.PlayEffect(AudioMenu.Instance.upgrade);
                }
            }
        }
        else
        {
            // Failure path: plays the no-money sound and resets the upgrade screen's coroutine
            // before looking at the reason.
            Debug.Log("Upgrade Failed");
            if (AudioMenu.Instance != null)
            {
                AudioManager.Instance.PlayEffect(AudioMenu.Instance.noMoney);
            }

            // Each reason selects a shop tab: "noGems" uses nav index 2 and the gem category,
            // "noMoney" uses nav index 1 and the coin category; if the shop is not showing the
            // code switches to it instead of clicking the tab.
            if (Singleton<UIScreenController>.Instance != null)
            {
                (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.UpgradeScreen) as UpgradeScreen).ResetUpgradeCoroutine();
                // Any other status string, or none, ends after the reset with no message shown.
                if (splitData.ContainsKey("requestUpgradeStatus"))
                {
                    if (splitData["requestUpgradeStatus"].Equals("noGems"))
                    {
                        (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).SetCategory(ShopItemType.gem);
                        if (UIScreenController.IsCurrentScreen(UIScreenType.Shop))
                        {
                            (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).OnNavBarClicked(2);
                        }
                        else
                        {
                            Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.Shop);
                        }
                        TextMessage.Instance.ShowMessage(I2.Loc.ScriptLocalization.Get("hintNoGems"));
                    }
                    else if (splitData["requestUpgradeStatus"].Equals("noMoney"))
                    {
                        (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).SetCategory(ShopItemType.coin);
                        if (UIScreenController.IsCurrentScreen(UIScreenType.Shop))
                        {
                            (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).OnNavBarClicked(1);
                        }
                        else
                        {
                            Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.Shop);
                        }
                        TextMessage.Instance.ShowMessage(I2.Loc.ScriptLocalization.Get("hintNoCoins"));
                    }
                    else if (splitData["requestUpgradeStatus"].Equals("upgradeInProgress"))
                    {
                        if(Singleton<UIScreenController>.Instance.currentScreen.screenType == UIScreenType.UpgradeScreen)
                        {
                            var upgradeScreen = (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.UpgradeScreen) as UpgradeScreen);
                            upgradeScreen.textMessage.ShowMessage(I2.Loc.ScriptLocalization.Get("upgradeInProgress"));
                        }
                    }
                }
            }
        }

        requestFinished = true;
    }

    /// <summary>
    /// Area unlock, request ID 6: the reply's unlockStatus and unlockArea keys are handled in
    /// ProcessRequestResponse, which unlocks the area locally on success.
    /// </summary>
    public IEnumerator IE_SendUnlockAreaRequest(int areaID)
    {
        waitingToUnlockNextArea = true;
        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 6);
        requestData.AddField("areaID", areaID);

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        Debug.Log(request.text);

        string responseText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> splitData = SplitDataFromRequest(responseText);

        // The flag is lowered only after the unlock has been applied, so a waiter sees the new
        // area state.
        ProcessRequestResponse(splitData);
        waitingToUnlockNextArea = false;
    }

    /// <summary>
    /// Finishes a timed unit upgrade, request ID 7; ParseCharLevelData schedules this call through
    /// TimeManager when an upgrade's completion timestamp lies in the future.
    /// </summary>
    public IEnumerator IE_RequestCompleteUpgrade(int unitID)
    {
        requestFinished = false;

        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 7);
        requestData.AddField("unitID", unitID);

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        Debug.Log(request.text);

        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        // Character data is parsed before the success check so the screens refreshed below already
        // see the new level.
        ParseCharLevelData(receivedData);

        // Success needs the exact value "ok" under updateChar; anything else still refreshes the
        // screens but skips celebration.
        bool success = false;
        if (receivedData.ContainsKey("updateChar"))
        {
            if (receivedData["updateChar"].Equals("ok"))
            {
                success = true;
            }
        }

        // Only one of the two screens is updated, and only if it is current; on any other screen
        // the new data waits until that screen is next shown.
        if (UIScreenController.IsCurrentScreen(UIScreenType.UpgradeScreen))
        {
            UpgradeScreen upgradeScreen = Singleton<UIScreenController>.Instance.GetScreen<UpgradeScreen>(UIScreenType.UpgradeScreen);
            upgradeScreen.SetUpgradeData(success);
            if (success)
            {
                upgradeScreen.CelebrateUnitAnimation();
                Debug.Log("Success PLAYING DOPICI");
                upgradeScreen.InstantiatedUnitCard.PlayLevelUpAnimation();

                if (!upgradeScreen.CheckComboUnlock())
                {
                    upgradeScreen.PlayStatsUpgrade();
                }
            }
        } else if (UIScreenController.IsCurrentScreen(UIScreenType.UnitSelection))
        {
            // Refreshed whether or not the server confirmed, so the list shows whatever
            // ParseCharLevelData stored.
            Singleton<UIScreenController>.Instance.GetScreen<UnitSelectionScreen>(UIScreenType.UnitSelection).RefreshInstantiatedUnitsData();
            if (success)
            {
                UnitMenuSettings current = Singleton<UIScreenController>.Instance.GetScreen<UnitSelectionScreen>(UIScreenType.UnitSelection).GetUnitMenuSettings(unitID);
                if (current != null)
                {
                    current.MyIdleManager.PlayCelebrationAnimation();
                    current.PlayLevelUpAnimation();
                }
            }
        }
        requestFinished = true;
    }

    /// <summary>
    /// Keep-alive, request ID 8: only the maintenance keys of the reply are used.
    /// </summary>
    public IEnumerator IE_RequestKeepAlive()
    {
        requestFinished = false;
        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 8);

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        // May load scene 0 if the server reports maintenance.
        CheckMaintenance(receivedData);

        Debug.Log("Keep Alive");

        requestFinished = true;
    }

    /// <summary>
    /// Chest purchase or claim, request ID 9: posts area, currency and chest type, and rarity when
    /// given; the result is handled by the chestStatus section of ProcessRequestResponse.
    /// </summary>
    public IEnumerator IE_RequestChestReward(int areaID, int currencyType, int chestType, int rarity = -1)
    {
        waitingForChestReward = true;

        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 9);
        requestData.AddField("areaID", areaID);
        requestData.AddField("currencyType", currencyType);
        requestData.AddField("chestType", chestType);

        // The rarity is sent one higher than the local value, e.g. local rarity 0 goes out as
        // chestRarity 1; the default -1 omits the field.
        if (rarity > -1)
        {
            requestData.AddField("chestRarity", rarity + 1);
        }

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        Debug.Log(request.text);

        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        // The flag is lowered only after the chest popup and analytics have run, which is what
        // SendChestRewardRequest relies on to block duplicates.
        ProcessRequestResponse(receivedData);

        waitingForChestReward = false;
    }

    /// <summary>
    /// Collects an area's generated coins, request ID 10; the field dc=1 asks for double coins.
    /// </summary>
    public IEnumerator IE_RequestClaimArea(int areaID, bool doubleCoins)
    {
        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 10);
        requestData.AddField("areaID", areaID);
        // Only true adds the field; false sends no dc key.
        if(doubleCoins)
        {
            requestData.AddField("dc", 1);
        }

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        Debug.Log(request.text);

        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        // Coins are parsed here and again inside ProcessRequestResponse; both write the same
        // value.
        ParseCoins(receivedData);
        ParseAreaData(receivedData);
        ProcessRequestResponse(receivedData);

        // The single claimed area is redrawn, not the whole map.
        if (UIScreenController.IsCurrentScreen(UIScreenType.WorldMap))
        {
            (Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap).UpdateArea(areaID);
        }
    }

    /// <summary>
    /// Refresh of all areas, request ID 11; ParseAreaData matches each areaN entry to a local area
    /// by type.
    /// </summary>
    public IEnumerator IE_RequestAreasData()
    {
        waitingForAreasData = true;

        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 11);

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        Debug.Log(request.text);

        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ParseAreaData(receivedData);

        // A full map redraw, unlike the single-area update after a claim.
        if (UIScreenController.IsCurrentScreen(UIScreenType.WorldMap))
        {
            (Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap).UpdateAreas();
        }
        waitingForAreasData = false;
    }

    /// <summary>
    /// Refresh of all unit data, request ID 12; also started after every successful chest opening.
    /// </summary>
    public IEnumerator IE_RequestCharactersData()
    {
        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 12);

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        Debug.Log(request.text);

        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ParseCharLevelData(receivedData);

        // Show is called again to rebuild the unit list from the new data.
        if (UIScreenController.IsCurrentScreen(UIScreenType.UnitSelection))
        {
            (Singleton<UIScreenController>.Instance.currentScreen as UnitSelectionScreen).Show();
        }
    }

    /// <summary>
    /// Tournament save, request ID 13; "free" adds the field free=1, otherwise no such key is sent.
    /// </summary>
    public IEnumerator IE_RequestSaveTournament(int areaID, int tournamentID, bool free = false)
    {
        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 13);
        requestData.AddField("areaID", areaID);
        requestData.AddField("tournamentID", tournamentID);

        if (free)
        {
            requestData.AddField("free", 1);
        }

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        Debug.Log(request.text);
        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        // A "saveStatus" of success with its saveIndex updates an open tournament list popup.
        ProcessRequestResponse(receivedData);
    }

    /// <summary>
    /// Claims several areas in one post, request ID 14.
    /// </summary>
    public IEnumerator IE_RequestClaimAreas(int[] areaIDs)
    {
        var requestData = new WWWForm();

        AddRequiredData(ref requestData, 14);

        // The same field name "areaIDs[]" is added once per id, so the server receives them as a
        // list; an empty array sends only the identity fields.
        for (int i = 0; i < areaIDs.Length; i++)
        {
            requestData.AddField("areaIDs[]", areaIDs[i]);
        }

        var request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        Debug.Log(request.text);

        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ParseCoins(receivedData);
        ParseAreaData(receivedData);

        if (UIScreenController.IsCurrentScreen(UIScreenType.WorldMap))
        {
            (Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap).UpdateAreas();
        }  
    }

    /// <summary>
    /// Pool cleanup, request ID 15; the reply text is not read.
    /// </summary>
    public IEnumerator IE_RequestPoolCleanup()
    {
        requestFinished = false;

        var requestData = new WWWForm();

        AddRequiredData(ref requestData, 15);

        var request = new WWW(WebSettings.requestHandlerAddr, requestData);

        yield return request;

        // requestFinished is set once the transfer completes, whatever the server answered.
        requestFinished = true;
    }

    /// <summary>
    /// Boss leaderboard for one area, request ID 16; the reply says which area it belongs to
    /// through bossleaderboardid.
    /// </summary>
    public IEnumerator IE_RequestBossLeaderboard(int areaID)
    {
        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 16);
        requestData.AddField("areaID", areaID);

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        Debug.Log(request.text);
        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ParseBossLeaderboardData(receivedData);
    }

    /// <summary>
    /// Boss rewards for all areas, request ID 17; ParseBossRewardData first resets every area's
    /// bossReward to -1.
    /// </summary>
    public IEnumerator IE_RequestBossRewardData()
    {
        waitingForReceiveBossRewards = true;

        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 17);

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        Debug.Log(request.text);

        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ParseBossRewardData(receivedData);

        waitingForReceiveBossRewards = false;
    }

    /// <summary>
    /// Global tuning values, request ID 18; any missing key keeps the value already held.
    /// </summary>
    public IEnumerator IE_RequestGlobalSettings()
    {
        waitingForReceiveGlobalSettings = true;

        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 18);

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        Debug.Log(request.text);

        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ParseGlobalSettings(receivedData);

        waitingForReceiveGlobalSettings = false;
    }

    /// <summary>
    /// Uploads the drops collected in the last fight, request ID 19, crediting experience to the
    /// selected unit.
    /// </summary>
    public IEnumerator IE_RequestAddDropData()
    {
        waitingForAddDropData = true;
        GameDropCollectedData data = GameSettings.Instance.dropCollectedData;

        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 19);

        // Collected amounts are floats cast to int, which truncates: 12.7 coins are sent as 12.
        requestData.AddField("addCoins", (int)data.coinsCollected);
        requestData.AddField("addDiamonds", (int)data.diamonsCollected);
        // Experience and bonus are truncated separately and then added, e.g. 30.9 plus 5.2 sends
        // 35.
        requestData.AddField("addExp", (int)data.expCollected + (int)data.expBonus);
        requestData.AddField("addForUnitID", GameSettings.Instance.selectedUnitUniqueID);

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        Debug.Log("RequestAddDropData:\n" + request.text);

        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ParsePlayerData(receivedData);
        waitingForAddDropData = false;
    }


    /// <summary>
    /// Records a finished tutorial step, request ID 20, and logs a tutorial analytics event if the
    /// server echoes tutorialState back.
    /// </summary>
    public IEnumerator IE_RequestCompleteTutorialState(TutorialState state)
    {
        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 20);

        requestData.AddField("tutorialState", (int)state);

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        // analytics

        int tutStep = -1;
      
        // Maps each state to an analytics step number; states not listed keep -1.
        switch(state)
        {
            case TutorialState.FirstGame: tutStep = 5; break;
            case TutorialState.MenuNickname: tutStep = 6; break;
            case TutorialState.MenuTourney1: tutStep = 7; break;
            case TutorialState.MenuTourney2: tutStep = 8; break;
            case TutorialState.MenuTourneyWon: tutStep = 10; break;
            case TutorialState.MenuConsumables: tutStep = 11; break;
            case TutorialState.MenuNextArea: tutStep = 12; break;
            case TutorialState.MenuRewardArea: tutStep = 13; break;
            case TutorialState.MenuChest: tutStep = 9; break;
        }

        if (state == TutorialState.MenuChest)
        {
            tutStep = 9;
        }

        // The logged state is the one stored before this reply; ParseTutorialState on the next
        // line then replaces it with the server's value.
        if (receivedData.ContainsKey("tutorialState"))
        {
            Analytics.Instance.logTutorialEvent(GameSettings.Instance.saveData.tutorialState.ToString(), tutStep);
        }
        ParseTutorialState(receivedData);
    }

    /// <summary>
    /// Shop catalogue, request ID 21; the platform field is 1 on Android and 0 elsewhere.
    /// </summary>
    public IEnumerator IE_RequestPurchasesData()
    {
        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 21);

        int platform = 0;

        // Every other runtime, the editors included, reports platform 0.
        if (Application.platform == RuntimePlatform.Android)
        {
            platform = 1;
        }

        requestData.AddField("platform", platform);

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;


        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);
        ParsePurchases(receivedData);
    }

    /// <summary>
    /// Free key claim, request ID 22; any key balance in the reply is picked up by ParseKeys inside
    /// ProcessRequestResponse.
    /// </summary>
    public IEnumerator IE_RequestFreeKey()
    {
        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 22);

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ProcessRequestResponse(receivedData);
    }

    /// <summary>
    /// Free gems claim, request ID 23; the FreeGemType enum value is sent as its integer.
    /// </summary>
    public IEnumerator IE_RequestFreeGems(FreeGemType type)
    {
        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 23);

        // Free type

        requestData.AddField("type", (int)type);

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ProcessRequestResponse(receivedData);
    }

    /// <summary>
    /// Chest price and content table, request ID 24; ParseChestData rebuilds the whole list.
    /// </summary>
    public IEnumerator IE_RequestChestData()
    {
        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 24);

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        Debug.Log(request.text);

        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ParseChestData(receivedData);
    }

    /// <summary>
    /// Area consumables, request ID 25; the reply's consumablesN keys are applied in
    /// ProcessRequestResponse.
    /// </summary>
    public IEnumerator IE_RequestConsumables(int areaID)
    {
        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 25);

        requestData.AddField("areaID", areaID);

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        Debug.Log(request.text);

        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ProcessRequestResponse(receivedData);
    }

    /// <summary>
    /// Sets an area's consumables, request ID 26, with the change count sent as "consumables".
    /// </summary>
    public IEnumerator IE_RequestSetConsumables(int areaID, int changes)
    {
        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 26);

        requestData.AddField("areaID", areaID);
        requestData.AddField("consumables", changes);

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        Debug.Log(request.text);

        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ProcessRequestResponse(receivedData);
    }

    /// <summary>
    /// Reports consumables spent on a tournament opponent, request ID 27; the reply is only logged.
    /// </summary>
    public IEnumerator IE_RequestConsumeConsumables(int areaID, int tournamentID, int opponentID, int consumables)
    {
        // Zero or negative counts send nothing.
        if (consumables <= 0) yield break;

        var requestData = new WWWForm();

        AddRequiredData(ref requestData, 27);

        requestData.AddField("areaID", areaID);
        requestData.AddField("tournamentID", tournamentID);
        requestData.AddField("opponentID", opponentID);
        requestData.AddField("consumables", consumables);

        var request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        Debug.Log(request.text);
    }

    /// <summary>
    /// Coin pack bought with gems, request ID 28; the buyMoney section of ProcessRequestResponse
    /// handles the result.
    /// </summary>
    public IEnumerator IE_RequestBuyMoney(int id)
    {
        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 28);
        requestData.AddField("id", id);

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ProcessRequestResponse(receivedData);
    }

    /// <summary>
    /// Sends a store receipt for validation, request ID 29, with a hashed payload built from
    /// platform and product id.
    /// </summary>
    public IEnumerator IE_RequestConsumeInApp(string receipt, int id)
    {
        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 29);

        int platform = 0;

        // Android and the macOS editor are both treated as platform 1 and get their receipt
        // Base64-encoded; other platforms send the receipt unchanged as platform 0.
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.OSXEditor)
        {
            platform = 1;
            receipt = Functions.Base64Encode(receipt);
        }

        requestData.AddField("receipt", receipt);
        requestData.AddField("id", id);
        requestData.AddField("platform", platform);
        // The payload is the SHA-1 hash of the platform number, a dot, the id and a fixed suffix,
        // e.g. platform 1 and id 5 hash "1.5" followed by the suffix; the server needs the same
        // rule for the values to match.
        requestData.AddField("payload", Functions.SHA1HashStringForUTF8String(platform.ToString() + "." + id.ToString() + ".PAYLOAD_SALT_PLACEHOLDER"));

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        Debug.Log(request.text);

        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        // Purchase UI and shop buttons are restored before the response is processed, so they come
        // back whether the purchase succeeded or not.
        Purchaser.Instance.ResetPurchaseGUI();

        if (Singleton<UIScreenController>.Instance != null)
        {
            (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).SetItemsBuyState(true);
        }

        ProcessRequestResponse(receivedData);
    }

    /// <summary>
    /// Challenge list, request ID 30; challengeDataRequested marks completion and the optional
    /// callback runs after parsing.
    /// </summary>
    public IEnumerator IE_RequestChallengesData(System.Action callback = null)
    {
        challengeDataRequested = false;

        var requestData = new WWWForm();

        AddRequiredData(ref requestData, 30);

        var request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        UnityEngine.Debug.Log(requestText);

        ParseChallengesData(receivedData);

        // Set before the callback so the callback can already see it as true.
        challengeDataRequested = true;

        if (callback != null) callback();
    }

    /// <summary>
    /// Joins a challenge, request ID 31; success or a currency shortfall is handled in
    /// ParseJoinChallenge before the callback runs.
    /// </summary>
    public IEnumerator IE_RequestJoinChallenge(int type, int id, System.Action callback = null)
    {
        var requestData = new WWWForm();

        AddRequiredData(ref requestData, 31);

        requestData.AddField("type", type);
        requestData.AddField("id", id);

        var request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        Debug.Log(requestText);

       ParseJoinChallenge(receivedData);

        if (callback != null) callback();
    }

    /// <summary>
    /// Posts a challenge score, request ID 32, with character, level, challenge type and round
    /// result; the reply is split but only logged.
    /// </summary>
    public IEnumerator IE_SendChallengeScore(int myCharID, int myCharLevel, ChallengeType challengeType, int roundResults)
    {
        var requestData = new WWWForm();

        AddRequiredData(ref requestData, 32);

        requestData.AddField("charId", myCharID);
        requestData.AddField("charLevel", myCharLevel);
        requestData.AddField("type", (int)challengeType); 
        requestData.AddField("score", roundResults);

        var request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        string requestText = RemoveLogsFromPHP(request.text);
        Debug.Log(requestText);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);
    }

    /// <summary>
    /// Claims a challenge reward, request ID 33, then shows the returned amounts on the
    /// ended-challenge state if one was given.
    /// </summary>
    public IEnumerator IE_RequestChallengeReward(int type, EndedChallengeState endedState)
    {
        var requestData = new WWWForm();

        AddRequiredData(ref requestData, 33);

        requestData.AddField("type", type);

        var request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        // Must run before ParseChallengesData: it also applies the new player balances through
        // ParsePlayerData.
        var rewards = ParseChallengeRewardData(receivedData);
        ParseChallengesData(receivedData);

        // A null endedState means the reward is claimed without any UI feedback.
        if (endedState != null)
        {
            endedState.EnableButton();
            endedState.ShowReward(rewards);
        }
    }

    /// <summary>
    /// Changes the player's consumables in a challenge, request ID 34; amount can be negative, zero
    /// sends nothing.
    /// </summary>
    public IEnumerator IE_RequestUpdateChallengeConsumables(int amount, int type)
    {
        // Ends before any request when the amount is 0.
        if (amount == 0) yield break;

        var requestData = new WWWForm();

        AddRequiredData(ref requestData, 34);

        requestData.AddField("type", type);
        requestData.AddField("amount", amount);

        var request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);
        UnityEngine.Debug.Log(requestText);

        // The local copy is only changed when the server answered "ok" and a challenge of that
        // type is held locally.
        if (receivedData.ContainsKey("addChallengeConsumables") && receivedData["addChallengeConsumables"].Equals("ok") && GameSettings.Instance.ContainsChallenge((ChallengeType)type))
        {
            var challengeData = GameSettings.Instance.GetChallengeData((ChallengeType)type);
            int myParticipantIndex = challengeData.MyPlayerDataIndex();
            var playerData = challengeData.playersData[myParticipantIndex];
            // The own entry is read, adjusted and stored back at the same index, e.g. 3 held plus
            // amount -1 leaves 2.
            playerData.consumables += amount;
            challengeData.playersData[myParticipantIndex] = playerData;
        }

        // Also applies any overall consumables total the reply carries.
        ParseConsumables(receivedData);
    }

    /// <summary>
    /// Checks whether a lobby named in an incoming request is still open, request ID 35, and passes
    /// the verdict to SocialManager.
    /// </summary>
    public IEnumerator IE_RequestLobbyAlive(FacebookRequest fr)
    {
        var requestData = new WWWForm();

        AddRequiredData(ref requestData, 35);

        requestData.AddField("id", fr.lobbyID);

        var request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        string requestText = RemoveLogsFromPHP(request.text);

        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ProcessLobbyActive(fr, receivedData);
    }

    /// <summary>
    /// Links a social account id, request ID 36; if the server answers with a different existing
    /// account, the local identity is replaced and the game reloads.
    /// </summary>
    public IEnumerator IE_RequestUpdateFBID(string id)
    {
        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 36);

        requestData.AddField("id", id);

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        Debug.Log(request.text);
        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        // Player data is applied before the rewrite check, so a rewrite then throws this data away
        // by reloading.
        ParsePlayerData(receivedData);

        // rewrite pid and secret
        if (receivedData.ContainsKey("rewriteID") && receivedData.ContainsKey("rewriteSecret"))
        {
            // int.Parse throws on a non-numeric rewriteID, which ends the coroutine before
            // anything is wiped.
            int newPlayerID = int.Parse(receivedData["rewriteID"]);
            string playerSecret = receivedData["rewriteSecret"];

            // Clears every PlayerPrefs key, not only the credentials, before the new pid and
            // secret are stored.
            PlayerPrefs.DeleteAll();

            SaveUserPid(newPlayerID);
            SaveUserSecret(playerSecret);
            PlayerPrefs.Save();

            // Called after PlayerPrefs.Save so the reload starts from the new identity.
            GameSettings.Instance.ReloadWholeGameNonStatic();
        }
    }

    /// <summary>
    /// Face theme option, request ID 37; only positive types are sent, and the popup is told false
    /// unless the reply holds "ok".
    /// </summary>
    public IEnumerator IE_RequestUpdateFaceTheme(int type)
    {
        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 37);

        // Zero or negative type posts only the identity fields.
        if (type > 0)
        {
            requestData.AddField("type", type);
        }

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        // A missing faceTheme key counts as failure, same as any value other than "ok".
        if (receivedData.ContainsKey("faceTheme"))
        {
            if(receivedData["faceTheme"].Equals("ok"))
            {
                PopupManager.Instance.optionsPopup.FaceThemeResponse(true, type);
            }
            else
            {
                PopupManager.Instance.optionsPopup.FaceThemeResponse(false, type);
            }
        }
        else
        {
            PopupManager.Instance.optionsPopup.FaceThemeResponse(false, type);
        }
    }

    /// <summary>
    /// Rank-up reward, request ID 38; balances are only updated when rankReward is "success".
    /// </summary>
    public IEnumerator IE_RequestRankUpReward(int rank)
    {
        waitingForRankReward = true;

        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 38);

        requestData.AddField("rank", rank);

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        string requestText = RemoveLogsFromPHP(request.text);
        Debug.Log(requestText);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        if (receivedData.ContainsKey("rankReward"))
        {
            if(receivedData["rankReward"].Equals("success"))
            {
                ParsePlayerData(receivedData);
            }
        }

        // The gem and key pause states are set whatever the outcome, before the waiting flag
        // drops.
        CurrencyBar.Instance.SetGemsPauseState(true);
        CurrencyBar.Instance.SetKeysPauseState(true);
        waitingForRankReward = false;
    }

    /// <summary>
    /// Full player data refresh, request ID 39.
    /// </summary>
    public IEnumerator IE_RequestPlayerData()
    {
        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 39);

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        string requestText = RemoveLogsFromPHP(request.text);
        Debug.Log(requestText);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ParsePlayerData(receivedData);
    }

    /// <summary>
    /// Collects a chest reward, request ID 40; its result is only reported through
    /// collectChestRewardSuccess.
    /// </summary>
    public IEnumerator IE_RequestCollectChestReward()
    {
        collectChestRewardSuccess = false;
        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 40);

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        Debug.Log(request.text);
        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        // Exact "success" is required; the flag stays false otherwise.
        if(receivedData.ContainsKey("collectChestRewardStatus"))
        {
            if(receivedData["collectChestRewardStatus"].Equals("success"))
            {
                collectChestRewardSuccess = true;
            }
        }
    }

    /// <summary>
    /// Unclaimed chest rewards, request ID 41, handled through the chestStatus and currency
    /// sections of ProcessRequestResponse.
    /// </summary>
    public IEnumerator IE_RequestUnclaimedChestReward()
    {
        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 41);

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        Debug.Log(request.text);

        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ProcessRequestResponse(receivedData);
    }

    /// <summary>
    /// Score leaderboard, request ID 42; ProcessRequestResponse rebuilds leaderboardScoreData from
    /// the sl0, sl1, ... keys.
    /// </summary>
    public IEnumerator IE_RequestScoreLeaderboard()
    {
        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 42);

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        Debug.Log(request.text);

        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ProcessRequestResponse(receivedData);
    }

    /// <summary>
    /// Sends the saved-state flags, request ID 43, but only when they differ from the last snapshot
    /// sent or none was sent yet.
    /// </summary>
    public IEnumerator IE_RequestUpdateSavedStates()
    {
        // The order of these 23 Adds is the wire order: position n becomes character n of the
        // states string and must match the indices read back in ParseSavedStates.
        var data = GameSettings.Instance.saveData;
        var currentStates = new List<bool>();
        currentStates.Add(data.savedTournament);
        currentStates.Add(data.saveTutorialShowed);
        currentStates.Add(data.cageTutorialShowed);
        currentStates.Add(data.teslaTutorialShowed);
        currentStates.Add(data.freezeTutorialShowed);
        currentStates.Add(data.upgradeTutorialShowed);
        currentStates.Add(data.comboTutorialShowed);
        currentStates.Add(data.firstComboUnlocked);
        currentStates.Add(data.playPressedAtLeastOnce);
        currentStates.Add(data.chestUnlockPopupShowed);
        currentStates.Add(data.rateUsAfterBossShowed);
        currentStates.Add(data.rateUsArea4Showed);
        currentStates.Add(data.areaDefeatedTutorialShowed);
        currentStates.Add(data.bossTutorialHandShowed);
        currentStates.Add(data.leaderboardTutorialHandShowed);
        currentStates.Add(data.leaderboardPopupShowed);
        currentStates.Add(data.playedBossFight);
        currentStates.Add(data.hasLinkedFacebook);
        currentStates.Add(data.notificationsShowedAfterUpgrade);
        currentStates.Add(data.starterPackClaimed);
        currentStates.Add(data.showedBossTutorial);
        currentStates.Add(data.challengeTutorialShowed);
        currentStates.Add(data.multiplayerTutorialShowed);

        // Compares the new snapshot with the previous one item by item and stops at the first
        // difference.
        bool shouldUpdate = false;

        // Bounded by the old list's length, which is 0 on the first call and 23 afterwards, so
        // indexing currentStates stays in range.
        for (int i = 0; i < statesList.Count; i++)
        {
            if (statesList[i] != currentStates[i])
            {
                shouldUpdate = true;
                break;
            }
        }

        // First call: nothing to compare against, so it always sends.
        if (statesList.Count == 0)
        {
            shouldUpdate = true;
        }

        if (shouldUpdate)
        {
            // The snapshot is replaced before the request, so if the post fails the same flags are
            // not re-sent until one of them changes.
            statesList = currentStates;
            string states = string.Empty;

            // Builds one character per flag, e.g. true, false, true, ... gives "101...".
            for (int i = 0; i < statesList.Count; i++)
            {
                states += statesList[i] == false ? "0" : "1";
            }

            WWWForm requestData = new WWWForm();

            AddRequiredData(ref requestData, 43);

            requestData.AddField("states", states);

            WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
            yield return request;

            Debug.Log(request.text);
            string requestText = RemoveLogsFromPHP(request.text);
            Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

            ProcessRequestResponse(receivedData);
        }
    }

    /// <summary>
    /// Challenge leaderboard, request ID 44; parsed from the cl0, cl1, ... keys in
    /// ProcessRequestResponse.
    /// </summary>
    public IEnumerator IE_RequestChallengeLeaderboard()
    {
        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 44);

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        Debug.Log(request.text);

        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ProcessRequestResponse(receivedData);
    }

    /// <summary>
    /// Push token update, request ID 45; the reply is only logged.
    /// </summary>
    public IEnumerator IE_UpdateGCMID(string gcmid)
    {
        WWWForm requestData = new WWWForm();

        AddRequiredData(ref requestData, 45);

        requestData.AddField("gcmid", gcmid);

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        Debug.Log(request.text);
    }

    /// <summary>
    /// Waits one frame and sends nothing; SaveAndUpdateIOSDeviceToken returns this coroutine.
    /// </summary>
    public IEnumerator IE_UpdateIosDeviceToken()
    {
        yield return null;
    }

    /// <summary>
    /// Reports consumables spent in a challenge match, request ID 47; nothing is sent for zero or
    /// negative counts and the reply is only logged.
    /// </summary>
    public IEnumerator IE_RequestConsumeChalengeConsumables(int opponentID, int usedConsumables, int challengeID, int challengeType)
    {
        if (usedConsumables <= 0) yield break;

        var requestData = new WWWForm();

        AddRequiredData(ref requestData, 47);

        requestData.AddField("opponentID", opponentID);
        requestData.AddField("usedConsumables", usedConsumables);
        requestData.AddField("challengeID", challengeID);
        requestData.AddField("challengeType", challengeType);

        var request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        Debug.Log(request.text);
    }

    /// <summary>
    /// Results of the last challenge round, request ID 48, stored in
    /// leaderboardChallengeResultsData.
    /// </summary>
    public IEnumerator IE_RequestChallengeLeaderboardResults()
    {
        var requestData = new WWWForm();

        AddRequiredData(ref requestData, 48);

        var request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ParseChallengeLeaderboardResults(receivedData);

        Debug.Log(request.text);
    }

    /// <summary>
    /// Daily bonus claim, request ID 49; the dailyBonusRequest section of ProcessRequestResponse
    /// applies cards and currency.
    /// </summary>
    public IEnumerator IE_RequestDailyBonus()
    {
        var requestData = new WWWForm();

        AddRequiredData(ref requestData, 49);

        var request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ProcessRequestResponse(receivedData);

        Debug.Log(request.text);
    }

    /// <summary>
    /// Claims one mail reward, request ID 50; the mailReward and mailID keys drive the news popup
    /// in ProcessRequestResponse.
    /// </summary>
    public IEnumerator IE_RequestMailReward(int mailID)
    {
        var requestData = new WWWForm();

        AddRequiredData(ref requestData, 50);

        requestData.AddField("mailID", mailID);

        var request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ProcessRequestResponse(receivedData);

        Debug.Log(request.text);
    }

    /// <summary>
    /// Mail list, request ID 51; ParseMailRewards replaces GameSettings.mails.
    /// </summary>
    public IEnumerator IE_RequestMailRewards()
    {
        var requestData = new WWWForm();

        AddRequiredData(ref requestData, 51);

        var request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);

        ParseMailRewards(receivedData);
        Debug.Log(request.text);
    }

    /// <summary>
    /// Selects a skin for a character, request ID 52; the reply is only logged.
    /// </summary>
    public IEnumerator IE_RequestSkinUpdate(int charID, int skin)
    {
        var requestData = new WWWForm();

        AddRequiredData(ref requestData, 52);
        requestData.AddField("charID", charID);
        requestData.AddField("skin", skin);

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        Debug.Log(request.text);
    }

    /// <summary>
    /// Buys a skin, request ID 53; on "ok" the skin popup is told of success, on "nocurrency" the
    /// popup closes and the shop opens on the currency the skin costs.
    /// </summary>
    public IEnumerator IE_RequestBuySkin(int charID, int skin)
    {
        var requestData = new WWWForm();

        AddRequiredData(ref requestData, 53);
        requestData.AddField("charID", charID);
        requestData.AddField("skin", skin);

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        Debug.Log(request.text);

        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);
        bool status = false;

        // Only "ok" sets status true; "nocurrency" and other values leave it false.
        if (receivedData.ContainsKey("buySkinStatus"))
        {
            if (receivedData["buySkinStatus"].Equals("ok"))
            {
                status = true;
            }
            else if (receivedData["buySkinStatus"].Equals("nocurrency"))
            {
                
                PopupManager.Instance.CanHide = true;
                PopupManager.Instance.HideActualPopupByTappingElsewhere();
                    
                // Looks up the skin by skin id and character id to decide which shop tab to open.
                var skinData = GameSettings.Instance.GetCharacterSkinInfo(skin, charID);

                // A coin price above 0 selects coins, otherwise gems.
                ShopItemType itemType = skinData.coins > 0 ? ShopItemType.coin : ShopItemType.gem;

                (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).SetCategory(itemType);
                Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.Shop);
            }
        }

        // Runs for every outcome; after the "nocurrency" branch the popup may already be closed,
        // in which case this is skipped.
        if (PopupManager.Instance.GetActualPopup is SkinPopup)
        {
            (PopupManager.Instance.GetActualPopup as SkinPopup).RequestStatus(status);
        }

        // Balances are applied last, after the popup has been notified.
        ParsePlayerData(receivedData);
    }

    /// <summary>
    /// Skin offer counts, request ID 54; ParseSkinOffers clears the list even when the reply
    /// carries no offers.
    /// </summary>
    public IEnumerator IE_RequestSkinOffers()
    {
        var requestData = new WWWForm();

        AddRequiredData(ref requestData, 54);

        WWW request = new WWW(WebSettings.requestHandlerAddr, requestData);
        yield return request;

        string requestText = RemoveLogsFromPHP(request.text);
        Dictionary<string, string> receivedData = SplitDataFromRequest(requestText);


        ParseSkinOffers(receivedData);
        Debug.Log(request.text);
    }

    /// <summary>
    /// Stores the push token locally and saves before sending it, so it is kept even if the request
    /// fails.
    /// </summary>
    public void SaveAndUpdateGCMID(string gcmid)
    {
        GameSettings.Instance.playerData.gcmid = gcmid;
        GameSettings.Instance.SaveAll();
        StartCoroutine(IE_UpdateGCMID(gcmid));
    }

    /// <summary>
    /// Returns the started coroutine so a caller can yield on it.
    /// </summary>
    public Coroutine SaveAndUpdateIOSDeviceToken()
    {
        return StartCoroutine(IE_UpdateIosDeviceToken());
    }

    public void RequestConsumeChalengeConsumables(int opponentID, int usedConsumables, int challengeID, int challengeType)
    {
        StartCoroutine(IE_RequestConsumeChalengeConsumables(opponentID, usedConsumables, challengeID, challengeType));
    }

    /// <summary>
    /// Shared reply handler: each block checks for its own key and acts only when present, so the
    /// same method serves chest, unlock, save, shop, leaderboard and daily-bonus replies, and also
    /// re-parses character, currency and consumable data found in any reply.
    /// </summary>
    void ProcessRequestResponse(Dictionary<string, string> receivedData)
    {
        // The mailID key must accompany mailReward whenever the news popup is showing, or
        // int.Parse throws; without the popup, mailID is not read.
        if (receivedData.ContainsKey("mailReward"))
        {
            if (receivedData["mailReward"].Equals("success"))
            {
                if (PopupManager.Instance.IsShowingPopUp && PopupManager.Instance.GetActualPopup is NewsPopup)
                {
                    int id = int.Parse(receivedData["mailID"]);
                    (PopupManager.Instance.GetActualPopup as NewsPopup).CollectMailReward(id);
                }
            }
            else
            {
                if (PopupManager.Instance.IsShowingPopUp && PopupManager.Instance.GetActualPopup is NewsPopup)
                {
                    int id = int.Parse(receivedData["mailID"]);
                    (PopupManager.Instance.GetActualPopup as NewsPopup).CollectFailed(id);
                }
            }
        }

        // A chestStatus reply must also carry chestType, which is parsed before the status is
        // checked.
        if (receivedData.ContainsKey("chestStatus"))
        {

            // Parsed for every status, including "nocurrency", where it is not used.
            ChestType receivedChestType = (ChestType)int.Parse(receivedData["chestType"]);

            // Not enough currency: opens the shop on the gem tab, clicking nav index 2 if the shop
            // is already current.
            if (receivedData["chestStatus"].Equals("nocurrency"))
            {
                if (Singleton<UIScreenController>.Instance != null)
                {
                    (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).SetCategory(ShopItemType.gem);
                    if (UIScreenController.IsCurrentScreen(UIScreenType.Shop))
                    {
                        (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).OnNavBarClicked(2);
                    }
                    else
                    {
                        Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.Shop);
                    }
                }
            }
            else if (receivedData["chestStatus"].Equals("failed"))
            {
                // On failure each chest type re-enables its own trigger: the boss popup's claim,
                // the shop's buy buttons, or the challenge leaderboard's claim.
                if (receivedChestType == ChestType.boss)
                {
                    if (PopupManager.Instance.GetActualPopup is BossPopup)
                    {
                        (PopupManager.Instance.GetActualPopup as BossPopup).UpdateExecuteClaim(false);
                    }
                }
                else if (receivedChestType == ChestType.shop)
                {
                    if (Singleton<UIScreenController>.Instance != null)
                    {
                        (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).SetItemsBuyState(true);
                    }
                }
                else if (receivedChestType == ChestType.challenge)
                {
                    if (PopupManager.Instance.GetActualPopup is ChallengePopup)
                    {
                        ((PopupManager.Instance.GetActualPopup as ChallengePopup).tabs[2] as LeaderboardTab).leaderboard.OnFailedClaim();
                    }
                }
            }
            else if (receivedData["chestStatus"].Equals("success"))
            {
                // Success needs chestRarity and chestArea keys as well; a missing one throws here.
                ChestRarity receivedChestRarity = (ChestRarity)int.Parse(receivedData["chestRarity"]);
                int receivedChestArea = int.Parse(receivedData["chestArea"]);

                // Area chests from area 0 are treated as the free reward chest from the shop.
                if (receivedChestType == ChestType.area)
                {
                    // ParseAreaData runs here for the free chest, and the check further down skips
                    // its second call for this case, so area data is parsed once.
                    if (receivedChestArea == 0)
                    {
                        ParseAreaData(receivedData);
                        if (Singleton<UIScreenController>.Instance != null)
                        {
                            (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).SetItemsBuyState(true);
                            (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).SetFreeChestState(true);
                        }

                        Analytics.Instance.logFreeChest("Free Reward Chest", Currency.free, 0);

                        var chestActionParams = new Dictionary<string, object>()
                        {
                            { "action_type", "open" },
                            { "chest_type", "area" },
                            { "keys_used", string.Empty }
                        };
                        Analytics.Instance.ChestAction(chestActionParams);
                    }
                    else
                    {
                        var chestActionParams = new Dictionary<string, object>()
                        {
                            { "action_type", "open" },
                            { "chest_type", "area" },
                            { "keys_used", string.Empty }
                        };
                        Analytics.Instance.ChestAction(chestActionParams);
                    }
                }
                else if (receivedChestType == ChestType.boss)
                {
                    // -1 is the same "no reward" value that ParseBossRewardData resets every area
                    // to, so the claimed boss chest no longer shows as pending.
                    GameSettings.Instance.areas[receivedChestArea].bossReward = -1;

                    var chestActionParams = new Dictionary<string, object>()
                    {
                        { "action_type", "bought" },
                        { "chest_type", "boss" },
                        { "keys_used", string.Empty }
                    };
                    Analytics.Instance.ChestAction(chestActionParams);
                }
                else if (receivedChestType == ChestType.shop)
                {
                    if (Singleton<UIScreenController>.Instance != null)
                    {
                        (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).SetItemsBuyState(true);
                    }

                    // Finds the shop product whose id equals the rarity, then the chest table
                    // entry with that id to log its gem price; ParseChestData sets each entry's id
                    // to its position, so rarity n matches the n-th chest.
                    for (int i = 0; i < Purchaser.Instance.iapList.Count; i++)
                    {
                        var product = Purchaser.Instance.iapList[i];
                        if (product.type == ShopItemType.chest && product.id == (int)receivedChestRarity)
                        {
                            int gemsPrice = 0;
                            // If no chest entry matches, the price is logged as 0.
                            for (int j = 0; j < GameSettings.Instance.chestData.Count; j++)
                            {
                                if (GameSettings.Instance.chestData[j].id == (int)receivedChestRarity)
                                {
                                    gemsPrice = GameSettings.Instance.chestData[j].gemsPrice;
                                    break;
                                }
                            }

                            Analytics.Instance.logPurchaseEvent(product.productName.ToUpper(), Currency.gems, gemsPrice, "shop");

                            var chestActionParams = new Dictionary<string, object>()
                            {
                                { "action_type", "bought" },
                                { "chest_type", product.productName },
                                { "keys_used", string.Empty}
                            };
                            Analytics.Instance.ChestAction(chestActionParams);
                            break;
                        }
                    }
                }
                else if (receivedChestType == ChestType.pack)
                {
                    // Starter pack: plays the buy sound, records analytics and marks the pack
                    // claimed in saved data, saving right away.
                    AudioManager.Instance.PlayEffect(AudioMenu.Instance.buy);

                    var chestActionParams = new Dictionary<string, object>()
                    {
                        { "action_type", "bought" },
                        { "chest_type", "starter pack" },
                        { "keys_used", string.Empty}
                    };
                    Analytics.Instance.ChestAction(chestActionParams);
                    GameSettings.Instance.saveData.starterPackClaimed = true;
                    GameSettings.Instance.SaveAll();
                }
                else if (receivedChestType == ChestType.challenge)
                {
                    // Challenge chest: resets the leaderboard tab timer, closes the challenge
                    // popup, and clears the stored round results after logging.
                    if (PopupManager.Instance.GetActualPopup is ChallengePopup)
                    {
                        ((PopupManager.Instance.GetActualPopup as ChallengePopup).tabs[2] as LeaderboardTab).leaderboard.ResetRequestTimer();
                        PopupManager.Instance.CanHide = true;
                        PopupManager.Instance.HideActualPopupByTappingElsewhere();
                    }

                    var chestActionParams = new Dictionary<string, object>()
                    {
                        { "action_type", "open" },
                        { "chest_type", "challenge" },
                        { "keys_used", string.Empty }
                    };
                    Analytics.Instance.ChestAction(chestActionParams);

                    // Cleared even when no challenge popup was open.
                    GameSettings.Instance.leaderboardChallengeResultsData.Clear();
                }

                // Every successful chest type shows the opening popup with the full reply, which
                // holds the contents.
                PopupManager.Instance.ShowChestOpenPopup(receivedChestType, receivedChestRarity, receivedData);

                // Skipped only for the area-0 free chest, already parsed above.
                if (!(receivedChestType == ChestType.area && receivedChestArea == 0))
                {
                    ParseAreaData(receivedData);
                }

                if (UIScreenController.IsCurrentScreen(UIScreenType.WorldMap))
                {
                    (Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap).UpdateAreas();
                }

                // Unit cards may have changed, so character data is fetched again; this starts a
                // new request without waiting for it.
                SendCharactersDataRequest();
            }
        }

        // Area unlock result; success requires an unlockArea key with the new area's index.
        if (receivedData.ContainsKey("unlockStatus"))
        {
            if (receivedData["unlockStatus"].Equals("success"))
            {
                Debug.Log("Unlock ok");
                int receivedAreaID = int.Parse(receivedData["unlockArea"]);
                GameSettings.Instance.UnlockArea(receivedAreaID);

                // Logs the previous area as completed, e.g. unlockArea 3 logs "Area: 2".
                Analytics.Instance.logTournamentDoneEvent("Area: " + (receivedAreaID - 1).ToString());

                if (Singleton<UIScreenController>.Instance != null)
                {
                    if (UIScreenController.IsCurrentScreen(UIScreenType.WorldMap))
                    {
                        (Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap).UpdateArea(receivedAreaID);
                    }
                }

                GameSettings.Instance.CheckAreaAchievements();
            }
            else
            {
                Debug.Log("Unlock Failed");
            }
        }

        // These run on every reply passed here; each one does nothing when its key is absent.
        ParseCharLevelData(receivedData);
        ParseCoins(receivedData);
        ParseGems(receivedData);
        ParseKeys(receivedData);
        ParseConsumables(receivedData);

        // On success saveIndex must be present; it is forwarded to an open tournament list popup.
        if (receivedData.ContainsKey("saveStatus"))
        {
            if (receivedData["saveStatus"].Equals("success"))
            {
                int saveTourneyId = int.Parse(receivedData["saveIndex"]);

                if (PopupManager.Instance.GetActualPopup is TourneyListPopup)
                {
                    (PopupManager.Instance.GetActualPopup as TourneyListPopup).UpdateSaveStatus(saveTourneyId);
                }
            }
        }

        // "consumables" is also read by ParseConsumables above as the player's total; here it only
        // signals that per-area keys consumables0, consumables1, ... may follow.
        if (receivedData.ContainsKey("consumables"))
        {
            for (int i = 0; i < GameSettings.Instance.areas.Length; i++)
            {
                string key = "consumables" + i.ToString();
                if (receivedData.ContainsKey(key))
                {
                    GameSettings.Instance.areas[i].activeConsumables = int.Parse(receivedData[key]);

                    if (Singleton<UIScreenController>.Instance != null)
                    {
                        if (UIScreenController.IsCurrentScreen(UIScreenType.WorldMap))
                        {
                            (Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap).areas[i].UpdateConsumables();
                        }
                    }

                    // Stops at the first area index that has a key, so one reply updates at most
                    // one area's active consumables.
                    break;
                }
            }
        }

        // Coin pack result: shop buttons are re-enabled and the last bought coins id read before
        // checking the outcome.
        if (receivedData.ContainsKey("buyMoney"))
        {
            int coinsID = -1;

            if (Singleton<UIScreenController>.Instance != null)
            {
                (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).SetItemsBuyState(true);

                // Stays -1 when no UI controller exists, which skips the analytics search below.
                coinsID = (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).LastCoinsIDPurchased;
            }

            if (receivedData["buyMoney"].Equals("ok"))
            {
                // Analytics IAP
                if (coinsID > -1)
                {
                    // Searches the catalogue for the coin product with that id and logs its
                    // rewardGems value as the gem amount.
                    for (int i = 0; i < Purchaser.Instance.iapList.Count; i++)
                    {
                        var product = Purchaser.Instance.iapList[i];
                        if (product.type == ShopItemType.coin && product.id == coinsID)
                        {
                            Analytics.Instance.logPurchaseEvent(product.productName.ToUpper(), Currency.gems, product.rewardGems, "shop");
                            break;
                        }
                    }
                }
            }
            else if (receivedData["buyMoney"].Equals("nocurrency"))
            {
                (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).SetCategory(ShopItemType.gem);
                if (UIScreenController.IsCurrentScreen(UIScreenType.Shop))
                {
                    (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).OnNavBarClicked(2);
                }
                else
                {
                    Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.Shop);
                }
            }
        }

        // Rebuilds the score leaderboard from sl0, sl1, ... until the first missing index; each
        // value is "playerID[-fbID],name,score,rankDifference,badge,serverRank".
        if (receivedData.ContainsKey("scoreLeaderboard"))
        {
            GameSettings.Instance.leaderboardScoreData.Clear();
            int rank = 1;

            // No upper bound: the loop ends only at the first gap in the key sequence.
            for (int i = 0; ; i++)
            {
                string key = "sl" + i.ToString();
                if (receivedData.ContainsKey(key))
                {
                    string pieceData = receivedData[key];

                    // Names cannot contain commas or every later field shifts, and no value can
                    // contain ':' or ';' because SplitDataFromRequest would drop the pair.
                    string[] pieces = pieceData.Split(',');
                    LeaderboardRecord record = new LeaderboardRecord();

                    // "42-1001" gives playerID 42 and fbID 1001; a first field with more than one
                    // dash leaves both at their defaults.
                    if (pieces[0].Contains("-"))
                    {
                        string[] ids = pieces[0].Split('-');

                        if (ids.Length == 2)
                        {
                            int.TryParse(ids[0], out record.playerID);
                            long.TryParse(ids[1], out record.fbID);
                        }
                    }
                    else
                    {
                        int.TryParse(pieces[0], out record.playerID);
                    }

                    record.name = pieces[1];
                    int.TryParse(pieces[2], out record.score);
                    record.rank = rank++;
                    int.TryParse(pieces[3], out record.rankDifference);
                    int.TryParse(pieces[4], out record.badge);

                    int serverRank = 0;
                    int.TryParse(pieces[5], out serverRank);

                    // A positive server rank replaces the running counter, e.g. entry 0 with
                    // serverRank 57 is shown as rank 57; 0 keeps the counter value.
                    if (serverRank > 0)
                    {
                        record.rank = serverRank;
                    }

                    // player badge doesnt work well with native plugin
                    if (i == 100)
                    {
                        // The entry at index 100 takes the local player's own badge instead of the
                        // sent one.
                        record.badge = GameSettings.Instance.playerData.badge;
                    }
                    GameSettings.Instance.leaderboardScoreData.Add(record);
                }
                else
                {
                    break;
                }
            }
        }

        // Challenge leaderboard from cl0, cl1, ...: same first six fields as the score board plus
        // count and exp at positions 6 and 7.
        if (receivedData.ContainsKey("challengeLeaderboard"))
        {
            GameSettings.Instance.leaderboardChallengeData.Clear();
            int rank = 1;

            for (int i = 0; ; i++)
            {
                string key = "cl" + i.ToString();
                if (receivedData.ContainsKey(key))
                {
                    string pieceData = receivedData[key];
                    string[] pieces = pieceData.Split(',');
                    LeaderboardRecord record = new LeaderboardRecord();

                    if (pieces[0].Contains("-"))
                    {
                        string[] ids = pieces[0].Split('-');

                        if (ids.Length == 2)
                        {
                            int.TryParse(ids[0], out record.playerID);
                            long.TryParse(ids[1], out record.fbID);
                        }
                    }
                    else
                    {
                        int.TryParse(pieces[0], out record.playerID);
                    }

                    record.name = pieces[1];
                    int.TryParse(pieces[2], out record.score);
                    record.rank = rank++;
                    int.TryParse(pieces[3], out record.rankDifference);
                    int.TryParse(pieces[4], out record.badge);

                    int serverRank = 0;
                    int.TryParse(pieces[5], out serverRank);

                    if (serverRank > 0)
                    {
                        record.rank = serverRank;
                    }

                    // An 8-field entry is required; fewer fields throw an index error on pieces[6]
                    // or pieces[7].
                    int.TryParse(pieces[6], out record.count);

                    int.TryParse(pieces[7], out record.exp);

                    // Exp 0, whether sent or unparsable, is replaced by the local player's
                    // experience.
                    if (record.exp == 0)
                    {
                        record.exp = GameSettings.Instance.playerData.exp;
                    }

                    // player badge doesnt work well with native plugin
                    if (i == 100)
                    {
                        record.badge = GameSettings.Instance.playerData.badge;
                    }

                    GameSettings.Instance.leaderboardChallengeData.Add(record);
                }
                else
                {
                    break;
                }
            }
        }

        // "seasonDuration,lastStart" as two integers.
        if (receivedData.ContainsKey("challengeSettings"))
        {
            string pieceData = receivedData["challengeSettings"];
            string[] pieces = pieceData.Split(',');

            GameSettings.Instance.challengeLeaderboardSettings.seasonDuration = int.Parse(pieces[0]);
            GameSettings.Instance.challengeLeaderboardSettings.lastStart = int.Parse(pieces[1]);
        }

        // On success the claim day is set to the current server time, then at most one card slot
        // and any currency are applied.
        if (receivedData.ContainsKey("dailyBonusRequest"))
        {
            if(receivedData["dailyBonusRequest"].Equals("success"))
            {
                // Set locally from TimeManager rather than from the reply.
                GameSettings.Instance.saveData.dailyBonusLastDay = Singleton<TimeManager>.Instance.ServerTime;
                string randomCharDataKey = string.Empty;

                // Checked in order common, rare, epic; if several keys are present only the first
                // is used.
                if(receivedData.ContainsKey("dailyCommon"))
                {
                    randomCharDataKey = "dailyCommon";
                }
                else if(receivedData.ContainsKey("dailyRare"))
                {
                    randomCharDataKey = "dailyRare";
                }
                else if(receivedData.ContainsKey("dailyEpic"))
                {
                    randomCharDataKey = "dailyEpic";
                }

                // The key name is always longer than 2 characters once chosen, so this simply
                // tests that one of the three keys was found.
                if(randomCharDataKey.Length > 2)
                {
                    // Value "charID-count", e.g. "12-3" gives charID 12 and count 3.
                    int charID = int.Parse(receivedData[randomCharDataKey].Split('-')[0]);
                    int charCount = int.Parse(receivedData[randomCharDataKey].Split('-')[1]);

                    // The slot written is chosen by the unit's own rarity, not by which key
                    // carried it.
                    Rarity charRarity = GameSettings.Instance.GetUnitData(charID).unitRarity;

                    if(charRarity == Rarity.Common)
                    {
                        GameSettings.Instance.saveData.dailyCommonID = charID;
                        GameSettings.Instance.saveData.dailyCommonCount = charCount;
                    }
                    else if(charRarity == Rarity.Rare)
                    {
                        GameSettings.Instance.saveData.dailyRareID = charID;
                        GameSettings.Instance.saveData.dailyRareCount = charCount;
                    }
                    else if(charRarity == Rarity.Epic)
                    {
                        GameSettings.Instance.saveData.dailyEpicID = charID;
                        GameSettings.Instance.saveData.dailyEpicCount = charCount;
                    }
                   
                    // Saved before the popup shows the card.
                    GameSettings.Instance.SaveAll();

                    if(PopupManager.Instance.GetActualPopup is DailyBonusPopup)
                    {
                        (PopupManager.Instance.GetActualPopup as DailyBonusPopup).CollectCard(charID, charCount);
                    }
                }

                // currency
                if(receivedData.ContainsKey("dailyCoins"))
                {
                    if(PopupManager.Instance.GetActualPopup is DailyBonusPopup)
                    {
                        // Coin bar updates pause for 1.2 seconds while the popup shows the
                        // collected currency; gems below do the same.
                        CurrencyBar.Instance.PauseCoinsUpdate(1.2f);
                        (PopupManager.Instance.GetActualPopup as DailyBonusPopup).CollectCurrency(Currency.coins);
                    }
                }

                if(receivedData.ContainsKey("dailyGems"))
                {
                    if(PopupManager.Instance.GetActualPopup is DailyBonusPopup)
                    {
                        CurrencyBar.Instance.PauseGemsUpdate(1.2f);
                        (PopupManager.Instance.GetActualPopup as DailyBonusPopup).CollectCurrency(Currency.gems);
                    }
                }
            }
            else
            {
                // Any status other than "success" tells the daily bonus popup the claim failed.
                if(PopupManager.Instance.GetActualPopup is DailyBonusPopup)
                {
                    (PopupManager.Instance.GetActualPopup as DailyBonusPopup).CollectFailed();
                }
            }
        }

        // Substring match, so any value containing "success" reports the local experience to
        // SocialManager.
        if (receivedData.ContainsKey("addPlayerExp"))
        {
            if (receivedData["addPlayerExp"].Contains("success"))
            {
                SocialManager.Instance.ReportScoreProgress(GameSettings.Instance.playerData.exp);
            }
        }
    }

    /// <summary>
    /// Any lobby value other than "ok", or no lobby key, reports the lobby as inactive.
    /// </summary>
    void ProcessLobbyActive(FacebookRequest fr, Dictionary<string, string> receivedData)
    {
        bool isLobbyActive = false;
        if (receivedData.ContainsKey("lobby"))
        {
            isLobbyActive = receivedData["lobby"].Equals("ok") ? true : false;
        }
        SocialManager.Instance.HandleAppRequest(fr, isLobbyActive);
    }

    /// <summary>
    /// The time value is a whole number of seconds handed to TimeManager; later ServerTime
    /// comparisons depend on it.
    /// </summary>
    void ParseServerTime(Dictionary<string, string> receivedData)
    {
        if (receivedData.ContainsKey("time"))
        {
            TimeManager.Instance.SetTime(int.Parse(receivedData["time"]));
        }
    }

    /// <summary>
    /// Common header of every request: requestID selects the server action, and pid, secret, device
    /// id and game version identify the caller.
    /// </summary>
    private void AddRequiredData(ref WWWForm form, int requestID)
    {
        // Before any login, pid is -1 and secret is an empty string, from the defaults in
        // GetUserPid and GetUserSecret.
        form.AddField("requestID", requestID);
        form.AddField("pid", GetUserPid());
        form.AddField("secret", GetUserSecret());
        form.AddField("udid", ReadUDID());
        form.AddField("version", GameSettings.gameVersion);
    }

    public void SendClaimArea(int areaID, bool doubleCoins = false)
    {
        StartCoroutine(IE_RequestClaimArea(areaID, doubleCoins));
    }

    public void SendClaimAreas(int[] areaID)
    {
        StartCoroutine(IE_RequestClaimAreas(areaID));
    }

    /// <summary>
    /// Starts the send with usedConsumables left at 0, so no consumables field is posted.
    /// </summary>
    public void SendBattleResults(int areaID, int tournamentID, BattleResults br)
    {
        StartCoroutine(IE_SendBattleResults(areaID, tournamentID, br));
    }

    public void SendUnlockAreaRequest(int areaID)
    {
        StartCoroutine(IE_SendUnlockAreaRequest(areaID));
    }

    /// <summary>
    /// Chest requests are the only ones guarded against overlap: a second call while
    /// waitingForChestReward is true is ignored.
    /// </summary>
    public void SendChestRewardRequest(int areaID, int currencyType, int chestType = 0, int rarity = -1)
    {
        if (waitingForChestReward)
        {
            return;
        }

        // Achievement updates are unpaused before the chest request starts.
        GameSettings.Instance.isPausedAchievementUpdate = false;

        StartCoroutine(IE_RequestChestReward(areaID, currencyType, chestType, rarity));
    }

    public void SendBuyMoneyRequest(int id)
    {
        StartCoroutine(IE_RequestBuyMoney(id));
    }

    public void SendConsumeInAppRequest(string receipt, int id)
    {
        StartCoroutine(IE_RequestConsumeInApp(receipt, id));
    }

    public void KeepAliveRequest()
    {
        StartCoroutine(IE_RequestKeepAlive());
    }

    /// <summary>
    /// Returns the coroutine so callers can yield until areas are parsed.
    /// </summary>
    public Coroutine SendAreasDataRequest()
    {
        return StartCoroutine(IE_RequestAreasData());
    }

    public Coroutine SendCharactersDataRequest()
    {
        return StartCoroutine(IE_RequestCharactersData());
    }

    public void SendRequestSaveTournament(int areaID, int tournamentID, bool free = false)
    {
        StartCoroutine(IE_RequestSaveTournament(areaID, tournamentID, free));
    }

    public void RequestBattleResults()
    {
        StartCoroutine(IE_RequestBattleResults());
    }

    public void RequestBossRewards()
    {
        StartCoroutine(IE_RequestBossRewardData());
    }

    public void RequestChestData()
    {
        StartCoroutine(IE_RequestChestData());
    }

    public void SendCollectedDropData()
    {
        StartCoroutine(IE_RequestAddDropData());
    }

    /// <summary>
    /// Despite the name, the requests run one after another: each factory is called only after the
    /// previous coroutine has finished.
    /// </summary>
    public void SendConcurrentRequests(params System.Func<IEnumerator>[] requests)
    {
        StartCoroutine(IE_SendConcurrentRequests(requests));
    }

    /// <summary>
    /// Null entries are skipped with a log line, e.g. three entries with the middle one null log "1
    /// finished", "2 is null, skipping", "3 finished".
    /// </summary>
    IEnumerator IE_SendConcurrentRequests(System.Func<IEnumerator>[] requests)
    {
        for (int i = 0; i < requests.Length; i++)
        {
            if (requests[i] != null)
            {
                // Yielding the IEnumerator makes Unity run it as a nested coroutine and resume
                // here when it ends.
                yield return requests[i]();
                Debug.Log("Concurrent request " + (i + 1) + " finished");
            }
            else Debug.Log("Concurrent request " + (i + 1) + " is null, skipping");
        }

        Debug.Log("All concurrent requests finished");
    }

    public void SendCompleteTutorialState(TutorialState state)
    {
        StartCoroutine(IE_RequestCompleteTutorialState(state));
    }

    public void RequestPurchases()
    {
        StartCoroutine(IE_RequestPurchasesData());
    }

    public void RequestFreeKey()
    {
        StartCoroutine(IE_RequestFreeKey());
    }

    public void RequestFreeGems(FreeGemType type)
    {
        StartCoroutine(IE_RequestFreeGems(type));
    }

    public void RequestChallengesData(System.Action callback = null)
    {
        StartCoroutine(IE_RequestChallengesData(callback));
    }

    /// <summary>
    /// id defaults to -1 when the caller does not name a specific challenge.
    /// </summary>
    public void RequestJoinChallenge(int type, int id = -1, System.Action callback = null)
    {
        StartCoroutine(IE_RequestJoinChallenge(type, id, callback));
    }

    public void SendChallengeScore(int myCharID, int myCharLevel, ChallengeType challengeType, int roundResults)
    {
        StartCoroutine(IE_SendChallengeScore(myCharID, myCharLevel, challengeType, roundResults));
    }

    public void RequestChallengeReward(int type, EndedChallengeState endedState)
    {
        StartCoroutine(IE_RequestChallengeReward(type, endedState));
    }

    public void RequestUpdateFBID(string id)
    {
        StartCoroutine(IE_RequestUpdateFBID(id));
    }

    public void RequestLobbyAlive(FacebookRequest fr)
    {
        StartCoroutine(IE_RequestLobbyAlive(fr));
    }

    public void RequestUpdateFaceTheme(int type)
    {
        StartCoroutine(IE_RequestUpdateFaceTheme(type));
    }

    public void RequestPlayerData()
    {
        StartCoroutine(IE_RequestPlayerData());
    }

    public void RequestUpdateChallengeConsumables(int amount, int type)
    {
        StartCoroutine(IE_RequestUpdateChallengeConsumables(amount, type));
    }

    public void RequestUpdateSavedStates()
    {
        StartCoroutine(IE_RequestUpdateSavedStates());
    }

    public void RequestDailyBonus()
    {
        StartCoroutine(IE_RequestDailyBonus());
    }

    public void RequestMailRewards()
    {
        StartCoroutine(IE_RequestMailRewards());
    }

    public void RequestSkinUpdate(int charID, int skin)
    {
        StartCoroutine(IE_RequestSkinUpdate(charID, skin));
    }

    public void RequestBuySkin(int charID, int skin)
    {
        StartCoroutine(IE_RequestBuySkin(charID, skin));
    }

    /// <summary>
    /// Drops PHP diagnostic lines from a reply and joins the rest without separators, e.g. "Notice:
    /// x\nstatus:success;pid:5;" becomes "status:success;pid:5;".
    /// </summary>
    private string RemoveLogsFromPHP(string data)
    {
        // Handles both CRLF and LF line ends; empty lines are dropped without a log.
        string[] lines = data.Split(new string[] { "\r\n", "\n" }, System.StringSplitOptions.None);
        string cleaned = string.Empty;
        for (int i = 0; i < lines.Length; i++)
        {
            // Any line containing "Notice:", "Warning:" or "Error:" is removed whole, even if it
            // also carries data.
            if (lines[i].Length > 0 && !lines[i].Contains("Notice:") && !lines[i].Contains("Warning:") && !lines[i].Contains("Error:"))
            {
                // Lines are glued directly, so the server must end each key/value pair with ';'
                // for pairs on separate lines to stay apart.
                cleaned += lines[i];
            }
            else if (lines[i].Length > 0)
            {
                Debug.Log("<color=red>Removing from response:</color> " + lines[i]);
            }
        }
        return cleaned;
    }

    /// <summary>
    /// Applies every player field the reply carries; each helper leaves its value untouched when
    /// its key is missing.
    /// </summary>
    void ParsePlayerData(Dictionary<string, string> receivedData)
    {
        ParseNickname(receivedData);
        ParseCoins(receivedData);
        ParseGems(receivedData);
        ParseKeys(receivedData);
        ParseConsumables(receivedData);
        ParseTutorialState(receivedData);
        ParseExp(receivedData);
        ParseFaceThemeState(receivedData);
        ParseFaceID(receivedData);
        ParseSavedStates(receivedData);
        ParseDailyBonus(receivedData);

        // Any value above 0 counts as having bought an in-app item.
        if (receivedData.ContainsKey("boughtInapp"))
        {
            GameSettings.Instance.playerData.boughtInapp = int.Parse(receivedData["boughtInapp"]) > 0 ? true : false;
        }

        if (receivedData.ContainsKey("badge"))
        {
            GameSettings.Instance.playerData.badge = int.Parse(receivedData["badge"]);
        }
    }

    void ParseNickname(Dictionary<string, string> receivedData)
    {
        if (receivedData.ContainsKey("nickname"))
        {
            GameSettings.Instance.playerData.nickname = receivedData["nickname"];
        }
    }

    /// <summary>
    /// Replaces the coin total with no effect on the currency bar.
    /// </summary>
    void ParseCoins(Dictionary<string, string> receivedData)
    {
        if (receivedData.ContainsKey("coins"))
        {
            int coins = int.Parse(receivedData["coins"]);

            GameSettings.Instance.playerData.coins = coins;
        }
    }

    /// <summary>
    /// The gem icon shakes only when the value actually changes and a currency bar exists.
    /// </summary>
    void ParseGems(Dictionary<string, string> receivedData)
    {
        if (receivedData.ContainsKey("gems"))
        {
            int gems = int.Parse(receivedData["gems"]);

            if (GameSettings.Instance.playerData.gems != gems && CurrencyBar.Instance != null)
            {
                CurrencyBar.Instance.ShakeCurrencyIcon(Currency.gems);
            }

            GameSettings.Instance.playerData.gems = gems;
        }
    }

    /// <summary>
    /// Two keys: "ads" whose first '|' piece is the free-key ad count, and "keys", a float balance.
    /// </summary>
    void ParseKeys(Dictionary<string, string> receivedData)
    {
        if (receivedData.ContainsKey("ads"))
        {
            // A value without '|' is parsed whole.
            string[] pieces = receivedData["ads"].Split('|');

            GameSettings.Instance.freeKeyAds = int.Parse(pieces[0]);
        }

        if (receivedData.ContainsKey("keys"))
        {
            // Invariant culture so "2.5" parses the same on devices whose locale uses a comma.
            float keys = float.Parse(receivedData["keys"], CultureInfo.InvariantCulture);

            // Shakes only when the whole-key count changes: 2.4 to 2.9 does not shake, 2.9 to 3.1
            // does.
            if (Mathf.Floor(GameSettings.Instance.playerData.keys) != Mathf.Floor(keys) && CurrencyBar.Instance != null)
            {
                CurrencyBar.Instance.ShakeCurrencyIcon(Currency.keys);
            }

            GameSettings.Instance.playerData.keys = keys;

            // Reinitialises an open chest unlock popup so its prices match the new balance.
            if (PopupManager.Instance.GetActualPopup is ChestUnlockPopup)
            {
                ChestUnlockPopup cup = (PopupManager.Instance.GetActualPopup as ChestUnlockPopup);
                cup.Initialize();
            }
        }
    }

    /// <summary>
    /// Player-wide consumable total; per-area counts come from other keys.
    /// </summary>
    void ParseConsumables(Dictionary<string, string> receivedData)
    {
        if (receivedData.ContainsKey("consumables"))
        {
            string data = receivedData["consumables"];
            int consumables = int.Parse(data);

            GameSettings.Instance.playerData.consumables = consumables;
        }
    }

    /// <summary>
    /// The integer is cast straight to TutorialState; any number is accepted.
    /// </summary>
    void ParseTutorialState(Dictionary<string, string> receivedData)
    {
        if (receivedData.ContainsKey("tutorialState"))
        {
            GameSettings.Instance.saveData.tutorialState = (TutorialState)int.Parse(receivedData["tutorialState"]);
        }
    }

    void ParseFaceThemeState(Dictionary<string, string> receivedData)
    {
        if (receivedData.ContainsKey("faceThemeState"))
        {
            GameSettings.Instance.saveData.options.faceType = int.Parse(receivedData["faceThemeState"]);
        }
    }

    void ParseFaceID(Dictionary<string, string> receivedData)
    {
        if (receivedData.ContainsKey("faceID"))
        {
            GameSettings.Instance.playerData.fbID = receivedData["faceID"];
        }
    }

    /// <summary>
    /// Offer counts as a comma list; each piece must be an integer.
    /// </summary>
    void ParseSkinOffers(Dictionary<string, string> receivedData)
    {
        // Cleared first, so a reply without skinOffers leaves the list empty.
        GameSettings.Instance.skinOfferCounts.Clear();

        if (receivedData.ContainsKey("skinOffers"))
        {
            var countsSeparate = receivedData["skinOffers"].Split(',');

            for(int i = 0; i < countsSeparate.Length; i++)
            {
                GameSettings.Instance.skinOfferCounts.Add(int.Parse(countsSeparate[i]));
            }
        }
    }

    /// <summary>
    /// Merges the server's saved-state string into local saved data, one character per flag in the
    /// order IE_RequestUpdateSavedStates sends.
    /// </summary>
    void ParseSavedStates(Dictionary<string, string> receivedData)
    {
        if (receivedData.ContainsKey("savedStates"))
        {
            string data = receivedData["savedStates"];

            // Strings shorter than 21 characters are ignored entirely.
            if (data.Length >= 21)
            {
                var save = GameSettings.Instance.saveData;
                // OR-merge: '1' sets a flag, '0' never clears one that is already true locally.
                save.savedTournament |= data[0].Equals('1');
                save.saveTutorialShowed |= data[1].Equals('1');
                save.cageTutorialShowed |= data[2].Equals('1');
                save.teslaTutorialShowed |= data[3].Equals('1');
                save.freezeTutorialShowed |= data[4].Equals('1');
                save.upgradeTutorialShowed |= data[5].Equals('1');
                save.comboTutorialShowed |= data[6].Equals('1');
                save.firstComboUnlocked |= data[7].Equals('1');
                save.playPressedAtLeastOnce |= data[8].Equals('1');
                save.chestUnlockPopupShowed |= data[9].Equals('1');
                save.rateUsAfterBossShowed |= data[10].Equals('1');
                save.rateUsArea4Showed |= data[11].Equals('1');
                save.areaDefeatedTutorialShowed |= data[12].Equals('1');
                save.bossTutorialHandShowed |= data[13].Equals('1');
                save.leaderboardTutorialHandShowed |= data[14].Equals('1');
                save.leaderboardPopupShowed |= data[15].Equals('1');
                save.playedBossFight |= data[16].Equals('1');
                save.hasLinkedFacebook |= data[17].Equals('1');
                save.notificationsShowedAfterUpgrade |= data[18].Equals('1');
                save.starterPackClaimed |= data[19].Equals('1');
                save.showedBossTutorial |= data[20].Equals('1');

                // The 22nd and 23rd flags are optional, so shorter strings from the server still
                // work.
                if (data.Length >= 22)
                {
                    save.challengeTutorialShowed |= data[21].Equals('1');
                }
                if (data.Length >= 23)
                {
                    save.multiplayerTutorialShowed |= data[22].Equals('1');
                }
            }
        }
    }

    /// <summary>
    /// "currentIndex,lastDay"; both must be integers.
    /// </summary>
    void ParseDailyBonus(Dictionary<string, string> receivedData)
    {
        if (receivedData.ContainsKey("dailyBonus"))
        {
            var pieces = receivedData["dailyBonus"].Split(',');

            GameSettings.Instance.saveData.dailyBonusCurrentIndex = int.Parse(pieces[0]);
            GameSettings.Instance.saveData.dailyBonusLastDay = int.Parse(pieces[1]);
        }
    }

    /// <summary>
    /// Overall player experience; per-unit experience comes from the expN keys.
    /// </summary>
    void ParseExp(Dictionary<string, string> receivedData)
    {
        if(receivedData.ContainsKey("exp"))
        {
            GameSettings.Instance.playerData.exp = int.Parse(receivedData["exp"]);
        }
    }

    /// <summary>
    /// Reads unit data from char0, char1, ... until the first missing index, updating levels,
    /// cards, experience, skin and the upgrade timer of each unit.
    /// </summary>
    void ParseCharLevelData(Dictionary<string, string> receivedData)
    {
        // For each index that has charN, all of levelN, newLevelN, upgradeTimeN, cardsN, expN,
        // skinN and unlockedskinsN must exist or the lookup throws.
        for (int i = 0; ; i++)
        {
            string charKey = "char" + i.ToString();
            string levelKey = "level" + i.ToString();
            string newKey = "newLevel" + i.ToString();
            string timeKey = "upgradeTime" + i.ToString();
            string cardsKey = "cards" + i.ToString();
            string expKey = "exp" + i.ToString();
            string skinKey = "skin" + i.ToString();
            string unlockedSkinKey = "unlockedskins" + i.ToString();

            // Note expN shares the "exp" prefix, so index keys like "exp0" and the overall "exp"
            // key are distinct.
            if (receivedData.ContainsKey(charKey))
            {
                int charID = int.Parse(receivedData[charKey]);
                int level = int.Parse(receivedData[levelKey]);
                int newLevel = int.Parse(receivedData[newKey]);
                int upgradeTime = int.Parse(receivedData[timeKey]);
                int cards = int.Parse(receivedData[cardsKey]);
                int exp = int.Parse(receivedData[expKey]);
                int skin = int.Parse(receivedData[skinKey]);
                string unlockSkins = receivedData[unlockedSkinKey];

                UnitData data = GameSettings.Instance.GetUnitData(charID);
                // Instant gem upgrade: animate when the level rose and no timer remains.
                if (receivedData.ContainsKey("upgradedWithGems"))
                {
                    if (level > data.Level && upgradeTime == 0)
                    {
                        data.playUpgradeAnim = true;
                    }
                }
                else
                {
                    // Timed upgrade finishing: animate when the unit had a pending upgrade locally
                    // and the reply shows newLevel differing from the old level with no time left,
                    // e.g. local Level 3, newLevel 4, timer 5000 and reply newLevel 4, upgradeTime
                    // 0.
                    if (data.newLevel != data.Level && data.upgradeCompleteTime > 0)
                    {
                        if (newLevel != data.Level && upgradeTime == 0)
                        {
                            data.playUpgradeAnim = true;
                        }
                    }
                }

                data.Level = level;
                data.newLevel = newLevel;
                data.upgradeCompleteTime = upgradeTime;
                data.skinIndex = skin;

                // Unlocked skins are only filled when the list is still null, so later replies do
                // not change it once set.
                if (data.unlockedSkins == null)
                {
                    data.unlockedSkins = new List<int>();
                    // fill skins list
                    var skinIDs = unlockSkins.Split(',');
                    for (int j = 0; j < skinIDs.Length; j++)
                    {
                        if (skinIDs[j].Length > 0)
                        {
                            int skinID = -1;
                            int.TryParse(skinIDs[j], out skinID);

                            if (skinID > -1)
                            {
                                data.unlockedSkins.Add(skinID);
                            }
                        }
                    }
                }

                // A unit counts as just unlocked when it was level 1 with no cards and now has
                // some.
                if (data.Level == 1 && data.cards == 0 && cards > 0)
                {
                    data.justUnlocked = true;
                }
                else
                {
                    data.justUnlocked = false;
                }

                data.cards = cards;

                data.exp = exp;

                // The modified data is written back through SetUnitData.
                GameSettings.Instance.SetUnitData(data);

                // A future completion time schedules IE_RequestCompleteUpgrade for that moment;
                // otherwise any pending event for this unit is removed.
                if (upgradeTime > TimeManager.Instance.ServerTime)
                {
                    Debug.Log("adding event with timestamp " + upgradeTime);
                    // charID is declared inside the loop body, so each scheduled lambda keeps its
                    // own unit id.
                    TimeManager.Instance.AddEvent(upgradeTime, () => { StartCoroutine(IE_RequestCompleteUpgrade(charID)); }, TimeManager.EventID.charUpdate, charID);
                }
                else
                {
                    TimeManager.Instance.RemoveEvent(TimeManager.EventID.charUpdate, charID);
                }
            }
            else
            {
                break;
            }
        }
    }

    /// <summary>
    /// Rebuilds the skin price table from skinsetting0, skinsetting1, ..., each
    /// "id,charID,coins,gems".
    /// </summary>
    void ParseCharSkins(Dictionary<string, string> receivedData)
    {
        GameSettings.Instance.characterSkins.Clear();

        for (int i = 0; ; i++)
        {
            string skinSettingsKey = "skinsetting" + i.ToString();

            if (receivedData.ContainsKey(skinSettingsKey))
            {
                // Exactly four integer fields are read; extra pieces are ignored.
                var pieces = receivedData[skinSettingsKey].Split(',');

                int id = int.Parse(pieces[0]);
                int charID = int.Parse(pieces[1]);
                int coins = int.Parse(pieces[2]);
                int gems = int.Parse(pieces[3]);

                var skin = new CharacterSkin() { id = id, charID = charID, coins = coins, gems = gems };


                GameSettings.Instance.characterSkins.Add(skin);
            }
            else
            {
                break;
            }
        }
    }

    /// <summary>
    /// Parses "type.count|type.count" into ActiveConsumable entries, e.g. "2.3|5.1" gives (2,3) and
    /// (5,1); an empty string gives an empty list.
    /// </summary>
    public List<ActiveConsumable> ParseActiveConsumables(string data)
    {
        var consumables = new List<ActiveConsumable>();
        consumables.Clear();

        string type = string.Empty;
        string countString = string.Empty;

        string token = string.Empty;

        // '.' closes the type, '|' closes the count, and the last character also closes the count
        // so no trailing '|' is needed.
        for (int i = 0; i < data.Length; i++)
        {
            char c = data[i];
            if (c == '.')
            {
                type = token;
                token = string.Empty;
            }
            else
            {
                if (c == '|')
                {
                    countString = token;
                    token = string.Empty;
                }
                else
                {
                    token += c;
                    if (i == data.Length - 1)
                    {
                        countString = token;
                        token = string.Empty;
                    }
                }
            }

            // An entry is added as soon as both parts are known, then both are reset for the next
            // pair.
            if (type.Length > 0 && countString.Length > 0)
            {
                var consumable = new ActiveConsumable() { type = (Consumables)int.Parse(type), count = int.Parse(countString) };
                consumables.Add(consumable);

                type = string.Empty;
                countString = string.Empty;
            }
        }

        return consumables;
    }

    /// <summary>
    /// Updates local areas from area0, area1, ... until the first missing index, plus optional
    /// bossN entries, then saves all settings.
    /// </summary>
    void ParseAreaData(Dictionary<string, string> receivedData, bool forceUpdate = false)
    {
        int areaParseCount = 0;
        // Each areaN value is a comma list: type, shield time, chest flag, chest type, key price,
        // gem price, generate time, generated coins, taken flag, coin cap, unlocked tournaments,
        // save type, won flag, active consumables, defending unit, then tourK and attacker
        // entries.
        for (int areaIndex = 0; ; areaIndex++)
        {
            string areaKey = "area" + areaIndex.ToString();
            string bossKey = "boss" + areaIndex.ToString();
            if (receivedData.ContainsKey(areaKey))
            {
                areaParseCount++;
                // At least 15 fields are needed for the matched area; fewer throw an index error.
                var data = receivedData[areaKey].Split(',');
                int targetArea = 0;
                for (int i = 0; i < GameSettings.Instance.areas.Length; i++)
                {
                    // Matched by area type, not by the index in the key name.
                    if ((int)(GameSettings.Instance.areas[i].type) == int.Parse(data[0]))
                    {
                        GameSettings.Instance.areas[i].shieldTime = int.Parse(data[1]);
                        GameSettings.Instance.areas[i].chestAvailable = (int.Parse(data[2]) == 0) ? false : true;
                        GameSettings.Instance.areas[i].chestType = int.Parse(data[3]);
                        GameSettings.Instance.areas[i].keysPrice = int.Parse(data[4]);
                        GameSettings.Instance.areas[i].gemsPrice = int.Parse(data[5]);
                        GameSettings.Instance.areas[i].generatedCoins = int.Parse(data[7]);
                        // Field 8 drives the area state and boss unlock below, while field 12 sets
                        // areas[i].won used for claimState; they are separate flags.
                        bool won = (int.Parse(data[8]) == 0) ? false : true;
                        int genTime = int.Parse(data[6]);
                        GameSettings.Instance.areas[i].generateTime = genTime;
                        GameSettings.Instance.areas[i].generateCoinsMax = int.Parse(data[9]);
                        GameSettings.Instance.areas[i].unlockedTournaments = int.Parse(data[10]);
                        GameSettings.Instance.areas[i].saveType = int.Parse(data[11]);
                        GameSettings.Instance.areas[i].won = (int.Parse(data[12]) == 0) ? false : true;
                        // Seconds since coins started generating, from the server clock.
                        int timeElapsed = TimeManager.Instance.ServerTime - genTime;
                        int generateSeconds = GameSettings.Instance.globals.coinsGenerateSeconds;
                        // 0 falls back to 120 seconds, which also keeps the division below from
                        // dividing by zero.
                        generateSeconds = (generateSeconds == 0) ? 120 : generateSeconds;
                        // Integer division happens before rounding: 1250 s over 120 gives 10, 1320
                        // s gives 11.
                        int intervalsElapsed = Mathf.RoundToInt(timeElapsed / generateSeconds);

                        // claimState 2 means coins can be claimed: the area is won and either more
                        // than 10 intervals passed since generation started or coins are already
                        // waiting.
                        if (GameSettings.Instance.areas[i].won)
                        {
                            if ((genTime > 0 && intervalsElapsed > 10) || GameSettings.Instance.areas[i].generatedCoins > 0)
                            {
                                GameSettings.Instance.areas[i].claimState = 2;
                            }
                            else
                            {
                                GameSettings.Instance.areas[i].claimState = 0;
                            }
                        }
                        else
                        {
                            GameSettings.Instance.areas[i].claimState = 0;
                        }

                        GameSettings.Instance.areas[i].activeConsumables = int.Parse(data[13]);

                        GameSettings.Instance.areas[i].defendingCharID = int.Parse(data[14]);

                        // Taken areas also unlock the boss; otherwise any generation in progress
                        // makes the area occupied with the boss unlocked, and none leaves it
                        // merely unlocked.
                        if (won)
                        {
                            GameSettings.Instance.areas[i].state = AreaState.taken;
                            GameSettings.Instance.areas[i].bossUnlocked = true;
                        }
                        else
                        {
                            if (GameSettings.Instance.areas[i].generatedCoins > 0 || genTime > 0)
                            {
                                GameSettings.Instance.areas[i].state = AreaState.occupied;

                                GameSettings.Instance.areas[i].bossUnlocked = true;
                            }
                            else
                            {
                                GameSettings.Instance.areas[i].state = AreaState.unlocked;
                            }
                        }

                        GameSettings.Instance.areas[i].updatedAtTime = TimeManager.Instance.ServerTime;

                        // tournamentIndex only advances when "tour" plus the current index is
                        // found, so tour entries must appear in order tour0, tour1, ....
                        int tournamentIndex = 0;
                        int attackerIndex = 0;
                        for (int j = 0; j < data.Length; j++)
                        {
                            // Value form "tourK-status": "1" sets Won, "2" Lost, anything else
                            // None.
                            if (data[j].Contains("tour" + tournamentIndex))
                            {
                                var parameters = data[j].Split('-');

                                TournamentStatus status = TournamentStatus.None;
                                if (parameters[1].Equals("1"))
                                {
                                    status = TournamentStatus.Won;
                                }
                                else if (parameters[1].Equals("2"))
                                {
                                    status = TournamentStatus.Lost;
                                }

                                GameSettings.Instance.areas[i].tournaments[tournamentIndex].tournamentStatus = status;

                                tournamentIndex++;
                            }

                            // Value form "attackerN|charID|name|fbID": Substring(8) skips the 8
                            // letters of "attacker", so "attacker2|..." targets tournament 2.
                            if (data[j].Contains("attacker"))
                            {
                                var parameters = data[j].Split('|');

                                OpponentSettings attacker = new OpponentSettings();

                                attacker.charID = int.Parse(parameters[1]);
                                attacker.name = parameters[2];
                                attacker.fbID = long.Parse(parameters[3]);
                                attacker.score = "0:2";



                                List<OpponentSettings> attackers = new List<OpponentSettings>();
                                attackers.Add(attacker);

                                // The tournament's attacker list is replaced by a single attacker
                                // with fixed score "0:2".
                                int target = int.Parse(parameters[0].Substring(8));

                                // The fbID piece must be a valid long, or long.Parse throws.
                                GameSettings.Instance.areas[i].tournaments[target].attackers = attackers;
                                attackerIndex++;
                            }
                        }

                        // If no area type matched, targetArea stays 0 and any bossN key below
                        // writes to area 0.
                        targetArea = i;
                        break;
                    }
                }

                // "duration,lastStart" for this area's boss.
                if (receivedData.ContainsKey(bossKey))
                {
                    var bossPieces = receivedData[bossKey].Split(',');

                    GameSettings.Instance.areas[targetArea].bossDuration = int.Parse(bossPieces[0]);
                    GameSettings.Instance.areas[targetArea].bossLastStart = int.Parse(bossPieces[1]);

                    // A boss entry also unlocks the previous area's boss and starts its timestamp
                    // from that area's bossLastStart if it is taken or won with no coin generation
                    // and has no timestamp yet; otherwise the timestamp is reset to 0.
                    if (targetArea > 0)
                    {
                        GameSettings.Instance.areas[targetArea - 1].bossUnlocked = true;
                        if (GameSettings.Instance.areas[targetArea - 1].state == AreaState.taken || (GameSettings.Instance.areas[targetArea - 1].generateTime == 0 && GameSettings.Instance.areas[targetArea - 1].won))
                        {
                            if (GameSettings.Instance.areas[targetArea - 1].bossTimestamp == 0)
                            {
                                GameSettings.Instance.areas[targetArea - 1].bossTimestamp = GameSettings.Instance.areas[targetArea - 1].bossLastStart;
                            }
                        }
                        else
                        {
                            GameSettings.Instance.areas[targetArea - 1].bossTimestamp = 0;
                        }
                    }
                }
            }
            else
            {
                break;
            }
        }

        // The double-claim check only runs when the reply has no claimStatus key.
        if (!receivedData.ContainsKey("claimStatus"))
        {
            GameSettings.Instance.CheckDoubleClaimStatus();
        }

        // Saves even when no area keys were present.
        GameSettings.Instance.SaveAll();

        // Achievements and the optional map redraw only run when at least one area entry was
        // parsed.
        if (areaParseCount > 0)
        {
            GameSettings.Instance.CheckAreaAchievements();
            if (forceUpdate && Singleton<UIScreenController>.Instance != null)
            {
                if (UIScreenController.IsCurrentScreen(UIScreenType.WorldMap))
                {
                    (Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap).UpdateAreas();
                }
            }
        }
    }

    /// <summary>
    /// Reads a deal by key prefix: prefixRarity, Coins, Gems, Dis, Dur and Key; with the Rarity key
    /// present all others are required.
    /// </summary>
    void ParseDealData(Dictionary<string, string> receivedData, string prefix, ref Purchaser.IAPProduct productToAssignTo)
    {
        // Without the Rarity key the passed product is left unchanged.
        if (receivedData.ContainsKey(prefix + "Rarity"))
        {
            var data = new DealSaleData();
            data.chestRarity = (ChestRarity)int.Parse(receivedData[prefix + "Rarity"]);
            data.coins = int.Parse(receivedData[prefix + "Coins"]);
            data.gems = int.Parse(receivedData[prefix + "Gems"]);
            data.discountPercent = int.Parse(receivedData[prefix + "Dis"]);
            data.duration = int.Parse(receivedData[prefix + "Dur"]);

            // "sa" stores starter-pack sale data, every other prefix the one-time offer data.
            if (prefix.Equals("sa")) GameSettings.Instance.starterPackSaleData = data;
            else GameSettings.Instance.oneTimeOfferData = data;

            Purchaser.IAPProduct item = new Purchaser.IAPProduct();
            item.isValid = true;
            item.key = receivedData[prefix + "Key"];
            // Fixed product ids: 100 for "sa", 101 for anything else.
            if (prefix.Equals("sa")) item.id = 100;
            else item.id = 101;

            productToAssignTo = item;
        }
    }


    /// <summary>
    /// Rebuilds the chest table from chest0, chest1, ... with 22 comma fields each.
    /// </summary>
    void ParseChestData(Dictionary<string, string> receivedData)
    {
        GameSettings.Instance.chestData.Clear();

        for (int i = 0; ; i++)
        {
            string key = "chest" + i.ToString();

            if (receivedData.ContainsKey(key))
            {
                var pieces = receivedData[key].Split(',');

                var d = new ChestData();
                // The id is the key index, which the shop chest lookup in ProcessRequestResponse
                // compares with chest rarity.
                d.id = i;
                d.keysPrice = int.Parse(pieces[0]);
                d.gemsPrice = int.Parse(pieces[1]);
                d.coinsMin = int.Parse(pieces[2]);
                d.coinsMax = int.Parse(pieces[3]);
                d.gemsMin = int.Parse(pieces[4]);
                d.gemsMax = int.Parse(pieces[5]);
                d.consumabesMin = int.Parse(pieces[6]);
                d.consumablesMax = int.Parse(pieces[7]);
                d.commonMin = int.Parse(pieces[8]);
                d.commonMax = int.Parse(pieces[9]);
                d.rareMin = int.Parse(pieces[10]);
                d.rareMax = int.Parse(pieces[11]);
                d.epicMin = int.Parse(pieces[12]);
                d.epicMax = int.Parse(pieces[13]);
                d.mpMin = int.Parse(pieces[14]);
                d.mpMax = int.Parse(pieces[15]);
                // Six per-area rates parsed with invariant culture, fields 16 to 21.
                d.areaRates = new List<float>();
                d.areaRates.Add(float.Parse(pieces[16], CultureInfo.InvariantCulture));
                d.areaRates.Add(float.Parse(pieces[17], CultureInfo.InvariantCulture));
                d.areaRates.Add(float.Parse(pieces[18], CultureInfo.InvariantCulture));
                d.areaRates.Add(float.Parse(pieces[19], CultureInfo.InvariantCulture));
                d.areaRates.Add(float.Parse(pieces[20], CultureInfo.InvariantCulture));
                d.areaRates.Add(float.Parse(pieces[21], CultureInfo.InvariantCulture));

                GameSettings.Instance.chestData.Add(d);
            }
            else
            {
                break;
            }
        }
    }

    /// <summary>
    /// Rebuilds one area's boss leaderboard: brackets b0, b1, ... each with reward, percentage and
    /// records indexed by j.
    /// </summary>
    void ParseBossLeaderboardData(Dictionary<string, string> receivedData)
    {
        if (receivedData.ContainsKey("bossleaderboardid"))
        {
            int areaID = int.Parse(receivedData["bossleaderboardid"]);

            // Ids at or beyond the area count are ignored; negative ids are not checked.
            if (areaID < GameSettings.Instance.areas.Length)
            {
                if (GameSettings.Instance.areas[areaID].bossLeaderboard == null)
                {
                    GameSettings.Instance.areas[areaID].bossLeaderboard = new List<BossLeaderboardBracket>();
                }
                // The player's own record is reset to a fresh LeaderboardRecord on every parse.
                GameSettings.Instance.areas[areaID].playerBossRecord = new LeaderboardRecord();
            }
            else
            {
                return;
            }

            GameSettings.Instance.areas[areaID].bossLeaderboard.Clear();

            // Brackets continue while bNreward exists; bNpercentage must then exist too.
            for (int i = 0; ; i++)
            {
                string recordKey = "b" + i.ToString();
                string rewardKey = recordKey + "reward";
                string percentageKey = recordKey + "percentage";

                if (receivedData.ContainsKey(rewardKey))
                {
                    BossLeaderboardBracket bracket = new BossLeaderboardBracket();

                    bracket.reward = int.Parse(receivedData[rewardKey]);
                    bracket.bracketPercentage = int.Parse(receivedData[percentageKey]);

                    bracket.scores = new List<LeaderboardRecord>();

                    // Records continue while bNplayeridJ exists; name, score and rank keys with
                    // the same suffix are required.
                    for (int j = 0; ; j++)
                    {
                        string nameKey = recordKey + "name" + j.ToString();
                        string idKey = recordKey + "playerid" + j.ToString();
                        string scoreKey = recordKey + "score" + j.ToString();
                        string rankKey = recordKey + "rank" + j.ToString();

                        if (receivedData.ContainsKey(idKey))
                        {
                            string name = receivedData[nameKey];
                            int id = int.Parse(receivedData[idKey]);
                            int score = int.Parse(receivedData[scoreKey]);
                            int rank = int.Parse(receivedData[rankKey]);

                            // A player id already in this bracket is skipped, so the first
                            // occurrence wins.
                            bool exists = false;

                            for (int k = 0; k < bracket.scores.Count; k++)
                            {
                                if (id == bracket.scores[k].playerID)
                                {
                                    exists = true;
                                    break;
                                }
                            }
                            if (exists)
                            {
                                // continue still advances j, so the scan goes on with the next
                                // record.
                                continue;
                            }

                            LeaderboardRecord record = new LeaderboardRecord();

                            record.name = name;
                            record.playerID = id;
                            record.score = score;
                            record.rank = rank;

                            bracket.scores.Add(record);
                        }
                        else
                        {
                            break;
                        }
                    }

                    GameSettings.Instance.areas[areaID].bossLeaderboard.Add(bracket);
                }
                else
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Resets every area's boss reward to -1, then fills reward, rank and prices for each
    /// bossleaderboardidN in the reply.
    /// </summary>
    void ParseBossRewardData(Dictionary<string, string> receivedData)
    {
        // Areas missing from the reply keep -1, meaning no reward.
        for (int i = 0; i < GameSettings.Instance.areas.Length; i++)
        {
            GameSettings.Instance.areas[i].bossReward = -1;
        }

        // For each N, rewardwonN, rankN, keyspriceN and gemspriceN must exist.
        for (int i = 0; ; i++)
        {
            string idKey = "bossleaderboardid" + i.ToString();

            if (receivedData.ContainsKey(idKey))
            {
                int areaID = int.Parse(receivedData[idKey]);
                GameSettings.Instance.areas[areaID].bossReward = int.Parse(receivedData["rewardwon" + i.ToString()]);
                GameSettings.Instance.areas[areaID].bossLastRank = int.Parse(receivedData["rank" + i.ToString()]);
                GameSettings.Instance.areas[areaID].bossKeysPrice = int.Parse(receivedData["keysprice" + i.ToString()]);
                GameSettings.Instance.areas[areaID].bossGemsPrice = int.Parse(receivedData["gemsprice" + i.ToString()]);


                if (Singleton<UIScreenController>.Instance != null)
                {
                    if (UIScreenController.IsCurrentScreen(UIScreenType.WorldMap))
                    {
                        (Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap).UpdateArea(areaID);
                    }
                }
            }
            else
            {
                break;
            }
        }
    }

    /// <summary>
    /// Appends each resultN as an AttackResult:
    /// "area,tournament,my|opp,opponentID,opponentFBID,charID,level,name,defeatTime,consumables".
    /// </summary>
    void ParseBattleResults(Dictionary<string, string> receivedData)
    {
        for (int i = 0; ; i++)
        {
            string resKey = "result" + i.ToString();
            if (receivedData.ContainsKey(resKey))
            {
                // Exactly the first 10 fields are read; a name with a comma shifts the later ones.
                var pieces = receivedData[resKey].Split(',');

                var br = new AttackResult();

                br.areaID = int.Parse(pieces[0]);
                br.tournamentID = int.Parse(pieces[1]);
                // "2|1" gives myScore 2 and opponentScore 1.
                br.myScore = int.Parse(pieces[2].Split('|')[0]);
                br.opponentScore = int.Parse(pieces[2].Split('|')[1]);
                br.opponentID = int.Parse(pieces[3]);
                br.opponentFBID = long.Parse(pieces[4]);
                br.opponentCharID = int.Parse(pieces[5]);
                br.opponentLevel = int.Parse(pieces[6]);
                br.opponentName = pieces[7];
                br.defeatTime = int.Parse(pieces[8]);
                br.consumables = pieces[9];

                // Entries are added without clearing the list first.
                GameSettings.Instance.battleResults.Add(br);
            }
            else
            {
                break;
            }
        }
    }

    /// <summary>
    /// Each global is optional and only replaced when its key is present.
    /// </summary>
    void ParseGlobalSettings(Dictionary<string, string> receivedData)
    {
        if (receivedData.ContainsKey("keyToDiamonds"))
        {
            GameSettings.Instance.globals.keyToDiamonds = int.Parse(receivedData["keyToDiamonds"]);
        }

        if (receivedData.ContainsKey("coinsGenerate"))
        {
            GameSettings.Instance.globals.coinsGenerateSeconds = int.Parse(receivedData["coinsGenerate"]);
        }

        if (receivedData.ContainsKey("mainChallengeTime"))
        {
            GameSettings.Instance.globals.mainChallengeTime = int.Parse(receivedData["mainChallengeTime"]);
        }

        if (receivedData.ContainsKey("mainChallengeWaiting"))
        {
            GameSettings.Instance.globals.mainChallengeWaiting = int.Parse(receivedData["mainChallengeWaiting"]);
        }

        if (receivedData.ContainsKey("fbChallengeTime"))
        {
            GameSettings.Instance.globals.fbChallengeTime = int.Parse(receivedData["fbChallengeTime"]);
        }

        if (receivedData.ContainsKey("mainChallengeSkipPrice"))
        {
            GameSettings.Instance.globals.mainChallengeSkipPrice = int.Parse(receivedData["mainChallengeSkipPrice"]);
        }

        if (receivedData.ContainsKey("commercialBreakAfter"))
        {
            GameSettings.Instance.globals.commercialBreakAfter = int.Parse(receivedData["commercialBreakAfter"]);
        }
    }

    /// <summary>
    /// Rebuilds the IAP catalogue from purchase0, purchase1, ..., each
    /// "name,type,id,image,sale%,coins,gems,key,priceUSD,offerEnd,bestSeller".
    /// </summary>
    void ParsePurchases(Dictionary<string, string> receivedData)
    {
        // Cleared first, so an empty reply leaves an empty catalogue and skips ReloadInApps.
        Singleton<Purchaser>.Instance.iapList.Clear();

        for (int i = 0; ; i++)
        {
            string itemKey = "purchase" + i.ToString();

            if (receivedData.ContainsKey(itemKey))
            {
                // Exactly 11 fields are read; priceUSD must be an integer.
                var pieces = receivedData[itemKey].Split(',');

                var item = new Purchaser.IAPProduct();
                item.productName = pieces[0];
                item.type = (ShopItemType)int.Parse(pieces[1]);
                item.id = int.Parse(pieces[2]);
                item.imageRes = int.Parse(pieces[3]);
                item.salePercent = int.Parse(pieces[4]);
                item.rewardCoins = int.Parse(pieces[5]);
                item.rewardGems = int.Parse(pieces[6]);
                item.key = pieces[7];
                item.priceUSD = int.Parse(pieces[8]);
                item.offerEndTime = int.Parse(pieces[9]);
                item.bestSeller = int.Parse(pieces[10]) == 0 ? false : true;
                // Non-gem items are marked valid right away; gem items keep the default isValid of
                // a new IAPProduct.
                if(item.type != ShopItemType.gem)
                {
                    item.isValid = true;
                }

                Singleton<Purchaser>.Instance.iapList.Add(item);
            }
            else
            {
                break;
            }
        }

        // Reloaded only when at least one item was read.
        if(Singleton<Purchaser>.Instance.iapList.Count > 0)
        {
            Singleton<Purchaser>.Instance.ReloadInApps();
        }
    }

    /// <summary>
    /// Rebuilds GameSettings.challengesData: participantsN entries give short listings with names
    /// only, challengeN entries give full challenges with rewards, scores and state; then the
    /// challenge popup refreshes.
    /// </summary>
    void ParseChallengesData(Dictionary<string, string> receivedData)
    {
        if (receivedData.ContainsKey("avgTime"))
        {
            GameSettings.Instance.challengeAvgTime = int.Parse(receivedData["avgTime"]);
        }

        // Cleared up front, so challenges missing from the reply disappear.
        GameSettings.Instance.challengesData.Clear();
        // Scans type indices 0 to ChallengeType.Count - 1; a reply with both participantsN and
        // challengeN for one type adds two entries for that type.
        for (int i = 0; i < (int)ChallengeType.Count; i++)
        {
            string pKey = "participants" + i.ToString();

            if (receivedData.ContainsKey(pKey))
            {
                string[] pieces = receivedData[pKey].Split(',');
                int participants = int.Parse(pieces[0]);
                int createdTime = int.Parse(pieces[1]);
                int id = int.Parse(pieces[2]);

                ChallengeData challenge = new ChallengeData();
                challenge.participants = participants;
                challenge.type = (ChallengeType)i;
                challenge.id = id;
                challenge.playersData = new List<ChallengePlayerData>();
                challenge.createdTime = createdTime;

                // Main challenges start as WaitingForStart, all others as FBInvite.
                if (challenge.type == ChallengeType.Main)
                {
                    challenge.challengeState = ChallengeStateEnum.WaitingForStart;
                }
                else
                {
                    challenge.challengeState = ChallengeStateEnum.FBInvite;
                }

                // Challenger values here need only "id,fbid,name".
                for (int j = 0; ; j++)
                {
                    string cKey = "ch" + i.ToString() + "challenger" + j.ToString();

                    if (receivedData.ContainsKey(cKey))
                    {
                        string[] p = receivedData[cKey].Split(',');

                        int challengerID = int.Parse(p[0]);
                        string fbid = p[1];
                        string name = p[2];

                        ChallengePlayerData cpd = new ChallengePlayerData();
                        cpd.playerID = challengerID;
                        cpd.playerFBID = fbid;
                        cpd.playerName = name;

                        challenge.playersData.Add(cpd);
                    }
                    else
                    {
                        break;
                    }
                }
                GameSettings.Instance.challengesData.Add(challenge);
            }
        }

        // Second pass over full challenge entries:
        // "id,type,area,startTime,endTime,active,createdTime".
        for (int i = 0; i < (int)ChallengeType.Count; i++)
        {
            string challengeKey = "challenge" + i.ToString();

            if (receivedData.ContainsKey(challengeKey))
            {
                string[] challengePieces = receivedData[challengeKey].Split(',');

                int id = int.Parse(challengePieces[0]);
                int type = int.Parse(challengePieces[1]);
                int area = int.Parse(challengePieces[2]);
                int startTime = int.Parse(challengePieces[3]);
                int endTime = int.Parse(challengePieces[4]);
                bool isActive = int.Parse(challengePieces[5]) == 0 ? false : true;
                int createdTime = int.Parse(challengePieces[6]);

                ChallengeData challenge = new ChallengeData();
                challenge.id = id;
                challenge.type = (ChallengeType)type;
                // The cast binds before the subtraction, so server area 3 becomes enum value 2.
                challenge.area = (ChallengeArea)area - 1;
                challenge.startTime = startTime;
                challenge.endTime = endTime;
                challenge.isActive = isActive;
                challenge.createdTime = createdTime;

                // A new start-analytics record is created when the list has no slot for this type
                // yet or the slot holds another challenge id.
                if (GameSettings.Instance.saveData.analyticsData.challengeStartList.Count - 1 < type ||
                    (GameSettings.Instance.saveData.analyticsData.challengeStartList.Count - 1 >= type &&
                    GameSettings.Instance.saveData.analyticsData.challengeStartList[type].id != id))
                {
                    AnalyticsData.challenge_start d = new AnalyticsData.challenge_start();
                    // Speed-up counts as used when the reply's challengeRebuy is "ok".
                    d.speedup_used = receivedData.ContainsKey("challengeRebuy") && receivedData["challengeRebuy"].Equals("ok") ? true : false;
                    d.sent = false;
                    d.id = id;

                    if (GameSettings.Instance.saveData.analyticsData.challengeStartList.Count - 1 < type)
                    {
                        GameSettings.Instance.saveData.analyticsData.challengeStartList.Add(d);
                    }
                    else
                    {
                        GameSettings.Instance.saveData.analyticsData.challengeStartList[type] = d;
                    }
                }

                // startTime above 0 means started: active gives InProgress, inactive gives Ended;
                // 0 means not started, WaitingForStart for Main and FBInvite for other types.
                if (startTime > 0)
                {
                    if (isActive)
                    {
                        challenge.challengeState = ChallengeStateEnum.InProgress;

                        if (GameSettings.Instance.saveData.analyticsData.challengeStartList[type].id == id)
                        {
                            AnalyticsData.challenge_start d = GameSettings.Instance.saveData.analyticsData.challengeStartList[type];

                            // The start event is logged once per challenge id; the sent flag then
                            // blocks repeats.
                            if (!d.sent)
                            {
                                var pars = new Dictionary<string, object>()
                                {
                                    { "time_in_queue", startTime - createdTime },
                                    { "island_number", area },
                                    { "speedup_used", d.speedup_used },
                                    { "type", type == 0 ? "normal" : "facebook" }
                                };

                                Analytics.Instance.ChallengeStart(pars);

                                d.sent = true;
                                GameSettings.Instance.saveData.analyticsData.challengeStartList[type] = d;
                            }
                        }
                    }
                    else
                    {
                        challenge.challengeState = ChallengeStateEnum.Ended;
                    }
                }
                else
                {
                    // Not started yet; the same type rule as in the first pass.
                    if (type == (int)ChallengeType.Main)
                    {
                        challenge.challengeState = ChallengeStateEnum.WaitingForStart;
                    }
                    else
                    {
                        challenge.challengeState = ChallengeStateEnum.FBInvite;
                    }
                }

                // Fresh lists, so rewards and players come only from this reply.
                challenge.playersData = new List<ChallengePlayerData>();
                challenge.rewardsData = new List<RewardEntry.RewardEntryData>();

                for (int j = 0; ; j++)
                {
                    string rKey = "ch" + i.ToString() + "reward" + j.ToString();

                    if (receivedData.ContainsKey(rKey))
                    {
                        string[] p = receivedData[rKey].Split(',');

                        int rank = int.Parse(p[0]);
                        int coinsReward = int.Parse(p[1]);
                        int gemsReward = int.Parse(p[2]);
                        int keysReward = int.Parse(p[3]);
                        int expReward = int.Parse(p[4]);

                        RewardEntry.RewardEntryData red = new RewardEntry.RewardEntryData();
                        red.rank = rank;
                        red.coins = coinsReward;
                        red.gems = gemsReward;
                        red.keys = keysReward;
                        red.exp = expReward;

                        challenge.rewardsData.Add(red);
                    }
                    else
                    {
                        break;
                    }
                }

                // Rewards are sorted by rank ascending, e.g. ranks 3,1,2 become 1,2,3.
                challenge.rewardsData.Sort((x, y) => { return x.rank.CompareTo(y.rank); });

                // Full challenger values:
                // "id,fbid,name,charIDs,levels,scores,consumables,claimState,exp,skin", the three
                // lists using '-' between items.
                for (int j = 0; ; j++)
                {
                    string cKey = "ch" + i.ToString() + "challenger" + j.ToString();

                    if (receivedData.ContainsKey(cKey))
                    {
                        string[] p = receivedData[cKey].Split(',');

                        int challengerID = int.Parse(p[0]);
                        string fbid = p[1];
                        string name = p[2];
                        // Items that do not parse as integers are skipped in the loops below, so
                        // an empty list field adds nothing.
                        string[] ids = p[3].Split('-');
                        string[] levels = p[4].Split('-');
                        string[] scores = p[5].Split('-');
                        int consumables = int.Parse(p[6]);
                        int claimState = int.Parse(p[7]); // 0 = not eligible to claim, 1 = eligible to claim, 2 = already claimed
                        int exp = int.Parse(p[8]);
                        int skin = int.Parse(p[9]);

                        ChallengePlayerData cpd = new ChallengePlayerData();
                        cpd.playerID = challengerID;
                        cpd.playerFBID = fbid;
                        cpd.playerName = name;
                        cpd.charIDs = new List<int>();
                        cpd.scores = new List<int>();
                        cpd.levels = new List<int>();
                        cpd.consumables = consumables;
                        cpd.claimState = claimState;
                        cpd.exp = exp;
                        cpd.skin = skin;

                        // The first challenger listed decides ownership: the player owns the
                        // challenge if that entry is their id.
                        if (j == 0)
                        {
                            challenge.isOwner = challengerID == GameSettings.Instance.playerData.id ? true : false;
                        }

                        // The player's own claimState 1 overrides the state to Join for Main or
                        // FBInvite for others.
                        if (challengerID == GameSettings.Instance.playerData.id)
                        {
                            if (cpd.claimState == 1)
                            {
                                if (challenge.type == ChallengeType.Main)
                                {
                                    challenge.challengeState = ChallengeStateEnum.Join;
                                }
                                else
                                {
                                    challenge.challengeState = ChallengeStateEnum.FBInvite;
                                }
                            }
                            else
                            {
                                // For an ended challenge not claimable by the player, an
                                // end-analytics record is stored once per challenge id.
                                if (!challenge.isActive && challenge.startTime > 0)
                                {
                                    if (GameSettings.Instance.saveData.analyticsData.challengeEndList.Count - 1 < (int)challenge.type ||
                                   (GameSettings.Instance.saveData.analyticsData.challengeEndList.Count - 1 >= (int)challenge.type &&
                                   GameSettings.Instance.saveData.analyticsData.challengeEndList[(int)challenge.type].id != challenge.id))
                                    {
                                        AnalyticsData.challenge_end d = new AnalyticsData.challenge_end();
                                        d.id = challenge.id;
                                        d.points_total = cpd.GetTotalScore();
                                        d.type = challenge.type == ChallengeType.Main ? "normal" : "facebook";
                                        d.points_wave_first = cpd.GetScoreAtIndex(0);
                                        d.points_wave_second = cpd.GetScoreAtIndex(1);
                                        d.points_wave_third = cpd.GetScoreAtIndex(2);
                                        d.island_number = (int)challenge.area + 1;
                                        d.challenge_duration = challenge.startTime;

                                        if (GameSettings.Instance.saveData.analyticsData.challengeEndList.Count - 1 < (int)challenge.type)
                                        {
                                            GameSettings.Instance.saveData.analyticsData.challengeEndList.Add(d);
                                        }
                                        else
                                        {
                                            GameSettings.Instance.saveData.analyticsData.challengeEndList[(int)challenge.type] = d;
                                        }
                                    }
                                }
                            }
                        }

                        // Each list is filled independently, so their lengths may differ.
                        for (int k = 0; k < ids.Length; k++)
                        {
                            int charID = 0;
                            if (int.TryParse(ids[k], out charID))
                            {
                                cpd.charIDs.Add(charID);
                            }
                        }
                        for (int k = 0; k < levels.Length; k++)
                        {
                            int level = 0;
                            if (int.TryParse(levels[k], out level))
                            {
                                cpd.levels.Add(level);
                            }
                        }
                        for (int k = 0; k < scores.Length; k++)
                        {
                            int score = 0;
                            if (int.TryParse(scores[k], out score))
                            {
                                cpd.scores.Add(score);
                            }
                        }

                        challenge.playersData.Add(cpd);
                    }
                    else
                    {
                        break;
                    }
                }

                // Participants become the number of challengers actually listed, overriding any
                // earlier count.
                challenge.participants = challenge.playersData.Count;

                // Players are sorted by total score, highest first.
                challenge.playersData.Sort((x, y) => { return (y.GetTotalScore()).CompareTo(x.GetTotalScore()); });

                // When this challenge has an end record, its placing is the player's position
                // after sorting, e.g. totals 55, 40, 30 with the player on 40 give placing 2.
                if (GameSettings.Instance.saveData.analyticsData.challengeEndList.Count > (int)challenge.type &&
                   GameSettings.Instance.saveData.analyticsData.challengeEndList[(int)challenge.type].id == challenge.id)
                {
                    for (int j = 0; j < challenge.playersData.Count; j++)
                    {
                        if (challenge.playersData[j].playerID == GameSettings.Instance.playerData.id)
                        {
                            AnalyticsData.challenge_end d = GameSettings.Instance.saveData.analyticsData.challengeEndList[(int)challenge.type];
                            d.placing = j + 1;
                            GameSettings.Instance.saveData.analyticsData.challengeEndList[(int)challenge.type] = d;
                        }
                    }
                }


                GameSettings.Instance.challengesData.Add(challenge);
            }
        }

        // Called even when no challenge keys were present, so the popup reflects the cleared list.
        PopupManager.Instance.challengePopup.RefreshChallengesData();
    }

    /// <summary>
    /// On "ok" resets the after-join flag and reparses player and challenge data; on "nocurrency"
    /// closes the popup and sends the player to the coin shop.
    /// </summary>
    void ParseJoinChallenge(Dictionary<string, string> receivedData)
    {
        if (receivedData.ContainsKey("joinRequest"))
        {
            if (receivedData["joinRequest"].Equals("ok"))
            {
                // Reset so the challenge view can be shown again after joining.
                GameSettings.Instance.saveData.challengeShowedAfterJoin = false;
                ParsePlayerData(receivedData);
                ParseChallengesData(receivedData);
            }
            else if (receivedData["joinRequest"].Equals("nocurrency"))
            {
                // If the shop is current, nav index 1 is clicked; otherwise the coin category is
                // set and the shop opened.
                PopupManager.Instance.HideActualPopupByTappingElsewhere();
                if (UIScreenController.IsCurrentScreen(UIScreenType.Shop))
                {
                    (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).OnNavBarClicked(1);
                }
                else
                {
                    (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).SetCategory(ShopItemType.coin);
                    Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.Shop);
                }
                TextMessage.Instance.ShowMessage(I2.Loc.ScriptLocalization.Get("hintNoCoins"));
            }
        }
    }

    /// <summary>
    /// Collects the four reward amounts, 0 for any missing key, and applies the reply's player
    /// balances before returning them.
    /// </summary>
    Dictionary<string, int> ParseChallengeRewardData(Dictionary<string, string> receivedData)
    {
        int coins = 0, gems = 0, keys = 0, exp = 0;

        if (receivedData.ContainsKey("challengeRewardCoins"))
        {
            coins = int.Parse(receivedData["challengeRewardCoins"]);
        }
        if (receivedData.ContainsKey("challengeRewardGems"))
        {
            gems = int.Parse(receivedData["challengeRewardGems"]);
        }
        if (receivedData.ContainsKey("challengeRewardKeys"))
        {
            keys = int.Parse(receivedData["challengeRewardKeys"]);
        }
        if (receivedData.ContainsKey("challengeRewardExp"))
        {
            exp = int.Parse(receivedData["challengeRewardExp"]);
        }

        Dictionary<string, int> dic = new Dictionary<string, int>();
        dic.Add("coins", coins);
        dic.Add("gems", gems);
        dic.Add("keys", keys);
        dic.Add("exp", exp);

        // Balances are updated here, so the shown reward and the currency bar change together.
        ParsePlayerData(receivedData);

        return dic;
    }

    /// <summary>
    /// Rebuilds the last challenge round's results from clr0, clr1, ..., each
    /// "playerID,fbID,name,rank,score,rankDifference,leaderboardID".
    /// </summary>
    void ParseChallengeLeaderboardResults(Dictionary<string, string> receivedData)
    {
        GameSettings.Instance.leaderboardChallengeResultsData.Clear();

        for (int i = 0; ; i++)
        {
            string key = "clr" + i.ToString();

            if (receivedData.ContainsKey(key))
            {
                LeaderboardRecord lr = new LeaderboardRecord();

                string pieceData = receivedData[key];
                // Seven fields are required; the fb id may be non-numeric and then stays 0 through
                // TryParse.
                string[] data = pieceData.Split(',');

                int playerID = int.Parse(data[0]);
                string fbstring = data[1];
                string name = data[2];
                
                lr.playerID = playerID;
                lr.name = name;

                long.TryParse(fbstring, out lr.fbID);

                lr.rank = int.Parse(data[3]);
                lr.score = int.Parse(data[4]);
                lr.rankDifference = int.Parse(data[5]);
                lr.leaderboardID = int.Parse(data[6]);

                // cleanup
                if(GameSettings.Instance.saveData.lastChallengeRound != lr.leaderboardID)
                {
                    // A new round id resets showedChallengeResults so the new results are shown
                    // again, and stores that id as the last round.
                    GameSettings.Instance.saveData.showedChallengeResults = false;
                    GameSettings.Instance.saveData.lastChallengeRound = lr.leaderboardID;
                }

                GameSettings.Instance.leaderboardChallengeResultsData.Add(lr);
            }
            else
            {
                break;
            }
        }
    }

    /// <summary>
    /// Rebuilds the mail list from mail0, mail1, ..., each "id,timestamp,coins,gems,keys,chest",
    /// with title and text taken from localisation.
    /// </summary>
    void ParseMailRewards(Dictionary<string, string> receivedData)
    {
        GameSettings.Instance.mails.Clear();

        for (int i = 0; ; i++)
        {
            string key = "mail" + i.ToString();

            if (receivedData.ContainsKey(key))
            {
                string[] pieces = receivedData[key].Split(',');

                NewsData nd = new NewsData();
                nd.title = I2.Loc.ScriptLocalization.Get("rewardTitle");
                nd.text = I2.Loc.ScriptLocalization.Get("mailCompensationText");
                nd.id = int.Parse(pieces[0]);
                // The date text comes from the Unix timestamp, formatted with the device culture's
                // DateTime.ToString.
                nd.date = Functions.UnixTimeStampToDateTime(long.Parse(pieces[1])).ToString();
                nd.timestamp = long.Parse(pieces[1]);
                nd.rewards = new MailRewards();
                nd.rewards.id = nd.id;
                nd.rewards.rewardCoins = int.Parse(pieces[2]);
                nd.rewards.rewardGems = int.Parse(pieces[3]);
                nd.rewards.rewardKeys = int.Parse(pieces[4]);
                nd.rewards.rewardChest = int.Parse(pieces[5]);

                GameSettings.Instance.mails.Add(nd);
            }
            else
            {
                break;
            }
        }
    }


    /// <summary>
    /// Builds a tournament's opponents, attackers and progress from "tournamentData" and
    /// "attackers", starting from the settings already stored for that area and tournament.
    /// </summary>
    public static TournamentSettings SplitTournamentDataFromRequest(Dictionary<string, string> data)
    {
        TournamentSettings t = new TournamentSettings();

        // Without tournamentData a default TournamentSettings is returned.
        if (!data.ContainsKey("tournamentData"))
        {
            return t;
        }

        // Fields: area, tournament, charID, dash-separated scores, saveIndex, then opponent chunks
        // of nine from index 5.
        string[] baseData = data["tournamentData"].Split(',');

        int areaID = int.Parse(baseData[0]);
        int tournamentID = int.Parse(baseData[1]);

        // Area and tournament indices from the reply index local arrays directly and throw when
        // out of range.
        t = GameSettings.Instance.areas[areaID].tournaments[tournamentID];

        List<string> scores = new List<string>();

        // An empty score field leaves no scores, so the current opponent index ends at 0.
        if (baseData[3].Length > 0)
        {
            string[] scoresOrg = baseData[3].Split('-');

            for (int i = 0; i < scoresOrg.Length; i++)
            {
                // Entries shorter than 3 characters are skipped.
                if (scoresOrg[i].Length < 3) continue;

                // Takes the first and third character, so "2|1" becomes "2:1"; only single-digit
                // scores are read this way.
                string s = scoresOrg[i][0] + ":" + scoresOrg[i][2];

                scores.Add(s);
            }
        }

        List<OpponentSettings> opponents = new List<OpponentSettings>();

        // Nine fields per opponent: player id, char id, char level, bot level, consumables, skin,
        // name, fb id, exp.
        int totalChunkLength = 9;

        // A chunk whose first field is empty is skipped, which covers a trailing comma; a
        // non-empty chunk must have all nine fields.
        for (int index = 5; index < baseData.Length; index += totalChunkLength)
        {
            if (baseData[index].Length <= 0) continue;

            OpponentSettings o = new OpponentSettings();

            o.playerID = int.Parse(baseData[index]);
            o.charID = int.Parse(baseData[index + 1]);
            o.charLvl = int.Parse(baseData[index + 2]);
            o.botLvl = int.Parse(baseData[index + 3]);
            o.consumables = int.Parse(baseData[index + 4]);
            o.skin = int.Parse(baseData[index + 5]);

            o.name = baseData[index + 6];

            // An empty fb id or exp field becomes 0 instead of throwing.
            if (baseData[index + 7].Length > 0)
            {
                o.fbID = long.Parse(baseData[index + 7]);
            }
            else
            {
                o.fbID = 0;
            }

            o.score = string.Empty;

            if (baseData[index + 8].Length > 0)
            {
                o.exp = int.Parse(baseData[index + 8]);
            }
            else
            {
                o.exp = 0;
            }

            opponents.Add(o);
        }

        // Scores are assigned to opponents in order; extra scores beyond the opponent count are
        // ignored.
        for (int i = 0; i < scores.Count; i++)
        {
            if (i < opponents.Count)
            {
                var o = opponents[i];
                o.score = scores[i];
                // t.defeated is overwritten at each score, so only the last one checked counts,
                // attackers included.
                t.defeated = CheckScoreDefeated(o.score);
                opponents[i] = o;
            }
        }

        // The reply must carry an attackers key whenever tournamentData is present, or the lookup
        // throws.
        string[] attackersOrg = data["attackers"].Split(',');
        List<OpponentSettings> attackers = new List<OpponentSettings>();

        // Attacker chunks of five: "playerID[-fbID],charID,level,name,score", where the score must
        // be "a:b" or "a|b".
        for (int i = 0; i < attackersOrg.Length; i += 5)
        {
            if (attackersOrg[i].Length <= 0) continue;

            OpponentSettings o = new OpponentSettings();

            string[] ids = attackersOrg[i].Split('-');

            // "7-900" gives player 7 with fb id 900; a plain "7" gives fb id 0.
            if (ids.Length > 1)
            {
                o.playerID = int.Parse(ids[0]);
                o.fbID = long.Parse(ids[1]);
            }
            else
            {
                o.playerID = int.Parse(ids[0]);
                o.fbID = 0;
            }

            o.charID = int.Parse(attackersOrg[i + 1]);
            o.charLvl = int.Parse(attackersOrg[i + 2]);
            o.name = attackersOrg[i + 3];
            o.score = attackersOrg[i + 4];
            // With attackers present, the last attacker's score sets t.defeated.
            t.defeated = CheckScoreDefeated(o.score);
            attackers.Add(o);
        }

        // TryParse keeps the previous charID when the field is empty or not a number.
        int.TryParse(baseData[2], out t.charID);
        t.saveIndex = int.Parse(baseData[4]);
        // A final loss repeats that opponent: scores "2:0","1:2" give index 1; all wins like
        // "2:0","2:1" give index 2.
        t.currentOpponentIndex = scores.Count - (t.defeated ? 1 : 0);
        t.opponents = opponents;
        t.attackers = attackers;
        t.initialized = true;

        return t;
    }

    /// <summary>
    /// True only when the first number is lower than the second: "1:2" is a defeat, "2:2" is not.
    /// </summary>
    public static bool CheckScoreDefeated(string s)
    {
        bool defeated = false;

        // ':' is used when present, otherwise '|'; a string with neither, or non-numeric parts,
        // throws.
        char separator = s.Contains(":") == true ? ':' : '|';
        string[] scores = s.Split(separator);
        int myScore = int.Parse(scores[0]);
        int opponentScore = int.Parse(scores[1]);

        if (myScore < opponentScore)
        {
            defeated = true;
        }
        return defeated;
    }

    /// <summary>
    /// Turns "key:value;key:value" into a dictionary, e.g. "status:success;pid:5;" gives status and
    /// pid.
    /// </summary>
    public static Dictionary<string, string> SplitDataFromRequest(string data)
    {
        Dictionary<string, string> d = new Dictionary<string, string>();
        // Trailing ';' produces an empty piece, which has one part and is skipped.
        string[] pieces = data.Split(';');

        for (int i = 0; i < pieces.Length; i++)
        {
            string[] value = pieces[i].Split(':');

            // Only pieces with exactly one ':' are kept, so a value containing ':' loses its whole
            // pair.
            if (value.Length == 2)
            {
                // Duplicate keys keep the last value seen.
                if (d.ContainsKey(value[0]))
                {
                    d[value[0]] = value[1];
                }
                else
                {
                    d.Add(value[0], value[1]);
                }
            }
        }

        return d;
    }

    /// <summary>
    /// Empty string when no secret is stored.
    /// </summary>
    string GetUserSecret()
    {
        if (PlayerPrefs.HasKey("secret"))
        {
            return PlayerPrefs.GetString("secret");
        }

        return string.Empty;
    }

    /// <summary>
    /// -1 when no pid is stored, which the server receives before the first login.
    /// </summary>
    int GetUserPid()
    {
        if (PlayerPrefs.HasKey("pid"))
        {
            return PlayerPrefs.GetInt("pid");
        }

        return -1;
    }

    /// <summary>
    /// PlayerPrefs.Save writes to disk right away, so the pid survives a crash straight after
    /// login.
    /// </summary>
    void SaveUserPid(int pid)
    {
        PlayerPrefs.SetInt("pid", pid);
        PlayerPrefs.Save();
    }

    void SaveUserSecret(string secret)
    {
        PlayerPrefs.SetString("secret", secret);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Unity's device identifier, sent as udid with every request.
    /// </summary>
    public static string ReadUDID()
    {
        return UnityEngine.SystemInfo.deviceUniqueIdentifier;
    }
}
