// Stand-in for the Facebook SDK's Facebook.Unity.AccessToken: the signed-in user's token.
namespace Facebook.Unity
{
	public class AccessToken
	{
		public AccessToken(string userId)
		{
			UserId = userId;
		}

		public static AccessToken CurrentAccessToken { get; internal set; }

		public string UserId { get; private set; }
	}
}
