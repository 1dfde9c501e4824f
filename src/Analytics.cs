/*
 * Sends game events, screen views, sessions, purchases and Unity error logs to Google Analytics
 * through one scene component reached by a static accessor. Most public log methods pass a
 * category name and their arguments to setGAValues, which builds a single event hit and attaches
 * the player's id, nickname and balances read from GameSettings. Start flushes queued hits and
 * subscribes to Unity's log stream, and OnDestroy removes that subscription again. Awake must run
 * before Instance is used, and both googleAnalytics and GameSettings.Instance are dereferenced
 * without null checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Infinario;

public class Analytics : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it is null until then, and if several components exist the one whose
    /// Awake ran last wins.
    /// </summary>
    private static Analytics instance;

    public GoogleAnalyticsV4 googleAnalytics;

    private Infinario.Infinario infinario;

    public static Analytics Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Unity calls Start after Awake, so by now Instance is set; DispatchHits pushes any hits
    /// already queued by the tracker.
    /// </summary>
    private void Start()
    {
        googleAnalytics.DispatchHits();
        // Application.logMessageReceived is a static event that holds a reference to this
        // component until OnDestroy unsubscribes.
        Application.logMessageReceived += OnLogReceived;
    }

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Opens a tracker session; logCloseEvent is the matching call that ends it.
    /// </summary>
    public void logStartEvent()
    {
        Debug.Log("logStartEvent");
        googleAnalytics.StartSession();
    }

    public void IdentifyPlayer(string playerID, string fbid)   
    {
    }

    public void logFirstRun()
    {
    }

    public void logCloseEvent()
    {
        Debug.Log("logCloseEvent");
        googleAnalytics.StopSession();
    }

    void OnApplicationPause(bool state)
    {
    }

    public void logSkinPopup(string one, string two)
    {
        setGAValues("SkinPopup", one, two, 0);
    }

    public void logSkinBuy(string one, string two)
    {
        setGAValues("SkinBuy", one, two, 0);
    }

    public void logScreenEvent(string name)
    {
        Debug.Log("logScreenEvent " + name);

        googleAnalytics.LogScreen(name);
    }

    /// <summary>
    /// Records one store purchase as two hits: a "StoreEvent" event whose value is priceUSD, and a
    /// transaction whose revenue is the same priceUSD with name as affiliation and zero tax and
    /// shipping.
    /// </summary>
    public void logStoreEvent(string name, int priceUSD, string currency, string price)
    {
        setGAValues("StoreEvent", name, string.Empty, priceUSD);

        googleAnalytics.LogTransaction(new TransactionHitBuilder()
            .SetTransactionID("TRANSACTION")
            .SetAffiliation(name)
            .SetRevenue(priceUSD)
            .SetTax(0)
            .SetShipping(0));
    }

    /// <summary>
    /// The Currency enum's name becomes the event label and price the event value.
    /// </summary>
    public void logFreeChest(string name, Currency currency, int price)
    {
        setGAValues("FreeChest", name, currency.ToString(), price);
    }

    public void logPurchaseEvent(string name, Currency currency, int price, string cause)
    {
        setGAValues("PurchaseEvent", name, currency.ToString(), price);
    }

    public void logClickEvent(string name)
    {
        setGAValues("ClickEvent", name, string.Empty, 0);
    }

    public void logTutorialStart()
    {
    }

    public void logTutorialEvent(string state, int step_number)
    {
        setGAValues("TutorialEvent", state, string.Empty, 0);
    }

    public void logSaveTournamentEvent(string name)
    {
        setGAValues("SaveTournamentEvent", name, string.Empty, 0);
    }

    /// <summary>
    /// Builds a property map of version, balances, rank, session times and device data, then
    /// appends the caller's entries; the CPU entry joins processor type and frequency with " | ".
    /// </summary>
    private Dictionary<string, object> GenerateDictionary(Dictionary<string, object> addDict)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>()
        {
                { "game_version", Application.version },
                { "money_balance", GameSettings.Instance.playerData.coins },
                { "diamond_balance", GameSettings.Instance.playerData.gems },
                { "key_balance", GameSettings.Instance.playerData.keys },
                { "current_rank", GameSettings.Instance.GetRankDataFromExp(GameSettings.Instance.playerData.exp).rank },
                { "current_exp", GameSettings.Instance.playerData.exp },
                { "cum_session_time", GameSettings.Instance.saveData.sessionTimeCum },
                { "session_time", GameSettings.Instance.sessionTime },
                { "os_info", SystemInfo.operatingSystem },
                { "CPU", SystemInfo.processorType + " | " + SystemInfo.processorFrequency },
                { "RAM", SystemInfo.systemMemorySize },
                { "Cores", SystemInfo.processorCount }
        };
        // ToDictionary throws ArgumentException if addDict repeats a base key such as
        // "money_balance", and Concat throws ArgumentNullException if addDict is null.
        dict = dict.Concat(addDict).ToDictionary(x => x.Key, x => x.Value);
        return dict;
    }

    public void logBattleEndEvent(string name, string result)
    {
        setGAValues("BattleEndEvent", name, result, 0);
    }

    /// <summary>
    /// The same number goes out twice: value 5 gives label "5" and event value 5.
    /// </summary>
    public void logSetConsumablesEvent(string name, int value)
    {
        setGAValues("SetConsumablesEvent", name, value.ToString(), value);
    }

    public void logTournamentDoneEvent(string name)
    {
        setGAValues("TournamentDoneEvent", name, string.Empty, 0);
    }

    public void logOpenNewsEvent()
    {
        setGAValues("OpenNewsEvent", "open", string.Empty, 0);
    }

    public void logUpgradeEvent(string name, Currency currency, int price)
    {
        setGAValues("UpgradeEvent", name, currency.ToString(), price);
    }

    public void logRewardedVideoEvent(string name)
    {
        setGAValues("RewardedVideoEvent", name, string.Empty, 0);
    }

    /// <summary>
    /// With the defaults, the event carries an empty label and value 0.
    /// </summary>
    public void logChallengeEvent(string name, string label = "", int value = 0)
    {
        setGAValues("ChallengeEvent", name, label, value);
    }

    /// <summary>
    /// Every event built here carries player id and nickname as custom dimensions 1 and 2, and
    /// usdSpent, coins, gems and keys as custom metrics 1 to 4, all converted to strings.
    /// </summary>
    private void setGAValues(string category, string action, string label, long value)
    {
        // Debug.Log raises LogType.Log, which OnLogReceived ignores, so this line does not feed
        // back into analytics.
        Debug.Log("logGA " + category + " / " + action + " / " + label);

        googleAnalytics.LogEvent(new EventHitBuilder()
            .SetEventCategory(category)
            .SetEventAction(action)
            .SetEventLabel(label)
            .SetCustomDimension(1, GameSettings.Instance.playerData.id.ToString())
            .SetCustomDimension(2, GameSettings.Instance.playerData.nickname)
            .SetCustomMetric(1, GameSettings.Instance.playerData.usdSpent.ToString())
            .SetCustomMetric(2, GameSettings.Instance.playerData.coins.ToString())
            .SetCustomMetric(3, GameSettings.Instance.playerData.gems.ToString())
            .SetCustomMetric(4, GameSettings.Instance.playerData.keys.ToString())
            .SetEventValue(value));
    }

    /// <summary>
    /// Only LogType.Error is forwarded; Exception, Assert and Warning messages are dropped. The hit
    /// is sent as non-fatal, with the stack trace on the line after the message.
    /// </summary>
    public void OnLogReceived(String message, String stackTrace, LogType type)
    {
        if (type == LogType.Error)
        {
            googleAnalytics.LogException("LogError: " + message + "\n" + stackTrace, false);
        }
    }

    /// <summary>
    /// Removing the handler stops the static log event from calling into a destroyed component
    /// after scene unload.
    /// </summary>
    public void OnDestroy()
    {
        Application.logMessageReceived -= OnLogReceived;
    }

    public void LocalMultiplayerStart(Dictionary<string, object> dict)
    {
    }

    public void LocalMultiplayerEnd(Dictionary<string, object> dict)
    {
    }

    public void RoundStart(Dictionary<string, object> dict)
    {
    }

    public void RoundEnd(Dictionary<string, object> dict)
    {
    }

    public void BossEnd(Dictionary<string, object> dict)
    {
    }

    public void BossStart(Dictionary<string, object> dict)
    {
    }

    public void ChestAction(Dictionary<string, object> dict)
    {
    }

    public void Reward(Dictionary<string, object> dict)
    {
    }

    public void UpgradeCharacter(Dictionary<string, object> dict)
    {
    }

    public void MatchEnd(Dictionary<string, object> dict)
    {
    }

    public void MatchStart(Dictionary<string, object> dict)
    {
    }

    public void TournamentEnd(Dictionary<string, object> dict)
    {
    }

    public void TournamentStart(Dictionary<string, object> dict)
    {
    }

    public void Save(Dictionary<string, object> dict)
    {
    }

    public void VideoStart(Dictionary<string, object> dict)
    {
    }

    public void VideoEnd(Dictionary<string, object> dict)
    {
    }

    public void ChallengeStart(Dictionary<string, object> dict)
    {
    }

    public void ChallengeEnd(Dictionary<string, object> dict)
    {
    }

    public void ChallengeInvite(Dictionary<string, object> dict)
    {
    }

    public void FacebookConnect(Dictionary<string, object> dict)
    {
    }

    public void Prompt(Dictionary<string, object> dict)
    {
    }

}
