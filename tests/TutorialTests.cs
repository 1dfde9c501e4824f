/*
 * Walks the tutorial from the first battle through the menu steps, map hints, upgrade hints and
 * trap hints, checking each step's text per show, the tutorial states sent to the server and the
 * savedStates flags stored for the player. Areas seeds the map by marking areas won or partly
 * opened, and tests reseed it with EditState between runs so the next start resumes at the saved
 * step.
 */
using System;
using System.Linq;
using GameServer;
using Xunit;

public class TutorialTests
{
	// Areas 1 to last: those before last won, last with that many tournaments open (won before the open one).
	static void Areas(PlayerState.Player p, int last, int open, bool won = false)
	{
		// dailyLast is set to now, unlike the 0 the shop test uses to make the daily bonus due.
		p.dailyLast = GameRun.Now;
		for (int a = 1; a <= last; a++)
		{
			// Reuses an existing area with this id, so calling Areas twice only updates the areas
			// it reaches.
			PlayerState.Area area = p.areas.Find(x => x.id == a);
			if (area == null)
				p.areas.Add(area = new PlayerState.Area { id = a, tours = Enumerable.Range(0, 4).Select(_ => new PlayerState.Tournament()).ToList() });
			bool all = a < last || won;
			// Sets and tests won in one step; won areas get a generation time of now, a shield
			// 9000 past now, defender 100 and an open chest.
			if (area.won = all)
			{
				area.generateTime = GameRun.Now;
				area.shieldEnd = GameRun.Now + 9000;
				area.defendingChar = 100;
				area.chestAvailable = true;
			}
			area.unlockedTournaments = all ? 4 : open;
			for (int t = 0; t < 4; t++)
				if (all || t < open - 1)
					area.tours[t] = new PlayerState.Tournament { status = 1, scores = { "1|0" } };
		}
	}

	[Fact]
	public void FirstBattleWalksJumpsAttacksAndFightsThenSendsItsEndAndOpensTheMenu()
	{
		using var game = new GameRun();
		string[] s = GameRun.Shows(game.Run(GameRun.Join("frames 300", "wait 3", "show", "call TapController.SetJoystick 1", "wait 3", "call TapController.SetJoystick 0", "wait 2",
			"show", "click JumpButton", "wait 5", "show", "call TapController.SetJoystick 1", "wait 1", "call TapController.SetJoystick 0",
			GameRun.Repeat(5, "click AttackButton", "wait 0.5"), "wait 6", "show", "click ComboButton", "wait 2", "show", GameRun.Repeat(20, "click AttackButton", "wait 1"), "wait 5", "show")));
		Assert.Contains("walkStepTextGO/Label: Move with the joystick", s[1]);
		Assert.Contains("jumpStepTextGO/Label: Tap to jump", s[2]);
		Assert.Contains("attackStepTextGO/Label: Tap to attack", s[3]);
		Assert.Contains("comboStepTextGO/Label: Use your combo!", s[4]);
		Assert.DoesNotContain("comboStepTextGO", s[5]);
		Assert.Contains(game.Requests, r => r == "req 20 pid=1 -> tutorialState:2;");
		Assert.StartsWith("Menu", s[6]);
		Assert.Contains("freeChestStepTextGO/Label: Open your free chest", s[6]);
		Assert.Equal(1, game.RequestCount(1));
	}

	[Fact]
	public void MenuStepsLeadThroughTheirControlsAndEachStartResumesAtTheSavedOne()
	{
		using var game = new GameRun();
		// Marks the first game complete so the next run starts at the menu steps.
		game.Run("frames 300", "call DatabaseHandler.SendCompleteTutorialState FirstGame", "frames 5");
		string[] s = GameRun.Shows(game.Run(GameRun.Join("frames 300", "show", "click freeChestButton", "frames 60", GameRun.Repeat(3, "call ChestOpenPopup.ExecuteTap", "frames 30"),
			"call ChestOpenPopup.HideSummary", "frames 200", "show", "click Cell1", "frames 60", "show")));
		Assert.Contains("Open your free chest", s[1]);
		Assert.Contains("Tap the first tournament", s[2]);
		Assert.Contains("popup: TourneyListPopup", s[3]);
		Assert.Equal(1, game.RequestCount(9));
		// Area 1 unwon with two tournaments open and the first done.
		game.EditState(st => Areas(st.players[0], 1, 2));
		s = GameRun.Shows(game.Run("frames 300", "show", "click Cell2", "frames 60", "show"));
		Assert.Contains("A new tournament is open", s[1]);
		Assert.Contains("popup: TourneyListPopup", s[2]);
		// Area 1 won and area 2 with one tournament open and none done.
		game.EditState(st => Areas(st.players[0], 2, 1));
		s = GameRun.Shows(game.Run("frames 300", "key Escape", "frames 60", "show", "click areaWinStepTextGO", "frames 200", "click consumablesStepGO", "frames 100",
			"show", "call ConsumablePopup.OnAddClicked", "call ConsumablePopup.ExecuteContinue", "frames 100", "show", "click nextAreaStepTextGO", "frames 100",
			"show", "click rewardAreaStepGO", "frames 100", "show"));
		Assert.Contains("You took over the area!", s[1]);
		Assert.Contains("popup: ConsumablePopup", s[2]);
		Assert.Contains("The next area is open", s[3]);
		Assert.Contains("Open the area's reward chest", s[4]);
		Assert.Contains("popup: ChestUnlockPopup", s[5]);
		// Range(2, 9) yields states 2 to 10, which must be all requests 20 over every run of this
		// game, in that order.
		Assert.Equal(Enumerable.Range(2, 9).Select(x => "req 20 pid=1 -> tutorialState:" + x + ";"), game.Requests.Where(r => r.StartsWith("req 20 ")));
		Assert.Equal((int)TutorialState.Completed, game.Player.tutorialState);
	}

