/*
 * Routes a camera's view into a screen-sized render texture shown on a UI raw image that stretches
 * over its parent.
 */
using UnityEngine;
using UnityEngine.UI;

public class ModelCamera : MonoBehaviour 
{
		public RawImage 
				modelImage;
		public Camera 
				camera;
		public RectTransform
				tmpParent,
				parent;
		RenderTexture rt;

		void Awake()
		{

				rt = new RenderTexture(Screen.width, Screen.height, 16);
				camera.targetTexture = rt;

				modelImage.texture = rt;
				modelImage.SetNativeSize();
				modelImage.transform.SetParent(tmpParent, false);
				modelImage.transform.SetParent(parent, false);

				modelImage.rectTransform.anchorMin = new Vector2(0, 0);
				modelImage.rectTransform.anchorMax = new Vector2(1, 1);
				modelImage.rectTransform.pivot = new Vector2(0.5f, 0.5f);
				// With anchors at (0,0) and (1,1), these offsets push the right edge 75 units past
				// the parent, and push the left and bottom edges 65 and 120 units outward.
				modelImage.rectTransform.offsetMax = new Vector2(75f, 0f);
				modelImage.rectTransform.offsetMin = new Vector2(-65, -120);
		}

		void OnDestroy()
		{
				// The texture is not freed with the camera, so it goes with this object.
				Destroy(rt);
		}
}
