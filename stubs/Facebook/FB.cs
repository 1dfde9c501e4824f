// Stand-in for the Facebook SDK's Facebook.Unity.FB: signs in as a local user from the environment (FB_USER_ID,
// FB_USER_NAME; defaults "1000000000000001", "Local Player") whose friends are listed in FB_FRIENDS ("id:name,id:name";
// none by default). Answers come on a later frame. The app requests friends sent this user are listed in
// FB_APP_REQUESTS ("fromId:fromName:data,..."; none by default) until deleted.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public static class FB
	{
		static readonly HashSet<string> deletedRequests = new HashSet<string>();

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
					r.ResultDictionary["success"] = deletedRequests.Add(path.TrimStart('/'));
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
				r.RequestID = Guid.NewGuid().ToString("N");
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

		static List<object> AppRequests()
		{
			List<object> requests = new List<object>();
			string[] entries = Setting("FB_APP_REQUESTS", string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < entries.Length; i++)
			{
				string[] p = entries[i].Split(new[] { ':' }, 3);
				if (!deletedRequests.Contains("request" + i))
					requests.Add(new Dictionary<string, object>
					{
						{ "id", "request" + i }, { "created_time", DateTime.UtcNow.ToString("o") }, { "data", p.Length > 2 ? p[2] : string.Empty },
						{ "from", new Dictionary<string, object> { { "id", p[0].Trim() }, { "name", p.Length > 1 ? p[1] : string.Empty } } }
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
