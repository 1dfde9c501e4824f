// Stand-in for Unity's UnityEngine.Collider: a marker component; nothing collides.
namespace UnityEngine
{
	public class Collider : Component { }
}
