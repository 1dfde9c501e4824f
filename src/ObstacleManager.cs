using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Spawns arena obstacles during a round: every spawnInterval seconds of unpaused play, while fewer than
/// GameController.obstaclesToSpawn are out, one row of the area's consumables table may come up (a row's
/// spawnConsumable chance while the player's active consumables last, else its spawnStandart chance). Boss
/// fights and two-player games use no consumables.
/// </summary>
public class ObstacleManager : Singleton<ObstacleManager> {

	public BaseObstacle[]					obstaclePrefabs;		// indexed by Consumables
	public float							spawnInterval = 6f;

	[HideInInspector] public int			usedConsumables;
	// A challenge reports each round's consumables (request 47): those of the earlier rounds are counted here.
	int										usedBefore;

	readonly List<BaseObstacle>				spawned = new List<BaseObstacle>();
	Coroutine								spawning;

	public int GetUsedConsumables(){
		return usedConsumables;
	}

	public void Reset(){
		if (GameSettings.Instance.isChallengeGame) {
			usedBefore += usedConsumables;
			usedConsumables = 0;
		}
		StopSpawning ();
		CleanupToPool ();

		if (GameSettings.obstacles) {
			spawning = StartCoroutine (IE_Spawn ());
		}
	}

	public void StopSpawning(){
		if (spawning != null) {
			StopCoroutine (spawning);
			spawning = null;
		}
	}

	public void CleanupToPool(){
		for (int i = 0; i < spawned.Count; i++) {
			if (spawned [i] != null) {
				spawned [i].gameObject.SetActive (false);
			}
		}
	}

	IEnumerator IE_Spawn(){
		float t = 0;
		while (true) {
			if (!GameStateManager.GamePaused.Value) {
				t += Time.deltaTime;
			}

			if (t >= spawnInterval) {
				t = 0;
				TrySpawn ();
			}
			yield return null;
		}
	}

	void TrySpawn(){
		GameSettings gs = GameSettings.Instance;
		ConsumableData[] table = gs.isChallengeGame ? gs.challengeConsumablesData : gs.consumablesData;

		if (table == null || table.Length == 0 || spawned.FindAll (o => o && o.gameObject.activeSelf).Count >= GameController.Instance.obstaclesToSpawn)
			return;

		int available = gs.isChallengeGame ? gs.GetChallengeData (gs.challengeGameData.challengeType).GetMyPlayerData ().consumables - usedBefore : (gs.isLocalMultiplayerGame || gs.isOnlineMultiplayerGame || gs.selectedTournament < 0 ? 0 : gs.Area.activeConsumables);
		bool fromConsumable = usedConsumables < available;
		int start = Random.Range (0, table.Length);

		for (int i = 0; i < table.Length; i++) {
			ConsumableData row = table [(start + i) % table.Length];

			if (!gs.isChallengeGame && row.area != gs.selectedArea)
				continue;

			if (Random.Range (0f, 1f) < (fromConsumable ? row.spawnConsumable : row.spawnStandart)) {
				if (Spawn (row) && fromConsumable) {
					usedConsumables++;
				}
				return;
			}
		}
	}

	bool Spawn(ConsumableData row){
		int index = (int)row.type;
		if (obstaclePrefabs == null || index >= obstaclePrefabs.Length || obstaclePrefabs [index] == null)
			return false;

		BaseObstacle obstacle = spawned.Find (o => o && !o.gameObject.activeSelf && o.Data.type == row.type);
		if (obstacle == null) {
			obstacle = Instantiate (obstaclePrefabs [index]);
			spawned.Add (obstacle);
		}

		GameController gc = GameController.Instance;
		Vector3 position = gc.playerSpawnPoint.position;
		position.x = Random.Range (gc.LeftBoundary, gc.RightBoundary);

		obstacle.MyTransform.position = position;
		obstacle.Init (row);
		obstacle.gameObject.SetActive (true);
		return true;
	}
}
