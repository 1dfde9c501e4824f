using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using GameServer;

// Runs the program as the README starts it, in a process of its own with a data folder of its own, against a game
// server stand-in in this test process on a loopback port (or against no server at all).
public sealed class GameRun : IDisposable
{
	public readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
	public readonly List<string> Requests = new List<string>();
	// Settings of the stand-ins (e.g. FB_USER_ID) for the program's runs; FB_SHARED_PATH is a folder of this run's own.
	public readonly Dictionary<string, string> Env = new Dictionary<string, string>();
	readonly StringBuilder printed = new StringBuilder();
	public Server Server { get; private set; }
	string StateFile => Path.Combine(DataPath, "server-state.json");

	public GameRun()
	{
		Directory.CreateDirectory(DataPath);
		Env["FB_SHARED_PATH"] = Path.Combine(DataPath, "fb-app-requests");
		StartServer();
	}

	// An app request from a friend waiting in the Facebook stand-in's shared folder for the user `to`.
	public void AppRequest(string fromId, string fromName, string data, string to = "1000000000000001")
	{
		Directory.CreateDirectory(Env["FB_SHARED_PATH"]);
		File.WriteAllText(Path.Combine(Env["FB_SHARED_PATH"], DateTime.UtcNow.Ticks + "_" + to), fromId + "\n" + fromName + "\n" + data);
	}

	public static int Now => (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();

	// Commands and lists of commands as one list.
	public static string[] Join(params object[] parts) => parts.SelectMany(p => p as IEnumerable<string> ?? new[] { (string)p }).ToArray();

	public static IEnumerable<string> Repeat(int n, params string[] commands) => Enumerable.Repeat(commands, n).SelectMany(c => c);

	// What each "show" printed, after what came before the first at [0].
	public static string[] Shows(string output) => output.Split("\nscene: ");

	// The first player as the server saved it.
	public PlayerState.Player Player => PlayerState.Load(StateFile).players[0];

	// A player who has been through the tutorial and has taken today's daily bonus, whose next start opens the menu.
	public static GameRun InMenu(Action<PlayerState.Player> edit = null)
	{
		var game = new GameRun();
		game.Run("frames 300");
		game.EditState(s =>
		{
			s.players[0].tutorialState = (int)TutorialState.Completed;
			s.players[0].dailyLast = Now;
			edit?.Invoke(s.players[0]);
		});
		game.Requests.Clear();
		return game;
	}

	public void StartServer(int gameVersion = 18, bool maintenance = false, int warnMaintenance = 0)
	{
		Server?.Dispose();
		Server = new Server(StateFile) { GameVersion = gameVersion, Maintenance = maintenance, WarnMaintenance = warnMaintenance };
		Server.Log = line => { lock (Requests) Requests.Add(line); };
		Server.Start();
	}

	// The server's clock moves that many seconds ahead once the program sends that request, as the game's clock does.
	public void ClockAheadAfter(int id, int seconds)
	{
		Action<string> log = Server.Log;
		Server.Log = line =>
		{
			log(line);
			if (line.StartsWith("req " + id + " "))
				Server.TimeOffset = seconds;
		};
	}

	public void StopServer()
	{
		Server?.Dispose();
		Server = null;
	}

	// Changes the players' state file while no server runs, then starts the server again.
	public void EditState(Action<PlayerState> edit)
	{
		StopServer();
		PlayerState state = PlayerState.Load(StateFile);
		edit(state);
		state.Save(StateFile);
		StartServer();
	}

	public int RequestCount(int id) => Requests.FindAll(r => r.StartsWith("req " + id + " ")).Count;

	// Runs the program on the typed commands and returns what it printed.
	public string Run(params string[] commands)
	{
		var start = new ProcessStartInfo("dotnet", "\"" + typeof(Scenes).Assembly.Location + "\"")
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			WorkingDirectory = DataPath,
		};
		start.Environment["GAME_DATA_PATH"] = DataPath;
		foreach (KeyValuePair<string, string> e in Env)
			start.Environment[e.Key] = e.Value;
		start.Environment["GAME_SERVER_ADDRESS"] = Server != null ? Server.Address : "http://127.0.0.1:" + FreePort();
		using (Process p = Process.Start(start))
		{
			lock (printed)
				printed.Clear();
			p.OutputDataReceived += (s, e) => { lock (printed) printed.AppendLine(e.Data); };
			p.BeginOutputReadLine();
			var errors = p.StandardError.ReadToEndAsync();
			foreach (string c in commands)
				p.StandardInput.WriteLine(c);
			p.StandardInput.WriteLine("quit");
			p.StandardInput.Close();
			if (!p.WaitForExit(240000))
				p.Kill(true);
			p.WaitForExit();
			return Printed + errors.Result;
		}
	}

	// What the run in progress has printed so far, for a second copy of the program started beside it.
	public string Printed { get { lock (printed) return printed.ToString(); } }

	public static int FreePort()
	{
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	public void Dispose()
	{
		StopServer();
		try { Directory.Delete(DataPath, true); } catch (IOException) { }
	}
}
