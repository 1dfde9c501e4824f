/*
 * Moves an Image down by moveY while pressed and back on release, from the local position captured
 * in Start; Reset fills a missing Image from this object.
 */
using UnityEngine;
using UnityEngine.UI;

#region DisallowMultiple
[DisallowMultipleComponent]
#endregion
public class ButtonImage : MonoBehaviour
{
	public Image image;

	float origY;
	Vector3 currentPos;

	public float moveY = -5f;

	void Start ()
	{
		origY = image.transform.localPosition.y;
		currentPos = image.transform.localPosition;
	}

	public void OnClicked()
	{
		currentPos.y = origY + moveY;
		image.transform.localPosition = currentPos;
	}

	public void OnReleased()
	{
		currentPos.y = origY;
		image.transform.localPosition = currentPos;
	}

	void Reset()
	{
		if(image == null)
		{
			image = GetComponent<Image>();
		}
	}
}
