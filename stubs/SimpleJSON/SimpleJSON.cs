// Stand-in for the SimpleJSON library: src only names the namespace SimpleJSON in a using.
namespace SimpleJSON
{
	internal static class Marker
	{
	}
}
