// Stand-in for the game's web server: the answers of requestHandler.php, one per request id, computed from the
// request and the players' state in the "key:value;" text that DatabaseHandler reads. Plain rules, not the real game's.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using static GameServer.PlayerState;

namespace GameServer
{
	internal class Requests
	{
		const int KeyGems = 10, MaxKeys = 10, KeySeconds = 3600, ShieldSeconds = 10800, FreeChestSeconds = 14400, CoinSeconds = 60, Day = 86400, Week = 604800;
		// Tournaments per area: area 0 is the tutorial island, areas 1-3 the map.
		static readonly int[] Tours = { 1, 4, 4, 4 };
		static readonly string[] Rarities = { "Common", "Rare", "Epic" };
		// keysPrice,gemsPrice,coins,gems,consumables,common,rare,epic,mp (min,max each),rate0-5 (the chance of that chest in
		// each area, shown on the map); chest0 is the free chest.
		static readonly string[] Chests =
		{
			"1,0,20,50,0,2,0,1,2,4,0,0,0,0,0,0,0.6,0.5,0.45,0.4,0.35,0.3",
			"3,30,50,120,1,4,1,2,4,8,0,1,0,0,0,0,0.3,0.35,0.35,0.35,0.35,0.35",
			"5,60,120,300,3,8,1,3,8,15,1,3,0,1,0,0,0.09,0.12,0.15,0.17,0.19,0.2",
			"10,120,300,700,8,15,2,4,15,25,3,6,1,2,0,0,0.01,0.03,0.05,0.08,0.11,0.15",
		};
		// productName,type (0 chest, 1 coins, 2 gems),id,imageRes,salePercent,rewardCoins,rewardGems (the gem price of coins),key,priceUSD,offerEndTime,bestSeller
		static readonly string[] Purchases =
		{
			"Medium chest,0,1,-1,0,0,0,,0,0,0", "Big chest,0,2,-1,0,0,0,,0,0,1", "Epic chest,0,3,-1,0,0,0,,0,0,0",
			"Pile of coins,1,0,-1,0,500,50,,0,0,0", "Bag of coins,1,1,-1,0,1500,120,,0,0,1", "Chest of coins,1,2,-1,0,4000,280,,0,0,0",
			"Pouch of gems,2,0,-1,0,0,100,gems_pouch,1,0,0", "Sack of gems,2,1,-1,0,0,550,gems_sack,5,0,1", "Vault of gems,2,2,-1,0,0,1200,gems_vault,10,0,0",
		};
		// prefix,rarity,coins,gems,discount %,duration s,store key; product ids 100 and 101.
		static readonly string[][] Deals = { new[] { "sa", "2", "2000", "100", "60", "259200", "starter_pack" }, new[] { "ot", "3", "5000", "300", "50", "86400", "one_time_offer" } };
		static readonly string[] Bots = { "Brutus", "Kira", "Odo", "Mira", "Tarek", "Lena", "Hugo", "Vex", "Nia" };
		static readonly int[] BotExp = { 2400, 1500, 900, 600, 320, 180, 90, 40, 10 };
		static readonly int[] BossBots = { 12, 9, 6, 4, 2 };
		static readonly int[] SeasonBots = { 950, 720, 480, 300, 160, 60 };
		// rank,coins,gems,keys,exp
		static readonly int[][] ChallengeRewards = { new[] { 1, 500, 20, 3, 100 }, new[] { 2, 300, 10, 2, 60 }, new[] { 3, 150, 5, 1, 30 }, new[] { 4, 50, 0, 0, 10 } };

		class UnitRow
		{
			public int id, area, rarity;
			// requiredCards, requiredExp, coinsPrice, gemPrice, upgradeTime of each level.
			public List<int[]> levels = new List<int[]>();
		}

		readonly Server server;
		readonly string stateFile;
		readonly PlayerState state;
		readonly List<UnitRow> units = new List<UnitRow>();
		readonly List<int[]> ranks = new List<int[]>();
		readonly Dictionary<int, string[][]> saves = new Dictionary<int, string[][]>();
		readonly Dictionary<int, int[]> newsRewards = new Dictionary<int, int[]>();
		readonly Random rng = new Random(5);
		StringBuilder reply;
		int now;

		public Requests(Server server, string stateFile, string dir)
		{
			this.server = server;
			this.stateFile = stateFile;
			state = PlayerState.Load(stateFile);
			foreach (Dictionary<string, string> r in Csv(dir + "/DataFiles/units.dat"))
			{
				int id = int.Parse(r["uniqueID"]);
				UnitRow u = units.Find(x => x.id == id);
				if (u == null)
					units.Add(u = new UnitRow { id = id, area = int.Parse(r["area"]), rarity = Array.IndexOf(Rarities, r["unitRarity"]) });
				u.levels.Add(new[] { "requiredCards", "requiredExp", "coinsPrice", "gemPrice", "upgradeTime" }.Select(k => int.Parse(r[k])).ToArray());
			}
			foreach (Dictionary<string, string> r in Csv(dir + "/DataFiles/ranks.dat"))
				ranks.Add(new[] { int.Parse(r["rank"]), int.Parse(r["reqXP"]), int.Parse(r["gems"]), r["refillKeys"] == "1" ? 1 : 0 });
			foreach (Dictionary<string, string> r in Csv(dir + "/DataFiles/saves.dat"))
				saves[int.Parse(r["area"])] = new[] { r["saveCost"].Split('|'), r["saveCurrency"].Split('|') };
			foreach (string line in File.ReadAllLines(dir + "/news/news.dat").Where(l => l.Trim().Length > 0))
			{
				JsonElement r = JsonDocument.Parse(line).RootElement.GetProperty("rewards");
				if (r.GetProperty("id").GetInt32() > 0)
					newsRewards[r.GetProperty("id").GetInt32()] = new[] { "rewardCoins", "rewardGems", "rewardKeys" }.Select(k => r.GetProperty(k).GetInt32()).ToArray();
			}
		}

