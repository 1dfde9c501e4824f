using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The battle's pause button and menu: pausing, resuming, and quitting the match (counted as a loss).
/// </summary>
public class PauseManager : MonoBehaviour {

	public Button							pauseButton;
	public GameObject						pauseMenu;
	public Button							resumeButton;
	public Button							quitButton;

	void Awake(){
		pauseMenu.SetActive (false);
		pauseButton.onClick.AddListener (OnButtonShow);
		resumeButton.onClick.AddListener (OnButtonResume);
		quitButton.onClick.AddListener (OnButtonQuit);
	}

	public void SetInteractable(bool state){
		pauseButton.interactable = state;
	}

	public void OnButtonShow(){
		pauseMenu.SetActive (true);
		GameController.Instance.PauseGame (true);
	}

	public void OnButtonResume(){
		pauseMenu.SetActive (false);
		GameController.Instance.PauseGame (false);
	}

	public void OnButtonQuit(){
		OnButtonResume ();
		GameController.Instance.StartCoroutine (GameController.Instance.IE_EndGame (true));
	}
}
