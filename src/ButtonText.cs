/*
 * Moves a Text by moveY while pressed and restores it on release. Start first fills a missing Text
 * from this object and disables the component when none is found, skipping the position capture.
 */
using UnityEngine;
using UnityEngine.UI;

#region DisallowMultiple
[DisallowMultipleComponent]
#endregion
public class ButtonText : MonoBehaviour
{
	public Text text;

	float origY;
	Vector3 currentPos;

	public float moveY = -5f;

	void Start ()
	{
		Reset();
		if(text == null)
		{
			enabled = false;
			return;
		}

		origY = text.transform.localPosition.y;
		currentPos = text.transform.localPosition;
	}

	public void OnClicked()
	{
		currentPos.y = origY + moveY;
		text.transform.localPosition = currentPos;
	}

	public void OnReleased()
	{
		currentPos.y = origY;
		text.transform.localPosition = currentPos;
	}

	void Reset()
	{
		if(text == null)
		{
			text = GetComponent<Text>();
		}
	}
}
