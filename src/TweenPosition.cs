using UnityEngine;

/// <summary>
/// Moves this object between two local positions.
/// </summary>
public class TweenPosition : Tween
{
	public Vector3 from;
	public Vector3 to;

	protected override void Apply(float factor)
	{
		transform.localPosition = Vector3.Lerp(from, to, factor);
	}
}
