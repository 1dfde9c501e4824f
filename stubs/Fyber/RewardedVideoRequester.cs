// Stand-in for the Fyber SDK's FyberPlugin.RewardedVideoRequester: asks for a video ad of a placement. Once the SDK
// is started an ad is always available, reported on a later frame.
namespace FyberPlugin
{
	public class RewardedVideoRequester
	{
		string placementId;

		public static RewardedVideoRequester Create()
		{
			return new RewardedVideoRequester();
		}

		public RewardedVideoRequester WithPlacementId(string placementId)
		{
			this.placementId = placementId;
			return this;
		}

		public RewardedVideoRequester NotifyUserOnCompletion(bool notifyUser)
		{
			return this;
		}

		public void Request()
		{
			string id = placementId;
			StandInFrames.Later(() =>
			{
				if (Fyber.Started)
					FyberCallback.OnAdAvailable(new Ad(id));
				else
					FyberCallback.OnRequestFail(new RequestError("The Fyber SDK has not been started"));
			});
		}
	}
}
