/*
 * Drives whole fights through GameRun. Each test starts from a menu-ready player and feeds the
 * program a typed script of frames, waits, clicks and method calls built with GameRun.Join. It
 * then checks what was printed, which server requests were logged and what the server saved.
 * Results collects the value of each call in the order the calls ran, so the tests pick values out
 * by position.
 */
using System.Collections.Generic;
using System.Linq;
using GameServer;
using Xunit;

public class BattleTests
{
	/// <summary>
	/// Opens cell 0 of the given UIArea, plays its tournament with unit 100 and leaves 6 s for the
	/// fight to get going.
	/// </summary>
	static string[] Tournament(int area) => new[] { "frames 300", $"call UIArea[{area}].OnAreaCellClicked 0", "frames 30", "call TourneyListPopup.ExecutePlay", "frames 30",
		"call UnitSelectionScreen.SelectUnit 100", "call UnitSelectionScreen.GoToGame", "wait 6" };
	/// <summary>
	/// Starts a boss fight from a BossPopup that is already open, by clicking fightButton instead
	/// of calling ExecutePlay.
	/// </summary>
	static readonly string[] BossFight = { "click fightButton", "frames 30", "call UnitSelectionScreen.SelectUnit 100", "call UnitSelectionScreen.GoToGame", "wait 1.5" };
	/// <summary>
	/// Five readings in this order: player health, player armor, enemy health, enemy armor, points.
	/// The tests reach the enemy and points values with Skip(2) or i % 5 &gt; 1.
	/// </summary>
	static readonly string[] Hud = { "call HealthBarController.get_PlayerHealth", "call HealthBarController.get_PlayerArmor", "call HealthBarController.get_EnemyHealth",
		"call HealthBarController.get_EnemyArmor", "call GameController.PointsCount" };
	/// <summary>
	/// The player's two values only, so the life lost is the drop in their sum from one reading to
	/// the next.
	/// </summary>
	static readonly string[] Life = { "call HealthBarController.get_PlayerHealth", "call HealthBarController.get_PlayerArmor" };

	/// <summary>
	/// A call's value is printed on a line starting "=&gt; ". The prefix is cut off and the rest is
	/// parsed, so reading n of a script is element n here.
	/// </summary>
	static float[] Results(string output) => output.Split('\n').Where(l => l.StartsWith("=> ")).Select(l => float.Parse(l.Substring(3))).ToArray();

	// A player who has opened the areas up to the last one given, with consumables active there.
	static GameRun WithAreas(int last, int consumables = 0, string savedStates = "") => GameRun.InMenu(p =>
	{
		p.savedStates = savedStates;
		// Appends areas with ids 1 to last after whatever areas the player already has, each with
		// four tournaments; last = 0 appends none.
		for (int a = 1; a <= last; a++)
			p.areas.Add(new PlayerState.Area { id = a, activeConsumables = consumables, tours = Enumerable.Range(0, 4).Select(_ => new PlayerState.Tournament()).ToList() });
	});

	[Fact]
	public void TournamentIsFoughtToTheAfterscreenAndTheNewStanding()
	{
		using var game = GameRun.InMenu();
		game.Env["GPG_SIGNED_IN"] = "1";
		string output = game.Run(GameRun.Join(Tournament(0), "call TapController.SetJoystick 1", "wait 1", GameRun.Repeat(12, "click AttackButton", "wait 1"), Hud,
			"wait 3", "show", "click ContinueButton", "wait 3", "show"));
		float[] hud = Results(output);
		// The player has lost some life but still lives: health plus armor lies between 1 and 11.
		Assert.InRange(hud[0] + hud[1], 1, 11);
		// Enemy health and armor are both 0, and the player has one point.
		Assert.Equal(new[] { 0f, 0f, 1f }, hud.Skip(2));
		Assert.Contains("Afterscreen/rankBar/rankExpText: ", output);
		Assert.Contains("Afterscreen/coinsText: ", output);
		// The win logs requests 19 and 4 once each and request 27 not at all.
		Assert.Equal(new[] { 1, 0, 1 }, new[] { game.RequestCount(19), game.RequestCount(27), game.RequestCount(4) });
		// Status 1 marks the tournament won, the same value Menu in MenuTests gives won
		// tournaments.
		Assert.Equal(1, game.Player.areas[0].tours[0].status);
		Assert.Contains("GPG: score " + game.Player.exp + " on ", output);
		Assert.Contains("scene: Menu", output);
		Assert.Contains("popup: TourneyListPopup", output);
		// A logged request 2 line includes ",1|0,".
		Assert.Contains(game.Requests, r => r.StartsWith("req 2 ") && r.Contains(",1|0,"));
	}

	[Fact]
	public void BossIntroCanBeSkippedOnTheSecondFightAndTheLeaderboardFollows()
	{
		using var game = WithAreas(1);
		// Marks the player's second saved area as won a minute ago, before the boss popup for area
		// 1 is opened.
		game.EditState(s => (s.players[0].areas[1].won, s.players[0].areas[1].generateTime) = (true, GameRun.Now - 60));
		// The first fight clicks SkipButton and then waits 13 s; the second clicks it and waits
		// only 5 s before the kill.
		string output = game.Run(GameRun.Join("frames 300", "call PopupManager.ShowBossPopup 1", "frames 30", BossFight, "click SkipButton", "wait 13", Hud,
			"call Boss.AddDamage 1000", "wait 4", "click ContinueButton", "wait 3", "call PopupManager.HideActualPopupByTappingElsewhere", "frames 30", "show",
			BossFight, "click SkipButton", "wait 5", "call Boss.AddDamage 1000", "wait 4", "click ContinueButton", "wait 3", "show"));
		// After the first intro the boss has 60 health and 10 armor.
		Assert.Equal(new[] { 60f, 10f }, Results(output).Skip(2).Take(2));
		// Split leaves exactly one piece after the marker, so only one of the two skip clicks
		// found no active SkipButton.
		Assert.Single(output.Split("no active button SkipButton").Skip(1));
		// Two boss wins give a bossScore of 2 and two request 4 lines.
		Assert.Equal(2, game.Player.areas[1].bossScore);
		Assert.Equal(2, game.RequestCount(4));
		// Three pieces mean "popup: BossPopup" was printed twice.
		Assert.Equal(3, output.Split("popup: BossPopup").Length);
	}

