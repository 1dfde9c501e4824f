using UnityEngine;

/// <summary>
/// A boss fighter: stats from BossLevelData. Its strikes follow attackSequence (0 strike, 1 leaping strike,
/// 2 strike that flings the target away) at the attackInterval pauses, every hitInjuryCount hits stagger it for
/// hitInjuryDelay seconds, and its armor grows back once it has not been hit for armorHitTimeout seconds.
/// </summary>
[RequireComponent(typeof(Bot))]
public class Boss : BaseUnit {

	BossLevelData							bossData;
	int[]									sequence;
	float[]									intervals;
	int										attackIndex;
	int										hits;

	public void SetBossValues(BossLevelData data){
		bossData = data;
		levelData = new UnitLevelData { damage = data.damage, health = data.health, armor = data.armor, speed = data.speed };
		reach = data.meleeDistance;
		jumpSpeed = data.jump;
		sequence = System.Array.ConvertAll (data.attackSequence.Split ('-'), int.Parse);
		intervals = System.Array.ConvertAll (data.attackInterval.Split ('-'), s => float.Parse (s, System.Globalization.CultureInfo.InvariantCulture));
		InitHealth (data.health, data.armor);
	}

	// The boss shows no intro of its own here: GameController's intro wait ends on the skip.
	public void SkipIntro(){
	}

	public override void Attack(){
		if (!CanAct || Time.time < nextAttack)
			return;

		int kind = sequence [attackIndex % sequence.Length];
		nextAttack = Time.time + intervals [attackIndex % intervals.Length];
		attackIndex++;

		if (kind == 1) {
			Jump ();
		}

		BaseUnit target = Opponent;
		if (target && DistanceTo (target) <= reach) {
			target.AddDamage (levelData.damage);
			if (kind == 2) {
				target.Push (Mathf.Sign (target.MyTransform.position.x - MyTransform.position.x) * bossData.fling);
			}
		}
	}

	public override void AddDamage(float damage){
		base.AddDamage (damage);
		if (!isDead && bossData.hitInjuryCount > 0 && ++hits % bossData.hitInjuryCount == 0) {
			Hold (bossData.hitInjuryDelay);
		}
	}

	protected override void Update(){
		base.Update ();
		if (!isActive || GameStateManager.GamePaused.Value || armor >= baseArmor || Time.time - lastHitTime < bossData.armorHitTimeout)
			return;

		float regen = Mathf.Min (bossData.armorRegen * Time.deltaTime, baseArmor - armor);
		armorRegenerated += regen;
		SetState (health, armor + regen);
	}
}
