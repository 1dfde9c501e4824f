/*
 * Central table of server URLs and local file paths for the game's data files and news. Every
 * server URL is built from serverAddress, which is read from the GAME_SERVER_ADDRESS environment
 * variable or falls back to a built-in default. Every local path sits under
 * Application.persistentDataPath.
 */
using UnityEngine;

public static class WebSettings
{
	public static float timeout = 10.0f;
	/// <summary>
	/// The address fields below are computed once, from this value, during static initialization in
	/// textual order. Changing serverAddress later does not update them, although AssignPicture
	/// reads serverAddress itself on each call.
	/// </summary>
	public static string serverAddress = System.Environment.GetEnvironmentVariable("GAME_SERVER_ADDRESS") ?? "http://game-data.example/ArcherScripts";
	public static string unitsDataAddr = serverAddress + "/DataFiles/units.dat";
	public static string bossesDataAddr = serverAddress + "/DataFiles/bosses.dat";
	public static string consumablesDataAddr = serverAddress + "/DataFiles/consumables.dat";
	public static string challengeConsumablesDataAddr = serverAddress + "/DataFiles/challengeConsumables.dat";
	public static string savesDataAddr = serverAddress + "/DataFiles/saves.dat";
	public static string botSettingsDataAddr = serverAddress + "/DataFiles/botSettings.dat";
	public static string ranksDataAddr = serverAddress + "/DataFiles/ranks.dat";
	public static string requestHandlerAddr = serverAddress + "/requestHandler.php";
	public static string internetCheckAddr = serverAddress + "/internetCheck.html";
	public static string hashAddr = serverAddress + "/DataFiles/hashes.dat";
	public static string newsHashAddr = serverAddress + "/news/newsHash.dat";
	public static string newsAddr = serverAddress + "/news/news.dat";
	
	/// <summary>
	/// Each local file keeps its server file name; for example, units.dat downloads to
	/// persistentDataPath/units.dat, and its MD5 is compared against the units entry of the hash
	/// list.
	/// </summary>
	public static string unitsDataPath = Application.persistentDataPath + "/units.dat";
	public static string bossesDataPath = Application.persistentDataPath + "/bosses.dat";
	public static string consumablesDataPath = Application.persistentDataPath + "/consumables.dat";
	public static string challengeConsumablesDataPath = Application.persistentDataPath + "/challengeConsumables.dat";
	public static string savesDataPath = Application.persistentDataPath + "/saves.dat";
	public static string botSettingsDataPath = Application.persistentDataPath + "/botSettings.dat";
	public static string ranksDataPath = Application.persistentDataPath + "/ranks.dat";
	public static string newsDataPath = Application.persistentDataPath + "/news.dat";
}
