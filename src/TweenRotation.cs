using UnityEngine;

/// <summary>
/// Turns this object between two local rotations given as Euler angles.
/// </summary>
public class TweenRotation : Tween
{
	public Vector3 from;
	public Vector3 to;

	protected override void Apply(float factor)
	{
		transform.localRotation = Quaternion.Euler(Vector3.Lerp(from, to, factor));
	}
}