		static List<Dictionary<string, string>> Csv(string file)
		{
			List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();
			string[] head = null;
			foreach (string line in File.ReadAllLines(file).Where(l => l.Trim().Length > 0))
			{
				string[] f = line.Trim().Split(',');
				if (head == null)
					head = f;
				else
					rows.Add(Enumerable.Range(0, head.Length).ToDictionary(i => head[i], i => f[i]));
			}
			return rows;
		}

		public string Handle(Dictionary<string, string> f)
		{
			reply = new StringBuilder();
			now = server.Now;
			int id = Int(f, "requestID", -1), pid = Int(f, "pid", -1);
			string secret = f.TryGetValue("secret", out secret) ? secret : "";
			Player p = state.players.Find(x => x.id == pid && x.secret == secret);
			if (id == 18)
				Globals();
			else if (id == 0)
				Login(p);
			else if (p == null)
				Put("status", "noplayer");
			else
			{
				Tick(p, id);
				Answer(id, p, f);
			}
			state.Save(stateFile);
			return reply.ToString();
		}

		void Put(string key, object value)
		{
			reply.Append(key).Append(':').Append(Convert.ToString(value, CultureInfo.InvariantCulture)).Append(';');
		}

		static int Int(Dictionary<string, string> f, string key, int otherwise = 0)
		{
			string s;
			int v;
			return f.TryGetValue(key, out s) && int.TryParse(s, out v) ? v : otherwise;
		}

		void Login(Player p)
		{
			Put("status", "success");
			if (server.Maintenance)
			{
				Put("maintenance", 1);
				return;
			}
			if (p == null)
			{
				p = new Player { id = state.nextId++, secret = Guid.NewGuid().ToString("N").Substring(0, 16), keysTime = now, seasonStart = now - now % Week };
				p.nickname = "Player" + p.id;
				p.units.Add(new Unit { id = 100 });
				p.areas.Add(NewArea(0));
				p.mails.Add(new Mail { id = 1001, time = now, coins = 250, gems = 5, keys = 1 });
				state.players.Add(p);
			}
			Tick(p, 0);
			Put("pid", p.id);
			Put("secret", p.secret);
			Put("time", now);
			PlayerBlock(p);
			Chars(p);
			for (int i = 0, k = 0; i < units.Count; i++)
			{
				if (units[i].id == 100)
					continue;
				Put("skinsetting" + k++, "1," + units[i].id + "," + SkinPrice(units[i].id, 1)[0] + ",0");
				Put("skinsetting" + k++, "2," + units[i].id + ",0," + SkinPrice(units[i].id, 2)[1]);
			}
			Globals();
			Areas(p);
			foreach (string[] d in Deals)
				if (!(d[0] == "sa" ? p.starterPack : p.oneTimeOffer))
					for (int i = 0; i < 6; i++)
						Put(d[0] + new[] { "Rarity", "Coins", "Gems", "Dis", "Dur", "Key" }[i], d[i + 1]);
			Put("onlinePlayers", state.players.Count);
		}

		// Time-driven changes: keys grow back, ads reset daily, due upgrades finish, boss rounds and seasons roll over.
		void Tick(Player p, int id)
		{
			if (p.keys < MaxKeys)
				p.keys = Math.Min(MaxKeys, p.keys + Math.Max(0, now - p.keysTime) / (double)KeySeconds);
			p.keysTime = now;
			if (p.adsDay != now / Day)
			{
				p.adsDay = now / Day;
				p.adsLeft = 3;
			}
			if (id != 7)
				foreach (Unit u in p.units.Where(u => u.upgradeTime > 0 && u.upgradeTime <= now))
					Finish(u);
			if (p.seasonStart != now - now % Week)
			{
				if (p.seasonScore > 0)
				{
					p.lastSeasonStart = p.seasonStart;
					p.lastSeasonScore = p.seasonScore;
					p.lastSeasonClaimed = false;
				}
				p.seasonStart = now - now % Week;
				p.seasonScore = p.seasonCount = 0;
			}
			foreach (Area a in p.areas.Where(a => a.bossRound != now - now % Day))
			{
				if (a.bossScore > 0)
				{
					a.bossRank = Rank(BossBots, a.bossScore);
					a.bossReward = a.bossRank == 1 ? 3 : a.bossRank <= 3 ? 2 : 1;
				}
				a.bossRound = now - now % Day;
				a.bossScore = 0;
			}
		}

