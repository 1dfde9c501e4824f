using System;
using System.IO;
using UnityEngine;

// The start: starts the game server stand-in on this machine unless GAME_SERVER_ADDRESS names one, points the
// game at it, builds the first scene and reads typed commands from standard input.
public static class Program
{
	public static int Main(string[] args)
	{
		using (GameServer.Server server = StartServer())
		{
			Scenes.Start();
			Commands.Run(Console.In);
		}
		return 0;
	}

	public static GameServer.Server StartServer()
	{
		if (Environment.GetEnvironmentVariable("GAME_SERVER_ADDRESS") != null)
			return null;
		string state = Environment.GetEnvironmentVariable("GAME_SERVER_STATE") ?? Path.Combine(Application.persistentDataPath, "server-state.json");
		var server = new GameServer.Server(state);
		if (int.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_VERSION"), out int version))
			server.GameVersion = version;
		server.Maintenance = Environment.GetEnvironmentVariable("GAME_SERVER_MAINTENANCE") == "1";
		if (int.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_WARN_MAINTENANCE"), out int warn))
			server.WarnMaintenance = warn;
		server.Log = line => EngineHost.Log("[server] " + line);
		// The server's clock follows the game's, whose frames run faster than real time.
		int start = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		server.Clock = () => start + (int)Time.realtimeSinceStartup;
		server.Start();
		EngineHost.Log("game server stand-in: " + server.Address);
		Environment.SetEnvironmentVariable("GAME_SERVER_ADDRESS", server.Address);
		return server;
	}
}
