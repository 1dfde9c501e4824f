/*
 * Drives two copies of the game against one relay, and single copies, through scripted text
 * commands to check online, invited and local multiplayer. Each test seeds a player with
 * GameRun.InMenu, sets environment values, runs a joined command list and asserts on printed
 * output, logged requests and player state. Online tests go through Pair, which starts the first
 * copy in the background and starts the second once the first prints that it joined its room.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using GameServer;
using Xunit;

public class MultiplayerTests
{
	/// <summary>
	/// Waits for the menu to settle, then opens the multiplayer screen through the menu bar.
	/// </summary>
	static readonly string[] ToMultiplayer = { "frames 300", "call UIMenuBar.OnMultiplayerClicked", "frames 10" };
	static readonly string[] FacebookLogin = { "frames 300", "call PopupManager.ShowOptionsPopup", "frames 5", "call OptionsPopup.OnButtonFacebook", "frames 10",
		"call PopupManager.HideActualPopupByTappingElsewhere", "frames 10" };
	static string[] Pick(int unit) => new[] { "frames 10", "call UnitSelectionScreen.SelectUnit " + unit, "call UnitSelectionScreen.GoToGame" };

	// Two copies of the program on one relay (the first starts it): the second starts once the first is in its room.
	static string[] Pair(GameRun a, string[] first, GameRun b, string[] second)
	{
		// The chained assignment gives both environments one freshly chosen port, so the copies
		// cannot end up on different relays.
		a.Env["PHOTON_RELAY_PORT"] = b.Env["PHOTON_RELAY_PORT"] = GameRun.FreePort().ToString();
		Task<string> run = Task.Run(() => a.Run(first));
		// Polls every 100 ms at most 600 times, about 60 seconds; if the marker never appears, b
		// starts anyway.
		for (int i = 0; i < 600 && !a.Printed.Contains("COnJoinedRoom"); i++)
			Thread.Sleep(100);
		// b runs on this thread, then run.Result blocks until a finishes; the array is ordered a's
		// output first, b's second.
		string output = b.Run(second);
		return new[] { run.Result, output };
	}

	/// <summary>
	/// Requires a match in both outputs and the same first match text in each, for example the same
	/// "Starting Scene: X" line.
	/// </summary>
	static void Same(string[] o, string pattern)
	{
		Assert.All(o, output => Assert.Matches(pattern, output));
		Assert.Equal(Regex.Match(o[0], pattern).Value, Regex.Match(o[1], pattern).Value);
	}

	[Fact]
	public void TwoCopiesMeetInTheLobbyFightOnlineAndTheLeaverGivesTheWin()
	{
		using var a = GameRun.InMenu(p => { p.nickname = "Anna"; p.exp = 500; });
		using var b = GameRun.InMenu(p => p.nickname = "Bob");
		string[] o = Pair(a, GameRun.Join(ToMultiplayer, "call UIMultiplayerSelect.OnOnlineMultiplayerClicked", Pick(100), "wait 14", "call CameraControl.get_Enemy",
				"call BaseUnit[0].AddDamage 8", "call BaseUnit[0].GetPercentualHP", "wait 30", "show", "click ContinueButton", "wait 3", "show"),
			b, GameRun.Join(ToMultiplayer, "call UIMultiplayerSelect.OnOnlineMultiplayerClicked", Pick(101), "wait 1", "show", "wait 17", "call CameraControl.get_Enemy",
				"call BaseUnit[1].GetPercentualHP", "call BaseUnit[1].AddDamage 1000", "wait 10", "click PauseButton", "click QuitButton", "wait 4", "show"));
		Assert.Contains("remotePlayer/name: Anna", o[1]);
		// Only a's player was given exp, and b must show a remote rank of 4 for it.
		Assert.Matches("remotePlayer/rank/.*: 4\n", o[1]);
		Same(o, "Starting Scene: \\w+");
		// Each copy's enemy is the other's unit: a sees b's unit 101 and b sees a's unit 100.
		Assert.Contains("=> Swordsman(Clone)", o[0]);
		Assert.Contains("=> Trainee(Clone)", o[1]);
		// The first fractional health value printed in each copy must be identical, so both sides
		// read the same health after the 8 damage on a's side.
		Same(o, "=> 0\\.\\d+");
		Assert.Contains("lastRoundWins = Enemy", o[0]);
		Assert.Contains("lastRoundWins = Player", o[1]);
		Assert.Contains("Afterscreen/expText: ", o[0]);
		Assert.Equal(new[] { 1, 1 }, new[] { a.RequestCount(19), b.RequestCount(19) });
		// Takes the line after the last "scene: " marker, which must end in the multiplayer select
		// screen for both copies.
		Assert.All(o, output => Assert.EndsWith("screen: MultiplayerSelect", output.Split("scene: ").Last().Split('\n')[1]));
	}

	// The opponent leaves during the master's countdown and comes back: the master starts a new countdown, and the
	// returning player's lobby shows the master's panel again.
	[Fact]
	public void AnOpponentWhoLeavesTheCountdownAndComesBackIsShownAndTheMatchStarts()
	{
		using var a = GameRun.InMenu(p => p.nickname = "Anna");
		using var b = GameRun.InMenu(p => p.nickname = "Bob");
		string[] o = Pair(a, GameRun.Join(ToMultiplayer, "call UIMultiplayerSelect.OnOnlineMultiplayerClicked", Pick(100), "wait 30",
				"call UIMultiplayerSelect.OnOnlineMultiplayerClicked", Pick(100), "wait 20", "show"),
			b, GameRun.Join(ToMultiplayer, "call UIMultiplayerSelect.OnOnlineMultiplayerClicked", Pick(101), "wait 1", "key Escape", "wait 1000", Pick(101), "wait 1.5",
				"call CanvasGroup.get_alpha", "call CanvasGroup[1].get_alpha", "call CanvasGroup[2].get_alpha", "wait 10", "show"));
		// Splitting gives one more piece than matches, so this means b joined the room twice.
		Assert.Equal(2, o[1].Split("COnJoinedRoom").Length - 1);
		Assert.Equal(2, Regex.Matches(o[1], "=> 1\n").Count);
		Same(o, "Starting Scene: \\w+");
	}

	[Fact]
	public void InvitedFriendAcceptsAndJoinsTheNamedRoom()
	{
		using var a = GameRun.InMenu(p => p.nickname = "Anna");
		using var b = GameRun.InMenu(p => p.nickname = "Bob");
		a.Env["FB_USER_ID"] = "2000";
		a.Env["FB_USER_NAME"] = "Anna";
		a.Env["FB_FRIENDS"] = "2001:Bob";
		b.Env["FB_USER_ID"] = "2001";
		// b uses a's shared directory, so what a writes there reaches b; it must be empty again at
		// the end.
		b.Env["FB_SHARED_PATH"] = a.Env["FB_SHARED_PATH"];
		string[] o = Pair(a, GameRun.Join(FacebookLogin, "call UIMenuBar.OnMultiplayerClicked", "frames 10", "call UIMultiplayerSelect.OnOnlineWithFriendsClicked", Pick(100),
				"wait 20", "show"),
			b, GameRun.Join(FacebookLogin, "frames 20", "show", "call MpInvitePopup.ExecuteContinue", Pick(101), "wait 1", "show"));
		// The room is named after a's user id 2000 and the invite goes to the id 2001 that b uses.
		Assert.Contains("(room:2000) sent to 2001", o[0]);
		Assert.Contains("popup: MpInvitePopup", o[1]);
		Assert.Contains("mpInvitePopup/name: Anna", o[1]);
		Assert.Empty(Directory.GetFiles(a.Env["FB_SHARED_PATH"]));
		Assert.Contains("remotePlayer/name: Anna", o[1]);
		Assert.Contains("screen: MultiplayerSelect", o[0]);
		Assert.Contains("TextMessage/message: Your opponent left the game", o[0]);
	}

	[Fact]
	public void InviteWithoutFacebookStaysOnTheMultiplayerScreen()
	{
		using var game = GameRun.InMenu();
		string output = game.Run(GameRun.Join(ToMultiplayer, "call UIMultiplayerSelect.OnOnlineWithFriendsClicked", "frames 30", "show"));
		Assert.Contains("screen: MultiplayerSelect", output);
		Assert.DoesNotContain("app request", output);
		Assert.DoesNotContain("Connecting to photon", output);
		Assert.DoesNotContain("command failed", output);
	}

	// The trial that a tournament's pick offers (an ad is ready) is not offered to the local players afterwards.
	[Fact]
	public void ATournamentsTrialOfferIsNotCarriedToLocalPlayers()
	{
		using var game = GameRun.InMenu(p => p.areas.Add(new PlayerState.Area { id = 1, unlockedTournaments = 2,
			tours = Enumerable.Range(0, 4).Select(_ => new PlayerState.Tournament()).ToList() }));
		string output = game.Run("frames 300", "call UIArea[1].OnAreaCellClicked 1", "frames 30", "call TourneyListPopup.ExecutePlay", "frames 60", "key Escape", "frames 30",
			"call PopupManager.HideActualPopupByTappingElsewhere", "frames 10", "call UIMenuBar.OnMultiplayerClicked", "frames 10",
			"call UIMultiplayerSelect.OnLocalMultiplayerClicked", "frames 60", "click tryButton", "frames 30");
		Assert.Contains("AREA: -1", output);
		Assert.DoesNotContain("OnAdStarted", output);
	}

	[Fact]
	public void LocalPlayersPickControlsAndRoundsAndTheWinnerIsShown()
	{
		using var game = GameRun.InMenu();
		// Both players pick a unit on one device and choose controls and one round; then P2 moves
		// left and attacks before P1 attacks thirteen times.
		string output = game.Run(GameRun.Join(ToMultiplayer, "call UIMultiplayerSelect.OnLocalMultiplayerClicked", Pick(100), Pick(101),
			"frames 5", "call UIControlsSelect.OnSelectControls", "call UIControlsSelect.OnSelectRounds 1", "show", "call UIControlsSelect.OnPlayButton", "wait 3", "show", "wait 3",
			"call TapController[1].SetJoystick -1", "wait 1.5", "click P2AttackButton", "wait 1", "call HealthBarController.get_PlayerArmor", "call TapController[1].SetJoystick 0",
			"call TapController[0].SetJoystick 1", GameRun.Repeat(13, "click P1AttackButton", "wait 1"), "show", "wait 5", "show"));
		Assert.Contains("joyButtonON/Label: Controls: joystick", output);
		Assert.Contains("HUD/name: Player 2", output);
		Assert.Contains("mpInfo/p2Follow/Label: P2", output);
		Assert.Contains("=> 1.8", output);
		Assert.Contains("endOutro/mpVictory/Label: Player 1", output);
		Assert.Contains("screen: WorldMap", output.Split("scene: ").Last());
		// A local match sends no request 19, unlike each online copy in the first test.
		Assert.Equal(0, game.RequestCount(19));
	}
}
