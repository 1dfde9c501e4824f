/*
 * Scripts single menu runs that open popups, claim rewards and change options, then check the show
 * segments and the requests logged with the server's replies. Helpers seed a boss-ready area,
 * start a run signed in to Google Play, test many substrings at once and find a logged request by
 * id and reply text.
 */
using System.Linq;
using GameServer;
using Xunit;

public class PopupTests
{
	[Fact]
	public void QueuedPopupsShowOneAfterAnother()
	{
		using var game = GameRun.InMenu();
		string output = game.Run("frames 300", "call PopupManager.ShowQuitPopup", "call PopupManager.ShowRateUsPopup", "frames 5", "show",
			"call PopupManager.HideActualPopupByTappingElsewhere", "frames 30", "show", "call PopupManager.HideActualPopupByTappingElsewhere", "frames 30", "show");
		// Each show starts with "scene: Menu", so three shows split into four parts with the text
		// before the first show at index 0.
		string[] shows = output.Split("scene: Menu");
		Assert.Equal(4, shows.Length);
		Assert.Contains("popup: QuitPopup", shows[1]);
		Assert.DoesNotContain("RatePopup", shows[1]);
		Assert.Contains("popup: RatePopup", shows[2]);
		Assert.DoesNotContain("popup:", shows[3]);
	}

	const string Frames30 = "frames 30", Tap = "call PopupManager.HideActualPopupByTappingElsewhere";

	// The player owns area 1, whose boss round is on, with a chest to claim.
	static void BossArea(PlayerState.Player p)
	{
		PlayerState.Area a = p.areas[0];
		(a.won, a.generateTime, a.bossScore, a.bossReward) = (true, GameRun.Now - 60, 500, 1);
	}

	/// <summary>
	/// The flag stays in Env, so later runs of the same game start signed in too.
	/// </summary>
	static string SignedIn(GameRun game, params string[] commands)
	{
		game.Env["GPG_SIGNED_IN"] = "1";
		return game.Run(commands);
	}

	static void Has(string text, params string[] parts) => Assert.All(parts, part => Assert.Contains(part, text));

	/// <summary>
	/// The space after the id keeps, for example, id 5 from matching a "req 50 " line.
	/// </summary>
	static bool Reply(GameRun game, int id, string part) => game.Requests.Any(r => r.StartsWith("req " + id + " ") && r.Contains(part));

	[Fact]
	public void NewsNewestFirstMailCollectedNotificationCleared()
	{
		using var game = GameRun.InMenu();
		// As the asserts use it, shows[n] is the segment of the n-th show command, counted from 1.
		string[] shows = GameRun.Shows(game.Run("frames 300", "show", "call UIMenuBar.OnNewsClicked", "frames 60", "show", "call UINewsItem[0].CollectReward", "frames 60",
			Tap, "frames 60", "show"));
		Assert.Contains("newsNotification/Label: New", shows[1]);
		// A missing title gives -1, which fails the check that the reward comes first and the
		// other titles follow in order.
		int[] order = new[] { "Reward", "A gift for you", "Welcome to the arena" }.Select(t => shows[2].IndexOf("title: " + t)).ToArray();
		Assert.True(order[0] > 0 && order[0] < order[1] && order[1] < order[2]);
		// A logged request 50 must carry the 450-coin reward of mail 1001, and request 51 must go
		// out once.
		Assert.True(Reply(game, 50, "mailReward:success;mailID:1001;coins:450") && game.RequestCount(51) == 1);
		Assert.Contains("coinsText: 450", shows[3]);
		Assert.DoesNotContain("newsNotification", shows[3]);
	}

	[Fact]
	public void ScoreLeaderboardAndGooglePlayBoards()
	{
		using var game = GameRun.InMenu();
		string output = SignedIn(game, "frames 300", "call UIMenuBar.OnScoreLeaderboardClicked", "frames 60", "show",
			"call LeaderboardScorePopup.ExecuteShowOnlineLeaderboard", "call LeaderboardScorePopup.ExecuteShowOnlineAchievements");
		Assert.Equal(1, game.RequestCount(42));
		Has(output, "rank: 1.", "nickname: BRUTUS", "score: 2,400", "badgeNumber: 8", "nickname: PLAYER1", "GPG: leaderboards shown\n", "GPG: achievements shown\n");
	}

