/*
 * Moves a Transform by moveY while pressed and back on release; Start falls back to this object's
 * own Transform before capturing its local position.
 */
using UnityEngine;

#region DisallowMultiple
[DisallowMultipleComponent]
#endregion
public class ButtonTransform : MonoBehaviour
{
	public Transform myTransform;

	float origY;
	Vector3 currentPos;

	public float moveY = -5f;

	void Start ()
	{
		Reset();
		origY = myTransform.localPosition.y;
		currentPos = myTransform.localPosition;
	}

	public void OnClicked()
	{
		currentPos.y = origY + moveY;
		myTransform.localPosition = currentPos;
	}

	public void OnReleased()
	{
		currentPos.y = origY;
		myTransform.localPosition = currentPos;
	}

	void Reset()
	{
		if(myTransform == null)
		{
			myTransform = GetComponent<Transform>();
		}
	}
}
