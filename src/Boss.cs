using UnityEngine;

// A boss fighter: stats from BossLevelData; its armor grows back once it has not been hit for armorHitTimeout seconds.
[RequireComponent(typeof(Bot))]
public class Boss : BaseUnit {

	BossLevelData							bossData;
	bool									introSkipped;

	public void SetBossValues(BossLevelData data){
		bossData = data;
		InitHealth (data.health, data.armor);
	}

	public void SkipIntro(){
		introSkipped = true;
	}

	void Update(){
		if (!isActive || GameStateManager.GamePaused.Value || armor >= baseArmor || Time.time - lastHitTime < bossData.armorHitTimeout)
			return;

		float regen = Mathf.Min (bossData.armorRegen * Time.deltaTime, baseArmor - armor);
		armorRegenerated += regen;
		SetState (health, armor + regen);
	}
}
