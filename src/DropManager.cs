/*
 * Each spawn picks its drop type from one roll, records it in two parallel lists (objects and
 * types, index i of one matching index i of the other), and counts it as dropped in both the round
 * and match analytics. CollectAndClearAllDrops credits every recorded type through GameSettings
 * and counts it as collected. DestroyDrops then empties both lists and restarts the timer. The exp
 * flag changes only when CheckCanGenerateExp is called.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Drops coins, gems and exp into the arena while a round is on (one every dropInterval seconds of unpaused
/// play, while canGenerate). A won round collects them into GameSettings' drop counters; a new round clears them.
/// </summary>
public class DropManager : Singleton<DropManager> {

	public bool								canGenerate = true;
	public GameObject						coinPrefab;
	public GameObject						diamondPrefab;
	public GameObject						expPrefab;
	public float							dropInterval = 5f;

	readonly List<GameObject>				drops = new List<GameObject>();
	readonly List<DropType>					dropTypes = new List<DropType>();
	bool									canGenerateExp = true;
	float									timer;

	void Update(){
		GameController gc = GameController.Instance;
		if (!canGenerate || gc == null || !gc.IsActive || GameStateManager.GamePaused.Value)
			return;

		timer += Time.deltaTime;
		if (timer < dropInterval)
			return;

		// The timer restarts from zero rather than keeping the overshoot, so each drop waits at
		// least a full dropInterval.
		timer = 0;
		float roll = Random.Range (0f, 1f);
		// Diamond below 0.1 (10%), exp from 0.1 to 0.4 (30%), otherwise coin; with exp blocked,
		// 0.25 falls through to coin, leaving coin 90%.
		DropType type = roll < 0.1f ? DropType.Diamond : (canGenerateExp && roll < 0.4f ? DropType.Exp : DropType.Coin);

		// Height and depth come from the player spawn point; only x is random between the arena
		// boundaries.
		Vector3 position = gc.playerSpawnPoint.position;
		position.x = Random.Range (gc.LeftBoundary, gc.RightBoundary);
		GameObject prefab = type == DropType.Coin ? coinPrefab : type == DropType.Diamond ? diamondPrefab : expPrefab;

		drops.Add (Instantiate (prefab, position, Quaternion.identity));
		dropTypes.Add (type);

		Count (GameSettings.Instance.gameAnalyticsData.round_data, type, false);
		Count (GameSettings.Instance.gameAnalyticsData.match_data, type, false);
	}

	public void CollectAndClearAllDrops(){
		// Credits every recorded type, whether or not its object still exists in the scene.
		for (int i = 0; i < dropTypes.Count; i++) {
			if (dropTypes [i] == DropType.Coin) {
				GameSettings.Instance.AddCoin ();
			} else if (dropTypes [i] == DropType.Diamond) {
				GameSettings.Instance.AddDiamond ();
			} else {
				GameSettings.Instance.AddExp ();
			}

			Count (GameSettings.Instance.gameAnalyticsData.round_data, dropTypes [i], true);
			Count (GameSettings.Instance.gameAnalyticsData.match_data, dropTypes [i], true);
		}

		DestroyDrops ();
	}

	public void DestroyDrops(){
		for (int i = 0; i < drops.Count; i++) {
			// Entries whose object was already destroyed compare equal to null in Unity and are
			// skipped.
			if (drops [i] != null) {
				Destroy (drops [i]);
			}
		}

		drops.Clear ();
		dropTypes.Clear ();
		// Resetting the timer makes the next round wait a full interval before its first drop.
		timer = 0;
	}

	// Exp drops only while the player is below the top rank.
	public void CheckCanGenerateExp(){
		List<RankData> ranks = GameSettings.Instance.ranksData;
		// An empty rank list never blocks exp.
		canGenerateExp = ranks.Count == 0 || GameSettings.Instance.playerData.exp < ranks [ranks.Count - 1].reqXP;
	}

	void Count(GameAnalyticsData.RoundData data, DropType type, bool collected){
		// A spawn is counted once here; collecting adds only to the collected counters.
		if (!collected) {
			data.random_drops_spawned++;
		}

		if (type == DropType.Coin) {
			if (collected) data.money_collected++; else data.money_dropped++;
		} else if (type == DropType.Diamond) {
			if (collected) data.gems_collected++; else data.gems_dropped++;
		} else {
			if (collected) data.xp_collected++; else data.xp_dropped++;
		}
	}
}
