using UnityEngine;

/// <summary>
/// Scales currentTransform (this object's transform unless set).
/// </summary>
public class TweenScale : Tween
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;
	public Transform currentTransform;

	protected override void Apply(float factor)
	{
		if (currentTransform == null)
		{
			currentTransform = transform;
		}
		currentTransform.localScale = Vector3.Lerp(from, to, factor);
	}
}