		void Answer(int id, Player p, Dictionary<string, string> f)
		{
			Area ar = p.areas.Find(x => x.id == Int(f, "areaID", -1));
			string s;
			switch (id)
			{
				case 1:
					s = f.TryGetValue("playerName", out s) ? s : "";
					bool valid = s.Length >= 3 && s.Length <= 16 && s.All(c => c < 128 && char.IsLetterOrDigit(c));
					if (valid)
						p.nickname = s;
					Put("updateNameStatus", valid ? "success" : "notvalid");
					break;
				case 2:
					TournamentData(ar, Int(f, "tournamentID"));
					Areas(p);
					break;
				case 3:
					for (int i = 0; i < p.results.Count; i++)
					{
						Result r = p.results[i];
						Put("result" + i, string.Join(",", r.areaID, r.tournamentID, r.myScore + "|" + r.opponentScore, r.opponentID, 0, r.opponentCharID, r.opponentLevel, r.opponentName, r.time, r.consumables));
					}
					p.results.Clear();
					break;
				case 4:
					Battle(p, ar, f);
					// The battle's exp came with request 19 just before; the game reports it to Google Play on this answer.
					Put("addPlayerExp", "success");
					PlayerBlock(p);
					break;
				case 5:
					Upgrade(p, Int(f, "unitID"), Int(f, "upgradeWithGems") == 1);
					break;
				case 6:
					int next = Int(f, "areaID");
					bool open = p.areas.Any(x => x.id == next) || p.areas.Any(x => x.id == next - 1 && x.won) && next < Tours.Length;
					if (open && ar == null)
						p.areas.Add(NewArea(next));
					Put("unlockStatus", open ? "success" : "failed");
					Put("unlockArea", next);
					break;
				case 7:
					// A due upgrade that another request has already finished is done as well.
					Unit due = p.units.Find(x => x.id == Int(f, "unitID") && x.upgradeTime <= now + 2);
					if (due != null && due.upgradeTime > 0)
						Finish(due);
					Put("updateChar", due != null ? "ok" : "notready");
					Chars(p);
					break;
				case 8:
					Put("keepAlive", "ok");
					if (server.WarnMaintenance > 0)
						Put("warnMaintenance", server.WarnMaintenance);
					if (server.Maintenance)
						Put("maintenance", 1);
					break;
				case 9:
					Chest(p, ar, f);
					break;
				case 10:
				case 14:
					foreach (string a in (id == 10 ? Int(f, "areaID", -1).ToString() : f.TryGetValue("areaIDs[]", out s) ? s : "").Split(','))
						Claim(p, p.areas.Find(x => x.id.ToString() == a), Int(f, "dc") == 1);
					Put("coins", p.coins);
					Areas(p);
					break;
				case 11:
					Areas(p);
					break;
				case 12:
					Chars(p);
					break;
				case 13:
					SaveTournament(p, ar, Int(f, "tournamentID"), Int(f, "free") == 1);
					break;
				case 15:
					Put("poolCleanup", "ok");
					break;
				case 16:
					BossLeaderboard(p, Int(f, "areaID"), ar == null ? 0 : ar.bossScore);
					break;
				case 17:
					int b = 0;
					foreach (Area a in p.areas.Where(x => x.bossReward >= 0))
					{
						Put("bossleaderboardid" + b, a.id);
						Put("rewardwon" + b, a.bossReward);
						Put("rank" + b, a.bossRank);
						Put("keysprice" + b, ChestPrices(a.bossReward)[0]);
						Put("gemsprice" + b++, ChestPrices(a.bossReward)[1]);
					}
					break;
				case 19:
					p.coins += Math.Max(0, Int(f, "addCoins"));
					p.gems += Math.Max(0, Int(f, "addDiamonds"));
					p.exp += Math.Max(0, Int(f, "addExp"));
					Unit fighter = p.units.Find(x => x.id == Int(f, "addForUnitID"));
					if (fighter != null)
						fighter.exp += Math.Max(0, Int(f, "addExp"));
					PlayerBlock(p);
					break;
				case 20:
					// The game sends the step it completed; the player moves on to the next one.
					int step = Int(f, "tutorialState");
					p.tutorialState = Math.Max(p.tutorialState, Math.Min(step + 1, 10));
					if (step == 1 && !p.areas[0].won)
					{
						p.areas[0].tours.ForEach(t => { t.status = 1; t.scores = new List<string> { "1|0" }; });
						WinArea(p, p.areas[0], 100);
					}
					Put("tutorialState", p.tutorialState);
					break;
				case 21:
					for (int i = 0; i < Purchases.Length; i++)
						Put("purchase" + i, Purchases[i]);
					break;
				case 22:
					if (p.adsLeft > 0)
					{
						p.adsLeft--;
						p.keys += 1;
					}
					Put("keys", Keys(p));
					Put("ads", p.adsLeft);
					break;
				case 23:
					p.gems += Int(f, "type") == 2 ? 3 : 1;
					Put("gems", p.gems);
					break;
				case 24:
					for (int i = 0; i < Chests.Length; i++)
						Put("chest" + i, Chests[i]);
					break;
				case 25:
				case 26:
				case 27:
					int change = Int(f, "consumables");
					if (ar != null && id == 26 && change <= p.consumables && ar.activeConsumables + change >= 0)
					{
						p.consumables -= change;
						ar.activeConsumables += change;
					}
					if (ar != null && id == 27)
						ar.activeConsumables = Math.Max(0, ar.activeConsumables - change);
					Put("consumables", p.consumables);
					if (ar != null)
						Put("consumables" + ar.id, ar.activeConsumables);
					break;
				case 28:
					string[] pack = Purchases.Select(x => x.Split(',')).FirstOrDefault(x => x[1] == "1" && x[2] == Int(f, "id").ToString());
					bool paid = pack != null && p.gems >= int.Parse(pack[6]);
					if (paid)
					{
						p.gems -= int.Parse(pack[6]);
						p.coins += int.Parse(pack[5]);
					}
					Put("buyMoney", paid ? "ok" : "nocurrency");
					Put("coins", p.coins);
					Put("gems", p.gems);
					break;
				case 29:
					InApp();
					break;
				case 30:
					Challenges(p);
					break;
				case 31:
					JoinChallenge(p, Int(f, "type"), Int(f, "id", -1));
					break;
				case 32:
					Challenge c = p.challenges.Find(x => x.type == Int(f, "type") && now >= x.start && now < x.end && x.scores.Count < 3);
					if (c != null)
					{
						c.chars.Add(Int(f, "charId"));
						c.levels.Add(Int(f, "charLevel"));
						c.scores.Add(Math.Max(0, Int(f, "score")));
					}
					Put("challengeScore", c != null ? "ok" : "failed");
					break;
				case 33:
					ChallengeReward(p, Int(f, "type"));
					break;
				case 34:
				case 47:
					c = p.challenges.Find(x => x.type == Int(f, id == 34 ? "type" : "challengeType"));
					int amount = Int(f, id == 34 ? "amount" : "usedConsumables");
					bool moved = c != null && amount > 0 && (id == 47 || amount <= p.consumables);
					if (moved && id == 34)
					{
						p.consumables -= amount;
						c.consumables += amount;
					}
					if (moved && id == 47)
						c.consumables = Math.Max(0, c.consumables - amount);
					Put(id == 34 ? "addChallengeConsumables" : "consumeChallengeConsumables", moved ? "ok" : "failed");
					Put("consumables", p.consumables);
					break;
				case 35:
					Put("lobby", Lobby(Int(f, "id", -1)) != null ? "ok" : "failed");
					break;
				case 36:
					// "0" (the logout) links no account: it clears the player's Facebook id.
					s = (f.TryGetValue("id", out s) && s != "0" ? s : "").Replace(":", "").Replace(";", "").Replace(",", "");
					Player owner = state.players.Find(x => x != p && s.Length > 0 && x.faceID == s);
					if (owner != null)
					{
						Put("rewriteID", owner.id);
						Put("rewriteSecret", owner.secret);
					}
					else
						p.faceID = s;
					PlayerBlock(owner ?? p);
					break;
				case 37:
					p.faceTheme = Int(f, "type");
					Put("faceTheme", "ok");
					break;
				case 38:
					int rank = Int(f, "rank");
					int[] row = ranks.Find(x => x[0] == rank);
					bool reward = row != null && rank > p.claimedRank && rank <= RankOf(p.exp);
					if (reward)
					{
						p.claimedRank = rank;
						p.gems += row[2];
						if (row[3] == 1)
							p.keys = Math.Max(p.keys, MaxKeys);
					}
					Put("rankReward", reward ? "success" : "failed");
					PlayerBlock(p);
					break;
				case 39:
					PlayerBlock(p);
					break;
				case 40:
					p.pendingChest = null;
					Put("collectChestRewardStatus", "success");
					break;
				case 41:
					if (p.pendingChest != null)
					{
						reply.Append(p.pendingChest);
						Areas(p);
					}
					break;
				case 42:
					Put("scoreLeaderboard", 1);
					int n = 0;
					foreach (object[] r in Board(BotExp, p.id, p.nickname, p.exp))
						Put("sl" + n++, string.Join(",", r[0], r[1], r[2], 0, RankOf((int)r[2]), 0));
					break;
				case 43:
					s = f.TryGetValue("states", out s) ? s : "";
					if (s.All(ch => ch == '0' || ch == '1'))
						p.savedStates = s;
					Put("statesUpdate", "ok");
					break;
				case 44:
					Put("challengeLeaderboard", 1);
					n = 0;
					foreach (object[] r in Board(SeasonBots, p.id, p.nickname, p.seasonScore))
					{
						bool me = (int)r[0] == p.id;
						int exp = me ? p.exp : BotExp[(int)r[0] - 9900];
						Put("cl" + n++, string.Join(",", r[0], r[1], r[2], 0, RankOf(exp), 0, me ? p.seasonCount : 5, exp));
					}
					Put("challengeSettings", Week + "," + p.seasonStart);
					break;
				case 45:
					p.gcmid = f.TryGetValue("gcmid", out s) ? s : "";
					Put("gcm", "ok");
					break;
				case 48:
					List<object[]> last = p.lastSeasonScore > 0 && !p.lastSeasonClaimed ? Board(SeasonBots, p.id, p.nickname, p.lastSeasonScore) : new List<object[]>();
					for (int i = 0; i < last.Count; i++)
						Put("clr" + i, string.Join(",", last[i][0], "", last[i][1], i + 1, last[i][2], 0, p.lastSeasonStart));
					break;
				case 49:
					DailyBonus(p);
					break;
				case 50:
					int mailID = Int(f, "mailID");
					Mail m = p.mails.Find(x => x.id == mailID);
					int[] gift = m != null ? new[] { m.coins, m.gems, m.keys } : !p.claimedNews.Contains(mailID) && newsRewards.ContainsKey(mailID) ? newsRewards[mailID] : null;
					if (gift != null)
					{
						p.mails.Remove(m);
						p.claimedNews.Add(mailID);
						p.coins += gift[0];
						p.gems += gift[1];
						p.keys += gift[2];
					}
					Put("mailReward", gift != null ? "success" : "failed");
					Put("mailID", mailID);
					Put("coins", p.coins);
					Put("gems", p.gems);
					Put("keys", Keys(p));
					break;
				case 51:
					for (int i = 0; i < p.mails.Count; i++)
						Put("mail" + i, string.Join(",", p.mails[i].id, p.mails[i].time, p.mails[i].coins, p.mails[i].gems, p.mails[i].keys, p.mails[i].chest));
					break;
				case 52:
				case 53:
					Unit unit = p.units.Find(x => x.id == Int(f, "charID"));
					int skin = Int(f, "skin");
					int[] price = SkinPrice(Int(f, "charID"), skin);
					if (id == 52)
					{
						bool worn = unit != null && (skin == 0 || unit.skins.Contains(skin));
						if (worn)
							unit.skin = skin;
						Put("skinUpdate", worn ? "ok" : "failed");
						break;
					}
					bool bought = unit != null && price != null && !unit.skins.Contains(skin) && p.coins >= price[0] && p.gems >= price[1];
					if (bought)
					{
						p.coins -= price[0];
						p.gems -= price[1];
						unit.skins.Add(skin);
					}
					Put("buySkinStatus", bought ? "ok" : unit == null || price == null ? "failed" : "nocurrency");
					PlayerBlock(p);
					break;
				case 54:
					Put("skinOffers", "3,6,10");
					break;
				default:
					Put("status", "unknown");
					break;
			}
		}

