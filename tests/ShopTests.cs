/*
 * Checks chests, currency purchases, video rewards and store deals by seeding a menu player's
 * keys, gems, areas and pending chest, scripting a run and asserting on show segments, logged
 * requests and the player state read back afterwards. Area builds an area, won by default,
 * generated 3600 before now, with four default tournaments.
 */
using System.Linq;
using GameServer;
using Xunit;

public class ShopTests
{
	static PlayerState.Area Area(int id, bool won = true) => new PlayerState.Area
	{
		id = id, won = won, generateTime = GameRun.Now - 3600,
		tours = Enumerable.Range(0, 4).Select(t => new PlayerState.Tournament()).ToList()
	};

	[Fact]
	public void AreaChestPaidWithKeysIsRevealedCardByCardAndCollected()
	{
		using var game = GameRun.InMenu(p =>
		{
			p.keys = 10;
			p.areas[0].won = true;
			p.areas.Add(Area(1));
			p.areas[1].chestAvailable = true;
			p.areas[1].chestType = 2;
		});
		string[] s = GameRun.Shows(game.Run(GameRun.Join("frames 300", "call UIArea[1].OnAreaGenerateRewardChestClicked", "frames 30", "show", "call ChestUnlockPopup.ExecuteYes", "frames 150",
			GameRun.Repeat(3, "call ChestOpenPopup.ExecuteTap", "frames 30"), "frames 220", "show",
			GameRun.Repeat(3, "call ChestOpenPopup.ExecuteTap", "frames 30"), "show", "call ChestOpenPopup.HideSummary", "frames 60", "show")));
		// Read after the run, so the asserts check the state once the chest is collected.
		PlayerState.Player p = game.Player;
		Assert.Contains("keysPrice: 5", s[1]);
		// The third card is a new common unit's 8 to 15 cards: its counter counts up to them out of the 5 that level 2 asks.
		Assert.Matches(@"unitCard/cardsText: ([89]|1[0-5])/5\n", s[2]);
		Assert.Contains("infoText: Upgrade available!", s[2]);
		Assert.Contains("row1Parent/cardPrefab(Clone)/sharedUI/nameText: Coins", s[3]);
		Assert.Contains("row1Parent/cardPrefab(Clone)/unitsUI/countText: ", s[3]);
		Assert.Equal(1, game.RequestCount(40));
		Assert.DoesNotContain("popup:", s[4]);
		// The coin count on screen must equal the stored one.
		Assert.Contains("coinsText: " + p.coins, s[4]);
		// Keys are fractional: 10 minus the 5-key price leaves 5, and the upper bound leaves room
		// for keys that accrue during the run.
		Assert.InRange(p.keys, 5, 5.1);
		Assert.True(p.coins > 200 && p.units.Sum(u => u.cards) > 0 && !p.areas[1].chestAvailable && p.pendingChest == null);
	}

	[Fact]
	public void ChestOfNoRarityOpensOnTheFirstChestAndIsCollected()
	{
		// A chest left uncollected at the last start, of the none rarity (4), which has no chest object of its own.
		using var game = GameRun.InMenu(p => p.pendingChest = "chestStatus:success;chestType:5;chestRarity:4;chestArea:0;coinsReward:10;gemsReward:0;consumables:0;");
		// Two taps on the chest popup come before the show that must list the 10 coins as "10x".
		string[] s = GameRun.Shows(game.Run("frames 300", "call ChestOpenPopup.ExecuteTap", "frames 60", "call ChestOpenPopup.ExecuteTap", "frames 60", "show",
			"call ChestOpenPopup.HideSummary", "frames 60"));
		Assert.Contains("row1Parent/cardPrefab(Clone)/currencyUI/currencyCountText: 10x", s[1]);
		Assert.Equal(1, game.RequestCount(40));
		// Collecting must clear the stored pending chest.
		Assert.Null(game.Player.pendingChest);
	}

