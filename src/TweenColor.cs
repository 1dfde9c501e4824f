using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Blends the colour of currentImage (the Image on this object unless set).
/// </summary>
public class TweenColor : Tween
{
	public Color from = Color.white;
	public Color to = Color.white;
	public Image currentImage;

	protected override void Apply(float factor)
	{
		if (currentImage == null)
		{
			currentImage = GetComponent<Image>();
		}
		currentImage.color = Color.Lerp(from, to, factor);
	}
}
