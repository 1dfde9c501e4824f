using UnityEngine;
using System.Collections;

/// <summary>
/// The "ready... fight!" banners before a round (about 2.1 s, 1.3 s before a boss, whose intro came just before).
/// </summary>
public class FightIntro : MonoBehaviour {

	public GameObject						readyBanner;
	public GameObject						fightBanner;

	public Coroutine Play(bool skipReady, bool isBossFight){
		return StartCoroutine (IE_Play (skipReady, isBossFight));
	}

	IEnumerator IE_Play(bool skipReady, bool isBossFight){
		if (!skipReady) {
			yield return Functions.ShowBanner (readyBanner, isBossFight ? 0.4f : 1.2f);
		}
		yield return Functions.ShowBanner (fightBanner, 0.9f);
	}
}
