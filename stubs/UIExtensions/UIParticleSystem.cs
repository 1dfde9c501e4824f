// Stand-in for Unity UI Extensions' UnityEngine.UI.Extensions.UIParticleSystem: particles drawn as a UI graphic, with
// a material of its own; it draws nothing.
namespace UnityEngine.UI.Extensions
{
	public class UIParticleSystem : MaskableGraphic
	{
		Material own;

		public override Material material
		{
			get { return own != null ? own : (own = new Material(defaultMaterial)); }
			set { own = value; }
		}
	}
}
