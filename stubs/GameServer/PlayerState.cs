// Stand-in for the game's web server: the state it keeps of every player, loaded from and saved to a JSON file.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace GameServer
{
	public class PlayerState
	{
		static readonly JsonSerializerOptions Json = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

		public int nextId = 1;
		public int nextChallengeId = 1;
		public List<Player> players = new List<Player>();

		public class Player
		{
			public int id;
			public string secret;
			public string nickname;
			public string faceID = "";
			public string savedStates = "";
			public string gcmid = "";
			public int coins = 200;
			public int gems = 20;
			public double keys = 3;
			public int keysTime;
			public int exp;
			public int consumables = 2;
			public int tutorialState;
			public int faceTheme;
			public int claimedRank;
			public int adsLeft;
			public int adsDay;
			public int dailyIndex;
			public int dailyLast;
			public int freeChestTime;
			public bool boughtInapp;
			public bool starterPack;
			public bool oneTimeOffer;
			public int seasonStart;
			public int seasonScore;
			public int seasonCount;
			public int lastSeasonStart;
			public int lastSeasonScore;
			public bool lastSeasonClaimed;
			// The reply of the last chest opened, until the player collects it (request 40).
			public string pendingChest;
			public List<Unit> units = new List<Unit>();
			public List<Area> areas = new List<Area>();
			public List<Mail> mails = new List<Mail>();
			public List<int> claimedNews = new List<int>();
			public List<Result> results = new List<Result>();
			public List<Challenge> challenges = new List<Challenge>();
		}

		public class Unit
		{
			public int id;
			public int level = 1;
			public int newLevel = 1;
			public int upgradeTime;
			public int cards;
			public int exp;
			public int skin;
			public List<int> skins = new List<int>();
		}

		public class Area
		{
			public int id;
			public bool won;
			public int unlockedTournaments = 1;
			public int generateTime;
			public bool chestAvailable;
			public int chestType;
			public int activeConsumables;
			public int defendingChar;
			public int shieldEnd;
			// The other player's battle that took the area, until the player wins a battle there again.
			public Result takenBy;
			public int bossRound;
			public int bossScore;
			public int bossReward = -1;
			public int bossRank;
			public List<Tournament> tours = new List<Tournament>();
		}

		public class Tournament
		{
			public int charID;
			public int saveIndex;
			// 0 none, 1 won, 2 lost.
			public int status;
			// One "my|opponent" score per opponent beaten.
			public List<string> scores = new List<string>();
		}

		public class Mail
		{
			public int id;
			public int time;
			public int coins;
			public int gems;
			public int keys;
			public int chest = -1;
		}

		// A battle another player fought against this one (request 3 sends each once).
		public class Result
		{
			public int areaID;
			public int tournamentID;
			public int myScore;
			public int opponentScore;
			public int opponentID;
			public int opponentCharID;
			public int opponentLevel;
			public string opponentName = "";
			public int time;
			public string consumables = "0";
		}

		public class Challenge
		{
			public int type;
			public int id;
			public int area;
			public int created;
			public int start;
			public int end;
			public int consumables;
			public List<int> chars = new List<int>();
			public List<int> levels = new List<int>();
			public List<int> scores = new List<int>();
		}

		public static PlayerState Load(string file)
		{
			return file != null && File.Exists(file) ? JsonSerializer.Deserialize<PlayerState>(File.ReadAllText(file), Json) : new PlayerState();
		}

		public void Save(string file)
		{
			if (file == null)
				return;
			string dir = Path.GetDirectoryName(Path.GetFullPath(file));
			Directory.CreateDirectory(dir);
			File.WriteAllText(file, JsonSerializer.Serialize(this, Json));
		}
	}
}
