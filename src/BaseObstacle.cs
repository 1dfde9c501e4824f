using UnityEngine;

// An arena obstacle that ObstacleManager spawns from a row of the consumables table.
public class BaseObstacle : MonoBehaviour {

	protected ConsumableData				data;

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
	}
}