	[Fact]
	public void PauseStopsTheFightResumingOpensItAndQuitLosesTheMatch()
	{
		using var game = GameRun.InMenu();
		// "pause" and "resume" act on the app as a whole: the show still prints the in-game pause
		// menu, which stays open until ResumeButton is clicked.
		string output = game.Run(GameRun.Join(Tournament(0), "pause", "resume", "show", Life, "wait 5", Life, "click ResumeButton", "wait 4", Life,
			"click PauseButton", "click QuitButton", "wait 2", "show"));
		float[] r = Results(output);
		Assert.Contains("PauseMenu/Label: PAUSED", output);
		// Life does not change over the 5 s while the pause menu is up.
		Assert.Equal(r[0] + r[1], r[2] + r[3]);
		// Life drops over the 4 s of fighting after Resume.
		Assert.True(r[4] + r[5] < r[2] + r[3]);
		// The last scene printed, after Quit, is the menu.
		Assert.StartsWith("scene: Menu", output.Substring(output.LastIndexOf("scene: ")));
		Assert.Equal(1, game.RequestCount(4));
		// Quitting counts as a loss: one request 4 and status 2.
		Assert.Equal(2, game.Player.areas[0].tours[0].status);
	}

	[Fact]
	public void DropsAreCollectedAndConsumablesSpawnAndAreUsed()
	{
		// Three consumables are active in area 1. The 23-character saved-states string sets only
		// its flags 2 to 4.
		using var game = WithAreas(1, 3, "00111" + new string('0', 18));
		// Five chances of a trap in the first round (each 94%), which the player outlives.
		string output = game.Run(GameRun.Join(Tournament(1), "call BaseUnit[0].SetImmortal true", "call MiniGamesManager.StartMiniGame freeze", "show", "wait 31",
			GameRun.Repeat(2, "call GameController.ButtonWin", "wait 6"), "show"));
		PlayerState.Player p = game.Player;
		// Reads the number printed after each of the Afterscreen coins, gems and exp labels.
		int[] shown = new[] { "coins", "gems", "exp" }.Select(k => int.Parse(output.Split("Afterscreen/" + k + "Text: ")[1].Split('\n')[0])).ToArray();
		Assert.Contains("fader/Label: BREAK FREE!", output);
		Assert.True(shown.Sum() > 0);
		// Saved gems are the starting 20 plus the gems shown, and saved exp equals the exp shown.
		Assert.Equal(new[] { 20 + shown[1], shown[2] }, new[] { p.gems, p.exp });
		// At least one of the three active consumables was used.
		Assert.True(p.areas[1].activeConsumables < 3);
		Assert.Equal(new[] { 1, 1, 1 }, new[] { game.RequestCount(19), game.RequestCount(27), game.RequestCount(4) });
	}

	[Fact]
	public void ArmorTakesHitsFirstAndEachDeathScoresUntilTheStarsAreReached()
	{
		using var game = WithAreas(1);
		// Hits enemy BaseUnit[1] for 2, then 3, then 100, taking readings in between. Later the
		// unindexed BaseUnit is hit and a last reading is taken.
		string output = game.Run(GameRun.Join(Tournament(1), "call BaseUnit[1].AddDamage 2", Hud, "call BaseUnit[1].AddDamage 3", Hud, "call BaseUnit[1].AddDamage 100",
			"wait 7", "call BaseUnit.AddDamage 100", Hud, "wait 7", "call GameController.ButtonWin", "wait 4"));
		// Keeps enemy health, enemy armor and points from each reading. 12/1 after 2 damage and
		// then 10/0 after 3 more fit armor taking hits before health: armor 3→1→0, health
		// 12→12→10. The third reading, after the kill and a new round, shows a full 12/3 enemy and
		// 2 points.
		Assert.Equal(new float[] { 12, 1, 0, 10, 0, 0, 12, 3, 2 }, Results(output).Where((_, i) => i % 5 > 1));
		Assert.Equal(1, game.RequestCount(4));
		// The tournament stores a single score, "2|1".
		Assert.Equal(new List<string> { "2|1" }, game.Player.areas[1].tours[0].scores);
	}

	[Fact]
	public void TheBotStrikesAsOftenAsItsLevelAllows()
	{
		using var game = GameRun.InMenu();
		// Readings at 1 s and at 7 s at the starting bot level, then again 6 s after the level is
		// set to 10.
		float[] r = Results(game.Run(GameRun.Join(Tournament(0), "wait 1", Life, "wait 6", Life, "call BotSelector.SetBotLevel 10", "wait 6", Life)));
		// Life lost over each 6 s window: r[0..1] to r[2..3] at the starting level, and r[2..3] to
		// r[4..5] at level 10.
		float lowLevel = r[0] + r[1] - r[2] - r[3], topLevel = r[2] + r[3] - r[4] - r[5];
		Assert.InRange(lowLevel, 1, 3);
		// In the same time, the level-10 bot takes at least twice as much life.
		Assert.True(topLevel >= 2 * lowLevel);
	}
}
