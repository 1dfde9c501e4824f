using UnityEngine;

/// <summary>
/// The AI that drives a computer-controlled fighter while enabled through SetActive. Every reaction seconds
/// of its BotSelector's row it walks toward the other fighter until within reach (shooters shoot from
/// anywhere), strikes at most every attackDelay seconds (the unit's fire rate may also hold a strike back),
/// and fires its combo when the row allows combos.
/// </summary>
[RequireComponent(typeof(BotSelector))]
public class Bot : MonoBehaviour {

	BaseUnit								unit;
	BotSelector								selector;
	float									nextThink;
	float									nextAttack;

	void Awake(){
		unit = GetComponent<BaseUnit> ();
		selector = GetComponent<BotSelector> ();
	}

	public void SetActive(bool state){
		enabled = state;
		if (!state && unit) {
			unit.Move (0);
		}
	}

	void Update(){
		BaseUnit target = unit ? unit.Opponent : null;
		if (target == null || GameStateManager.GamePaused.Value || Time.time < nextThink)
			return;

		BotSettingsData settings = selector.settings;
		nextThink = Time.time + settings.reaction;

		float gap = target.MyTransform.position.x - unit.MyTransform.position.x;
		bool near = Mathf.Abs (gap) <= unit.reach * 0.8f;
		unit.Move (target.IsDead || near ? 0 : Mathf.Sign (gap));
		if (target.IsDead)
			return;

		if ((near || unit.projectilePrefab != null) && Time.time >= nextAttack) {
			unit.Attack ();
			nextAttack = Time.time + settings.attackDelay;
		}
		if (settings.combos) {
			unit.Combo ();
		}
	}
}
