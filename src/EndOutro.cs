using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

/// <summary>
/// The banners after a round or a match. Each Play shows its banner for showTime (real time) and returns the
/// running coroutine, so callers may wait for it or not.
/// </summary>
public class EndOutro : MonoBehaviour {

	public GameObject						flawless;
	public GameObject						roundWin;
	public GameObject						defeat;
	public GameObject						victory;
	public GameObject						mpVictory;
	public Text								mpVictoryText;
	public GameObject						p1Win;
	public GameObject						p2Win;
	public float							showTime = 1.5f;

	public Coroutine PlayFlawless(){
		return Show (flawless);
	}

	public Coroutine PlayRoundWin(){
		return Show (roundWin);
	}

	public Coroutine PlayDefeat(){
		return Show (defeat);
	}

	public Coroutine PlayVictory(){
		return Show (victory);
	}

	public Coroutine PlayMPVictory(int playerNumber){
		mpVictoryText.text = string.Format (ScriptLocalization.Get ("playerTitle"), playerNumber);
		return Show (mpVictory);
	}

	public Coroutine PlayP1Win(){
		return Show (p1Win);
	}

	public Coroutine PlayP2Win(){
		return Show (p2Win);
	}

	Coroutine Show(GameObject banner){
		return StartCoroutine (Functions.ShowBanner (banner, showTime));
	}
}
