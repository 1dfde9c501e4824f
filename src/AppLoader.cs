/*
 * Drives the startup loading screen and then opens the first scene. A coroutine checks
 * connectivity, downloads CSV game data and parses it into GameSettings, then runs a fixed series
 * of DatabaseHandler requests. Between steps it raises a target percentage, and Update eases two
 * bars toward that target every frame. When the bar is almost full, the coroutine loads the next
 * scene. Without internet it falls back to cached units data, or shows the internet popup, and
 * stops without changing scene. If the static isLoginOk flag is still false after the
 * starting-data request, loading halts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;


public class AppLoader : MonoBehaviour
{
	/// <summary>
	/// When set, loading ends on the load-test scene instead of the menu or the first level.
	/// </summary>
	public bool testServerLoad;

	public RectTransform progressBar;
	public RectTransform remainingBar;
	public UIFollow loadingFollow;
	public Text progressText;
	public GameObject loadingGO;

	/// <summary>
	/// The percentage (0–100) the bars move toward. The coroutine writes it through the property
	/// and Update reads the field.
	/// </summary>
	private float _targetProgress;

	private float TargetProgress
	{
		get { return _targetProgress; }
		set { _targetProgress = value; }
	}

	/// <summary>
	/// Static fields outlive scene loads, so Awake clears this flag. That stops a value left from
	/// an earlier load from passing this run's login check.
	/// </summary>
	public static bool isLoginOk = false;
    /// <summary>
    /// Full bar height in UI units. A fraction of it gives the bar height, e.g. 40% → 0.4 × 1186 =
    /// 474.4.
    /// </summary>
    float width = 1186;

    void Awake()
    {
	isLoginOk = false;
    }

	void Start ()
	{
        // Starts the bar at zero height so Update grows it from empty.
        progressBar.sizeDelta = new Vector2(progressBar.sizeDelta.x, 0f);
        StartCoroutine(WaitForLoad());
	}

	IEnumerator WaitForLoad()
	{
		// One 0.1 s wait object, reused by every polling loop below.
		WaitForSeconds wfs = new WaitForSeconds(0.1f, true);
		TargetProgress = 5;

		// Periodic checking is stopped and one check is awaited, so InternetAvailable is current
		// before the branch below.
		Singleton<ConnectivityCheck>.Instance.StopChecking();
		yield return StartCoroutine(Singleton<ConnectivityCheck>.Instance.IE_CheckInternet());

		// The timer starts after the connectivity check, so the logged load time leaves that check
		// out.
		var stopwatch = new System.Diagnostics.Stopwatch();
		stopwatch.Start();

		if (!Singleton<ConnectivityCheck>.Instance.InternetAvailable)
		{
		    // With no cached units data, it sets the first unit's level to 1 and stops, leaving
		    // this scene in place.
		    if (!WebDataDownloader.DownloadedDataExists(WebSettings.unitsDataPath))
		    {
		        Singleton<CheckingInternetPopup>.Instance.CheckInternetStatus();
                Singleton<GameSettings>.Instance.unitsData[0].Level = 1;
                yield break;
		    }

			Debug.Log("No internet - Local Multiplayer Only");
			Singleton<CheckingInternetPopup>.Instance.CheckInternetStatus();

			// With cached data, only units data is parsed before stopping. The scene switch
			// further down is not reached on this path.
			Singleton<GameSettings>.Instance.PopulateUnitsData(
				CSVReader.ReadUnitsData(WebDataDownloader.LoadDownloadedData(WebSettings.unitsDataPath)));
			yield break;
		}
		else
		{
			GCM.Register(new string[]{"YOUR_GCM_SENDER_ID"});
		    // The download runs as its own coroutine. Completion is seen by polling the static
		    // downloadFinished flag.
		    StartCoroutine(WebDataDownloader.DownloadData());

		    while (!WebDataDownloader.downloadFinished)
		        yield return wfs;

		    if (WebDataDownloader.downloadWithErrors)
		    {
		// WEB DOESNT RESPOND OR SENDS GARBAGE
		        Singleton<StartChecks>.Instance.ShowMaintenanceCheck();
                yield break;
		    }

		    // Each data set is parsed only if its file exists, so a missing file leaves that part
		    // of GameSettings untouched. Only missing units data is logged.
		    if (WebDataDownloader.DownloadedDataExists(WebSettings.unitsDataPath))
		    {
		        Singleton<GameSettings>.Instance.PopulateUnitsData(
		            CSVReader.ReadUnitsData(WebDataDownloader.LoadDownloadedData(WebSettings.unitsDataPath)));
		    }
		    else
		    {
		        Debug.LogError("No data on disk! .. No internet maybe?");
		    }

		    if (WebDataDownloader.DownloadedDataExists(WebSettings.bossesDataPath))
		    {
		        Singleton<GameSettings>.Instance.PopulateBossesData(
		            CSVReader.ReadBossesData(WebDataDownloader.LoadDownloadedData(WebSettings.bossesDataPath)));
		    }

		    if (WebDataDownloader.DownloadedDataExists(WebSettings.consumablesDataPath))
		    {
		        Singleton<GameSettings>.Instance.PopulateConsumablesData(
		            CSVReader.ReadConsumablesData(WebDataDownloader.LoadDownloadedData(WebSettings.consumablesDataPath)));
		    }

		    if (WebDataDownloader.DownloadedDataExists(WebSettings.challengeConsumablesDataPath))
		    {
		        Singleton<GameSettings>.Instance.PopulateChallengeConsumablesData(
		            CSVReader.ReadConsumablesData(WebDataDownloader.LoadDownloadedData(WebSettings.challengeConsumablesDataPath)));
		    }

		    if (WebDataDownloader.DownloadedDataExists(WebSettings.savesDataPath))
		    {
		        Singleton<GameSettings>.Instance.PopulateAreaSavesData(
		            CSVReader.ReadSavesData(WebDataDownloader.LoadDownloadedData(WebSettings.savesDataPath)));
		    }

		    if (WebDataDownloader.DownloadedDataExists(WebSettings.botSettingsDataPath))
		    {
		        Singleton<GameSettings>.Instance.PopulateBotSettingsData(
		            CSVReader.ReadBotSettingsData(WebDataDownloader.LoadDownloadedData(WebSettings.botSettingsDataPath)));
		    }

		    if (WebDataDownloader.DownloadedDataExists(WebSettings.ranksDataPath))
		    {
		        Singleton<GameSettings>.Instance.PopulateRanksData(
		            CSVReader.ReadRankData(WebDataDownloader.LoadDownloadedData(WebSettings.ranksDataPath)));
		    }

		    if (WebDataDownloader.DownloadedDataExists(WebSettings.newsDataPath))
		    {
		        Singleton<GameSettings>.Instance.PopulateNewsData(WebDataDownloader.LoadNewsPerLine());
		    }

		    // Random.Range with ints excludes the maximum, so this gives 10–19. Each later band
		    // starts at or above the previous one's top, so the bar never moves down.
		    TargetProgress = Random.Range(10, 20);
		    yield return StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestGlobalSettings());

		    // Started without yield and then polled through requestFinished. The pool cleanup
		    // request below uses the same pattern.
		    StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestStartingData());
		    while (!Singleton<DatabaseHandler>.Instance.requestFinished)
		    {
		        yield return wfs;
		    }

		    // If login failed, the coroutine ends here with no message, and the loader stays on
		    // screen.
		    if (!isLoginOk)
		    {
		        yield break;
		    }

		    if (!Singleton<DatabaseHandler>.Instance.validResponse)
		    {
		        Debug.Log("FUCKED INTERNET");
		        yield break;
		    }

		    TargetProgress = Random.Range(20, 40);

		    yield return StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestPurchasesData());
		    yield return StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestSkinOffers());

		    TargetProgress = Random.Range(40, 70);
		    StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestPoolCleanup());
		    while (!Singleton<DatabaseHandler>.Instance.requestFinished)
		    {
		        yield return wfs;
		    }

		    // Not a coroutine, so the loop polls DatabaseHandler's flag until it turns true.
		    Singleton<DatabaseHandler>.Instance.RequestBossRewards();
		    while (!Singleton<DatabaseHandler>.Instance.waitingForReceiveBossRewards)
		    {
		        yield return wfs;
		    }

		    yield return StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestChestData());
		    yield return StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestUnclaimedChestReward());

		    TargetProgress = Random.Range(70, 80);
		    yield return StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestBattleResults());
		    yield return StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestChallengeLeaderboardResults());

		    // Set before the last request so the bar can finish filling while that request runs.
		    TargetProgress = 100;
		    yield return StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestChallengesData());
		}

		yield return null;
		Singleton<GameSettings>.Instance.isLocalGameOnly = false;
		
		// This loop only exits once the height reaches 99.8% of width (about 1183.6), which needs
		// a target of 100. The Lerp closes 15% of the remaining gap each frame.
		while (progressBar.sizeDelta.y / width < 0.998f)
		{
			yield return null;
		}

		// A tutorialState other than the default goes to the menu. With the default value,
		// tournament data for area 0 is fetched and unit 100, area 0 and tournament 0 are selected
		// before the level loads.
		if (testServerLoad)
		{
			SceneManager.LoadScene("WLoadTest");
		}
		else if (Singleton<GameSettings>.Instance.saveData.tutorialState != default(TutorialState))
		{
			SceneManager.LoadScene("Menu");
		}
		else
		{
			yield return Singleton<DatabaseHandler>.Instance.IE_RequestTournamentData(0, 0);
			Singleton<GameSettings>.Instance.selectedUnitUniqueID = 100;
			Singleton<GameSettings>.Instance.SelectArea(0);
			Singleton<GameSettings>.Instance.SelectTournament(0);
			Singleton<GameSettings>.Instance.LoadLevel("Wildlands_Cliff");
		}
		// SceneManager.LoadScene takes effect on the next frame, so these lines still run on this
		// one.
		Debug.Log("Loadingtime: " + stopwatch.ElapsedMilliseconds / 1000f);
		stopwatch.Stop();
		System.GC.Collect();

		yield return null;
	}

	void Update()
	{
		// A factor of 0.15 per frame makes the speed depend on frame rate. The remaining bar gets
		// the complement, so once settled the two heights add up to width.
		progressBar.sizeDelta = Vector2.Lerp(
			progressBar.sizeDelta,
			new Vector2(progressBar.sizeDelta.x, (_targetProgress / 100f)*width),
			0.15f);

		remainingBar.sizeDelta = Vector2.Lerp(
			remainingBar.sizeDelta,
			new Vector2(remainingBar.sizeDelta.x, width - (_targetProgress / 100f) * width),
			0.15f);

		// Re-positions the follower to match the bar sizes just changed.
		loadingFollow.ForceUpdate();
	}
}
