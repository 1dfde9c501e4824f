// Stand-in for the MiniJSON script: src only names the namespace MiniJSON in a using.
namespace MiniJSON
{
	internal static class Marker
	{
	}
}
