// Stand-in for Google Play Games' GooglePlayGames.PlayGamesPlatform: signing in succeeds only when the setting
// GPG_SIGNED_IN is "true" or "1" (default: not signed in). Reports are accepted while signed in and written to the log.
using System;
using UnityEngine;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		bool authenticated;

		public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

		public void Authenticate(Action<bool> callback)
		{
			string setting = Environment.GetEnvironmentVariable("GPG_SIGNED_IN");
			authenticated = setting == "1" || string.Equals(setting, "true", StringComparison.OrdinalIgnoreCase);
			Debug.Log("GPG: sign in " + (authenticated ? "succeeded" : "failed"));
			callback(authenticated);
		}

		public bool IsAuthenticated()
		{
			return authenticated;
		}

		public void SignOut()
		{
			authenticated = false;
			Debug.Log("GPG: signed out");
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Report("achievement " + achievementID + " at " + progress, callback);
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			Report("score " + score + " on " + board, callback);
		}

		public void ShowAchievementsUI()
		{
			Report("achievements shown", null);
		}

		public void ShowLeaderboardUI()
		{
			Report("leaderboards shown", null);
		}

		void Report(string what, Action<bool> callback)
		{
			Debug.Log("GPG: " + what + (authenticated ? string.Empty : " refused, not signed in"));
			if (callback != null)
				callback(authenticated);
		}
	}
}
