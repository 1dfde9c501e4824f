using UnityEngine;

// A mine that explodes once when a fighter steps within triggerRadius of it, or when an explosion reaches it.
public class MineTrap : BaseObstacle {

	public float							triggerRadius = 0.6f;

	bool									exploded;

	public override void Init(ConsumableData consumable){
		base.Init (consumable);
		exploded = false;
	}

	void Update(){
		if (GameStateManager.GamePaused.Value)
			return;

		if (Near (CameraControl.Instance.Player) || Near (CameraControl.Instance.Enemy)) {
			Explode ();
		}
	}

	bool Near(BaseUnit unit){
		return unit && Mathf.Abs (unit.MyTransform.position.x - MyTransform.position.x) <= triggerRadius;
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
