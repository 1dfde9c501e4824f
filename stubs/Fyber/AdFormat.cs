// Stand-in for the Fyber SDK's FyberPlugin.AdFormat: the kind of an ad.
namespace FyberPlugin
{
	public enum AdFormat
	{
		REWARDED_VIDEO
	}
}
