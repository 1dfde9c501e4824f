using UnityEngine;

/// <summary>
/// A shot that flies along velocity (speed along x, set by its shooter), hits the other team's fighter within
/// hitRadius, and expires after lifeTime.
/// </summary>
public class Projectile : MonoBehaviour {

	public float							damage;
	public float							speed = 10f;
	public Vector3							velocity;
	public float							hitRadius = 0.5f;
	public float							lifeTime = 5f;
	[HideInInspector] public Team			team;

	void Start(){
		GameController.Instance.AddSpawnedProjectile (this);
	}

	void Update(){
		if (GameStateManager.GamePaused.Value)
			return;

		transform.position += velocity * Time.deltaTime;

		BaseUnit target = team == Team.Player ? CameraControl.Instance.Enemy : CameraControl.Instance.Player;
		if (target && !target.IsDead && Vector3.Distance (target.MyTransform.position, transform.position) <= hitRadius) {
			target.AddDamage (damage);
			Destroy (gameObject);
		} else if ((lifeTime -= Time.deltaTime) <= 0) {
			Destroy (gameObject);
		}
	}
}
