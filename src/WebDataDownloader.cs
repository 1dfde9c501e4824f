/*
 * Keeps local game data files in step with the server. DownloadData is a coroutine: it fetches a
 * list of name:hash pairs, then stops with a maintenance prompt if the list has no gameVersion
 * entry, or with a version prompt if the server version is newer. After that, for each data file,
 * it compares the local file's MD5 with the server hash and downloads and saves only the files
 * that differ. News is checked against its own hash endpoint. Callers poll the two static flags,
 * which are reset at the start of every run. The remaining helpers read and write the same files,
 * or load images from a local cache or from the server.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO;
using System;
using UnityEngine.UI;
using UnityThreading;
using Facebook.Unity;
using FullSerializer;

public static class WebDataDownloader 
{
	/// <summary>
	/// Set true only when DownloadData reaches its end; the maintenance and version exits leave it
	/// false.
	/// </summary>
	public static bool downloadFinished = false;
	/// <summary>
	/// Set when any request fails; the run still carries on with the remaining files, so this flag
	/// and downloadFinished can both end up true.
	/// </summary>
	public static bool downloadWithErrors = false;
	public static IEnumerator DownloadData()
	{
		// Both flags are reset so that a repeated run reports only its own outcome.
		downloadFinished = false;
		downloadWithErrors = false;

		WWWForm requestForm = new WWWForm();
		// Passing a form makes each request a POST; this one form is reused for every request
		// below.
		requestForm.AddField("0", 0);

		//Download hashes
		WWW request = new WWW(WebSettings.hashAddr, requestForm);
		yield return request;

		// If the hash request fails this stays empty, no pairs are parsed, and the gameVersion
		// check below ends the run with the maintenance prompt.
		string rawHashes = string.Empty;

		if (request.error != null && request.error.Length > 0)
		{
			Debug.LogError(request.error);
			downloadWithErrors = true;
		}
		else
		{
			rawHashes = request.text;
		}
		// Entries are name:hash pairs joined by ';'. For example, "gameVersion:12;units:ab12" maps
		// gameVersion to 12 and units to ab12.
		string[] rawSplitHashes = rawHashes.Split(';');
		
		Dictionary<string, string> hashes = new Dictionary<string, string>();
		for (int i = 0; i < rawSplitHashes.Length; ++i)
		{
			string[] hash = rawSplitHashes[i].Split(':');
			// Entries without a colon are skipped. For a duplicated name the first entry wins, and
			// any text after a second colon is dropped.
			if (hash.Length > 1 && !hashes.ContainsKey(hash[0]))
			{
				hashes.Add(hash[0], hash[1]);
			}
		}
		if (!hashes.ContainsKey("gameVersion"))
		{
			// No connection -> no Game version entry in the web server's hashes.dat -> no internet.
			Singleton<StartChecks>.Instance.ShowMaintenanceCheck();
			yield break;
		}
		int localVersion = GameSettings.gameVersion;
		// int.Parse throws on a non-numeric value, which ends the coroutine with neither flag set.
		int remoteVersion = int.Parse(hashes["gameVersion"]);
		// Only an older local version blocks the run; an equal or newer local version goes on to
		// the file checks.
		if (localVersion < remoteVersion)
		{
			Singleton<StartChecks>.Instance.ShowVersionCheck();
			yield break;
		}
		else
		{
			Debug.Log("<color=green>Game version OK (Version: "+localVersion+")</color>");
		}
		
		// A missing local file gives an empty hash. If that differs from the server hash, the file
		// is downloaded.
		var unitsLocalHash = GetFileHash(WebSettings.unitsDataPath);
		// Indexing hashes with a name the server list lacks throws KeyNotFoundException; the same
		// holds for every name looked up below.
		if (unitsLocalHash.Equals(hashes["units"]))
		{
			Debug.Log("File hash OK");
		}
		else
		{
			Debug.Log("File hash differs: downloading new data");
			WWW dataRequest = new WWW(WebSettings.unitsDataAddr, requestForm);
			yield return dataRequest;
			if (dataRequest.error != null && dataRequest.error.Length > 0)
			{
				downloadWithErrors = true;
			}
			else
			{
				// The body is wrapped as a data entry so that, after SplitDataFromRequest, the
				// text saved to disk is read back from the "data" key.
				downloadedData = "data:" + dataRequest.text + ";";
				Dictionary<string, string> splitData = DatabaseHandler.SplitDataFromRequest(downloadedData);
				SaveDownloadedData(WebSettings.unitsDataPath, splitData["data"]);
			}
		}
		
		var bossesLocalHash = GetFileHash(WebSettings.bossesDataPath);
		if (bossesLocalHash.Equals(hashes["bosses"]))
		{
			Debug.Log("File hash OK");
		}
		else
		{
			Debug.Log("File hash differs: downloading new data");
			WWW dataRequest = new WWW(WebSettings.bossesDataAddr, requestForm);
			yield return dataRequest;
			if (dataRequest.error != null && dataRequest.error.Length > 0)
			{
				downloadWithErrors = true;
			}
			else
			{
				downloadedData = "data:" + dataRequest.text + ";";
				Dictionary<string, string> splitData = DatabaseHandler.SplitDataFromRequest(downloadedData);
				SaveDownloadedData(WebSettings.bossesDataPath, splitData["data"]);
			}
		}
		
		var consumablesLocalHash = GetFileHash(WebSettings.consumablesDataPath);
		if (consumablesLocalHash.Equals(hashes["consumables"]))
		{
			Debug.Log("File hash OK");
		}
		else
		{
			Debug.Log("File hash differs: downloading new consumables data");
			WWW dataRequest = new WWW(WebSettings.consumablesDataAddr, requestForm);
			yield return dataRequest;
			if (dataRequest.error != null && dataRequest.error.Length > 0)
			{
				downloadWithErrors = true;
			}
			else
			{
				downloadedData = "data:" + dataRequest.text + ";";
				Dictionary<string, string> splitData = DatabaseHandler.SplitDataFromRequest(downloadedData);
				SaveDownloadedData(WebSettings.consumablesDataPath, splitData["data"]);
			}
		}

		var challengeConsumablesLocalHash = GetFileHash(WebSettings.challengeConsumablesDataPath);
		if (challengeConsumablesLocalHash.Equals(hashes["challengeConsumables"]))
		{
			Debug.Log("File hash OK");
		}
		else
		{
			Debug.Log("File hash differs: downloading new challengeConsumables data");
			WWW dataRequest = new WWW(WebSettings.challengeConsumablesDataAddr, requestForm);
			yield return dataRequest;
			if (dataRequest.error != null && dataRequest.error.Length > 0)
			{
				downloadWithErrors = true;
			}
			else
			{
				downloadedData = "data:" + dataRequest.text + ";";
				Dictionary<string, string> splitData = DatabaseHandler.SplitDataFromRequest(downloadedData);
				SaveDownloadedData(WebSettings.challengeConsumablesDataPath, splitData["data"]);
			}
		}
		
		var savesLocalHash = GetFileHash(WebSettings.savesDataPath);
		if (savesLocalHash.Equals(hashes["saves"]))
		{
			Debug.Log("File hash OK");
		}
		else
		{
			Debug.Log("File hash differs: downloading new saves data");
			WWW dataRequest = new WWW(WebSettings.savesDataAddr, requestForm);
			yield return dataRequest;
			if (dataRequest.error != null && dataRequest.error.Length > 0)
			{
				downloadWithErrors = true;
			}
			else
			{
				downloadedData = "data:" + dataRequest.text + ";";
				Dictionary<string, string> splitData = DatabaseHandler.SplitDataFromRequest(downloadedData);
				SaveDownloadedData(WebSettings.savesDataPath, splitData["data"]);
			}
		}
		
		var botSettingsLocalHash = GetFileHash(WebSettings.botSettingsDataPath);
		if (botSettingsLocalHash.Equals(hashes["botSettings"]))
		{
			Debug.Log("File hash OK");
		}
		else
		{
			Debug.Log("File hash differs: downloading new botSettings data");
			WWW dataRequest = new WWW(WebSettings.botSettingsDataAddr, requestForm);
			yield return dataRequest;
			if (dataRequest.error != null && dataRequest.error.Length > 0)
			{
				downloadWithErrors = true;
			}
			else
			{
				// Bot settings, like ranks below, are saved as the raw response text, without the
				// data wrapping used for the files above.
				SaveDownloadedData(WebSettings.botSettingsDataPath, dataRequest.text);
			}
		}
		
		var ranksLocalHash = GetFileHash(WebSettings.ranksDataPath);
		if (ranksLocalHash.Equals(hashes["ranks"]))
		{
			Debug.Log("File hash OK");
		}
		else
		{
			Debug.Log("File hash differs: downloading new ranks data");
			WWW dataRequest = new WWW(WebSettings.ranksDataAddr, requestForm);
			yield return dataRequest;
			if (dataRequest.error != null && dataRequest.error.Length > 0)
			{
				downloadWithErrors = true;
			}
			else
			{
				SaveDownloadedData(WebSettings.ranksDataPath, dataRequest.text);
			}
		}

		// The news hash comes from its own endpoint, and its whole response is the hash, not a
		// list of pairs.
		WWW hashRequest = new WWW(WebSettings.newsHashAddr, requestForm);
		yield return hashRequest;

		string newsHash = string.Empty;
		
		if (hashRequest.error != null && hashRequest.error.Length > 0)
		{
			Debug.LogError(hashRequest.error);
			downloadWithErrors = true;
		}
		else
		{
			// If the request failed, newsHash stays empty and is compared as is.
			newsHash = hashRequest.text;
		}
		
		var newsLocalHash = GetFileHash(WebSettings.newsDataPath);
		if (newsLocalHash.Equals(newsHash))
		{
			Debug.Log("File hash OK");
		}
		else
		{
			Debug.Log("New news available! downloading");
			// Unviewed news is flagged only when save data already exists. The flag is set before
			// the download, so it stays set even if that download fails.
			if (Singleton<GameSettings>.Instance.saveData != null)
			{
				Singleton<GameSettings>.Instance.saveData.newNewsViewed = false;
			}

			WWW newsRequest = new WWW(WebSettings.newsAddr, requestForm);
			yield return newsRequest;
			if (newsRequest.error != null && newsRequest.error.Length > 0)
			{
				downloadWithErrors = true;
			}
			else
			{
				SaveDownloadedData(WebSettings.newsDataPath, newsRequest.text);
			}
		}
		
		downloadFinished = true;
	}
	
	/// <summary>
	/// Returns the file's MD5 as lowercase hex with no separators, or an empty string when the file
	/// is missing. For example, bytes 0xAB, 0x01 give "AB-01", which becomes "ab01".
	/// </summary>
	private static string GetFileHash(string filePath)
	{
		string result = "";

		if (File.Exists(filePath))
		{
			using(MD5 md5 = MD5.Create())
			{
				using (FileStream stream = File.OpenRead(filePath))
				{
					result = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLower();
				}
			}
		}
		return result;
	}
	
	public static void SaveDownloadedData(string path, string data)
	{
		// Any existing file at the path is overwritten.
		File.WriteAllText(path, data);
	}
	
	public static string LoadDownloadedData(string path)
	{
		// Throws if the file does not exist; DownloadedDataExists can be checked first.
		return File.ReadAllText(path);
	}
	
	public static bool DownloadedDataExists(string path)
	{
		return File.Exists(path);
	}
	
	/// <summary>
	/// Reads the saved news file line by line, drops empty lines, and throws if the file is
	/// missing.
	/// </summary>
	public static List<string> LoadNewsPerLine()
	{
		string path = WebSettings.newsDataPath;
		string line = string.Empty;
		
		List<string> returnList = new List<string>();
		using (StreamReader sr = new System.IO.StreamReader( path ))
		{
			while( ( line = sr.ReadLine() ) != null )
			{
				if (line.Length > 0)
				{
					returnList.Add(line);
				}
			}
			sr.Close();
		}
		
		return returnList;
	}
	
	/// <summary>
	/// Coroutine that tries the cached copy under persistentDataPath plus urlPath first, then
	/// serverAddress plus urlPath. It sets the image's sprite from whichever loads, and it caches
	/// server downloads.
	/// </summary>
	public static IEnumerator AssignPicture(Image image, string urlPath, int width, int height, bool ignoreSquare = false)
	{
		bool loadedFromFile = false;

		FileInfo fileInfo = new FileInfo(Application.persistentDataPath + urlPath);

		WWW www = null;
		if (fileInfo.Exists)
		{
			// FROM FILE
			www = new WWW("file://" + Application.persistentDataPath + urlPath);
			yield return www;
		}


		// Falls back to the server when there is no cached file, or when the cached file failed to
		// load as a texture.
		if (www == null || !string.IsNullOrEmpty(www.error) || www.texture == null)
		{
			// NOT FROM FILE ->
			www = new WWW(WebSettings.serverAddress + urlPath);
			yield return www;
		}
		else
		{
			loadedFromFile = true;
		}
		
		if (www != null && string.IsNullOrEmpty(www.error) && www.texture != null)
		{
			if (image != null)
			{
				// With ignoreSquare the whole texture is used. Otherwise the rect starts at the
				// bottom-left corner and must fit inside the texture; for example, 128 by 128 on a
				// 256 by 256 texture takes its lower-left quarter.
				if (ignoreSquare)
				{
					image.sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
				}
				else
				{
					image.sprite = Sprite.Create(www.texture, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
				}
				// A white colour shows the sprite untinted, and the image is enabled in case it
				// was hidden.
				image.color = Color.white;
				image.enabled = true;
			}
			// Only images fetched from the server are written to the cache, so a cached file is
			// never rewritten from itself.
			if (!loadedFromFile)
			{
				// SAVE TO FILE
				Functions.SaveTextureToFile(www.texture, urlPath);
			}
		}
	}

	/// <summary>
	/// Holds the wrapped text of the most recent data file download; each download overwrites it.
	/// </summary>
	public static string downloadedData = null;
}
