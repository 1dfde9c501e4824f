using UnityEngine;

/// <summary>
/// Switches target (this object unless set) on or off: from until the tween reaches its end, then to.
/// </summary>
public class TweenState : Tween
{
	public bool from = true;
	public bool to;
	public GameObject target;

	protected override void Apply(float factor)
	{
		if (target == null)
		{
			target = gameObject;
		}
		target.SetActive(factor < 1f ? from : to);
	}
}
