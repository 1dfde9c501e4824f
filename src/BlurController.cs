/*
 * Shows a render texture on a RawImage while setting the camera's culling mask to a fixed value,
 * then restores the mask saved in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class BlurController : Singleton<BlurController>
{
	public Camera c;
	private int origMask;

	public RawImage image;

	private void Awake()
	{
		origMask = c.cullingMask;
	}

	public void EnableBlurredImage(RenderTexture rt)
	{
		image.texture = rt;

		image.enabled = true;

		c.cullingMask = 134217728;
	}

	public void DisableBlurredImage()
	{
		image.enabled = false;

		c.cullingMask = origMask;
	}
}
