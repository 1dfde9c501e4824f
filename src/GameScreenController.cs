using UnityEngine;

/// <summary>
/// Switches the battle GUI between the fight HUD and the after-match screen (GameController.afterscreenRef).
/// </summary>
public class GameScreenController : Singleton<GameScreenController> {

	public enum ScreenType {
		Game,
		Afterscreen
	}

	public GameObject						gameScreen;

	void Start(){
		SwitchToScreen (ScreenType.Game);
	}

	public void SwitchToScreen(ScreenType type){
		gameScreen.SetActive (type == ScreenType.Game);

		Afterscreen afterscreen = GameController.Instance.afterscreenRef;
		if (type == ScreenType.Afterscreen) {
			afterscreen.Show ();
		} else {
			afterscreen.gameObject.SetActive (false);
		}
	}
}
