using UnityEngine;
using System.Collections;

/// <summary>
/// A barrel that blows up once, the row's duration after it appears or when an explosion reaches it, hitting
/// the fighters within the row's radius for its damage and setting off barrels and mines nearby.
/// </summary>
public class ExplodingBarrel : BaseObstacle {

	protected override void Update(){
		if (!GameStateManager.GamePaused.Value && (timer += Time.deltaTime) >= data.duration) {
			ExplodeDelayed (0);
		}
	}

	public void ExplodeDelayed(float delay){
		// Marked at once: the explosion finds this barrel in its own radius and must not start it again.
		if (!exploded) {
			exploded = true;
			StartCoroutine (IE_Explode (delay));
		}
	}

	IEnumerator IE_Explode(float delay){
		yield return new WaitForSeconds (delay);

		GameController.Instance.ExplodeInArea (MyTransform.position, data.damage, data.radius, true);
		gameObject.SetActive (false);
	}
}
