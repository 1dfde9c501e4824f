using UnityEngine;

/// <summary>
/// An arena obstacle that ObstacleManager spawns from a row of the consumables table. A plain one (barrel,
/// catapult stone, trunk) lands fallTime seconds after it appears and hits every fighter within the row's
/// radius for the row's damage. A cage, freeze or tesla trap catches the first fighter that comes within
/// triggerRadius: it holds it for the row's duration (the tesla also shocks it for the row's damage) and
/// starts the mini-game when it caught the player.
/// </summary>
public class BaseObstacle : MonoBehaviour {

	public float							fallTime = 1f;
	public float							triggerRadius = 0.6f;

	protected ConsumableData				data;
	protected float							timer;
	protected bool							exploded;

	Transform								myTransform;

	public Transform MyTransform {
		get {
			if (myTransform == null) myTransform = transform;
			return myTransform;
		}
	}

	public ConsumableData					Data				{ get { return data; } }

	public virtual void Init(ConsumableData consumable){
		data = consumable;
		timer = 0;
		exploded = false;
	}

	protected virtual void Update(){
		if (GameStateManager.GamePaused.Value)
			return;

		if (data.type != Consumables.Cage && data.type != Consumables.Freeze && data.type != Consumables.Tesla) {
			if ((timer += Time.deltaTime) >= fallTime) {
				GameController.Instance.ExplodeInArea (MyTransform.position, data.damage, data.radius, true);
				gameObject.SetActive (false);
			}
			return;
		}

		BaseUnit caught = Near (CameraControl.Instance.Player) ? CameraControl.Instance.Player : (Near (CameraControl.Instance.Enemy) ? CameraControl.Instance.Enemy : null);
		if (caught == null)
			return;

		caught.Hold (data.duration);
		if (data.type == Consumables.Tesla) {
			caught.AddDamage (data.damage);
		}
		if (caught.team == Team.Player) {
			MiniGamesManager.Instance.StartMiniGame (data.type == Consumables.Cage ? MiniGame.cage : (data.type == Consumables.Freeze ? MiniGame.freeze : MiniGame.tesla), data.duration);
		}
		gameObject.SetActive (false);
	}

	protected bool Near(BaseUnit unit){
		return unit && !unit.IsDead && Mathf.Abs (unit.MyTransform.position.x - MyTransform.position.x) <= triggerRadius;
	}
}