	[Fact]
	public void ExpPastARankFillsTheRingAndClaimsTheReward()
	{
		using var game = GameRun.InMenu(p => p.exp = 60);
		string output = game.Run("frames 600", "show");
		// Starting from 60 exp, one request 38 must come back with the rank reward and 25 gems,
		// and the ring shows 10 of 100.
		Assert.True(game.RequestCount(38) == 1 && Reply(game, 38, "rankReward:success") && Reply(game, 38, "gems:25"));
		Has(output, "RankBar/rankExpText: 10/100", "RankBar/rankBadge/Rank3/Text: 1");
	}

	[Fact]
	public void OptionsAreSavedAccountsLinkedAndLanguageReloads()
	{
		using var game = GameRun.InMenu();
		// Toggles four options, connects then disconnects Facebook, presses the Google Play
		// button, tries the names "A" and "Alexis", switches to language 1 and reloads the menu
		// before the third show.
		string[] shows = GameRun.Shows(SignedIn(game, "frames 300", "click options", Frames30, "call OptionsPopup.OnButtonSound", "call OptionsPopup.OnButtonMusic",
			"call OptionsPopup.OnButtonBattery", "call OptionsPopup.OnButtonFace", "frames 10", "call OptionsPopup.OnButtonFacebook", "frames 20", "show",
			"call OptionsPopup.OnButtonFacebook", "frames 20", "call OptionsPopup.OnGPGSButtonClicked", "frames 3", "show", "call OptionsPopup.OnButtonSupport",
			"call OptionsPopup.OnButtonEditName", "type A", "frames 5", "call OptionsPopup.OnButtonEditName", "type Alexis", "frames 5",
			"call OptionsPopup.SetLanguage 1", "call OptionsPopup.ExecuteContinue", "frames 300", "click options", Frames30, "show"));
		Has(shows[1], "sound: off", "music: off", "battery: on", "face: picture", "facebook: connected");
		Has(shows[2], "gpgsButtonText: SIGN IN", "facebookState: Connect", "[OpenURL] mailto:");
		// Two requests 36, one with an empty faceID, three requests 37, and a reply to request 1
		// saying notvalid.
		Assert.True(game.RequestCount(36) == 2 && game.RequestCount(37) == 3 && Reply(game, 36, "faceID:;") && Reply(game, 1, "notvalid"));
		Has(shows[3], "sound: off", "music: off", "battery: on", "nicknameField/Text: ALEXIS", "challengeTitle: Herausforderungen", "gpgsButtonText: SIGN OUT");
	}

	[Fact]
	public void NameChangeRefusesAnEmptyNameAndShowsAnAcceptedOne()
	{
		using var game = GameRun.InMenu();
		// "type " with nothing after it enters an empty name, which must show the error before
		// "Alexis" is accepted.
		string[] shows = GameRun.Shows(game.Run("frames 300", "call PopupManager.ShowNameChangePopup", "frames 10", "call NameChangePopup.OnButtonEditName", "type ", "frames 5", "show",
			"call NameChangePopup.OnButtonEditName", "type Alexis", "frames 5", "show", "call NameChangePopup.ExecuteContinue", Frames30, "show"));
		Assert.Contains("error: This nickname is not valid", shows[1]);
		Assert.True(Reply(game, 1, "success"));
		Assert.Contains("nicknameField/Text: Alexis", shows[2]);
		Assert.DoesNotContain("popup:", shows[3]);
	}

	[Fact]
	public void AttacksShowOnceAndCloseOnlyByTheButton()
	{
		using var game = GameRun.InMenu(p =>
		{
			p.results.Add(new PlayerState.Result { opponentName = "Kira", opponentCharID = 101, opponentScore = 3, consumables = "2" });
			p.results.Add(new PlayerState.Result { opponentName = "Odo", opponentCharID = -1, myScore = 3 });
		});
		string[] shows = GameRun.Shows(game.Run("frames 300", "show", Tap, Frames30, "show",
			"call BattleResultsPopup.ExecuteClose", Frames30, "show"));
		Assert.Equal(1, game.RequestCount(3));
		Has(shows[1], "opponentName: KIRA", "consumablePrefab(Clone)/itemCount: 2", "opponentName: ODO");
		Assert.Contains("popup: BattleResultsPopup", shows[2]);
		Assert.DoesNotContain("popup:", shows[3]);
	}