		void Globals()
		{
			Put("keyToDiamonds", KeyGems);
			Put("coinsGenerate", CoinSeconds);
			Put("mainChallengeTime", 3600);
			Put("mainChallengeWaiting", 60);
			Put("fbChallengeTime", 3600);
			Put("mainChallengeSkipPrice", 10);
			Put("commercialBreakAfter", 3);
		}

		void PlayerBlock(Player p)
		{
			Put("nickname", p.nickname);
			Put("coins", p.coins);
			Put("gems", p.gems);
			Put("ads", p.adsLeft);
			Put("keys", Keys(p));
			Put("consumables", p.consumables);
			Put("tutorialState", p.tutorialState);
			Put("exp", p.exp);
			Put("faceThemeState", p.faceTheme);
			Put("faceID", p.faceID);
			if (p.savedStates.Length >= 21)
				Put("savedStates", p.savedStates);
			Put("dailyBonus", p.dailyIndex + "," + p.dailyLast);
			Put("boughtInapp", p.boughtInapp ? 1 : 0);
			Put("badge", RankOf(p.exp));
		}

		static string Keys(Player p)
		{
			return p.keys.ToString("0.##", CultureInfo.InvariantCulture);
		}

		// Every unit of the table; one the player has no cards of is at level 1 with none.
		void Chars(Player p)
		{
			for (int i = 0; i < units.Count; i++)
			{
				Unit u = p.units.Find(x => x.id == units[i].id) ?? new Unit { id = units[i].id };
				Put("char" + i, u.id);
				Put("level" + i, u.level);
				Put("newLevel" + i, u.newLevel);
				Put("upgradeTime" + i, u.upgradeTime);
				Put("cards" + i, u.cards);
				Put("exp" + i, u.exp);
				Put("skin" + i, u.skin);
				Put("unlockedskins" + i, string.Join(",", u.skins));
			}
		}

