// Stand-in for the FullSerializer library: src only names the namespace FullSerializer in a using.
namespace FullSerializer
{
	internal static class Marker
	{
	}
}
