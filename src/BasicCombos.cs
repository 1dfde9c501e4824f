using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A fighter's two combo attacks: their animations, damages and cooldowns, and the selected one. Fire
/// strikes the other fighter within twice its owner's reach (or shoots projectilePrefab) with the selected
/// combo's damage, then waits out that combo's cooldown.
/// </summary>
public class BasicCombos : MonoBehaviour {

	// Projectiles fired by combos; GameController destroys them at each round start.
	public static List<Projectile>			instantiatedProjectiles	= new List<Projectile>();

	public AnimationClip[]					comboClips				= new AnimationClip[2];
	public float[]							damages					= new float[2];
	public float[]							cooldowns				= new float[2];
	public int								selectedCombo;
	public Projectile						projectilePrefab;

	float									readyTime;

	public void SetValues(UnitLevelData stats, int selected){
		damages [0] = stats.combo1Dmg;
		damages [1] = stats.combo2Dmg;
		cooldowns [0] = stats.combo1Cooldown;
		cooldowns [1] = stats.combo2Cooldown;
		selectedCombo = Mathf.Clamp (selected, 0, 1);
		readyTime = 0;
	}

	public bool Fire(BaseUnit owner){
		float damage = damages [selectedCombo];
		if (damage <= 0 || Time.time < readyTime)
			return false;

		readyTime = Time.time + cooldowns [selectedCombo];
		BaseUnit target = owner.Opponent;
		if (projectilePrefab != null) {
			instantiatedProjectiles.Add (owner.Shoot (projectilePrefab, damage));
		} else if (target && owner.DistanceTo (target) <= owner.reach * 2) {
			target.AddDamage (damage);
		}
		return true;
	}
}
