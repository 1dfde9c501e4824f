// Stand-in for the outside namespace Security: src only names it in a using.
namespace Security
{
	internal static class Marker
	{
	}
}
