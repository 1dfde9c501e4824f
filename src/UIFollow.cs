using UnityEngine;

/// <summary>
/// Keeps this UI element over objectToFollow: a UI element directly, a world object through the main
/// camera's screen position. The element keeps its own z.
/// </summary>
public class UIFollow : MonoBehaviour
{
	public Transform objectToFollow;

	public Transform ObjectToFollow
	{
		get { return objectToFollow; }
		set
		{
			objectToFollow = value;
			ForceUpdate();
		}
	}

	void LateUpdate()
	{
		ForceUpdate();
	}

	public void ForceUpdate()
	{
		if (objectToFollow == null)
		{
			return;
		}
		Vector3 p = objectToFollow.GetComponentInParent<Canvas>() != null ? objectToFollow.position : Camera.main.WorldToScreenPoint(objectToFollow.position);
		transform.position = new Vector3(p.x, p.y, transform.position.z);
	}
}
