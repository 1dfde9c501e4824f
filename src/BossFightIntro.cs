using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// The banner with the boss's name shown before the first round of a boss fight.
/// </summary>
public class BossFightIntro : MonoBehaviour {

	public GameObject						banner;
	public Text								bossName;
	public float							showTime = 2f;

	public Coroutine Play(){
		return StartCoroutine (IE_Play ());
	}

	IEnumerator IE_Play(){
		bossName.text = GameSettings.Instance.GetBossData (GameSettings.Instance.selectedArea).bossName;
		yield return Functions.ShowBanner (banner, showTime);
	}
}