	[Fact]
	public void BossPopupListsBracketsAndClaimsTheChest()
	{
		using var game = GameRun.InMenu(BossArea);
		string[] shows = GameRun.Shows(game.Run("frames 300", "call UIArea.OnAreaBossCellClicked", Frames30, "show", "call BossPopup.ExecuteClaim", "frames 60", "show"));
		Assert.Equal(1, game.RequestCount(16));
		Has(shows[1], "headerTitle: Top 10%", "headerTitle: Top 100%", "name: BRUTUS", "playerScore: 1. 500", "bossPopup/timeLeft: ");
		Assert.True(Reply(game, 9, "chestStatus:success;chestType:1"));
		Assert.Contains("popup: ChestOpenPopup", shows[2]);
	}

	[Fact]
	public void RateNotificationsAndQuit()
	{
		using var game = GameRun.InMenu();
		string[] shows = GameRun.Shows(game.Run("frames 300", "call PopupManager.ShowRateUsPopup", Frames30, "show", "call RatePopup.ExecuteContinue", Frames30,
			"call PopupManager.ShowNotificationsPopup", Frames30, "show", "call NotificationsPopup.ExecuteContinue", Frames30,
			"call PopupManager.ShowQuitPopup", Frames30, "show", "call QuitPopup.ExecuteContinue", Frames30, "show"));
		string[] popups = { "Rate", "Notifications", "Quit" };
		Assert.Equal(4, shows.Length);
		// The index overload pairs each popup with its show; the trailing newline rules out longer
		// names that start the same way.
		Assert.All(popups, (p, i) => Assert.Contains("popup: " + p + "Popup\n", shows[i + 1]));
		// Each segment runs from its show to the next, so the store link opened after the first
		// show and the registration after the second land in these two.
		Has(shows[1] + shows[2], "[OpenURL] market://", "Notifications registered");
	}

	[Fact]
	public void DebugLevelsOpenTheLevelSelectBeforeTheBossFight()
	{
		using var game = GameRun.InMenu(BossArea);
		// With debug chests and levels on, the boss fight goes through unit selection to a level
		// select, and level 0 starts the Stadion scene.
		string[] shows = GameRun.Shows(game.Run("frames 300", "click debug", Frames30, "call DebugPopup.OnButtonChests", "call DebugPopup.OnButtonLevels", "show",
			"call DebugPopup.ExecuteContinue", Frames30, "call UIArea.OnAreaBossCellClicked", Frames30, "call BossPopup.ExecuteFight", "frames 60", "show",
			"call UnitSelectionScreen.SelectUnit 100", "call UnitSelectionScreen.GoToGame", Frames30, "show", "call UILevelSelect.OnlevelSelected 0", Frames30));
		Has(shows[1], "chests: on", "levels: on", "CurrencyBar/debugChests: debug chests");
		Assert.Contains("screen: UnitSelection", shows[2]);
		Has(shows[3], "screen: LevelSelect", "Starting Scene: Stadion");
	}

	[Fact]
	public void AreasAndUnitsAreReportedToGooglePlayOnce()
	{
		using var game = GameRun.InMenu(p =>
		{
			BossArea(p);
			p.areas.Add(new PlayerState.Area { id = 1, won = true, generateTime = GameRun.Now - 60, tours = Enumerable.Range(0, 4).Select(_ => new PlayerState.Tournament()).ToList() });
		});
		string[] lines = SignedIn(game, GameRun.Join("frames 300", "call UIArea.OnAreaBossCellClicked", Frames30, "call BossPopup.ExecuteClaim", "frames 100",
			GameRun.Repeat(6, "call ChestOpenPopup.ExecuteTap", "frames 100"))).Split('\n');
		// Assert.Single needs exactly one such line, so neither achievement is reported twice.
		Assert.Single(lines, l => l == "GPG: achievement ACHIEVEMENT_ID_AREA_1 at 100");
		Assert.Single(lines, l => l == "GPG: achievement ACHIEVEMENT_ID_UNIT_101 at 100");
		Assert.DoesNotContain("GPG: achievement", SignedIn(game, "frames 300"));
	}
}