	[Fact]
	public void BossChestWithoutKeysOrGemsTellsWhatIsMissingAndOpensTheGemShop()
	{
		using var game = GameRun.InMenu(p =>
		{
			p.keys = 1;
			p.gems = 0;
			p.areas[0].won = true;
			p.areas.Add(Area(1));
			p.areas[1].bossReward = 1;
		});
		string[] s = GameRun.Shows(game.Run("frames 300", "call UIArea[1].OnAreaBossRewardClicked", "frames 30", "show", "call ChestUnlockPopup.ExecuteYes", "frames 60", "show"));
		// With 1 key held the popup asks for 2 more and offers a 20-gem price, which 0 gems cannot
		// pay either.
		Assert.Contains("You need 2 more keys", s[1]);
		Assert.Contains("diamondsPrice: 20", s[1]);
		// Confirming still sends request 9, whose reply says nocurrency, and the boss reward stays
		// at 1.
		Assert.Contains(game.Requests, r => r.StartsWith("req 9 ") && r.Contains("chestStatus:nocurrency"));
		Assert.Contains("screen: Shop", s[2]);
		Assert.Contains("productTitle: POUCH OF GEMS", s[2]);
		Assert.Equal(1, game.Player.areas[1].bossReward);
	}

	[Fact]
	public void CoinsAreBoughtWithGemsAfterConfirmingAndTooFewGemsLeadToTheGemTab()
	{
		using var game = GameRun.InMenu(p => p.gems = 150);
		string[] s = GameRun.Shows(game.Run("frames 300", "call CurrencyBar.OnCoinsClicked", "frames 60", "call UIShopItem[1].OnBuyClicked", "frames 10", "show",
			"call ConfirmationPopup.ExecuteContinue", "frames 60", "call UIShopItem[2].OnBuyClicked", "frames 60", "show"));
		Assert.Contains("popup: ConfirmationPopup", s[1]);
		Assert.Contains("productTitle: BAG OF COINS", s[1]);
		Assert.Contains("coinsValue: 1,500", s[1]);
		Assert.Equal(1, game.RequestCount(28));
		Assert.Contains("Not enough gems", s[2]);
		Assert.Contains("productTitle: VAULT OF GEMS", s[2]);
		// Gems fall from 150 to 30, so the coin bag cost 120, and the next item's price is above
		// the remaining 30.
		Assert.Equal((1700, 30), (game.Player.coins, game.Player.gems));
	}

	[Fact]
	public void ShopChestForGemsOpensAndTheFreeChestThenWaitsItsCooldown()
	{
		using var game = GameRun.InMenu(p => p.gems = 100);
		string[] s = GameRun.Shows(game.Run("frames 300", "call UIMenuBar.OnShopClicked", "frames 60", "show", "call UIShopItem[0].OnBuyClicked", "frames 10",
			"call ConfirmationPopup.ExecuteContinue", "frames 150", "show", "call ChestOpenPopup.HideSummary", "frames 60",
			"call UIShopItem[3].OnBuyClicked", "frames 60", "show"));
		Assert.Contains("contentCoinsGO/coinsValue: 120 - 300", s[1]);
		Assert.Contains("productTitle: FREE CHEST", s[1]);
		Assert.Contains("Your free chest is ready!", s[1]);
		Assert.Contains("popup: ChestOpenPopup", s[2]);
		// Two chest requests with different type and rarity pairs must both be logged.
		Assert.Contains(game.Requests, r => r.StartsWith("req 9 ") && r.Contains("chestType:2;chestRarity:1"));
		Assert.Contains(game.Requests, r => r.StartsWith("req 9 ") && r.Contains("chestType:0;chestRarity:0"));
		// After the free chest the same item shows a countdown starting with 03 or 04.
		Assert.Matches(@"description: 0[34]:\d\d:\d\d", s[3]);
	}

	[Fact]
	public void MapItemsGiveAGemAndAShopChestForVideos()
	{
		using var game = GameRun.InMenu();
		// The long wait comes before the click on the map's gem item; its popup's continue must
		// send one request 23.
		string[] s = GameRun.Shows(game.Run("frames 300", "wait 900", "click singleGemPrefab(Clone)", "frames 10", "show", "call FreeGemsPopup.ExecuteContinue", "frames 30",
			"click button", "frames 60", "show", "call UIShopItem[0].OnBuyClicked", "frames 60", "show"));
		Assert.Contains("Watch a video for a free gem", s[1]);
		Assert.Equal(1, game.RequestCount(23));
		// The dot does not match a newline, so the price must be on the line right after the
		// chest's title.
		Assert.Matches(@"MEDIUM CHEST\n.*price: FREE", s[2]);
		Assert.Contains("popup: ChestOpenPopup", s[3]);
		Assert.Contains(game.Requests, r => r.StartsWith("req 9 ") && r.Contains("chestType:2;chestRarity:1"));
		Assert.DoesNotContain("chestSpawn/chestPrefab", s[3]);
		Assert.True(game.Player.gems > 21);
	}