		void Areas(Player p)
		{
			for (int i = 0; i < p.areas.Count; i++)
			{
				Area a = p.areas[i];
				bool free = a.id == 0;
				int rarity = free ? 0 : a.chestType;
				List<object> f = new List<object> { a.id, Math.Max(0, (free ? p.freeChestTime : a.shieldEnd) - now), (free ? p.freeChestTime <= now : a.chestAvailable) ? 1 : 0, rarity,
					ChestPrices(rarity)[0], ChestPrices(rarity)[1], a.won ? a.generateTime : 0, Generated(a), a.takenBy != null ? 1 : 0, CoinsMax(a), a.unlockedTournaments, 0, a.won ? 1 : 0, a.activeConsumables, a.defendingChar };
				for (int t = 0; t < a.tours.Count; t++)
					f.Add("tour" + t + "-" + a.tours[t].status);
				if (a.takenBy != null)
					f.Add("attacker" + a.takenBy.tournamentID + "|" + a.takenBy.opponentCharID + "|" + a.takenBy.opponentName + "|0");
				Put("area" + i, string.Join(",", f));
				Put("boss" + i, "1440," + (now - now % Day));
			}
		}

		static Area NewArea(int id)
		{
			return new Area { id = id, tours = Enumerable.Range(0, Tours[id]).Select(t => new Tournament()).ToList() };
		}

		static int Opponents(int area, int tour)
		{
			return area == 0 ? 1 : tour + 1;
		}

		int Generated(Area a)
		{
			return a.won && a.generateTime > 0 ? Math.Clamp((now - a.generateTime) / CoinSeconds, 0, CoinsMax(a)) : 0;
		}

		static int CoinsMax(Area a)
		{
			return 10 + 40 * a.id;
		}

		void TournamentData(Area a, int t)
		{
			if (a != null && t >= 0 && t < a.tours.Count)
			{
				Tournament tr = a.tours[t];
				List<object> f = new List<object> { a.id, t, tr.charID > 0 ? (object)tr.charID : "", string.Join("-", tr.scores), tr.saveIndex };
				List<UnitRow> pool = units.Where(u => u.area == a.id).ToList();
				for (int k = 0; k < Opponents(a.id, t); k++)
				{
					UnitRow u = pool[(t + k) % pool.Count];
					f.AddRange(new object[] { 9000 + a.id * 100 + t * 10 + k, u.id, Math.Min(1 + (t + k) / 2, u.levels.Count), Math.Clamp(a.id * 2 + t + k - 1, 1, 11), 0, 0,
						Bots[(a.id * 5 + t * 3 + k) % Bots.Length], "", 40 * (a.id * 4 + t + k) });
				}
				Put("tournamentData", string.Join(",", f));
			}
			Put("attackers", "");
		}

