using UnityEngine;

/// <summary>
/// A mine that explodes once when a fighter steps within triggerRadius of it, or when an explosion reaches it.
/// </summary>
public class MineTrap : BaseObstacle {

	protected override void Update(){
		if (!GameStateManager.GamePaused.Value && (Near (CameraControl.Instance.Player) || Near (CameraControl.Instance.Enemy))) {
			Explode ();
		}
	}

	public void Explode(){
		// Marked first: the explosion finds this mine in its own radius.
		if (exploded)
			return;

		exploded = true;
		GameController.Instance.ExplodeInArea (MyTransform.position, data.damage, data.radius, true);
		gameObject.SetActive (false);
	}
}
