// Stand-in for the Facebook SDK's Facebook.Unity.FB: signs in as a local user from the environment (FB_USER_ID,
// FB_USER_NAME; defaults "1000000000000001", "Local Player") whose friends are listed in FB_FRIENDS ("id:name,id:name";
// none by default). Answers come on a later frame. App requests go between the copies of the program on this machine
// through a shared folder (FB_SHARED_PATH; default "fb-app-requests" in the system temp folder): one file per request,
// named "<ticks>_<recipient id>", holding the sender's id, the sender's name and the data on three lines, until deleted.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Facebook.Unity
{
	public static class FB
	{
		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		public static void Init(Action onInitComplete)
		{
			StandInFrames.Later(() =>
			{
				IsInitialized = true;
				if (onInitComplete != null)
					onInitComplete();
			});
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, Action<ILoginResult> callback)
		{
			Answer(callback, false, r =>
			{
				AccessToken.CurrentAccessToken = new AccessToken(Setting("FB_USER_ID", "1000000000000001"));
				Debug.Log("FB: logged in as " + AccessToken.CurrentAccessToken.UserId);
			});
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}

		public static void API(string query, HttpMethod method, Action<IGraphResult> callback)
		{
			string path = query.Split('?')[0];
			bool picture = path.EndsWith("/picture");
			Answer(callback, !picture, r =>
			{
				if (picture)
					r.Texture = new Texture2D(128, 128);
				else if (method == HttpMethod.DELETE)
				{
					string file = Path.Combine(SharedPath, path.TrimStart('/'));
					r.ResultDictionary["success"] = File.Exists(file);
					File.Delete(file);
				}
				else if (path == "/me")
				{
					r.ResultDictionary["id"] = AccessToken.CurrentAccessToken.UserId;
					r.ResultDictionary["name"] = Setting("FB_USER_NAME", "Local Player");
				}
				else if (path == "/me/apprequests")
					r.ResultDictionary["data"] = AppRequests();
				else
					r.Error = "Unsupported query: " + query;
			});
		}

		// The dialog lets the user pick among friends (the game names none in `to`); the stand-in picks all of them. With
		// no friends it is cancelled.
		public static void AppRequest(string message, IEnumerable<string> to, string data, string title, Action<IAppRequestResult> callback)
		{
			Answer(callback, true, r =>
			{
				List<string> friends = FriendIds();
				if (friends.Count == 0)
				{
					r.Cancelled = true;
					return;
				}
				string content = AccessToken.CurrentAccessToken.UserId + "\n" + Setting("FB_USER_NAME", "Local Player") + "\n" + data;
				Directory.CreateDirectory(SharedPath);
				foreach (string friend in friends)
					File.WriteAllText(Path.Combine(SharedPath, DateTime.UtcNow.Ticks + "_" + friend), content);
				r.RequestID = DateTime.UtcNow.Ticks.ToString();
				Debug.Log("FB: app request \"" + message + "\" (" + data + ") sent to " + string.Join(",", friends));
			});
		}

		static void Answer<T>(Action<T> callback, bool needsLogin, Action<FBResult> fill) where T : IResult
		{
			StandInFrames.Later(() =>
			{
				FBResult r = new FBResult();
				if (!IsInitialized)
					r.Error = "FB.Init has not been called";
				else if (needsLogin && !IsLoggedIn)
					r.Error = "Not logged in";
				else
					fill(r);
				if (callback != null)
					callback((T)(object)r);
			});
		}

		static List<string> FriendIds()
		{
			List<string> ids = new List<string>();
			foreach (string friend in Setting("FB_FRIENDS", string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				ids.Add(friend.Split(':')[0].Trim());
			return ids;
		}

		static string SharedPath { get { return Setting("FB_SHARED_PATH", Path.Combine(Path.GetTempPath(), "fb-app-requests")); } }

		static List<object> AppRequests()
		{
			List<object> requests = new List<object>();
			if (!Directory.Exists(SharedPath))
				return requests;
			List<string> files = new List<string>(Directory.GetFiles(SharedPath, "*_" + AccessToken.CurrentAccessToken.UserId));
			files.Sort(StringComparer.Ordinal);
			foreach (string file in files)
			{
				string id = Path.GetFileName(file);
				string[] lines = File.ReadAllText(file).Split(new[] { '\n' }, 3);
				requests.Add(new Dictionary<string, object>
				{
					{ "id", id }, { "created_time", new DateTime(long.Parse(id.Split('_')[0]), DateTimeKind.Utc).ToString("o") }, { "data", lines[2] },
					{ "from", new Dictionary<string, object> { { "id", lines[0] }, { "name", lines[1] } } }
				});
			}
			return requests;
		}

		static string Setting(string name, string fallback)
		{
			string value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(value) ? fallback : value;
		}
	}
}
