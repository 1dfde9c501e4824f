using UnityEngine;

/// <summary>
/// Keeps this UI element level with another one (same height, own x and z).
/// </summary>
public class UISimpleFollow : MonoBehaviour
{
	public RectTransform objectToFollow;

	void LateUpdate()
	{
		if (objectToFollow != null)
		{
			Vector3 p = transform.position;
			transform.position = new Vector3(p.x, objectToFollow.position.y, p.z);
		}
	}
}
