/*
 * Starts fresh runs with new GameRun and checks the start sequence: table downloads and login on
 * the first run, reuse of player and tables on a second, and the handling of a failed download, no
 * server, a newer version, maintenance and a resume keep-alive. Between runs the tests edit server
 * state, the encrypted local save, files in the data path and the server itself.
 */
using System;
using System.IO;
using System.Text.Json.Nodes;
using Xunit;

public class StartupTests
{
	[Fact]
	public void FirstRunDownloadsTablesLogsInAndAsksForTheFirstBattle()
	{
		using var game = new GameRun();
		string output = game.Run("frames 300", "show");
		// Each of these request ids must go out exactly once on the first start.
		foreach (int id in new[] { 18, 0, 21, 54, 15, 17, 24, 41, 3, 48, 30, 2 })
			Assert.Equal(1, game.RequestCount(id));
		Assert.True(File.Exists(Path.Combine(game.DataPath, "units.dat")));
		Assert.Contains("Received Pid: 1", output);
		Assert.Contains("scene: Wildlands_Cliff", output);
		Assert.Contains("GCM: register", output);
		Assert.Single(game.Requests, r => r.StartsWith("req 45 pid=1 "));
		// The stored registration id must be 64 lowercase hex digits.
		Assert.Matches("^[0-9a-f]{64}$", game.Player.gcmid);
	}

	// Changes the program's save (the encrypted "savedata" entry of its PlayerPrefs) between runs.
	static void EditSave(GameRun game, Action<JsonNode> edit)
	{
		string file = Path.Combine(game.DataPath, "PlayerPrefs.json");
		AESKrypto krypto = new AESKrypto();
		JsonNode prefs = JsonNode.Parse(File.ReadAllText(file));
		// The entry's name is the encrypted text "savedata", so this relies on the same text
		// always encrypting to the same string.
		string key = krypto.Encrypt("savedata");
		JsonNode save = JsonNode.Parse(krypto.Decrypt((string)prefs[key]));
		edit(save);
		// The edited save is written back encrypted under the same name.
		prefs[key] = krypto.Encrypt(save.ToJsonString());
		File.WriteAllText(file, prefs.ToJsonString());
	}

	[Fact]
	public void SecondStartKeepsThePlayerAndTablesAndOpensTheWorldMap()
	{
		using var game = new GameRun();
		game.Run("frames 300");
		// A player past the highest rank's threshold, whose save has no challenge analytics lists.
		game.EditState(s => { s.players[0].tutorialState = (int)TutorialState.Completed; s.players[0].exp = 100000; });
		EditSave(game, save => { save["analyticsData"]["challengeStartList"] = null; save["analyticsData"]["challengeEndList"] = null; });
		// Clearing lets the asserts see only the second run's requests.
		game.Requests.Clear();
		string output = game.Run("frames 300", "show");
		Assert.Contains(game.Requests, r => r.StartsWith("req 0 pid=1 "));
		Assert.DoesNotContain(game.Requests, r => r.Contains("units.dat"));
		Assert.Contains("Load All\n", output.Replace("\r", ""));
		Assert.Contains("scene: Menu", output);
		Assert.Contains("screen: WorldMap", output);
		// The player's 100000 exp must show the ninth rank badge.
		Assert.Contains("RankBar/rankBadge/Rank9/Text: 9", output);
		Assert.DoesNotContain("Exception", output);
	}

	[Fact]
	public void FailedTableDownloadKeepsTheTableOnDisk()
	{
		using var game = new GameRun();
		game.Run("frames 300");
		// An older units table on disk, whose newer version the server fails to send.
		string units = Path.Combine(game.DataPath, "units.dat");
		string older = File.ReadAllText(units).TrimEnd();
		// Removing the last line of the trimmed file gives content that differs from the server's
		// table.
		older = older.Substring(0, older.LastIndexOf('\n'));
		File.WriteAllText(units, older);
		game.Server.FailPath = "/DataFiles/units.dat";
		string output = game.Run("frames 300", "show");
		Assert.Contains("get /DataFiles/units.dat (404)", game.Requests);
		Assert.Contains("The game is under maintenance", output);
		// The failed 404 download must leave the shortened file untouched.
		Assert.Equal(older, File.ReadAllText(units));
	}

	[Fact]
	public void OfflineStartShowsThePopupAndLoadsOnlyCachedUnits()
	{
		using var game = new GameRun();
		game.Run("frames 300");
		game.StopServer();
		// With the server stopped, unit 101 must still come from the cached table.
		string output = game.Run("frames 300", "show", "call GameSettings.GetUnitData 101");
		Assert.Contains("Internet available: False", output);
		Assert.Contains("No internet connection", output);
		Assert.Contains("scene: Loader", output);
		Assert.Contains("\"unitName\":\"Swordsman\"", output);
	}

	[Fact]
	public void NewerServerVersionAndMaintenanceStopTheStart()
	{
		using var game = new GameRun();
		game.StartServer(gameVersion: 19);
		Assert.Contains("A new version of the game is available", game.Run("frames 300", "show"));
		game.StartServer(maintenance: true);
		string output = game.Run("frames 300", "show");
		Assert.Contains("The game is under maintenance", output);
		Assert.Contains("scene: Loader", output);
	}

	[Fact]
	public void KeepAliveAfterResumeWarnsOfMaintenance()
	{
		using var game = GameRun.InMenu();
		game.StartServer(warnMaintenance: 600);
		string output = game.Run("frames 300", "pause", "resume", "wait 125", "show");
		// With a maintenance warning of 600 set on the server, request 8 must go out twice and the
		// warning popup must show.
		Assert.Equal(2, game.RequestCount(8));
		Assert.Contains("popup: MaintenanceWarningPopup", output);
	}
}
