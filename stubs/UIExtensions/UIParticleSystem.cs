// Stand-in for Unity UI Extensions' UnityEngine.UI.Extensions.UIParticleSystem: particles drawn as a UI graphic, with
// a material of its own; it draws nothing.
namespace UnityEngine.UI.Extensions
{
	public class UIParticleSystem : MaskableGraphic
	{
		Material ownMaterial;

		public override Material material
		{
			get { return ownMaterial != null ? ownMaterial : (ownMaterial = new Material(defaultMaterial)); }
			set { ownMaterial = value; }
		}
	}
}
