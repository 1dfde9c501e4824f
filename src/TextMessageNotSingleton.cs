/*
 * Component form of the text message: it starts hidden, and ShowMessage reveals the container,
 * sets the text and replays every tween from its start.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextMessageNotSingleton : MonoBehaviour
{
	public GameObject container;
	public Text message;
	public Tween[] tweens;


	void Start()
    {
		container.SetActive(false);
	}

	#region Text Message

	public void ShowMessage(string text)
	{
		container.SetActive(true);

		message.text = text;

		for(int i = 0; i < tweens.Length; ++i)
			tweens[i].PlayForwardFromStart();
	}

	#endregion
}