	[Fact]
	public void MapHintsShowOnceWhenTheirAreasAllowAndTheirTapsGoOn()
	{
		using var game = GameRun.InMenu(p =>
		{
			// The first call wins areas 1 and 2; the second keeps them won and opens three
			// tournaments of area 3 with the first two done.
			Areas(p, 2, 4, true);
			Areas(p, 3, 3);
			p.areas[1].takenBy = new PlayerState.Result { areaID = 1, opponentCharID = 101, opponentName = "Lena" };
		});
		string[] s = GameRun.Shows(game.Run("frames 300", "key Escape", "frames 60", "show", "click areaDefeatedStepGO", "frames 60", "show", "click bossStepGO", "frames 60",
			"show", "key Escape", "frames 60", "show", "click leaderboardStepGO", "frames 60", "show", "key Escape", "frames 60", "show", "click challengeStepGO",
			"frames 60", "show", "key Escape", "frames 60", "show", "click multiplayerStepGO", "frames 60", "show", "pause"));
		string[] hints = { "Your area was taken", "The boss is here", "See the best players", "Challenges are open", "Multiplayer is open" };
		string[] taps = { "popup: BossPopup", "popup: LeaderboardScorePopup", "popup: ChallengePopup", "screen: MultiplayerSelect" };
		// Hints sit in shows 1, 2, 4, 6 and 8 (Math.Max turns index 0 into 1), and the taps'
		// results in shows 3, 5, 7 and 9.
		for (int i = 0; i < hints.Length; i++)
			Assert.Contains(hints[i], s[Math.Max(1, 2 * i)]);
		for (int i = 0; i < taps.Length; i++)
			Assert.Contains(taps[i], s[2 * i + 3]);
		// The hints' flags are stored as "1" characters at these fixed offsets of savedStates.
		Assert.Equal("111", game.Player.savedStates.Substring(12, 3));
		Assert.Equal("11", game.Player.savedStates.Substring(21, 2));
		string again = game.Run("frames 300", "key Escape", "frames 60", "show");
		Assert.Contains("scene: Menu", again);
		// Uses the predicate overload: no hint text may appear on the next start.
		Assert.DoesNotContain(hints, again.Contains);
	}

	[Fact]
	public void SaveUpgradeAndComboHintsShowOnTheirScreensAndTheirTapsGoOn()
	{
		using var game = GameRun.InMenu(p =>
		{
			Areas(p, 1, 3);
			// Area index 1's third tournament gets two scores, and the player gets 5000 coins and
			// unit 101 with 10 cards before the upgrade hints.
			p.areas[1].tours[2].scores = new() { "1|0", "1|0" };
			p.coins = 5000;
			p.units.Add(new PlayerState.Unit { id = 101, cards = 10, exp = 50 });
		});
		game.ClockAheadAfter(5, 65);
		string[] s = GameRun.Shows(game.Run("frames 300", "key Escape", "frames 30", "call UIArea[1].OnAreaCellClicked 2", "frames 60", "call TourneyListPopup.ExecutePlay", "frames 60", "show",
			"click upgradeStepGO", "frames 30", "show", "click upgradeScreenStepGO", "frames 60", "wait 65", "show", "click comboUpgradeStepGO", "frames 30", "show"));
		Assert.Contains("upgradeStepTextGO/Label: Upgrade your fighter", s[1]);
		Assert.Contains("Tap to upgrade", s[2]);
		Assert.Contains("Pick your combo", s[3]);
		Assert.DoesNotContain("Pick your combo", s[4]);
		Assert.Equal(1, game.RequestCount(5));
		Assert.Equal("100011", game.Player.savedStates.Substring(1, 6));
	}

	[Fact]
	public void TrapHintsPauseTheFightUntilTheTapAndAreSaved()
	{
		using var game = GameRun.InMenu();
		string[] s = GameRun.Shows(game.Run("frames 300", "call UIArea[0].OnAreaCellClicked 0", "frames 30", "call TourneyListPopup.ExecutePlay", "frames 30",
			"call UnitSelectionScreen.SelectUnit 100", "call UnitSelectionScreen.GoToGame", "wait 6", "call MiniGamesManager.StartMiniGame cage", "frames 30", "show",
			"click JumpButton", "wait 3", "call MiniGamesManager.StartMiniGame tesla", "frames 30", "show", "click inputButton", "wait 6",
			"call MiniGamesManager.StartMiniGame freeze", "frames 30", "show", "click inputButton", "wait 4", "show", "pause"));
		// Each trap's hint must show while its mini game runs, and after the last tap no tutorial
		// object is printed.
		Assert.Contains("Jump to break the cage", s[1]);
		Assert.Contains("Avoid the tesla coils", s[2]);
		Assert.Contains("Tap to break the ice", s[3]);
		Assert.DoesNotContain("TutorialManager", s[4]);
		// The three trap hints are stored as "111" from offset 2.
		Assert.Equal("111", game.Player.savedStates.Substring(2, 3));
	}
}