		// A win adds the score; beating the last opponent wins the tournament, all of them the area. A loss goes back
		// to the saved opponent (using up the save), or to the first one.
		void Battle(Player p, Area a, Dictionary<string, string> f)
		{
			int t = Int(f, "tournamentID", -1), my = Math.Clamp(Int(f, "myScore"), 0, 9), opp = Math.Clamp(Int(f, "opponentScore"), 0, 9);
			bool win = my > opp && Int(f, "quit") == 0;
			if (a == null || t >= a.tours.Count)
				return;
			if (t < 0)
			{
				if (win)
					a.bossScore += my;
				return;
			}
			Tournament tr = a.tours[t];
			tr.charID = Int(f, "charID");
			if (tr.status == 1)
				return;
			if (!win)
			{
				tr.scores.RemoveRange(Math.Min(tr.saveIndex, tr.scores.Count), tr.scores.Count - Math.Min(tr.saveIndex, tr.scores.Count));
				tr.saveIndex = 0;
				tr.status = 2;
				return;
			}
			a.takenBy = null;
			tr.scores.Add(my + "|" + opp);
			tr.status = 0;
			if (tr.scores.Count < Opponents(a.id, t))
				return;
			tr.status = 1;
			p.coins += 50 * (t + 1) * Math.Max(1, a.id);
			a.unlockedTournaments = Math.Min(a.tours.Count, Math.Max(a.unlockedTournaments, t + 2));
			a.chestAvailable = true;
			a.chestType = Math.Min(t, 3);
			if (a.tours.All(x => x.status == 1) && !a.won && WinArea(p, a, tr.charID))
			{
				Put("unlockStatus", "success");
				Put("unlockArea", a.id + 1);
			}
		}

		bool WinArea(Player p, Area a, int charID)
		{
			a.won = true;
			a.generateTime = now;
			a.shieldEnd = now + ShieldSeconds;
			a.defendingChar = charID;
			if (a.id + 1 >= Tours.Length || p.areas.Any(x => x.id == a.id + 1))
				return false;
			p.areas.Add(NewArea(a.id + 1));
			return true;
		}

		void SaveTournament(Player p, Area a, int t, bool free)
		{
			Tournament tr = a != null && t >= 0 && t < a.tours.Count ? a.tours[t] : null;
			string[][] cost = null;
			bool ok = tr != null && tr.status != 1 && tr.scores.Count > 0 && tr.saveIndex != tr.scores.Count && saves.TryGetValue(a.id, out cost);
			if (ok && !free && cost[1][0] != "free")
			{
				int price = int.Parse(cost[0][0]);
				ok = cost[1][0] == "coins" ? p.coins >= price : p.gems >= price;
				if (ok && cost[1][0] == "coins")
					p.coins -= price;
				else if (ok)
					p.gems -= price;
			}
			if (ok)
				tr.saveIndex = tr.scores.Count;
			Put("saveStatus", ok ? "success" : "failed");
			if (ok)
				Put("saveIndex", tr.saveIndex);
			Put("coins", p.coins);
			Put("gems", p.gems);
		}

		void Claim(Player p, Area a, bool twice)
		{
			if (a == null || Generated(a) == 0)
				return;
			p.coins += Generated(a) * (twice ? 2 : 1);
			a.generateTime = now;
		}

		void Upgrade(Player p, int id, bool withGems)
		{
			Unit u = p.units.Find(x => x.id == id);
			UnitRow row = units.Find(x => x.id == id);
			string status = "failed";
			if (u != null && row != null && u.level < row.levels.Count)
			{
				int[] next = row.levels[u.level];
				int gems = u.upgradeTime > 0 ? Math.Max(1, (int)(next[3] * ((float)(u.upgradeTime - now) / next[4]))) : next[3];
				if (u.upgradeTime > 0 && !withGems)
					status = "upgradeInProgress";
				else if (u.upgradeTime == 0 && (u.cards < next[0] || u.exp < next[1]))
					status = "notEnoughCards";
				else if (withGems ? p.gems < gems : p.coins < next[2])
					status = withGems ? "noGems" : "noMoney";
				else
				{
					if (u.upgradeTime == 0)
						u.cards -= next[0];
					if (withGems)
						p.gems -= gems;
					else
						p.coins -= next[2];
					u.newLevel = u.level + 1;
					u.upgradeTime = now + next[4];
					if (withGems || next[4] <= 0)
						Finish(u);
					status = "success";
				}
			}
			Put("requestUpgradeStatus", status);
			if (status != "success")
				return;
			if (withGems)
				Put("upgradedWithGems", 1);
			Chars(p);
			PlayerBlock(p);
		}

		static void Finish(Unit u)
		{
			u.level = u.newLevel;
			u.upgradeTime = 0;
		}

		int[] ChestPrices(int rarity)
		{
			return Chests[Math.Clamp(rarity, 0, 3)].Split(',').Take(16).Select(int.Parse).ToArray();
		}

