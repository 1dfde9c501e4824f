using UnityEngine;

/// <summary>
/// A fighter. Stats come from SetDefaultValues (or Boss.SetBossValues); armor takes hits before health, the
/// HUD bars of its side follow both, and its death scores a point for the other team in the same call.
/// While active it walks (speed), jumps, strikes the other fighter within reach (or shoots its projectile) at
/// its fire rate and fires its combo, on the commands of its TapController or Bot. It moves along x between
/// the arena's boundaries, not through the other fighter, and falls back to the ground.
/// </summary>
public class BaseUnit : MonoBehaviour, IPunObservable {

	public Team								team;
	public ControllerType					controllerType;
	public BasicCombos						combos;
	public Weapon							myWeapon;
	public GameObject[]						skinParents;
	public UnitCanvas						unitCanvasPrefab;
	public Projectile						projectilePrefab;
	public float							reach				= 1.5f;
	public float							bodyWidth			= 0.8f;
	public float							jumpSpeed			= 8f;
	public float							gravity				= 20f;
	[HideInInspector] public PhotonView		photonView;

	protected UnitLevelData					levelData;
	protected float							health;
	protected float							armor;
	protected float							baseHealth;
	protected float							baseArmor;
	protected float							armorRegenerated;
	protected float							lastHitTime;
	protected float							nextAttack;
	float									damageToSend;
	protected bool							isActive;
	protected bool							isDead;
	protected bool							isDamaged;
	protected bool							usedCombo;
	protected bool							immortal;
	protected bool							blockTouches;

	Transform								myTransform;
	AnimatorManager							animatorManager;
	UnitCanvas								unitCanvas;
	float									move;
	float									velocityY;
	float									heldUntil;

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

	public BaseUnit Opponent {
		get {
			CameraControl cc = CameraControl.Instance;
			return cc == null ? null : (team == Team.Player ? cc.Enemy : cc.Player);
		}
	}

	protected bool CanAct {
		get { return isActive && !blockTouches && !GameStateManager.GamePaused.Value && Time.time >= heldUntil; }
	}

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
		if (!isActive) {
			move = 0;
		}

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

	public float DistanceTo(BaseUnit other){
		return Mathf.Abs (other.MyTransform.position.x - MyTransform.position.x);
	}

	// The joystick or the bot: -1 walks left, 1 right, 0 stands.
	public void Move(float direction){
		move = Mathf.Clamp (direction, -1, 1);
	}

	public void Jump(){
		if (CanAct && MyTransform.position.y <= GroundLevel.Instance.groundLevel) {
			velocityY = jumpSpeed;
		}
	}

	public virtual void Attack(){
		if (!CanAct || Time.time < nextAttack)
			return;

		nextAttack = Time.time + 1 / Mathf.Max (levelData.firerate, 0.1f);
		BaseUnit target = Opponent;
		if (projectilePrefab != null) {
			Shoot (projectilePrefab, levelData.damage);
		} else if (target && DistanceTo (target) <= reach) {
			target.AddDamage (levelData.damage);
		}
	}

	public void Combo(){
		if (!CanAct || combos == null || !combos.Fire (this))
			return;

		usedCombo = true;
		GameAnalyticsData analytics = GameSettings.Instance.gameAnalyticsData;
		if (team == Team.Player) {
			analytics.round_data.combos_used++;
			analytics.match_data.combos_used++;
		} else {
			analytics.round_data.combos_used_against++;
			analytics.match_data.combos_used_against++;
		}
	}

	public Projectile Shoot(Projectile prefab, float damage){
		BaseUnit target = Opponent;
		float direction = target && target.MyTransform.position.x < MyTransform.position.x ? -1 : 1;

		Projectile shot = Instantiate (prefab, MyTransform.position, Quaternion.identity);
		shot.team = team;
		shot.damage = damage;
		shot.velocity = new Vector3 (direction * shot.speed, 0, 0);
		return shot;
	}

	// Caught by a trap: no walking, jumping or striking for that long.
	public void Hold(float seconds){
		heldUntil = Time.time + seconds;
	}

	// Knocked along x, kept inside the arena.
	public void Push(float distance){
		Vector3 p = MyTransform.position;
		p.x = Mathf.Clamp (p.x + distance, GameController.Instance.LeftBoundary, GameController.Instance.RightBoundary);
		MyTransform.position = p;
	}

	protected virtual void Update(){
		if (!isActive || GameStateManager.GamePaused.Value)
			return;

		GameController gc = GameController.Instance;
		float ground = GroundLevel.Instance.groundLevel;
		Vector3 p = MyTransform.position;

		// Fighters do not walk through each other: no step closer than bodyWidth to the other one.
		BaseUnit other = Opponent;
		float x = Mathf.Clamp (p.x + move * levelData.speed * Time.deltaTime, gc.LeftBoundary, gc.RightBoundary);
		if (CanAct && !(other && !other.isDead && Mathf.Abs (x - other.MyTransform.position.x) < Mathf.Min (bodyWidth, DistanceTo (other)))) {
			p.x = x;
		}

		velocityY -= gravity * Time.deltaTime;
		p.y = Mathf.Min (p.y + velocityY * Time.deltaTime, gc.UpBoundary);
		if (p.y <= ground) {
			p.y = ground;
			velocityY = 0;
		}
		MyTransform.position = p;
	}

	public virtual void AddDamage(float damage){
		if (isDead || damage <= 0)
			return;
		// Online, a hit on the other player's fighter goes to its owner's copy with this copy's next state.
		if (photonView != null && !photonView.isMine) {
			damageToSend += damage;
			return;
		}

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

	// The owner's copy sends its position, health and armor, and the damage its fighter dealt to the other one; the
	// other client's copy takes them over and hands the damage to its own fighter.
	public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info){
		BaseUnit other = Opponent;
		if (stream.isWriting) {
			stream.SendNext (MyTransform.position);
			stream.SendNext (health);
			stream.SendNext (armor);
			stream.SendNext (other != null ? other.damageToSend : 0f);
			if (other != null)
				other.damageToSend = 0;
		} else {
			MyTransform.position = (Vector3)stream.ReceiveNext ();
			float newHealth = (float)stream.ReceiveNext ();
			SetState (newHealth, (float)stream.ReceiveNext ());
			float dealt = (float)stream.ReceiveNext ();
			if (other != null)
				other.AddDamage (dealt);
		}
	}
}
