using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fades the CanvasGroup or the Graphic on this object.
/// </summary>
public class TweenAlpha : Tween
{
	public float from;
	public float to = 1f;

	CanvasGroup group;
	Graphic graphic;

	protected override void Apply(float factor)
	{
		if (group == null && graphic == null)
		{
			group = GetComponent<CanvasGroup>();
			graphic = GetComponent<Graphic>();
		}
		float alpha = Mathf.Lerp(from, to, factor);
		if (group != null)
		{
			group.alpha = alpha;
		}
		else if (graphic != null)
		{
			graphic.SetColorAlpha(alpha);
		}
	}
}