		void Chest(Player p, Area a, Dictionary<string, string> f)
		{
			int type = Int(f, "chestType"), area = Int(f, "areaID");
			bool free = type == 0 && area == 0;
			int rarity = free ? 0 : type == 0 && a != null && a.chestAvailable ? a.chestType : type == 1 && a != null ? a.bossReward : type == 2 ? Int(f, "chestRarity") - 1
				: type == 4 && p.lastSeasonScore > 0 && !p.lastSeasonClaimed ? 4 - Rank(SeasonBots, p.lastSeasonScore) : -1;
			string status = "failed";
			if (rarity >= 0 && rarity <= 3 && !(free && p.freeChestTime > now))
				status = free || type == 4 || Pay(p, Int(f, "currencyType"), rarity) ? "success" : "nocurrency";
			if (status != "success")
			{
				Put("chestStatus", status);
				Put("chestType", type);
				return;
			}
			if (free)
				p.freeChestTime = now + FreeChestSeconds;
			else if (type == 0)
				a.chestAvailable = false;
			else if (type == 1)
				a.bossReward = -1;
			else if (type == 4)
				p.lastSeasonClaimed = true;
			OpenChest(p, rarity, area, type, 0, 0);
		}

		// Keys (what is missing paid with gems at KeyGems each), gems, or free (-1, after an ad).
		bool Pay(Player p, int currency, int rarity)
		{
			int[] c = ChestPrices(rarity);
			int missing = Math.Max(0, c[0] - (int)Math.Floor(p.keys));
			if (currency == 1 ? p.gems < c[1] : currency == 0 && p.gems < missing * KeyGems)
				return false;
			if (currency == 1)
				p.gems -= c[1];
			else if (currency == 0)
			{
				p.gems -= missing * KeyGems;
				p.keys = Math.Max(0, p.keys - (c[0] - missing));
			}
			return true;
		}

		void OpenChest(Player p, int rarity, int area, int type, int coins, int gems)
		{
			int[] c = ChestPrices(rarity);
			coins += rng.Next(c[2], c[3] + 1);
			gems += rng.Next(c[4], c[5] + 1);
			int crates = rng.Next(c[6], c[7] + 1);
			p.coins += coins;
			p.gems += gems;
			p.consumables += crates;
			StringBuilder s = new StringBuilder("chestStatus:success;chestType:" + type + ";chestRarity:" + rarity + ";chestArea:" + area + ";coinsReward:" + coins + ";gemsReward:" + gems + ";consumables:" + crates + ";");
			for (int r = 0; r < 3; r++)
			{
				int n = rng.Next(c[8 + 2 * r], c[9 + 2 * r] + 1);
				UnitRow u = RandomUnit(p, r);
				if (n > 0 && u != null)
				{
					GiveCards(p, u.id, n);
					s.Append(Rarities[r].ToLower()).Append(':').Append(u.id).Append('-').Append(n).Append(';');
				}
			}
			p.pendingChest = s.ToString();
			reply.Append(p.pendingChest);
			Put("coins", p.coins);
			Put("gems", p.gems);
			Put("keys", Keys(p));
			Areas(p);
		}

		// A unit of that rarity from the islands the player has reached (island 1 at least), else from any.
		UnitRow RandomUnit(Player p, int rarity)
		{
			int reach = Math.Max(1, p.areas.Max(a => a.id));
			List<UnitRow> pool = units.Where(u => u.id != 100 && u.rarity == rarity && u.area <= reach).ToList();
			if (pool.Count == 0)
				pool = units.Where(u => u.id != 100 && u.rarity == rarity).ToList();
			return pool.Count == 0 ? null : pool[rng.Next(pool.Count)];
		}

		static void GiveCards(Player p, int id, int n)
		{
			Unit u = p.units.Find(x => x.id == id);
			if (u == null)
				p.units.Add(u = new Unit { id = id });
			u.cards += n;
		}

		int[] SkinPrice(int charID, int skin)
		{
			UnitRow u = units.Find(x => x.id == charID);
			return u == null || u.id == 100 || skin < 1 || skin > 2 ? null : skin == 1 ? new[] { 1000 * (u.rarity + 1), 0 } : new[] { 0, 50 * (u.rarity + 1) };
		}

		int RankOf(int exp)
		{
			return ranks.Where(r => r[1] <= exp).Select(r => r[0]).DefaultIfEmpty(0).Max();
		}

		static int Rank(int[] bots, int score)
		{
			return 1 + bots.Count(b => b > score);
		}

		// The bots' rows and the player's, by score: id, name, score.
		static List<object[]> Board(int[] bots, int id, string name, int score)
		{
			List<object[]> rows = bots.Select((s, i) => new object[] { 9900 + i, Bots[i], s }).ToList();
			rows.Add(new object[] { id, name, score });
			return rows.OrderByDescending(r => (int)r[2]).ToList();
		}

		void BossLeaderboard(Player p, int area, int score)
		{
			Put("bossleaderboardid", area);
			List<object[]> rows = Board(BossBots, p.id, p.nickname, score).Where(r => (int)r[2] > 0).ToList();
			int[][] brackets = { new[] { 10, 3, 1, 1 }, new[] { 30, 2, 2, 3 }, new[] { 100, 1, 4, 99 } };
			for (int b = 0; b < brackets.Length; b++)
			{
				Put("b" + b + "reward", brackets[b][1]);
				Put("b" + b + "percentage", brackets[b][0]);
				for (int rank = brackets[b][2], j = 0; rank <= Math.Min(brackets[b][3], rows.Count); rank++, j++)
				{
					Put("b" + b + "playerid" + j, rows[rank - 1][0]);
					Put("b" + b + "name" + j, rows[rank - 1][1]);
					Put("b" + b + "score" + j, rows[rank - 1][2]);
					Put("b" + b + "rank" + j, rank);
				}
			}
		}

