using UnityEngine;
using System.Collections.Generic;

// A fighter's two combo attacks: their animations, damages and cooldowns, and the selected one.
public class BasicCombos : MonoBehaviour {

	// Projectiles fired by combos; GameController destroys them at each round start.
	public static List<Projectile>			instantiatedProjectiles	= new List<Projectile>();

	public AnimationClip[]					comboClips				= new AnimationClip[2];
	public float[]							damages					= new float[2];
	public float[]							cooldowns				= new float[2];
	public int								selectedCombo;

	public void SetValues(UnitLevelData stats, int selected){
		damages [0] = stats.combo1Dmg;
		damages [1] = stats.combo2Dmg;
		cooldowns [0] = stats.combo1Cooldown;
		cooldowns [1] = stats.combo2Cooldown;
		selectedCombo = selected;
	}
}
