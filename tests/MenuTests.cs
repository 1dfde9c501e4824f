/*
 * Tests the menu screens on a player that Menu builds with the current area half played. Each
 * script begins with frames 300, and its output is split per show with GameRun.Shows, so shows[1]
 * is what the first show printed. Assertions compare what a show printed with the request log
 * through Sent and with the state the server saved through Saved. Units adds the steps into the
 * unit selection for area 2's lost tournament, where the upgrade and skin tests begin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;
using Xunit;
using static GameServer.PlayerState;

public class MenuTests
{
	// Areas below current won; in area current tournament 1 won, 2 lost after one win. The Knight (area 2) can level up.
	static GameRun Menu(int current, Action<Player> edit = null) => GameRun.InMenu(p =>
	{
		p.savedStates = new string('1', 23);
		p.starterPack = p.oneTimeOffer = true;
		// 1000 coins, the base behind the 1,010, 900 and 500 checked below.
		p.coins = 1000;
		// Areas are rebuilt from 0 up to current, replacing whatever the player had.
		p.areas.Clear();
		for (int i = 0; i <= current; i++)
		{
			bool won = i < current;
			// Areas below current have their generateTime set 600 s ago and four tournaments
			// unlocked; the current area has two unlocked.
			var a = new PlayerState.Area { id = i, won = won, generateTime = won ? GameRun.Now - 600 : 0, unlockedTournaments = won ? 4 : 2 };
			// Area 0 has one tournament and the others four. Status is 1 for every tournament of a
			// won area and for t 0, 2 for t 1 and 0 after that. Only won areas and t 0 and t 1
			// keep a "2|0" score, so with current 2, area 2 reads 1, 2, 0, 0.
			for (int t = 0; t < (i == 0 ? 1 : 4); t++)
				a.tours.Add(new Tournament { status = won || t == 0 ? 1 : t == 1 ? 2 : 0, scores = new List<string>(won || t < 2 ? new[] { "2|0" } : new string[0]) });
			p.areas.Add(a);
		}
		// Unit 103 is added with 6 cards and 20 exp.
		p.units.Add(new Unit { id = 103, cards = 6, exp = 20 });
		edit?.Invoke(p);
	});

	static string[] Run(GameRun game, params string[] commands) => GameRun.Shows(game.Run(GameRun.Join("frames 300", commands)));

	// From the unit selection of area 2's lost tournament; "click unitButton" opens the Knight's upgrade screen.
	static string[] Units(GameRun game, params string[] commands) =>
		Run(game, GameRun.Join("call UIArea[2].OnAreaCellClicked 1", "frames 60", "call TourneyListPopup.ExecutePlay", "frames 30", commands));

	static void Has(string output, params string[] texts)
	{
		foreach (string text in texts)
			Assert.Contains(text, output);
	}

	/// <summary>
	/// Matches the start of a logged line for player 1, so reply may be just the beginning of the
	/// full reply.
	/// </summary>
	static void Sent(GameRun game, int id, string reply) => Assert.Contains(game.Requests, r => r.StartsWith("req " + id + " pid=1 -> " + reply));

	/// <summary>
	/// Gives null if the saved player has no unit with that id.
	/// </summary>
	static Unit Saved(GameRun game, int id) => game.Player.units.Find(u => u.id == id);

	[Fact]
	public void WorldMapShowsEachAreaStateCountsCoinsAndRefillsKeys()
	{
		using var game = Menu(3, p =>
		{
			// Map label AreaN shows areas[N-1]: Area2 gets a shield for another hour, and Area3 an
			// attacker, Kira.
			p.areas[1].shieldEnd = GameRun.Now + 3600;
			p.areas[2].takenBy = new Result { opponentCharID = 105, opponentName = "Kira" };
			// 3.5 keys: the map shows 3/10, and 4/10 after 1800 s more.
			p.keys = 3.5;
		});
		string[] shows = Run(game, "show", "wait 1800", "show");
		// Area4 is the current area, whose tournament 1 was lost; Area5 lies beyond the areas
		// given and shows Locked.
		Has(shows[1], "Area1/generate/generatedCoins: 10", "Area2/generate/shieldTimeGO/shieldTime: 00:59:", "Area3/generate/attackerGO/attackerName: Kira",
			"Area4/AreaCells/Cell2/LostImage/Label: Lost", "Area5/Locked/Label: Locked", "gemsText: 20", "keysText: 3/10");
		Assert.Matches(@"Area2/BossCell/Timer/Text: \d\d:\d\d:\d\d", shows[1]);
		Assert.DoesNotContain("Area3/generate/shieldTimeGO", shows[1]);
		// After 1800 s, Area2 shows 40 generated coins.
		Has(shows[2], "Area2/generate/generatedCoins: 40", "keysText: 4/10");
	}

	[Fact]
	public void ScreensSwitchAndBackGoesBackOrOffersToQuit()
	{
		using var game = Menu(1);
		// Escape closes the help popup. The locked-area click prints a message, and the band
		// screen then opens. After that come Escape, the shop, Escape back to the map, and a last
		// Escape on the map itself.
		string[] shows = Run(game, "call UIWorldMap.OnHelpAreaClicked", "frames 10", "show", "key Escape", "call UIWorldMap.OnLockedAreaClicked", "call UIWorldMap.OnBandClicked",
			"frames 30", "show", "key Escape", "call UIMenuBar.OnShopClicked", "show", "key Escape", "show", "key Escape", "frames 10", "show");
		Assert.Contains("popup: HelpPopup", shows[1]);
		Assert.Contains("message: This area is still locked", shows[2]);
		// The band screen does not print the coin counter.
		Assert.DoesNotContain("coinsText", shows[2]);
		Assert.Contains("screen: Shop", shows[3]);
		Assert.Contains("screen: WorldMap", shows[4]);
		Assert.DoesNotContain("popup:", shows[4]);
		// Escape on the bare map offers QuitPopup.
		Assert.Contains("popup: QuitPopup", shows[5]);
	}

	[Fact]
	public void ClaimingAnAreaAddsItsCoins()
	{
		using var game = Menu(1);
		string[] shows = Run(game, "call UIArea[0].OnAreaGenerateClaimClicked", "frames 90", "show");
		Assert.Equal(1, game.RequestCount(10));
		// The 1000 coins plus the 10 that area 0 had generated.
		Assert.Contains("coinsText: 1,010", shows[1]);
	}

	[Fact]
	public void TournamentListsOpponentsSavesTheLostOneAndPlays()
	{
		using var game = Menu(2);
		// Opens tournament 1 of area 2, the lost one, then saves and plays it.
		string[] shows = Run(game, "call UIArea[2].OnAreaCellClicked 1", "frames 60", "show", "call TourneyListPopup.ExecuteSave", "frames 30",
			"call TourneyListPopup.ExecutePlay", "show");
		Assert.Equal(1, game.RequestCount(2));
		Has(shows[1], "popup: TourneyListPopup", "opponentName: TAREK", "score: 2:0", "opponentName: LENA");
		// Saving costs 100: the reply leaves 900 of the 1000 coins, at save index 1.
		Sent(game, 13, "saveStatus:success;saveIndex:1;coins:900;");
		Assert.Contains("screen: UnitSelection", shows[2]);
	}

	[Fact]
	public void ConsumablesMoveWithinWhatThePlayerHas()
	{
		using var game = Menu(2);
		// Three adds, a remove and Continue on area 2's consumables.
		string[] shows = Run(game, "call UIArea[1].OnAreaGenerateAddClicked", "frames 30", "show", "call ConsumablePopup.OnAddClicked", "call ConsumablePopup.OnAddClicked",
			"call ConsumablePopup.OnAddClicked", "show", "call ConsumablePopup.OnRemoveClicked", "call ConsumablePopup.ExecuteContinue", "frames 30", "show");
		Assert.Equal(1, game.RequestCount(25));
		// The third add is refused: 2 are used and no traps are left.
		Has(shows[2], "usedValue: 2", "message: No traps left");
		// After the remove, one consumable is sent.
		Sent(game, 26, "consumables:1;consumables1:1;");
		Assert.Contains("Area2/generate/consumablesGO/consumables: 1", shows[3]);
	}

	[Fact]
	public void UnitSelectionListsTheAreaOrOwnedUnitsAndPlayLoadsALevel()
	{
		using var game = Menu(2);
		// Lists the area's units, then the owned ones with area -1, then plays unit 103.
		string[] shows = Units(game, "show", "call UnitSelectionScreen.ShowForArea -1", "frames 30", "show", "call UnitSelectionScreen.SelectUnit 103",
			"call UnitSelectionScreen.GoToGame", "frames 60", "show");
		Has(shows[1], "unitNameText: Knight", "unitNameText: Viking");
		Assert.Contains("unitNameText: Swordsman", shows[2]);
		// Viking is in the area list only.
		Assert.DoesNotContain("Viking", shows[2]);
		// GoToGame prints the "Starting Scene" line, which falls inside the second show's piece.
		Assert.Matches("Starting Scene: \\w+", shows[2]);
		// The scene printed by the last show is not the menu.
		Assert.DoesNotContain("Menu", shows[3].Split('\n')[0]);
	}

	[Fact]
	public void CoinUpgradeRunsItsTimeThenCompletes()
	{
		// Level 2, which unlocked the Knight's first special, upgrades to level 3 in 300 s.
		using var game = Menu(2, p => p.units[1] = new Unit { id = 103, level = 2, newLevel = 2, cards = 10, exp = 40 });
		// The server clock jumps 305 s when request 5, the upgrade, is logged, matching the
		// script's wait 305.
		game.ClockAheadAfter(5, 305);
		string[] shows = Units(game, "click unitButton", "call UpgradeScreen.UpgradeWithCoins", "frames 60", "show", "wait 305", "frames 150", "show");
		// 00:04: is under five minutes left of the 300 s, and 500 of the 1000 coins remain.
		Has(shows[1], "timerGO/timer/label: 00:04:", "coinsText: 500");
		// When the time is up, request 7 is answered updateChar:ok and level 3 shows on screen and
		// in the saved state.
		Sent(game, 7, "updateChar:ok;");
		Assert.Contains("levelText: Level 3", shows[2]);
		Assert.Equal(3, Saved(game, 103).level);
	}

	[Fact]
	public void GemsFinishARunningUpgradeAndASpecialMoveIsChosenOnceUnlocked()
	{
		// Level 3 upgrading to 4, with 90 s still to run.
		using var game = Menu(2, p => p.units[1] = new Unit { id = 103, level = 3, newLevel = 4, upgradeTime = GameRun.Now + 90, cards = 1, exp = 20 });
		string[] shows = Units(game, "click unitButton", "call UpgradeScreen.ButtonSelectUltimate 1", "show", "call UpgradeScreen.UpgradeWithGems", "frames 150",
			"call UpgradeScreen.ButtonSelectUltimate 1", "call GameSettings.GetPlayerSelectedUnitData", "call UpgradeScreen.OnHelpUpgradesClicked", "frames 10", "show");
		// shows[1] runs up to the second show, so it holds both the refusal from the first
		// selection and the unit data printed after the second.
		Has(shows[1], "message: This combo unlocks at a higher level", "\"SelectedCombo\":1,");
		// Gems end the upgrade at once.
		Sent(game, 5, "requestUpgradeStatus:success;upgradedWithGems:1;");
		Has(shows[2], "levelText: Level 4", "popup: HelpUpgradePopup");
	}

	[Fact]
	public void SkinsChangeAndALockedOneIsBought()
	{
		using var game = Menu(2, p =>
		{
			p.gems = 60;
			p.units.Add(new Unit { id = 104, level = 2, newLevel = 2, skins = new List<int> { 1 } });
		});
		// Unit 104 owns skin 1. Three skin changes end on a locked skin priced 50 gems, which the
		// player's 60 cover.
		string[] shows = Units(game, "call UnitSelectionScreen.SelectUnit 104", "call UIScreenController.SwitchToScreen UpgradeScreen", "call UnitMenuSettings.ChangeSkinButton",
			"call UnitMenuSettings.ChangeSkinButton", "call UnitMenuSettings.ChangeSkinButton", "frames 10", "show", "call SkinPopup.ExecuteBuy", "frames 30", "show");
		Assert.Contains("priceValue: 50", shows[1]);
		Sent(game, 53, "buySkinStatus:ok;");
		// Two request 52 lines are logged.
		Assert.Equal(2, game.RequestCount(52));
		// Saved skin is 2, with skins 1 and 2 owned.
		Assert.Equal(new[] { 2, 1, 2 }, new[] { Saved(game, 104).skin }.Concat(Saved(game, 104).skins));
	}

	[Fact]
	public void WithoutCurrencyAnUpgradeOrASkinOpensTheShop()
	{
		// Only 100 coins.
		using var game = Menu(2, p => p.coins = 100);
		string[] shows = Units(game, "click unitButton", "call UpgradeScreen.UpgradeWithCoins", "frames 10", "show", "key Escape", "call UnitMenuSettings.ChangeSkinButton",
			"call UnitMenuSettings.ChangeSkinButton", "frames 10", "call SkinPopup.ExecuteBuy", "frames 10", "show");
		// The coin upgrade is refused with noMoney and the shop opens.
		Sent(game, 5, "requestUpgradeStatus:noMoney;");
		Assert.Contains("screen: Shop", shows[1]);
		// The skin buy is refused with nocurrency and the shop opens again.
		Sent(game, 53, "buySkinStatus:nocurrency;");
		Assert.Contains("screen: Shop", shows[2]);
	}
}
