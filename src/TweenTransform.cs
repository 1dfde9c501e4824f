using UnityEngine;

/// <summary>
/// Moves this object from the position of one transform to that of another.
/// </summary>
public class TweenTransform : Tween
{
	public Transform from;
	public Transform to;

	protected override void Apply(float factor)
	{
		transform.position = Vector3.Lerp(from.position, to.position, factor);
	}
}
