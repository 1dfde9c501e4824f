using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs the trap mini-games (cage, freeze, tesla) that a trap starts when it catches the player: a fader over
/// the battle while the trap holds the player (duration seconds), input taps that end a wait for input, and the
/// first-time tutorial for each kind. With force update it keeps running while the game is paused.
/// </summary>
public class MiniGamesManager : Singleton<MiniGamesManager> {

	public TutorialManager					tutorialManager;
	public GameObject						fader;
	public Button							inputButton;

	bool									waitingForInput;
	bool									forceUpdate;
	bool									isActive;
	float									inputDelay;
	float									timeLeft;

	public bool								WaitingForInput		{ get { return waitingForInput; } }
	public bool								IsActive			{ get { return isActive; } }

	void Awake(){
		inputButton.onClick.AddListener (OnInput);
	}

	public void StartMiniGame(MiniGame type, float duration = 3f){
		isActive = true;
		waitingForInput = false;
		timeLeft = duration;
		fader.SetActive (true);

		SaveData sd = GameSettings.Instance.saveData;
		bool showed = type == MiniGame.cage ? sd.cageTutorialShowed : (type == MiniGame.tesla ? sd.teslaTutorialShowed : sd.freezeTutorialShowed);
		if (!showed && tutorialManager != null) {
			tutorialManager.ActivateMiniGameTutorial (type);
		}
	}

	public void SetWaitingForInput(bool state, float delay){
		waitingForInput = state;
		inputDelay = delay;
	}

	public void SetForceUpdate(bool state){
		forceUpdate = state;
	}

	public void HideFader(){
		fader.SetActive (false);
	}

	// Taps count only once the input delay has passed, so a tap already under way does not end the wait.
	public void OnInput(){
		if (waitingForInput && inputDelay <= 0) {
			waitingForInput = false;
		}
	}

	void Update(){
		if (GameStateManager.GamePaused.Value && !forceUpdate)
			return;

		inputDelay -= Time.unscaledDeltaTime;

		if (isActive && !waitingForInput) {
			timeLeft -= Time.deltaTime;
			if (timeLeft <= 0) {
				isActive = false;
				HideFader ();
			}
		}
	}
}
