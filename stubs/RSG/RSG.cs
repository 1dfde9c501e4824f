// Stand-in for the RSG C# Promise library: src only names the namespace RSG in a using.
namespace RSG
{
	internal static class Marker
	{
	}
}
