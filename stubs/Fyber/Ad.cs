// Stand-in for the Fyber SDK's FyberPlugin.Ad: an ad ready to show. Showing it reports AdStarted at once and, on a
// later frame, AdFinished with "CLOSE_FINISHED", as if watched to the end.
namespace FyberPlugin
{
	public class Ad
	{
		internal Ad(string placementId)
		{
			PlacementId = placementId;
		}

		public string PlacementId { get; private set; }

		public void Start()
		{
			FyberCallback.OnAdStarted(this);
			StandInFrames.Later(() => FyberCallback.OnAdFinished(new AdResult(AdFormat.REWARDED_VIDEO, "OK", "CLOSE_FINISHED")));
		}
	}
}
