using UnityEngine;

// The AI that drives a computer-controlled fighter; it runs only while enabled through SetActive.
[RequireComponent(typeof(BotSelector))]
public class Bot : MonoBehaviour {

	public void SetActive(bool state){
		enabled = state;
	}
}
