// Stand-in for Unity's UnityEngine.TextAnchor (text and layout alignment).
namespace UnityEngine
{
	public enum TextAnchor { MiddleCenter }
}