	[Fact]
	public void VideosGiveAKeyDoubleCoinsAndATrialFight()
	{
		using var game = GameRun.InMenu(p => p.areas.Add(Area(1)));
		string[] s = GameRun.Shows(game.Run("frames 300", "call CurrencyBar.OnKeysClicked", "frames 10", "call KeysPopup.ExecuteContinue", "frames 30",
			"call UIArea[1].OnAreaGenerateClaimClicked", "frames 10", "show", "call DoubleCoinPopup.ExecuteContinueDouble", "frames 60",
			"call UIArea[1].OnAreaCellClicked 0", "frames 30", "call TourneyListPopup.ExecutePlay", "frames 30",
			"call UnitSelectionScreen.SelectUnit 104", "call UnitSelectionScreen.ShowAdBeforeGame", "show", "frames 60", "show"));
		Assert.Equal(1, game.RequestCount(22));
		Assert.Contains("valueDouble: 100", s[1]);
		Assert.Contains(game.Requests, r => r.StartsWith("req 10 ") && r.Contains("coins:300"));
		// Segments begin with the scene's name, so this checks the run is on the menu at the
		// second show.
		Assert.StartsWith("Menu", s[2]);
		Assert.Contains("HUD/name: PLAYER1", s[3]);
		// Keys are fractional, so the check allows a little accrued during the run on top of 4.
		Assert.InRange(game.Player.keys, 4, 4.1);
	}

	[Fact]
	public void KeysPopupCountsDownToTheNextKeyAndThenRefreshesThePlayer()
	{
		using var game = GameRun.InMenu(p => p.keys = 3.99);
		string[] s = GameRun.Shows(game.Run("frames 300", "call CurrencyBar.OnKeysClicked", "frames 10", "show", "wait 40", "show"));
		// At 3.99 keys under 40 seconds are left; after 40 seconds the key completes, one request
		// 39 goes out and the timer restarts at 59 minutes.
		Assert.Matches(@"timeValue: 00:[0-3]\d", s[1]);
		Assert.Equal(1, game.RequestCount(39));
		Assert.Matches(@"timeValue: 59:\d\d", s[2]);
	}

	[Fact]
	public void StoreAnswersUnpaidSoDealsAndGemPacksGrantNothing()
	{
		using var game = GameRun.InMenu(p =>
		{
			p.areas.Add(Area(1, false));
			p.areas[1].tours[0].status = p.areas[1].tours[1].status = 1;
		});
		string output = game.Run("frames 300", "show", "call StarterPackPopup.ExecuteContinue", "frames 40", "call CurrencyBar.OnGemsClicked", "frames 60",
			"call UIShopItem[0].OnBuyClicked", "show", "frames 40", "show");
		string[] s = GameRun.Shows(output);
		Assert.Contains("popup: StarterPackPopup", s[1]);
		Assert.Contains("newPriceText: $0.99", s[1]);
		foreach (string key in new[] { "starter_pack", "gems_pouch" })
			Assert.Contains("Purchase of " + key + " failed: PaymentDeclined", output);
		Assert.Contains("Waiting for the store", s[2]);
		// The waiting message clears once the store answers; no request 29 goes out, so gems stay
		// at 20 and the player is not marked as a buyer.
		Assert.DoesNotContain("Waiting for the store", s[3]);
		Assert.Equal(0, game.RequestCount(29));
		Assert.Equal((20, false), (game.Player.gems, game.Player.boughtInapp));
	}

	[Fact]
	public void DailyBonusShowsFiveDaysAndCollectsTheDaysCards()
	{
		using var game = GameRun.InMenu(p => p.dailyLast = 0);
		string[] s = GameRun.Shows(game.Run("frames 300", "show", "call DailyBonusPopup.ExecuteContinue", "frames 150", "show"));
		Assert.Contains("popup: DailyBonusPopup", s[1]);
		// A dailyLast of 0 makes the bonus due; its popup shows day 5 and collecting gives a unit
		// 5 cards.
		Assert.Contains("dayTitle: Day 5", s[1]);
		Assert.Equal(1, game.RequestCount(49));
		Assert.Contains("texts1: 5x", s[2]);
		Assert.Contains(game.Player.units, u => u.cards == 5);
	}
}
