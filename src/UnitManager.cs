using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Spawns the fighters of a round from Resources "Units/<prefab>" and keeps them until the next reset.
/// </summary>
public class UnitManager : Singleton<UnitManager> {

	readonly List<BaseUnit>					units = new List<BaseUnit>();

	public void ResetUnits(){
		for (int i = 0; i < units.Count; i++) {
			if (units [i] != null) {
				Destroy (units [i].gameObject);
			}
		}
		units.Clear ();
	}

	public BaseUnit SpawnUnit(string prefabPath, Team team){
		BaseUnit prefab = Resources.Load ("Units/" + prefabPath, typeof(BaseUnit)) as BaseUnit;
		BaseUnit unit = Instantiate (prefab);
		unit.team = team;
		units.Add (unit);
		return unit;
	}

	public bool SomebodyDead(){
		return units.Exists (u => u != null && u.IsDead);
	}
}
