// Stand-in for the Fyber mediation adapters' namespace MediationRewardedVideos: src only names it in a using.
namespace MediationRewardedVideos
{
	internal static class Marker
	{
	}
}
