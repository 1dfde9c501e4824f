// Stand-in for Unity UI Extensions' UnityEngine.UI.Extensions.NicerOutline: a text outline effect, switched on and
// off by the game; it draws nothing.
namespace UnityEngine.UI.Extensions
{
	public class NicerOutline : BaseMeshEffect
	{
	}
}
