// Stand-in for the UnityThreading library: src only names the namespace UnityThreading in a using.
namespace UnityThreading
{
	internal static class Marker
	{
	}
}
