// Stand-in for the Fyber SDK's FyberPlugin.Fyber: starting the SDK with the app's credentials.
using UnityEngine;

namespace FyberPlugin
{
	public class Fyber
	{
		readonly string appId;

		Fyber(string appId)
		{
			this.appId = appId;
		}

		internal static bool Started { get; private set; }

		public static Fyber With(string appId)
		{
			return new Fyber(appId);
		}

		public Fyber WithSecurityToken(string securityToken)
		{
			return this;
		}

		public void Start()
		{
			Started = true;
			Debug.Log("Fyber: started for app " + appId);
		}
	}
}
