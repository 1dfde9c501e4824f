using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// The after-match screen: what the match brought (coins, gems, exp with bonus) and the exp bar; Continue
/// leaves for the menu.
/// </summary>
public class Afterscreen : MonoBehaviour {

	// How a reward target shakes when a reward effect reaches it.
	[Serializable]
	public struct Shake {
		public Transform					target;
		public float						duration;
		public float						strength;
	}

	public Text								coinsText;
	public Text								gemsText;
	public Text								expText;
	public RankBarAfterscreen				rankBar;
	public Button							continueButton;

	bool									leaving;

	void Awake(){
		continueButton.onClick.AddListener (OnContinue);
	}

	public void Show(){
		gameObject.SetActive (true);

		GameDropCollectedData drops = GameSettings.Instance.dropCollectedData;
		coinsText.text = ((int)drops.coinsCollected).ToString ();
		gemsText.text = ((int)drops.diamonsCollected).ToString ();
		expText.text = ((int)drops.expCollected + (int)drops.expBonus).ToString ();

		rankBar.StartProgressUpdate ();
	}

	public void OnContinue(){
		if (leaving)
			return;

		leaving = true;
		rankBar.FinalizeAll ();
		GameController.Instance.GoToMenu ();
	}
}
