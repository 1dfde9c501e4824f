using UnityEngine;

// A fighter. Stats come from SetDefaultValues (or Boss.SetBossValues); armor takes hits before health, the
// HUD bars of its side follow both, and its death scores a point for the other team in the same call.
public class BaseUnit : MonoBehaviour, IPunObservable {

	public Team								team;
	public ControllerType					controllerType;
	public BasicCombos						combos;
	public Weapon							myWeapon;
	public GameObject[]						skinParents;
	public UnitCanvas						unitCanvasPrefab;
	[HideInInspector] public PhotonView		photonView;

	protected UnitLevelData					levelData;
	protected float							health;
	protected float							armor;
	protected float							baseHealth;
	protected float							baseArmor;
	protected float							armorRegenerated;
	protected float							lastHitTime;
	protected bool							isActive;
	protected bool							isDead;
	protected bool							isDamaged;
	protected bool							usedCombo;
	protected bool							immortal;
	protected bool							blockTouches;

	Transform								myTransform;
	AnimatorManager							animatorManager;
	UnitCanvas								unitCanvas;

	public Transform MyTransform {
		get {
			if (myTransform == null) myTransform = transform;
			return myTransform;
		}
	}

	public AnimatorManager MyAnimatorManager {
		get {
			if (animatorManager == null) animatorManager = GetComponent<AnimatorManager> ();
			if (animatorManager == null) animatorManager = gameObject.AddComponent<AnimatorManager> ();
			return animatorManager;
		}
	}

	public UnitLevelData					LevelData			{ get { return levelData; } }
	public float							Health				{ get { return health; } }
	public float							Armor				{ get { return armor; } }
	public float							ArmorRegenerated	{ get { return armorRegenerated; } }
	public bool								IsDead				{ get { return isDead; } }
	public bool								IsDamaged			{ get { return isDamaged; } }
	public bool								UsedCombo			{ get { return usedCombo; } }

	public void SetDefaultValues(UnitLevelData stats, UnitData data){
		levelData = stats;

		for (int i = 0; i < skinParents.Length; i++) {
			skinParents [i].SetActive (i == data.skinIndex);
		}

		if (combos != null) {
			combos.SetValues (stats, data.SelectedCombo);
		}

		InitHealth (stats.health, stats.armor);
	}

	protected void InitHealth(float startHealth, float startArmor){
		health = baseHealth = startHealth;
		armor = baseArmor = startArmor;
		armorRegenerated = 0;
		isDead = isDamaged = usedCombo = false;

		// The HUD divides by the base values, so they are set before the bars; a unit without armor gets an empty bar.
		HealthBarController hbc = HealthBarController.Instance;
		if (team == Team.Player) {
			hbc.PlayerBaseHealth = health;
			hbc.PlayerBaseArmor = armor > 0 ? armor : 1;
		} else {
			hbc.EnemyBaseHealth = health;
			hbc.EnemyBaseArmor = armor > 0 ? armor : 1;
		}
		UpdateBars ();
	}

	public void SetActive(bool state){
		isActive = state && !isDead;

		if (isActive && unitCanvas == null && unitCanvasPrefab != null) {
			unitCanvas = Instantiate (unitCanvasPrefab);
			unitCanvas.Init (MyTransform);
		}
	}

	public void SetImmortal(bool state){
		immortal = state;
	}

	public void SetBlockTouches(bool state){
		blockTouches = state;
	}

	public float GetPercentualHP(){
		return baseHealth > 0 ? health / baseHealth : 0;
	}

	public virtual void AddDamage(float damage){
		if (isDead || damage <= 0)
			return;

		isDamaged = true;
		lastHitTime = Time.time;

		float toArmor = Mathf.Min (armor, damage);
		float toHealth = immortal ? 0 : damage - toArmor;

		if (unitCanvas != null) {
			unitCanvas.ShowDamage (damage);
		}

		SetState (health - toHealth, armor - toArmor);
	}

	protected void SetState(float newHealth, float newArmor){
		HealthBarController hbc = HealthBarController.Instance;
		bool player = team == Team.Player;

		if (newArmor < armor) {
			if (player) hbc.PlayerArmorFlashEffect (); else hbc.EnemyArmorFlashEffect ();
		}
		if (newHealth < health) {
			if (player) hbc.PlayerHPFlashEffect (); else hbc.EnemyHPFlashEffect ();
		}

		health = Mathf.Max (0, newHealth);
		armor = newArmor;
		UpdateBars ();

		if (health <= 0 && !isDead) {
			isDead = true;
			isActive = false;
			GameController.Instance.AddPoint (player ? Team.Enemy : Team.Player);
		}
	}

	void UpdateBars(){
		HealthBarController hbc = HealthBarController.Instance;
		if (team == Team.Player) {
			hbc.PlayerHealth = health;
			hbc.PlayerArmor = armor;
		} else {
			hbc.EnemyHealth = health;
			hbc.EnemyArmor = armor;
		}
	}

	// The owner's copy sends its position, health and armor; the other client's copy takes them over.
	public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info){
		if (stream.isWriting) {
			stream.SendNext (MyTransform.position);
			stream.SendNext (health);
			stream.SendNext (armor);
		} else {
			MyTransform.position = (Vector3)stream.ReceiveNext ();
			float newHealth = (float)stream.ReceiveNext ();
			SetState (newHealth, (float)stream.ReceiveNext ());
		}
	}
}