		// The stand-in cannot check a store's receipt: it refuses every purchase with the failed chest answer that the game reads.
		void InApp()
		{
			Put("chestStatus", "failed");
			Put("chestType", 3);
		}

		void Challenges(Player p)
		{
			Put("avgTime", 60);
			foreach (Challenge c in p.challenges)
			{
				bool started = now >= c.start;
				Put("challenge" + c.type, string.Join(",", c.id, c.type, c.area, started ? c.start : 0, started ? c.end : 0, started && now < c.end ? 1 : 0, c.created));
				for (int j = 0; j < ChallengeRewards.Length; j++)
					Put("ch" + c.type + "reward" + j, string.Join(",", ChallengeRewards[j]));
				Put("ch" + c.type + "challenger0", string.Join(",", p.id, p.faceID, p.nickname, string.Join("-", c.chars), string.Join("-", c.levels), string.Join("-", c.scores), c.consumables, 0, p.exp, 0));
				List<UnitRow> pool = units.Where(u => u.id != 100).ToList();
				for (int j = 0; j < 3; j++)
				{
					List<int> scores = BotScores(c, j);
					int unit = pool[(c.id + j) % pool.Count].id;
					Put("ch" + c.type + "challenger" + (j + 1), string.Join(",", 8000 + j, "", Bots[(c.id + j) % Bots.Length], string.Join("-", scores.Select(s => unit)), string.Join("-", scores.Select(s => 1 + j)), string.Join("-", scores), 0, 0, BotExp[j + 3], 0));
				}
			}
		}

		// The bots' round scores, one more shown for each third of the running time.
		List<int> BotScores(Challenge c, int bot)
		{
			int shown = now < c.start ? 0 : now >= c.end ? 3 : 1 + 3 * (now - c.start) / Math.Max(1, c.end - c.start);
			return Enumerable.Range(0, Math.Min(3, shown)).Select(r => 5 + (c.id * 7 + bot * 13 + r * 5) % 40).ToList();
		}

		// A friend's Facebook challenge that has not ended, which an invite (its id) lets the player join.
		Challenge Lobby(int id)
		{
			return state.players.SelectMany(x => x.challenges).FirstOrDefault(x => x.type == 1 && x.id == id && now < x.end);
		}

		void JoinChallenge(Player p, int type, int id)
		{
			Challenge c = p.challenges.Find(x => x.type == type), lobby = type == 1 && id > 0 ? Lobby(id) : null;
			int price = type == 0 ? 100 : 0;
			if (c == null && (p.coins < price || id > 0 && lobby == null))
			{
				Put("joinRequest", p.coins < price ? "nocurrency" : "failed");
				return;
			}
			if (c == null && lobby != null)
				p.challenges.Add(new Challenge { type = 1, id = lobby.id, area = lobby.area, created = lobby.created, start = lobby.start, end = lobby.end });
			else if (c == null)
			{
				p.coins -= price;
				int area = Math.Max(1, p.areas.Max(a => a.id));
				p.challenges.Add(new Challenge { type = type, id = state.nextChallengeId++, area = area, created = now, start = now + 60, end = now + 60 + 3600 });
			}
			Put("joinRequest", c == null || now < c.end ? "ok" : "failed");
			PlayerBlock(p);
			Challenges(p);
		}

		void ChallengeReward(Player p, int type)
		{
			Challenge c = p.challenges.Find(x => x.type == type && now >= x.end);
			if (c != null)
			{
				int total = c.scores.Sum();
				int rank = 1 + Enumerable.Range(0, 3).Count(j => BotScores(c, j).Sum() > total);
				int[] r = rank <= ChallengeRewards.Length ? ChallengeRewards[rank - 1] : new int[5];
				p.coins += r[1];
				p.gems += r[2];
				p.keys += r[3];
				p.exp += r[4];
				p.seasonScore += total;
				p.seasonCount++;
				p.challenges.Remove(c);
				Put("challengeRewardCoins", r[1]);
				Put("challengeRewardGems", r[2]);
				Put("challengeRewardKeys", r[3]);
				Put("challengeRewardExp", r[4]);
			}
			PlayerBlock(p);
			Challenges(p);
		}

		// Five days: common cards, 1000 coins, rare cards, 10 gems, epic cards; once a day.
		void DailyBonus(Player p)
		{
			if (p.dailyLast >= now - now % Day)
			{
				Put("dailyBonusRequest", "failed");
				return;
			}
			Put("dailyBonusRequest", "success");
			int day = p.dailyIndex;
			UnitRow u = day % 2 == 0 ? RandomUnit(p, day / 2) : null;
			if (u != null)
			{
				GiveCards(p, u.id, new[] { 5, 3, 1 }[day / 2]);
				Put("daily" + Rarities[day / 2], u.id + "-" + new[] { 5, 3, 1 }[day / 2]);
			}
			else if (day == 3)
			{
				p.gems += 10;
				Put("dailyGems", 1);
			}
			else
			{
				p.coins += 1000;
				Put("dailyCoins", 1);
			}
			p.dailyIndex = (day + 1) % 5;
			p.dailyLast = now;
			Put("coins", p.coins);
			Put("gems", p.gems);
			Chars(p);
		}
	}
}
