// Stand-in for the Fyber SDK's FyberPlugin.FyberCallback: the events through which the SDK reports.
using System;

namespace FyberPlugin
{
	public static class FyberCallback
	{
		/// <summary>
		/// This stub never raises NativeError or AdNotAvailable, which the Fyber SDK raises on
		/// native errors and when no ad is available.
		/// </summary>
		public static event Action<string> NativeError;
		public static event Action<Ad> AdAvailable;
		public static event Action<AdFormat> AdNotAvailable;
		public static event Action<RequestError> RequestFail;
		public static event Action<Ad> AdStarted;
		public static event Action<AdResult> AdFinished;
		public static event Action<bool> VideoCached;

		internal static void OnAdAvailable(Ad ad) { if (AdAvailable != null) AdAvailable(ad); }
		internal static void OnRequestFail(RequestError error) { if (RequestFail != null) RequestFail(error); }
		internal static void OnAdStarted(Ad ad) { if (AdStarted != null) AdStarted(ad); }
		internal static void OnAdFinished(AdResult result) { if (AdFinished != null) AdFinished(result); }
	}
}
