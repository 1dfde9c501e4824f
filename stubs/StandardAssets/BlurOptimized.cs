// Stand-in for Unity Standard Assets' UnityStandardAssets.ImageEffects.BlurOptimized: a camera blur effect with its
// settings and the render texture (rt) holding the blurred screen; it renders nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class BlurOptimized : MonoBehaviour
	{
		public int downsample = 1;
		public float blurSize = 3f;
		public int blurIterations = 2;
		public RenderTexture rt;

		void Awake()
		{
			rt = new RenderTexture(Screen.width, Screen.height, 16);
		}
	}
}
