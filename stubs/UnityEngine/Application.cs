// Stand-in for Unity's UnityEngine.Application, Screen, SystemInfo and QualitySettings on an Android-like
// device. persistentDataPath is the GAME_DATA_PATH setting (default a folder in the temp dir); Quit only
// records the request for the host.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, IPhonePlayer = 8, Android = 11, tvOS = 31 }

	public enum LogType { Error, Log, Exception }

	public enum StackTraceLogType { ScriptOnly }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;
		public static int targetFrameRate = -1;
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static string version => "1.0";

		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
				if (string.IsNullOrEmpty(path))
					path = Path.Combine(Path.GetTempPath(), "GameData");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static void OpenURL(string url) => EngineHost.Log?.Invoke("[OpenURL] " + url);

		public static void Quit()
		{
			PlayerPrefs.Save();
			EngineHost.QuitRequested = true;
		}

		internal static void Logged(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
	}

	public static class Screen
	{
		public static int width => 1280;
		public static int height => 720;
		public static int sleepTimeout = SleepTimeout.SystemSetting;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1, SystemSetting = -2;
	}

	public static class QualitySettings
	{
		public static int vSyncCount = 1;
	}

	public static class SystemInfo
	{
		// Stable for one data folder, so two copies of the game on one machine are two devices.
		public static string deviceUniqueIdentifier =>
			Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Application.persistentDataPath))).ToLowerInvariant();
		public static string operatingSystem => RuntimeInformation.OSDescription;
		public static string processorType => RuntimeInformation.ProcessArchitecture.ToString();
		public static int processorFrequency => 0;
		public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);
		public static int processorCount => Environment.ProcessorCount;
	}
}
