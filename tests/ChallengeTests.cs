/*
 * Plays the challenge popups end to end. Most tests write a challenge into the server state before
 * the program starts. They then run a script of calls and shows and check the screens, the request
 * log lines ("req id pid=1 -> reply") and the saved state. Output is split on "scene: Menu", so
 * piece n holds what the n-th menu show printed up to the next show, and piece 0 is the startup.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using GameServer;
using Xunit;
using static GameServer.PlayerState;

public class ChallengeTests
{
	// A player past the challenge tutorial, in a main challenge from startAgo seconds ago until endsIn seconds from now.
	static GameRun InChallenge(int startAgo, int endsIn, Action<Player> edit = null) => GameRun.InMenu(p =>
	{
		// Saved-state flags: 21 zeros followed by two ones.
		p.savedStates = new string('0', 21) + "11";
		// Challenge 7 in area 1 is created a minute before it starts. A negative endsIn puts its
		// end in the past.
		p.challenges.Add(new Challenge { id = 7, area = 1, created = GameRun.Now - startAgo - 60, start = GameRun.Now - startAgo, end = GameRun.Now + endsIn });
		edit?.Invoke(p);
	});

	[Fact]
	public void RunningChallengeShowsOnceTakesConsumablesAndTheMapRefreshesIt()
	{
		using var game = InChallenge(60, 3600);
		// Adds one consumable from the popup, closes the popup and waits 25 s on the map.
		string[] shows = game.Run("frames 300", "show", "call ChallengePopup.ExecuteAddConsumable", "frames 10", "show",
			"call PopupManager.HideActualPopupByTappingElsewhere", "wait 25", "show").Split("scene: Menu");
		foreach (string text in new[] { "popup: ChallengePopup", "inProgressState/Label: Challenge in progress", "participants: 4", "roundsPlayed: 0/3" })
			Assert.Contains(text, shows[1]);
		Assert.Contains("inProgressState/consumables: 1", shows[2]);
		// The reply reports one consumable now added.
		Assert.Contains(game.Requests, r => r.StartsWith("req 34 pid=1 -> addChallengeConsumables:ok;consumables:1;"));
		Assert.Contains("challengeTitle: Ready", shows[3]);
		// Request 30 is logged at least four times in the run: the map keeps asking about the
		// challenge while it waits.
		Assert.True(game.RequestCount(30) >= 4);
	}

	[Fact]
	public void JoiningTheMainChallengeCostsItsPriceAndWaitsForTheStart()
	{
		// 150 coins, enough for the join price.
		using var game = GameRun.InMenu(p => p.coins = 150);
		string[] shows = game.Run("frames 300", "call UIMenuBar.OnChallengesClicked", "frames 30", "show", "call ChallengePopup.ExecuteJoin", "frames 10", "show")
			.Split("scene: Menu");
		Assert.Contains("joinState/Label: Join the challenge", shows[1]);
		Assert.Contains("waitingState/Label: Waiting for the start", shows[2]);
		Assert.Contains("participants: 4", shows[2]);
		// Less than two minutes remain before the start, so the minutes read 00 or 01.
		Assert.Matches("timeLeft: 00:0[01]:", shows[2]);
		// The reply leaves 50 of the 150 coins, so joining costs 100.
		Assert.Contains(game.Requests, r => r.StartsWith("req 31 pid=1 -> joinRequest:ok;nickname:Player1;coins:50;"));
	}

	[Fact]
	public void GauntletFightsEachOpponentOnceAndSendsTheScore()
	{
		// Started 100 s ago, with one consumable to spend.
		using var game = InChallenge(100, 3600, p => p.challenges[0].consumables = 1);
		// The player's fighter, spawned anew for each opponent, neither dies to the bot nor to a trap.
		string[] immortal(int seconds) => GameRun.Repeat(seconds, "call BaseUnit[0].SetImmortal true", "wait 1").ToArray();
		// Three opponents are killed one after another with AddDamage 1000; the immortal blocks
		// keep the player's own fighter alive in between.
		string output = game.Run(GameRun.Join("frames 300", "call ChallengePopup.ExecutePlay", "frames 30", "call UnitSelectionScreen.SelectUnit 100",
			"call UnitSelectionScreen.GoToGame", immortal(14), "show", "call BaseUnit[1].AddDamage 1000", immortal(7), "show", "call BaseUnit[1].AddDamage 1000", immortal(14),
			"show", "call BaseUnit[1].AddDamage 1000", "wait 7", "click ContinueButton", "wait 3", "show"));
		Challenge c = game.Player.challenges[0];
		// Four different HUD names appear across the run's shows.
		Assert.Equal(4, Regex.Matches(output, "HUD/name: (.*)").Select(m => m.Groups[1].Value).Distinct().Count());
		// The finished gauntlet logs requests 47 and 32 once each.
		Assert.Equal(new[] { 1, 1 }, new[] { game.RequestCount(47), game.RequestCount(32) });
		// The consumable is used up and one score is stored, the same score the popup shows after
		// round 1 of 3.
		Assert.Equal(0, c.consumables);
		Assert.Single(c.scores);
		Assert.Contains("popup: ChallengePopup", output);
		Assert.Contains("roundsPlayed: 1/3", output);
		Assert.Contains("inProgressState/score: " + c.scores[0], output);
	}

	[Fact]
	public void JoiningWithoutTheCoinsOpensTheCoinShop()
	{
		// 50 coins, less than the 100 that joining costs in the test above.
		using var game = GameRun.InMenu(p => p.coins = 50);
		string output = game.Run("frames 300", "call UIMenuBar.OnChallengesClicked", "frames 30", "call ChallengePopup.ExecuteJoin", "frames 30", "show");
		Assert.Contains(game.Requests, r => r.StartsWith("req 31 pid=1 -> joinRequest:nocurrency"));
		Assert.Contains("screen: Shop", output);
		// On the nocurrency reply the popup closes and the shop opens.
		Assert.DoesNotContain("popup:", output);
	}

	[Fact]
	public void EndedChallengeGivesItsRewardAndTheLeaderboardTheSeasonChest()
	{
		// Started 4000 s ago and ended 100 s ago, with three scores already stored.
		using var game = InChallenge(4000, -100, p =>
		{
			p.challenges[0].scores.AddRange(new[] { 30, 20, 10 });
			p.lastSeasonScore = 500;
			// The last season started 604800 s (seven days) before the current one and scored 500.
			p.lastSeasonStart = p.seasonStart - 604800;
		});
		string[] shows = game.Run("frames 300", "call UIMenuBar.OnChallengesClicked", "frames 30", "show", "call EndedChallengeState.ExecuteClaim", "frames 10",
			"show", "call EndedChallengeState.ExecuteContinue", "call ChallengePopup.OnTabClicked 2", "frames 10", "show", "call LeaderboardTab.ExecuteClaim",
			"frames 30", "show").Split("scene: Menu");
		// The player finished 2nd of the 4 participants.
		Assert.Contains("endedState/place: 2/4", shows[1]);
		Assert.Contains("challengeTitle: Claim reward", shows[1]);
		// Claiming pays 300 coins.
		Assert.Contains("rewardGroup/coins: 300", shows[2]);
		// The season leaderboard puts the player 3rd; BRUTUS is one of its rows.
		Assert.Contains("leaderboardTab/resultGroup/resultRank: 3.", shows[3]);
		Assert.Contains("itemPrefab(Clone)/nickname: BRUTUS", shows[3]);
		// Claiming the leaderboard chest logs request 9, answered with chest type 4 and rarity 1.
		// The chest popup then opens above the challenge list.
		Assert.Contains(game.Requests, r => r.StartsWith("req 9 pid=1 -> chestStatus:success;chestType:4;chestRarity:1;"));
		Assert.Contains("popup: ChestOpenPopup", shows[4]);
		Assert.Contains("challengeTitle: Challenges", shows[4]);
	}

	[Fact]
	public void FacebookInviteSkipsDeadLobbiesAndJoinsTheFriendsChallenge()
	{
		using var game = GameRun.InMenu(p => p.savedStates = new string('0', 21) + "11");
		// Player 2, whose faceID 2000 is the sender of the second invite, hosts challenge 50 of
		// type 1, which starts in a minute.
		game.EditState(s => s.players.Add(new Player { id = 2, faceID = "2000", challenges = { new Challenge { type = 1, id = 50, area = 1, created = GameRun.Now, start = GameRun.Now + 60, end = GameRun.Now + 3660 } } }));
		// The invites are written in this order: one to lobby 77, which no player holds, then two
		// to lobby 50.
		game.AppRequest("2001", "Gone", "77");
		game.AppRequest("2000", "Friend", "50");
		game.AppRequest("2002", "Pal", "50");
		// Connecting to Facebook and closing the next popup brings up an invite. Cancel moves on
		// to the next invite, and Continue accepts it.
		string[] shows = game.Run("frames 300", "call UIMenuBar.OnChallengesClicked", "frames 30", "call ChallengePopup.OnTabClicked 1", "show",
			"call ChallengePopup.ExecuteConnectFacebook", "frames 30", "call PopupManager.HideActualPopupByTappingElsewhere", "frames 30", "show",
			"call InviteChallengePopup.ExecuteCancel", "frames 30", "show", "call InviteChallengePopup.ExecuteContinue", "frames 30", "show").Split("scene: Menu");
		Assert.Contains("facebookConnectState/Label: Connect to Facebook", shows[1]);
		// The first invite shown is Friend's, not the one to lobby 77, which fails with request 35
		// below.
		Assert.Contains("inviteChallengePopup/name: Friend", shows[2]);
		Assert.Contains("inviteChallengePopup/name: Pal", shows[3]);
		Assert.Contains(game.Requests, r => r.StartsWith("req 35 pid=1 -> lobby:failed"));
		// EditState is used here only to read the saved state: player 1 now holds challenge 50.
		game.EditState(s => Assert.Contains(s.players[0].challenges, c => c.type == 1 && c.id == 50));
		Assert.Contains("popup: ChallengePopup", shows[4]);
		Assert.Contains("waitingState/Label: Waiting for the start", shows[4]);
	}
}
