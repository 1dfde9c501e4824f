/*
 * Runs one fight scene from the opening fade to the return to the menu. Start finds the spawn
 * points, camera spots and boundaries, then IE_FadeIntro fades the screen in and calls StartRound.
 * Each round, IE_StartRound calls Restart, which clears leftovers and spawns both fighters through
 * SpawnPlayers, plays the camera and fight intros, and then sets isActive. Update then watches for
 * a dead unit and calls EndRound, which plays an outro and starts the next round, or in challenge
 * games moves to the next challenger. Once either side's win count reaches starsCount, IE_EndGame
 * reports the results, plays the final outro and leaves for the afterscreen or the menu. The mode
 * flags in GameSettings (challenge, boss, online, local multiplayer, tournament) pick the
 * opponent, stats, controls and analytics at every step.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using RSG;

/// <summary>
/// Derives from the project's Singleton base. The inspector references and the private round state
/// below are shared by the coroutines that drive the round flow, so only one match runs at a time.
/// </summary>
public class GameController : Singleton<GameController> {

	public PauseManager				pauseManager;
	
	[Header("Spawn settings")]
	public int						obstaclesToSpawn					= 2;

	[Header("GUI references")]
	public Canvas 					guiCanvas;
	public RectTransform 			guiCanvasRect;
	public RectTransform 			consumableTauntContainer;
	public Image					fader;
	public GameObject				skipButton;

	[Header("Prefabs Settings")]
	public BaseUnit[]				units;
	/// <summary>
	/// Start overwrites both inspector values with the scene objects named PlayerSpawnPoint and
	/// EnemySpawnPoint. In online games the master client puts its own unit at playerSpawnPoint and
	/// the other client swaps the two points.
	/// </summary>
	public Transform				playerSpawnPoint;
	public Transform				enemySpawnPoint;
	
	[Header("Tap Controllers References")]
	public TapController			redTapController;
	public TapController			blueTapController;

	[Header("Boundaries Colliders")]
	[SerializeField] Transform				left;
	[SerializeField] Transform				right;
	[SerializeField] Transform				up;

	[Header("End Game References")]
	[SerializeField] Text					endGameText;
	[SerializeField] GameObject 			endFaderGO;
	[SerializeField] CanvasGroup			endFaderGroup;

	[Header("Star sprites references")]
	[SerializeField] Image[] 				myStars;
	[SerializeField] Image[] 				enemyStars;
	[SerializeField] GameObject	 			myStarsGO;
	[SerializeField] GameObject 			enemyStarsGO;
	[SerializeField] GameObject				infoPanel;

	[Header("FIntro/Outro")]
	[SerializeField] FightIntro				fightIntro;
	[SerializeField] EndOutro				endOutro;
	
	[Header("Boss intro")]
	[SerializeField] BossFightIntro			bossIntro;
	
	/// <summary>
	/// Each of these stays null when its scene object is missing. IE_FadeIntro then skips the
	/// camera flight, because its target test fails.
	/// </summary>
	private Transform						cameraSpot;
	private Transform						cameraSpot2;
	private Transform						cameraBossSpot;

	/// <summary>
	/// myWins and enemyWins count the rounds won by each side. starsCount is the number of wins
	/// needed; the match ends when either count equals it exactly.
	/// </summary>
	private int 							myWins;
	private int 							enemyWins;
	private int								starsCount;

	[Header("MP")]
	[SerializeField] GameObject				mpInfo;
	[SerializeField] UIFollow				p1Follow;
	[SerializeField] UIFollow				p2Follow;

	[Header("Other")]
	public Text								dmgOnOffText;

	public UnitCanvas						unitCanvasPrefab;

	public Afterscreen						afterscreenRef;


	/// <summary>
	/// Copied from GameSettings.debugAlone in Start. While it is true, CheckEndGame never ends the
	/// match and Update never ends a round.
	/// </summary>
	private bool 							debugAlone;
	/// <summary>
	/// Start sets this to false straight away. It is true only from the end of the fight intro in
	/// IE_StartRound until IE_EndRound or IE_EndGame clears it, and Update runs round logic only
	/// while it is true.
	/// </summary>
	private bool 							isActive = true;
	private bool							isBossFight;
	/// <summary>
	/// Makes IE_EndGame run its body once. Update keeps calling CheckEndGame every frame while a
	/// win count sits at starsCount, so without this guard the end sequence would restart each
	/// frame.
	/// </summary>
	private bool							gameEnded;
	/// <summary>
	/// Set after the first camera reset. Later rounds then skip the intro camera flight and the
	/// extra waits.
	/// </summary>
	private bool							cameraIntroPlayed;

	/// <summary>
	/// Written by AddPoint. It decides which outro IE_EndRound plays and whether TryCollectDrops
	/// collects the drops.
	/// </summary>
	private Team							lastRoundWins;

	/// <summary>
	/// Attached in the tournament and challenge branches of SpawnPlayers and by TutorialSpawnEnemy.
	/// Boss fights leave it null, so IE_StartRound activates the Bot found on the enemy instead.
	/// </summary>
	private Bot 							enemyBot;

	[HideInInspector] public TutorialManager			tutorial;

	/// <summary>
	/// Last counts sent to HealthBarController. UpdateStars pushes a count only when it differs
	/// from this cache.
	/// </summary>
	private int								lastMyWins;
	private int								lastEnemyWins;

	public bool								IsBossFight		{ get { return isBossFight; } }
	public bool								IsActive		{ get { return isActive; }	}

	private List<BaseObstacle> 				spawnedObstacles 					= new List<BaseObstacle>();
	private List<Projectile> 				spawnedProjectiles 					= new List<Projectile>();

	/// <summary>
	/// Both properties read whatever SpawnPlayers or the tutorial spawns last registered with
	/// CameraControl, so they change with every round.
	/// </summary>
	public BaseUnit							Player 							{ get { return CameraControl.Instance.Player; } }
	public BaseUnit							Enemy 							{ get { return CameraControl.Instance.Enemy; } }
	
	public float 							LeftBoundary 					{ get { return left.position.x; } }
	public float 							RightBoundary 					{ get { return right.position.x; } }
	public float 							UpBoundary 						{ get { return up.position.y; } }

	/// <summary>
	/// Set by SkipIntro. It ends the boss intro wait loop in IE_StartRound early.
	/// </summary>
	private bool							skipped;

	void Start () {

		// A fresh analytics object for each scene load. Update samples frame times into it, and
		// Restart replaces its round_data every round.
		GameSettings.Instance.gameAnalyticsData = new GameAnalyticsData();

		endFaderGO.SetActive (false);

		GameSettings.Instance.ResetDropData();

		if (GameSettings.Instance.isChallengeGame) {
			// Challenge games turn off drop generation for the whole scene.
			DropManager.Instance.canGenerate = false;
		}
		
		Debug.Log ("<color=green>Starting Scene: " + SceneManager.GetActiveScene ().name + "</color>");
		debugAlone = GameSettings.debugAlone;

		// These scene objects must exist: if Find returns null, reading .transform throws.
		playerSpawnPoint = GameObject.Find ("PlayerSpawnPoint").transform;
		enemySpawnPoint = GameObject.Find ("EnemySpawnPoint").transform;

		GameObject cameraSpotGO = GameObject.Find ("CameraSpot");
		if(cameraSpotGO){
			cameraSpot = cameraSpotGO.transform;
		}

		GameObject cameraSpotGO2 = GameObject.Find ("CameraSpot2");
		if(cameraSpotGO2){
			cameraSpot2 = cameraSpotGO2.transform;
		}

		GameObject cameraBossSpotGO = GameObject.Find ("CameraBossSpot");
		if(cameraBossSpotGO){
			cameraBossSpot = cameraBossSpotGO.transform;
		}

		// Like the spawn points, ScreenBoundaries and its three children must exist in the scene.
		Transform boundaries = GameObject.Find ("ScreenBoundaries").transform;
		left = boundaries.Find ("Left");
		right = boundaries.Find ("Right");
		up = boundaries.Find ("Up");

		left.gameObject.SetActive (false);
		right.gameObject.SetActive (false);
		up.gameObject.SetActive (false);

		// A negative tournament index outside challenge games means a boss fight. SpawnPlayers
		// uses the same test to spawn the area's boss.
		if (GameSettings.Instance.selectedTournament < 0 && !GameSettings.Instance.isChallengeGame) {
			isBossFight = true;
		}

		// Blocks the round logic in Update until IE_StartRound finishes the fight intro.
		isActive = false;

		// Only players whose tutorial state is past its first value, or local-only games, get the
		// automatic fade-in and first round. Otherwise the round flow is left to the public
		// Tutorial methods below.
		if ((int)GameSettings.Instance.saveData.tutorialState > 0 || GameSettings.Instance.isLocalGameOnly)
			StartCoroutine (IE_FadeIntro ());
	}

	/// <summary>
	/// Fades the opening black screen away and flies the camera to its intro spot, then starts the
	/// first round. The trophy counts are pushed to the HUD first so they show during the fade.
	/// </summary>
	IEnumerator IE_FadeIntro(){
		fader.enabled = true;
		InitStars ();
		HealthBarController.Instance.UpdatePlayerTrophies (myWins);
		HealthBarController.Instance.UpdateEnemyTrophies (enemyWins);
		
		yield return new WaitForSeconds (0.1f, true);

		ObstacleManager.Instance.CleanupToPool ();

		// Boss fights fly to cameraBossSpot. All other modes use cameraSpot, apart from the online
		// client that is not master.
		Transform toTarget = isBossFight ? cameraBossSpot : cameraSpot;

		if (!isBossFight) {
			AudioManager.Instance.PlayEffect (AudioGame.Instance.normalStart, false);
		}

		if (!cameraIntroPlayed && toTarget) {

			// Single-player flies to toTarget. Online play ignores it: the master goes to
			// cameraSpot and the other client to cameraSpot2, matching their swapped spawn sides.
			// Local multiplayer gets no flight here.
			if (!GameSettings.Instance.isLocalMultiplayerGame && !GameSettings.Instance.isOnlineMultiplayerGame) {
				CameraControl.Instance.SetActive (false);
				CameraControl.Instance.GoToTarget (toTarget, 0, 45);
			} else if (GameSettings.Instance.isOnlineMultiplayerGame) {
				CameraControl.Instance.SetActive (false);

				if (PhotonNetwork.isMasterClient) {
					CameraControl.Instance.GoToTarget (cameraSpot, 0, 45);
				} else {
					CameraControl.Instance.GoToTarget (cameraSpot2, 0, 45);
				}
			}

		}

		// t rises by twice the frame time, so the fader's alpha falls from 1 to 0 in about half a
		// second. At 60 fps that is about 30 frames.
		float t = 0;
		while (t < 1) {
			t += Time.deltaTime * 2;
			Functions.SetColorAlpha (fader, 1-t);
			yield return null;
		}

		this.fader.enabled = false;

		StartRound ();
	}

	/// <summary>
	/// Sets how many round wins end the match: 1 in challenge games, 2 online, and otherwise
	/// GameSettings.GetStars. Any value below 1 is raised to 1 with an error log, so CheckEndGame
	/// can still be satisfied.
	/// </summary>
	void InitStars(){
		if (GameSettings.Instance.isChallengeGame) {
			starsCount = 1;
		} else if (GameSettings.Instance.isOnlineMultiplayerGame) {
			starsCount = 2;
		} else {
			starsCount = GameSettings.Instance.GetStars ();
		}

		if (starsCount < 1) {
			starsCount = 1;
			Debug.LogError ("Blbe nastaveny pocet hvezd! < 1");
		}

		HealthBarController.Instance.SetStarsCount (starsCount);

		UpdateStars ();
	}


	void Update(){

		// While paused, no frame time reaches analytics and no round or match checks run.
		if (GameStateManager.GamePaused.Value)
			return;

		// Round and match data sample the same delta. round_data is replaced each round in
		// Restart, while match_data lasts for the whole scene.
		GameSettings.Instance.gameAnalyticsData.round_data.SampleDeltaTime(Time.deltaTime);
		GameSettings.Instance.gameAnalyticsData.round_data.AddRoundDuration(Time.deltaTime);

		GameSettings.Instance.gameAnalyticsData.match_data.SampleDeltaTime(Time.deltaTime);
		GameSettings.Instance.gameAnalyticsData.match_data.AddRoundDuration(Time.deltaTime);

		// When the online opponent has left, the local player is given the full win count.
		// CheckEndGame then ends the match as a win, and gameEnded stops this from repeating every
		// frame.
		if (GameSettings.Instance.isOnlineMultiplayerGame && PhotonNetwork.otherPlayers.Length == 0) {
			myWins = starsCount;
			CheckEndGame ();
		}

		if(isActive){
			UpdateStars ();
			CheckEndGame();

			// With debugAlone set, rounds never end on their own.
			if(debugAlone) return;

			// IE_EndRound clears isActive before its first yield, so this fires once per death. If
			// the deciding point was already added, IE_EndGame has cleared GameStarted during
			// CheckEndGame above, so no further round starts.
			if(UnitManager.Instance.SomebodyDead() && GameStateManager.GameStarted)
				EndRound();
		}
	}

	/// <summary>
	/// Drops are collected only when the player won the last round, and never in local multiplayer.
	/// </summary>
	void TryCollectDrops(){
		Debug.Log($"<color=orange>Trying to to collectDrops. lastRoundWins = {lastRoundWins} and isMP = {GameSettings.Instance.isLocalMultiplayerGame}</color>");
		if(!GameSettings.Instance.isLocalMultiplayerGame && lastRoundWins == Team.Player) DropManager.Instance.CollectAndClearAllDrops ();
	}

	void UpdateStars(){
		if (lastMyWins != myWins) {
			HealthBarController.Instance.UpdatePlayerTrophies (myWins);
			lastMyWins = myWins;
		}

		if (lastEnemyWins != enemyWins) {
			HealthBarController.Instance.UpdateEnemyTrophies (enemyWins);
			lastEnemyWins = enemyWins;
		}
	}

	/// <summary>
	/// Challenge games are excluded here; they end through NextChallenger once no opponent is left.
	/// </summary>
	void CheckEndGame(){
		if(debugAlone) return;

		if(myWins == starsCount || enemyWins == starsCount){
			if (!GameSettings.Instance.isChallengeGame) {
				StartCoroutine(IE_EndGame(false));
			}
		}
	}
	
	/// <summary>
	/// Points are ignored after IE_EndGame sets GameStarted to false. This also fixes lastRoundWins
	/// for the outro and drop logic.
	/// </summary>
	public void AddPoint(Team t){
		if(GameStateManager.GameStarted) {
			if(t == Team.Player){
				myWins++;
				lastRoundWins = Team.Player;
			}else{
				enemyWins++;
				lastRoundWins = Team.Enemy;
			}
		}
	}

	/// <summary>
	/// Total of decided rounds, for example 2 after a 1–1 score.
	/// </summary>
	public int PointsCount(){
		return myWins + enemyWins;
	}

	/// <summary>
	/// Spawns and configures both fighters for one round, picking the opponent, stats, collision
	/// layers, AI and controls from the game mode, then registers both with CameraControl and the
	/// tap controllers.
	/// </summary>
	void SpawnPlayers(){
		// Clears the previous round's units before new ones are spawned, because Restart calls
		// this every round.
		UnitManager.Instance.ResetUnits ();

		BaseUnit player = UnitManager.Instance.SpawnUnit (GameSettings.Instance.GetSelectedUnit (0), Team.Player);
		// The master client, or any offline game, stands at playerSpawnPoint. The other online
		// client stands at enemySpawnPoint, so both clients agree on which side each character
		// occupies.
		player.MyTransform.position = PhotonNetwork.isMasterClient || !GameSettings.Instance.isOnlineMultiplayerGame ? playerSpawnPoint.position : enemySpawnPoint.position;
		player.team = Team.Player;
		UnitLevelData playerData = GameSettings.Instance.GetPlayerSelectedUnitLevelData(0);

		if (GameSettings.Instance.isChallengeGame) {
			// Challenge games start the player with zero armor, as they do the opponent further
			// down.
			playerData.armor = 0;
		}

		player.SetDefaultValues (playerData, GameSettings.Instance.GetPlayerSelectedUnitData (0));

		BaseUnit enemy = null;
		// Filled only in the local multiplayer branch. The combo button check at the end reads it,
		// and in the other modes it keeps its default values.
		UnitLevelData combos = new UnitLevelData ();

		// Opponent prefab, tested in this order: the area boss, the challenge opponent's
		// top-scoring character, the online opponent's character, the regular single-player
		// opponent, then the second local player's unit.
		if (GameSettings.Instance.selectedTournament < 0 && !GameSettings.Instance.isChallengeGame) {
			enemy = UnitManager.Instance.SpawnUnit (GameSettings.Instance.GetBoss (GameSettings.Instance.selectedArea), Team.Enemy);
		} else if (GameSettings.Instance.isChallengeGame) {

			enemy = UnitManager.Instance.SpawnUnit (GameSettings.Instance.challengeGameData.GetOpponentPlayerData().GetCharPrefabForBiggestScore(), Team.Enemy);

		}else if (GameSettings.Instance.isOnlineMultiplayerGame) {
			
			// Reads the opponent's custom properties, so the Photon room must still hold another
			// player here.
			int enemyUnitID = (int)PhotonNetwork.otherPlayers[0].CustomProperties["characterID"];

			//Berem vzdy PhotonNetwork.otherPlayers[0].CustomProperties["characterID"]; Pretoze cez tento network metodu ide
			enemy = UnitManager.Instance.SpawnUnit (GameSettings.Instance.GetUnitPrefab(enemyUnitID), Team.Enemy);
			// PhotonViews are added at runtime. Each takes the view ID its owner published as
			// allocatedViewID, observes the unit component and syncs unreliably on change.
			PhotonView playerPhotonView = player.gameObject.AddComponent<PhotonView>();
			PhotonView enemyPhotonView = enemy.gameObject.AddComponent<PhotonView>();

			playerPhotonView.viewID = (int)PhotonNetwork.player.CustomProperties["allocatedViewID"];
			playerPhotonView.ObservedComponents = new List<Component>() { player };
			playerPhotonView.synchronization = ViewSynchronization.UnreliableOnChange;
			player.photonView = playerPhotonView;

			enemyPhotonView.viewID = (int)PhotonNetwork.otherPlayers[0].CustomProperties["allocatedViewID"];
			enemyPhotonView.ObservedComponents = new List<Component>() { enemy };
			enemyPhotonView.synchronization = ViewSynchronization.UnreliableOnChange;
			enemy.photonView = enemyPhotonView;

		} else if (!GameSettings.Instance.isLocalMultiplayerGame) {
			enemy = UnitManager.Instance.SpawnUnit (GameSettings.Instance.GetOpponent(), Team.Enemy);
		} else {
			enemy = UnitManager.Instance.SpawnUnit (GameSettings.Instance.GetSelectedUnit (1), Team.Enemy);

			UnitLevelData player0 = GameSettings.Instance.GetPlayerSelectedUnitLevelData(0);
			UnitLevelData player1 = GameSettings.Instance.GetPlayerSelectedUnitLevelData(1);

			// Both local players fight with the level data of whichever player has more damage,
			// and both use player 0's unit data. For example, damages 3 and 5 give both units
			// player 1's level data. Both combo cooldowns are then set to 8 on each unit.
			combos = (player0.damage > player1.damage) ? player0 : player1;

			player.SetDefaultValues(combos, GameSettings.Instance.GetPlayerSelectedUnitData (0));
			enemy.SetDefaultValues(combos, GameSettings.Instance.GetPlayerSelectedUnitData (0));
			player.combos.cooldowns[0] = player.combos.cooldowns[1] = enemy.combos.cooldowns[0] = enemy.combos.cooldowns[1] = 8;
		}

		// Mirror of the player's placement: the non-master online client puts the opponent at
		// playerSpawnPoint.
		enemy.MyTransform.position = PhotonNetwork.isMasterClient || !GameSettings.Instance.isOnlineMultiplayerGame ? enemySpawnPoint.position : playerSpawnPoint.position;

		// Every collider on the enemy moves to an enemy layer. PlayerOnlyCollision colliders
		// become EnemyOnlyCollision and all others become Enemy, whatever layer they had.
		Collider[] enemyColliders = enemy.GetComponentsInChildren<Collider>();
		for(int i=0; i<enemyColliders.Length; i++){
			if(enemyColliders[i].gameObject.layer == LayerMask.NameToLayer("PlayerOnlyCollision")){
				enemyColliders[i].gameObject.layer = LayerMask.NameToLayer("EnemyOnlyCollision");
			}else{
				enemyColliders[i].gameObject.layer = LayerMask.NameToLayer("Enemy");
			}
		}

		enemy.team = Team.Enemy;

		// Tournament opponents get their own stats and a Bot, which expects a BotSelector on the
		// same object. The Bot stays inactive until IE_StartRound enables it after the fight
		// intro.
		if (!GameSettings.Instance.isLocalMultiplayerGame && !GameSettings.Instance.isOnlineMultiplayerGame && GameSettings.Instance.selectedTournament > -1) {
			enemy.SetDefaultValues (GameSettings.Instance.GetOpponentSelectedUnitLevelData(), GameSettings.Instance.GetOpponentSelectedUnitData());
			enemyBot = enemy.gameObject.AddComponent<Bot> ();
			enemyBot.GetComponent<BotSelector> ().SetBotLevel (GameSettings.Instance.GetBotLevel ());
			enemyBot.SetActive(false);
		}else if(!GameSettings.Instance.isLocalMultiplayerGame){
			if(GameSettings.Instance.isChallengeGame){
				ChallengeGameData chgd = GameSettings.Instance.challengeGameData;
				ChallengePlayerData chpd = chgd.GetOpponentPlayerData();
				// The challenge opponent is rebuilt from their highest-scoring character. Its
				// level is 1-based, hence the -1 index into levelData, and its armor is zeroed
				// like the player's.
				int biggestPlayerID = chpd.GetCharIDForBiggestScore();
				int biggestPlayerLevel = chpd.GetLevelForBiggestScore();
				UnitData opp = GameSettings.Instance.GetUnitData(biggestPlayerID);
				opp.skinIndex = chpd.skin;

				UnitLevelData oppData = opp.levelData[biggestPlayerLevel-1];
				oppData.armor = 0;

				enemy.SetDefaultValues (oppData, opp);

				enemyBot = enemy.gameObject.AddComponent<Bot> ();
				if (chgd.challengeType == ChallengeType.Main) {
					// Main challenges scale the bot with opponent and round: min(10, opponentIndex
					// + 1 + 4 * roundIndex). Opponent 2 in round 1 gives 3 + 4 = 7; in round 2, 3
					// + 8 = 11 is capped to 10. Other challenge types always use 10.
					enemyBot.GetComponent<BotSelector> ().SetBotLevel (Mathf.Min(10, (chgd.opponentIndex+1)+4*chgd.roundIndex));
				} else {
					enemyBot.GetComponent<BotSelector> ().SetBotLevel (10);
				}

				enemyBot.SetActive (false);

				player.unitCanvasPrefab = enemy.unitCanvasPrefab = unitCanvasPrefab;

			}else if(GameSettings.Instance.isOnlineMultiplayerGame){

				int enemyUnitID = (int)PhotonNetwork.otherPlayers[0].CustomProperties["characterID"];
				int enemyUnitLevel = (int)PhotonNetwork.otherPlayers[0].CustomProperties["characterLevel"];

				UnitData enemyUnitDefaultData = GameSettings.Instance.GetUnitData(enemyUnitID);
				enemyUnitDefaultData.Level = enemyUnitLevel+1; //Lebo tu je to 0-9
				enemyUnitDefaultData.skinIndex = (int)PhotonNetwork.otherPlayers[0].CustomProperties["skinID"];
				enemyUnitDefaultData.SelectedCombo = (int)PhotonNetwork.otherPlayers[0].CustomProperties["comboID"];

				// Online fighters share one stat block: the level data of the side with more
				// damage, with each combo damage taken as the larger of the two. For example,
				// player damage 6, combo1 20, combo2 5 against enemy damage 4, combo1 15, combo2 9
				// gives the player's block with combo1 20 and combo2 9.
				UnitLevelData playerUnitData = playerData;
				UnitLevelData enemyUnitData = enemyUnitDefaultData.GetLevelData(enemyUnitLevel);
				UnitLevelData selectedStats = (playerUnitData.damage > enemyUnitData.damage) ? playerUnitData : enemyUnitData;
				selectedStats.combo1Dmg = playerUnitData.combo1Dmg > enemyUnitData.combo1Dmg ? playerUnitData.combo1Dmg : enemyUnitData.combo1Dmg;
				selectedStats.combo2Dmg = playerUnitData.combo2Dmg > enemyUnitData.combo2Dmg ? playerUnitData.combo2Dmg : enemyUnitData.combo2Dmg;

				player.SetDefaultValues(selectedStats, GameSettings.Instance.GetPlayerSelectedUnitData (0));
				enemy.SetDefaultValues(selectedStats, enemyUnitDefaultData );

				player.combos.cooldowns[0] = player.combos.cooldowns[1] = enemy.combos.cooldowns[0] = enemy.combos.cooldowns[1] = 8;
			}else{

				// The boss levels up once bossPlays passes its threshold: 0 while bossLevel is 0,
				// otherwise bossLevel + 1. At level 1 the threshold is 2, so a bossPlays of 3
				// resets plays to 0 and raises the level to 2. IE_EndGame adds one play per boss
				// win.
				if(GameSettings.Instance.Area.bossPlays > (GameSettings.Instance.Area.bossLevel == 0 ? 0 : GameSettings.Instance.Area.bossLevel+1)){
					GameSettings.Instance.areas[GameSettings.Instance.selectedArea].bossPlays = 0;
					GameSettings.Instance.areas[GameSettings.Instance.selectedArea].bossLevel++;
				
				}

				(enemy as Boss).SetBossValues(GameSettings.Instance.GetBossLevelData(GameSettings.Instance.selectedArea,GameSettings.Instance.Area.bossLevel));
			}
		}

		// After this, the Player and Enemy properties of this class resolve to these new units.
		CameraControl.Instance.Player = player;
		CameraControl.Instance.Enemy = enemy;

		CameraControl.Instance.UpdateCameraPos (true);

		// On a single device the tap controls drive the player and the enemy gets JoyWalkSwing.
		// Online, the first tap controller's controller is disabled and the opponent gets a manual
		// animator chosen by its character ID, below 200 or not.
		if (!GameSettings.Instance.isLocalMultiplayerGame) {
			TapControllerManager.Instance.SetControlledUnit (player);

			if (GameSettings.Instance.isOnlineMultiplayerGame) {
				enemy.controllerType = ControllerType.JoyWalkSwing;
				TapControllerManager.Instance.tapControllers[0].controller.enabled = false;

				int enemyUnitID = (int)PhotonNetwork.otherPlayers[0].CustomProperties["characterID"];

				if (enemyUnitID < 200) {
					enemy.MyAnimatorManager.SetAnimatorController(TapControllerManager.Instance.middleSkinnyControllers.manualController);
				} else {
					enemy.MyAnimatorManager.SetAnimatorController(TapControllerManager.Instance.fatControllers.manualController);
				}
			} else {
				enemy.controllerType = ControllerType.JoyWalkSwing;
			}

			// && binds tighter than ||, so the combo button is hidden when the player has no
			// combos or when both combo damages are 0.
			if (player.combos == null || GameSettings.Instance.GetPlayerSelectedUnitLevelData(0).combo1Dmg == 0 && GameSettings.Instance.GetPlayerSelectedUnitLevelData(0).combo2Dmg == 0) {
				redTapController.comboButton.buttonTransform.gameObject.SetActive(false);
			}
		} else {
			// Both local players use the multiplayer control scheme from GameSettings. The red and
			// blue controllers are taken from the manager so the rest of the round flow can
			// address them.
			player.controllerType = GameSettings.Instance.multiplayerControls;
			enemy.controllerType = GameSettings.Instance.multiplayerControls;

			TapControllerManager.Instance.SetPlayer1ControlledUnit (player);
			TapControllerManager.Instance.SetPlayer2ControlledUnit (enemy);

			redTapController = TapControllerManager.Instance.Player1;
			blueTapController = TapControllerManager.Instance.Player2;

			// Uses the merged stats chosen above, so the buttons are hidden for both players
			// together.
			if (enemy.combos == null || player.combos == null || combos.combo1Dmg == 0 && combos.combo2Dmg == 0) {
				redTapController.comboButton.buttonTransform.gameObject.SetActive (false);
				blueTapController.comboButton.buttonTransform.gameObject.SetActive (false);
			}
		}
	}

	/// <summary>
	/// Tutorial-only spawn of the player alone, immortal and with its buttons disabled. No enemy is
	/// registered with CameraControl here.
	/// </summary>
	public void TutorialSpawnPlayer(){
		UnitManager.Instance.ResetUnits ();

		BaseUnit player = UnitManager.Instance.SpawnUnit (GameSettings.Instance.GetSelectedUnit (0), Team.Player);
		player.MyTransform.position = playerSpawnPoint.position;
		player.team = Team.Player;
		player.SetDefaultValues (GameSettings.Instance.GetPlayerSelectedUnitLevelData(0),GameSettings.Instance.GetPlayerSelectedUnitData (0));


		CameraControl.Instance.Player = player;

		CameraControl.Instance.UpdateCameraPos (true);
		TapControllerManager.Instance.SetControlledUnit (player);

		if (player.combos == null || GameSettings.Instance.GetPlayerSelectedUnitLevelData(0).combo1Dmg == 0 && GameSettings.Instance.GetPlayerSelectedUnitLevelData(0).combo2Dmg == 0) {
			redTapController.comboButton.buttonTransform.gameObject.SetActive(false);
		}

		redTapController.SetButtonsActiveState (false);
		player.SetImmortal (true);
	}

	/// <summary>
	/// Same setup as the tournament path of SpawnPlayers: opponent prefab, enemy collision layers,
	/// opponent stats and an inactive Bot.
	/// </summary>
	public void TutorialSpawnEnemy(){
		BaseUnit enemy = null;

		enemy = UnitManager.Instance.SpawnUnit (GameSettings.Instance.GetOpponent (), Team.Enemy);
		enemy.MyTransform.position = enemySpawnPoint.position;

		Collider[] enemyColliders = enemy.GetComponentsInChildren<Collider>();
		for(int i=0; i<enemyColliders.Length; i++){
			if(enemyColliders[i].gameObject.layer == LayerMask.NameToLayer("PlayerOnlyCollision")){
				enemyColliders[i].gameObject.layer = LayerMask.NameToLayer("EnemyOnlyCollision");
			}else{
				enemyColliders[i].gameObject.layer = LayerMask.NameToLayer("Enemy");
			}
		}

		enemy.team = Team.Enemy;
		enemy.SetDefaultValues (GameSettings.Instance.GetOpponentSelectedUnitLevelData(), GameSettings.Instance.GetOpponentSelectedUnitData());
		enemyBot = enemy.gameObject.AddComponent<Bot> ();
		enemyBot.GetComponent<BotSelector> ().SetBotLevel (GameSettings.Instance.GetBotLevel ());
		enemyBot.SetActive (false);

		CameraControl.Instance.Enemy = enemy;
	}

	public void TutorialResetPlayerPosition(){
		CameraControl.Instance.Player.MyTransform.position = playerSpawnPoint.position;
	}

	/// <summary>
	/// StartRound runs Restart synchronously up to its first yield, and Restart calls SpawnPlayers.
	/// So the units spawned by the tutorial methods are replaced, and the immortality below applies
	/// to the newly spawned player.
	/// </summary>
	public void TutorialPrepareFight(){
		StartRound ();
		InitStars ();
		CameraControl.Instance.Player.SetImmortal (true);
	}

	public void TutorialCamera(){
		StartCoroutine (IE_TutorialCamera ());
	}

	/// <summary>
	/// Flies to cameraSpot, then after 1.5 s resets the camera unless an intro already did. After
	/// another 0.7 s the player is activated.
	/// </summary>
	IEnumerator IE_TutorialCamera(){
		CameraControl.Instance.SetActive (false);
		CameraControl.Instance.GoToTarget (cameraSpot, 0, 45);

		yield return new WaitForSeconds(1.5f, true);

		if (!cameraIntroPlayed) {
			cameraIntroPlayed = true;
			CameraControl.Instance.ResetCamera (1.5f);
		}

		yield return new WaitForSeconds(0.7f, true);

		CameraControl.Instance.Player.SetActive (true);
	}

	public void EndRound(){
		StartCoroutine(IE_EndRound());
	}

	/// <summary>
	/// Ends one round. It stops input and obstacle spawning, sends challenge consumable usage,
	/// plays the right outro and logs tournament analytics. After one more second it starts the
	/// next round, or the next challenger in challenge games.
	/// </summary>
	IEnumerator IE_EndRound(){
		if (GameSettings.Instance.isOnlineMultiplayerGame) {
			// The player's scene-loaded state is cleared here and set back to true in
			// IE_StartRound before the wait on both players' sceneReady properties.
			PhotonController.Instance.SetPlayerSceneLoaded(false);
		}

		TryCollectDrops ();

		// Cleared before the first yield, so Update stops its round checks in the same frame.
		isActive = false;
		redTapController.SetButtonsActiveState (false);
		redTapController.Reset ();
		ObstacleManager.Instance.StopSpawning ();

		if (blueTapController) {
			blueTapController.SetButtonsActiveState (false);
			blueTapController.Reset ();
		}

		if (!GameSettings.Instance.isLocalMultiplayerGame) {

			string result = String.Empty;

			if (GameSettings.Instance.isChallengeGame) {
				
				int oppID = GameSettings.Instance.challengeGameData.GetOpponentPlayerData ().playerID;
				int combosUsed = ObstacleManager.Instance.usedConsumables;
				int ChallengeID = GameSettings.Instance.challengeGameData.challengeID;
				ChallengeType chType = GameSettings.Instance.challengeGameData.challengeType;

				DatabaseHandler.Instance.RequestConsumeChalengeConsumables(oppID, combosUsed, ChallengeID, (int)chType);
			}

			if (lastRoundWins == Team.Player) {
				result = "win";

				
				// A flawless round is won without damage, outside challenges and after the
				// tutorial. It earns the exp bonus and waits for the flawless outro; other wins
				// start the round-win outro without waiting.
				if (!CameraControl.Instance.Player.IsDamaged && !GameSettings.Instance.isChallengeGame && GameSettings.Instance.saveData.tutorialState != TutorialState.NotPlayed) {

					GameSettings.Instance.dropCollectedData.expBonus += GameSettings.flawlessExpBonus;


					yield return endOutro.PlayFlawless ();
				} else {
					endOutro.PlayRoundWin ();
				}
			} else {
				result = "loss";
				endOutro.PlayDefeat ();

			}
			

			
			// Only tournament rounds report round-end analytics. Health values are multiplied by
			// 10 and truncated to int.
			if(GameSettings.Instance.selectedTournament > -1) {

				Dictionary<String, object> par = new Dictionary<string, object>
				{

					{ "combos_used", GameSettings.Instance.gameAnalyticsData.round_data.combos_used },
					{ "combos_against", GameSettings.Instance.gameAnalyticsData.round_data.combos_used_against },
					{ "rounds_won", myWins },
					{ "rounds_lost", enemyWins },
					{ "round_result", result },
					{ "round_duration", GameSettings.Instance.gameAnalyticsData.round_data.round_duration },
					{ "char_end_health", (int)(Player.Health *10f) },
					{ "enemy_end_health", (int)(Enemy.Health*10f) },
					{ "average_fps", GameSettings.Instance.gameAnalyticsData.round_data.average_fps },
					{ "char_armor_end", (int)Player.Armor},
					{ "char_armor_regenerated", (int)Player.ArmorRegenerated },
					{ "enemy_armor_end", (int)Enemy.Armor },
					{ "enemy_armor_regenerated", (int)Enemy.ArmorRegenerated},
					{ "money_dropped", GameSettings.Instance.gameAnalyticsData.round_data.money_dropped },
					{ "money_collected", GameSettings.Instance.gameAnalyticsData.round_data.money_collected },
					{ "xp_dropped", GameSettings.Instance.gameAnalyticsData.round_data.xp_dropped },
					{ "xp_collected", GameSettings.Instance.gameAnalyticsData.round_data.xp_collected },
					{ "gems_dropped", GameSettings.Instance.gameAnalyticsData.round_data.gems_dropped },
					{ "gems_collected", GameSettings.Instance.gameAnalyticsData.round_data.gems_collected },
					{ "random_drops_spawned", GameSettings.Instance.gameAnalyticsData.round_data.random_drops_spawned },
					{ "random_drops_char_damage", GameSettings.Instance.gameAnalyticsData.round_data.random_drops_char_damage*10f },
					{ "random_drops_enemy_damage", GameSettings.Instance.gameAnalyticsData.round_data.random_drops_enemy_damage*10f },
					{ "traps_affected_user", GameSettings.Instance.gameAnalyticsData.round_data.traps_affected_user },
					{ "traps_affected_enemy",  GameSettings.Instance.gameAnalyticsData.round_data.traps_affected_enemy }
				};
				Debug.Log("roundend-540");
				Analytics.Instance.RoundEnd(par);
			} 

		} else {
			
			if (lastRoundWins == Team.Player) {
				endOutro.PlayP1Win ();
			} else {
				endOutro.PlayP2Win ();
			}
		}
		
		yield return new WaitForSeconds(1, true);

		if (GameSettings.Instance.isChallengeGame) {
			NextChallenger ();
		} else {
			StartRound ();
		}
	}

	/// <summary>
	/// Hides the skip button and ends the boss intro wait in IE_StartRound on its next frame. A
	/// Boss enemy is also told to skip its own intro.
	/// </summary>
	public void SkipIntro(){
		skipped = true;
		skipButton.SetActive (false);

		if (Enemy is Boss) {
			(Enemy as Boss).SkipIntro();
		}
	}

	public void StartRound(){
		StartCoroutine (IE_StartRound ());
	}

	/// <summary>
	/// Prepares and opens one round: respawns the units, plays the first-round intros, syncs online
	/// players, then enables input, AI and obstacles, and logs round-start analytics. The aiming
	/// guide is hidden until the fight begins.
	/// </summary>
	IEnumerator IE_StartRound(){
		Restart ();

		var savedGuideState = GameSettings.showGuide;
		GameSettings.showGuide = false;
		fader.enabled = false;

		// In the first local multiplayer round the info panel's two labels follow the two units
		// until FadeMPInfo hides it.
		if (!cameraIntroPlayed && GameSettings.Instance.isLocalMultiplayerGame) {
			mpInfo.SetActive (true);
			p1Follow.objectToFollow = redTapController.controlledUnit.MyTransform;
			p2Follow.objectToFollow = blueTapController.controlledUnit.MyTransform;
		}

		redTapController.SetButtonsActiveState (false);

		if (blueTapController) {
			blueTapController.SetButtonsActiveState (false);
		}

		// The boss intro runs only in the first round of a boss fight. The skip button appears
		// only if a boss fight was played before; the first time, the flag is saved instead.
		if (myWins == 0 && enemyWins == 0 && isBossFight) {

			yield return new WaitForSeconds(0.2f, true);

			if (GameSettings.Instance.saveData.playedBossFight) {
				skipButton.SetActive (true);
			} else {
				GameSettings.Instance.saveData.playedBossFight = true;
				GameSettings.Instance.shouldUpdateSavedStates = true;
				GameSettings.Instance.SaveAll();
			}

			// Waits 7.8 s of unpaused time. Paused frames are spent in the inner loop without
			// counting down, and SkipIntro cuts the wait short.
			float wait = 7.8f;
			while (wait > 0) {
				while (GameStateManager.GamePaused.Value) {
					yield return null;
				}

				wait -= Time.deltaTime;

				if(skipped){
				
					break;
				}

				yield return null;
			}

			cameraIntroPlayed = true;
			CameraControl.Instance.ResetCamera(1.5f);

			yield return new WaitForSeconds(1f, true);

			bossIntro.Play();
			AudioManager.Instance.PlayEffect(AudioGame.Instance.bossStart, false);
		}

		if (!cameraIntroPlayed) {
			yield return new WaitForSeconds (1, true);
		}

		//Dame to tu kvoli tomu camera dropu na SP, aby sme mohli dat pauzu pocas prveho bossa a kamera sa nepokazila
		if (!cameraIntroPlayed) {
			cameraIntroPlayed = true;
			if (!GameSettings.Instance.isLocalMultiplayerGame) {
				CameraControl.Instance.ResetCamera(1.5f);
			} else {
				StartCoroutine(FadeMPInfo());
			}
		}

		// 0.9 s before the health bars show, or 2.1 s in boss fights.
		yield return new WaitForSeconds(0.9f+(isBossFight ? 1.2f : 0), true);

		HealthBarController.Instance.SetVisibility (true);

		if (GameSettings.Instance.isOnlineMultiplayerGame) {
			PhotonController.Instance.SetPlayerSceneLoaded(true);

			// If the opponent left during the intro, the match is dropped and the menu loaded, and
			// the coroutine ends without activating anything.
			if (PhotonNetwork.otherPlayers.Length == 0) {
				PhotonController.Instance.Disconnect();
				SceneManager.LoadScene ("Menu");
				yield break;
			}

			// First waits until both players have a sceneReady property, then until both values
			// are true, so neither client starts fighting before the other is ready.
			while(!PhotonNetwork.player.CustomProperties.ContainsKey("sceneReady") || !PhotonNetwork.otherPlayers[0].CustomProperties.ContainsKey("sceneReady") ) {
				yield return null;
			}
			while(!(bool)PhotonNetwork.player.CustomProperties["sceneReady"] || !(bool)PhotonNetwork.otherPlayers[0].CustomProperties["sceneReady"]) {
				yield return null;
			}
		}

		fightIntro.Play (false, isBossFight);
		// The fight intro gets 1.3 s in boss fights and 2.1 s otherwise before control is given.
		yield return new WaitForSeconds(isBossFight ? 1.3f : 2.1f, true);

		isActive = true;
		redTapController.SetButtonsActiveState (true);

		if (blueTapController) {
			blueTapController.SetButtonsActiveState (true);
		}

		// Tournament and challenge enemies use the Bot added at spawn. Boss enemies use the Bot
		// already on their object.
		if (enemyBot) {
			enemyBot.SetActive (true);
		}else if(isBossFight){
			Enemy.GetComponent<Bot>().SetActive(true);
		}

		CameraControl.Instance.Player.SetActive (true);

		if (CameraControl.Instance.Enemy) {
			CameraControl.Instance.Enemy.SetActive (true);
		}

		ObstacleManager.Instance.Reset ();

		// Whatever value was saved, showGuide ends up equal to the aiming line option from the
		// save data.
		if(savedGuideState != GameSettings.Instance.saveData.options.aimingLine){
			savedGuideState = GameSettings.Instance.saveData.options.aimingLine;
		}

		GameSettings.showGuide = savedGuideState;

		// Round-start analytics run only for offline, non-challenge games: regular fights send a
		// detailed set and boss fights a short one.
		if (!GameSettings.Instance.isChallengeGame && !GameSettings.Instance.isOnlineMultiplayerGame) {
			if (!isBossFight) {
				int myCombo = GameSettings.Instance.GetPlayerSelectedUnitData(0).SelectedCombo;
				float myDmg = GameSettings.Instance.GetPlayerSelectedUnitData(0).GetCurrentLevelData().combo1Dmg;
				// Combo index 1 selects combo2Dmg; any other index keeps combo1Dmg. The same rule
				// is applied to the opponent.
				if(myCombo == 1){
					myDmg = GameSettings.Instance.GetPlayerSelectedUnitData(0).GetCurrentLevelData().combo2Dmg;
				}

				int enemyCombo = GameSettings.Instance.GetOpponentSelectedUnitData().SelectedCombo;
				float enemyDmg = GameSettings.Instance.GetOpponentSelectedUnitData().GetCurrentLevelData().combo1Dmg;
				if(enemyCombo == 1){
					enemyDmg = GameSettings.Instance.GetOpponentSelectedUnitData().GetCurrentLevelData().combo2Dmg;
				}

				bool savedMatch = GameSettings.Instance.Tournament.saveIndex > 0 ? true : false;


				string gameMode = "tournament";

				if(GameSettings.Instance.isChallengeGame){
					if(GameSettings.Instance.challengeGameData.challengeType == ChallengeType.Main){
						gameMode = "main_challenge";
					}else{
						gameMode = "fb_challenge";
					}
				}else if(GameSettings.Instance.selectedTournament <= -1){
					gameMode = "boss";
				}else if(GameSettings.Instance.isLocalMultiplayerGame){
					gameMode = "multiplayer";
				}

				Dictionary<String, object> par = new Dictionary<string, object>
				{

					{"char_name", GameSettings.Instance.GetPlayerSelectedUnitData(0).unitName},
					{"char_level", GameSettings.Instance.GetPlayerSelectedUnitData(0).Level},
					{"char_health", GameSettings.Instance.GetPlayerSelectedUnitData(0).GetCurrentLevelData().health*10f},
					{"char_damage", GameSettings.Instance.GetPlayerSelectedUnitData(0).GetCurrentLevelData().damage*10f},
					{"char_combo_selected", myCombo == 0 ? "A" : "B"},
					{"char_combo_damage", myDmg*10f},
					{"char_armor_start", GameSettings.Instance.GetPlayerSelectedUnitData(0).GetCurrentLevelData().armor},

					{"enemy_name", GameSettings.Instance.GetOpponent()},
					{"enemy_level", GameSettings.Instance.GetPlayerSelectedUnitData(0).Level},
					{"enemy_health", Enemy.LevelData.health*10f},
					{"enemy_damage", Enemy.LevelData.damage*10f},
					{"enemy_combo_damage", enemyDmg*10f},
					{"enemy_combo_selected", enemyCombo == 0 ? "A" : "B"},
					{"enemy_armor_start", Enemy.LevelData.armor},
					{"round_number", myWins+enemyWins+1},
					{"match_number", GameSettings.Instance.Tournament.currentOpponentIndex+1},
					{"rounds_to_win", GameSettings.Instance.GetOpponentSelectedUnitData().numOfRounds},

					{"map_name", GameSettings.Instance.levelName},
					{"island_number", GameSettings.Instance.selectedArea},
					{"tournament_number", GameSettings.Instance.selectedTournament+1},
					{"tournament_count", GameSettings.Instance.Area.tournaments.Length},
					{"match_count", GameSettings.Instance.Tournament.opponents.Count},
					{"saved_match", savedMatch},
					{"game_mode", gameMode}
				};
				Analytics.Instance.RoundStart(par);

			} else {
				Dictionary<String, object> par = new Dictionary<string, object>
				{

					{"boss_number", GameSettings.Instance.selectedArea},
					{"boss_name", GameSettings.Instance.GetBoss(GameSettings.Instance.selectedArea)},
					{"boss_health", (int)Enemy.Health},
					{"boss_kills", GameSettings.Instance.GetCumulativeBossPlays()}
				};
				Analytics.Instance.BossStart(par);
			}

		}
	}

	/// <summary>
	/// Waits 1.5 s, then about 0.7 s more as t runs from 1 down past 0, then hides the multiplayer
	/// info panel.
	/// </summary>
	IEnumerator FadeMPInfo(){
		yield return new WaitForSeconds(1.5f, true);

		float t = 1;
		while (t >= 0) {
			t -= Time.deltaTime/0.7f;
			yield return null;
		}

		mpInfo.SetActive (false);
	}

	/// <summary>
	/// Clears the previous round and spawns a new one. It marks the game started, destroys leftover
	/// combo and registered projectiles, resets HUD effects and drops, starts fresh round
	/// analytics, then calls SpawnPlayers.
	/// </summary>
	public void Restart(){
		GameStateManager.GameStarted = true;

		if (BasicCombos.instantiatedProjectiles != null) {
			BasicCombos.instantiatedProjectiles.ForEach (x => {
				if (x != null) {
					Destroy (x.gameObject);
				}
			});
		}
		
		HealthBarController.Instance.ResetEffects ();
		DropManager.Instance.DestroyDrops ();
		DropManager.Instance.CheckCanGenerateExp();

		// Destroyed entries become null for Unity and are skipped here; AddSpawnedProjectile
		// prunes them later.
		for (int i = 0; i < spawnedProjectiles.Count; i++) {
			if (spawnedProjectiles [i] != null) {
				Destroy (spawnedProjectiles[i].gameObject);
			}
		}

		//Reset for Analytics
		GameSettings.Instance.gameAnalyticsData.round_data = new GameAnalyticsData.RoundData();
		
		
		
		SpawnPlayers ();
	}

	/// <summary>
	/// Zeroes both win counts and re-runs HealthBarController.Start to reset the HUD before the
	/// next challenger's first round.
	/// </summary>
	void ResetForNextChallenger(){
		myWins = 0;
		enemyWins = 0;
		HealthBarController.Instance.Start ();
		StartRound ();
	}

	/// <summary>
	/// Scores the finished challenge fight and either starts the next opponent or ends the
	/// challenge.
	/// </summary>
	void NextChallenger(){

		GameSettings.Instance.challengeGameData.opponentIndex++;

		//Bodovanie
		float myPercentualHp = Player.GetPercentualHP();
		float enemyPercentualHp = Enemy.GetPercentualHP();

		// The score is the health difference times 100, truncated toward zero. Fractions 0.75 and
		// 0.25 give 50, and the reverse gives -50.
		int score = (int)((myPercentualHp - enemyPercentualHp)*100.0f);
		GameSettings.Instance.challengeGameData.UpdateScore(score);

		if (GameSettings.Instance.challengeGameData.IsNextOpponentAvailable()) {
			ResetForNextChallenger ();
		} else {
			StartCoroutine (IE_EndGame(false));
		}
	}

	/// <summary>
	/// Finishes the match once: stops input, reports results by mode, plays the final outro and
	/// leaves the scene. With instant set the match counts as a quit: the enemy is the winning team
	/// and the menu loads straight away.
	/// </summary>
	public IEnumerator IE_EndGame(bool instant = false){
		if (!gameEnded) {
			gameEnded = true;

			TryCollectDrops ();
			isActive = false;
			redTapController.SetButtonsActiveState (false);
			redTapController.Reset ();

			if (blueTapController) {
				blueTapController.SetButtonsActiveState (false);
				blueTapController.Reset ();
			}

			GameStateManager.GameStarted = false;

			ObstacleManager.Instance.StopSpawning ();

			Team winningTeam = Team.Enemy;
			if (myWins > enemyWins && !instant) {
				winningTeam = Team.Player;
			}

			var br = new BattleResults ();
			br.myWins = myWins;
			br.opponentWins = enemyWins;
			br.quit = instant ? 1 : 0;

			// A player who has not reached starsCount is reported with 0 wins. For example,
			// quitting at 2–1 with starsCount 3 sends myWins 0.
			if (br.myWins < starsCount) {
				br.myWins = 0;
			}
			
			var finishedTutorial = false;

			if (GameSettings.Instance.isOnlineMultiplayerGame) {

				if (myWins > enemyWins && !CameraControl.Instance.Player.IsDamaged) {
					GameSettings.Instance.dropCollectedData.expBonus += GameSettings.flawlessExpBonus;
				}
				StartCoroutine (DatabaseHandler.Instance.IE_RequestAddDropData ());
			}

			if (!GameSettings.Instance.isLocalMultiplayerGame && !GameSettings.Instance.isOnlineMultiplayerGame) {

				if (GameSettings.Instance.selectedTournament > -1) {
					GameSettings.Instance.lastBattleResults = br;

					if (GameSettings.Instance.saveData.tutorialState != TutorialState.NotPlayed) {
						GameSettings.Instance.showLastBattleResults = true;
					}
				} else if (!GameSettings.Instance.isChallengeGame) {
					GameSettings.Instance.showBossLeaderboard = true;

					if (myWins > enemyWins) {
						// Boss wins add one play, which the boss level-up check in SpawnPlayers
						// reads on the next boss fight.
						GameSettings.Instance.areas [GameSettings.Instance.selectedArea].bossPlays++;
					}
				}

				// Finishing the first game completes the tutorial. The player then goes straight
				// to the menu below instead of the afterscreen.
				if (GameSettings.Instance.saveData.tutorialState == TutorialState.NotPlayed) {
					finishedTutorial = true;
					DatabaseHandler.Instance.SendCompleteTutorialState (TutorialState.FirstGame);
				}
				if (myWins > enemyWins && !CameraControl.Instance.Player.IsDamaged && !GameSettings.Instance.isChallengeGame && GameSettings.Instance.saveData.tutorialState != TutorialState.NotPlayed) {
					GameSettings.Instance.dropCollectedData.expBonus += GameSettings.flawlessExpBonus;
				}

				int usedConsumables = ObstacleManager.Instance.GetUsedConsumables ();
				string result = "loss";

				if (instant) {
					result = "quit";
				} else {
					if (br.myWins > br.opponentWins) {
						result = "win";
					}
				}

				if(GameSettings.Instance.selectedTournament > -1) {
					Dictionary<String, object> par = new Dictionary<string, object>
					{
						{ "combos_used", GameSettings.Instance.gameAnalyticsData.round_data.combos_used },
						{ "combos_against", GameSettings.Instance.gameAnalyticsData.round_data.combos_used_against },
						{ "rounds_won", br.myWins },
						{ "rounds_lost", br.opponentWins },
						{ "round_result", result },
						{ "round_duration", GameSettings.Instance.gameAnalyticsData.round_data.round_duration },
						{ "char_end_health", (int)(Player.Health *10f) },
						{ "enemy_end_health", (int)(Enemy.Health*10f) },
						{ "average_fps", GameSettings.Instance.gameAnalyticsData.round_data.average_fps },
						{ "char_armor_end", string.Empty},
						{ "char_armor_regenerated", string.Empty },
						{ "enemy_armor_end", string.Empty },
						{ "enemy_armor_regenerated", string.Empty},
				        { "money_dropped", GameSettings.Instance.gameAnalyticsData.round_data.money_dropped },
				        { "money_collected", (int)GameSettings.Instance.dropCollectedData.coinsCollected },
				        { "xp_dropped", GameSettings.Instance.gameAnalyticsData.round_data.xp_dropped },
				        { "xp_collected", (int)GameSettings.Instance.dropCollectedData.expCollected},
				        { "gems_dropped", GameSettings.Instance.gameAnalyticsData.round_data.gems_dropped },
				        { "gems_collected", (int)GameSettings.Instance.dropCollectedData.diamonsCollected },
				        { "random_drops_spawned", GameSettings.Instance.gameAnalyticsData.round_data.random_drops_spawned },
				        { "random_drops_char_damage", GameSettings.Instance.gameAnalyticsData.round_data.random_drops_char_damage*10f },
				        { "random_drops_enemy_damage", GameSettings.Instance.gameAnalyticsData.round_data.random_drops_enemy_damage*10f },
				        { "traps_affected_user", GameSettings.Instance.gameAnalyticsData.round_data.traps_affected_user },
				        { "traps_affected_enemy",  GameSettings.Instance.gameAnalyticsData.round_data.traps_affected_enemy }
					};
					Debug.Log("roundend-879");
					Analytics.Instance.RoundEnd(par);
				}

				GameSettings.Instance.gameAnalyticsData.playerHealth = Player.Health*10f;
				GameSettings.Instance.gameAnalyticsData.enemyHealth = Enemy.Health*10f;

				if (!GameSettings.Instance.isChallengeGame) {

					var unitData = GameSettings.Instance.GetUnitData(GameSettings.Instance.selectedUnitUniqueID);
					if (unitData.cards == 0) { // Ak mame 0 kariet na karte a vyhrame konzumable, pristane nam necakany level up bez au_key_success/fail
						GameSettings.Instance.selectedUnitUniqueID = -1;
					}

					// The drop data and battle results requests always go out; the consumables
					// request is added only when some were used. The requests go out concurrently
					// through DatabaseHandler.
					if ( usedConsumables > 0) {
						DatabaseHandler.Instance.SendConcurrentRequests (
							delegate {
								return DatabaseHandler.Instance.IE_RequestAddDropData ();
							},

							delegate {
								return DatabaseHandler.Instance.IE_RequestConsumeConsumables (GameSettings.Instance.selectedArea, GameSettings.Instance.selectedTournament, GameSettings.Instance.Tournament.currentOpponentIndex, usedConsumables);
							},

							delegate {
								return DatabaseHandler.Instance.IE_SendBattleResults(GameSettings.Instance.selectedArea, GameSettings.Instance.selectedTournament, br, usedConsumables);
							});
					} else {
						DatabaseHandler.Instance.SendConcurrentRequests (
							delegate {
								return DatabaseHandler.Instance.IE_RequestAddDropData ();
							},

							delegate {
								return DatabaseHandler.Instance.IE_SendBattleResults(GameSettings.Instance.selectedArea, GameSettings.Instance.selectedTournament, br, 0);
							});
					}
				} else {
					ChallengeType chType = GameSettings.Instance.challengeGameData.challengeType;
					int chRoundResult = GameSettings.Instance.challengeGameData.ChallengeRoundResult;
					int chRoundNumber = GameSettings.Instance.challengeGameData.roundIndex;
					int myCharID = GameSettings.Instance.GetPlayerSelectedUnitData(0).uniqueID;
					int myCharLevel = GameSettings.Instance.GetPlayerSelectedUnitData(0).Level;
					DatabaseHandler.Instance.SendConcurrentRequests ( delegate {
							return DatabaseHandler.Instance.IE_SendChallengeScore(myCharID, myCharLevel, chType, chRoundResult);
						});

					// Main challenges log main_score; other challenge types log fb_Score, with the
					// round number made 1-based.
					string eventName = (chType == ChallengeType.Main) ? "main_score" : "fb_Score";
					Analytics.Instance.logChallengeEvent(eventName, "round" + (chRoundNumber+1), chRoundResult);
				}

			} else if (GameSettings.Instance.isLocalMultiplayerGame) {
				Analytics.Instance.logBattleEndEvent ("LocalGame", String.Empty);

				string result = String.Empty;
				// Local games report a quit or a finish and the total rounds played, for example 5
				// after a 3–2 result.
				if (br.quit > 0)
					result = "quit";
				else
					result = "finish";

				Dictionary<String, object> par = new Dictionary<string, object>
				{
					{ "result", result },
					{ "rounds_to_win", GameSettings.Instance.multiplayerRounds },
					{ "rounds_played", br.myWins+br.opponentWins }
				};
				Analytics.Instance.LocalMultiplayerEnd(par);

			}

			if (instant) {
				GoToMenu ();
			} else {
				if (GameSettings.Instance.isLocalMultiplayerGame) {
					yield return endOutro.PlayMPVictory ((int)winningTeam+1);
				} else if (!GameSettings.Instance.isChallengeGame) {
					if (myWins > enemyWins) {
						if (!CameraControl.Instance.Player.IsDamaged) {
							yield return endOutro.PlayFlawless ();
						} else {
							yield return endOutro.PlayVictory ();
						}
					} else {
						yield return endOutro.PlayDefeat ();
					}
				}

				yield return new WaitForSeconds(0.5f, true);

				// After the tutorial's first game and after local multiplayer the player goes to
				// the menu; all other games show the afterscreen.
				if (finishedTutorial || GameSettings.Instance.isLocalMultiplayerGame) {
					GoToMenu ();
				} else {
					GameScreenController.Instance.SwitchToScreen(GameScreenController.ScreenType.Afterscreen);
				}
			}
		}
	}

	/// <summary>
	/// Kept so OnApplicationPause can tell that a menu transition has already started.
	/// </summary>
	Coroutine goToMenuCoroutine;
	public void GoToMenu(){
		goToMenuCoroutine = StartCoroutine (IE_GoToMenu ());
	}

	/// <summary>
	/// Fades the end screen in over about a third of a second, then keeps looping while
	/// DatabaseHandler still waits for battle results or area data. Only then does it clear the
	/// selected units, disconnect online play and load Menu. A resumed run starts fully opaque with
	/// t at 1, so it only waits for the requests.
	/// </summary>
	IEnumerator IE_GoToMenu(bool resumed = false){
		endFaderGO.SetActive (true);

		if (!resumed) {
			endFaderGroup.alpha = 0;
		} else {
			endFaderGroup.alpha = 1;
		}

		float t = resumed ? 1 : 0;

		while (DatabaseHandler.Instance.waitingForSendBattleResults || DatabaseHandler.Instance.waitingForAreasData || t <= 1) {
			t+=Time.deltaTime*3;

			if (t <= 1 && !resumed) {
				endFaderGroup.alpha = t;
			}
			yield return null;
		}

		endFaderGroup.alpha = 1;
		yield return null;

		GameSettings.Instance.selectedUnitUniqueID = -1;
		GameSettings.Instance.selectedUnit2UniqueID = -1;

		yield return null;

		if (GameSettings.Instance.isOnlineMultiplayerGame) {
			PhotonController.Instance.Disconnect();
		}

		SceneManager.LoadScene ("Menu");
	}
		
	/// <summary>
	/// When the app comes back from pause after a menu transition had started, a new transition
	/// begins with the fader already fully opaque.
	/// </summary>
	void OnApplicationPause(bool state){
		if (!state) {
			if (goToMenuCoroutine != null) {
				goToMenuCoroutine = StartCoroutine(IE_GoToMenu(true));
			}
		}
	}

	public void SetHelper(){
		GameSettings.showGuide = !GameSettings.showGuide;
	}

	public void ButtonWin(){
		// Ends the round by dealing 1000 damage to the current enemy.
		CameraControl.Instance.Enemy.AddDamage (1000);
	}

	/// <summary>
	/// Pausing is disabled online. Otherwise the shared pause value is written only when it
	/// actually changes.
	/// </summary>
	public void PauseGame(bool state){

		if (GameSettings.Instance.isOnlineMultiplayerGame)
			return;

		if (state != GameStateManager.GamePaused.Value) {
			GameStateManager.GamePaused.Value = state;
		}
	}

	public void AddSpawnedProjectile(Projectile p){
		// Removes entries for destroyed projectiles before adding. The i-- keeps the next entry,
		// which shifted into the same slot, from being skipped.
		for (int i = 0; i < spawnedProjectiles.Count; i++) {
			if (spawnedProjectiles[i] == null) {
				spawnedProjectiles.RemoveAt(i);
				i--;
			}
		}

		spawnedProjectiles.Add (p);
	}

	/// <summary>
	/// Deals damage to every unit within damageArea of impactOrigin, applying the team filters,
	/// then sets off barrels and mines in the same radius. With ignoreHeight the distance is
	/// horizontal: from (0,0,0) a unit at (3,5,4) is 5 away and is hit with radius 5, but is about
	/// 7.07 away without it.
	/// </summary>
	public void ExplodeInArea(Vector3 impactOrigin, float damage, float damageArea, bool ignoreHeight, bool hitOnlyPlayer = false, bool hitOnlyEnemy = false){
		BaseUnit[] allUnits = FindObjectsOfType<BaseUnit> ();
		for(int i=0; i<allUnits.Length; i++){
			Vector3 unitPos = allUnits[i].MyTransform.position;

			if(ignoreHeight){
				unitPos.y = impactOrigin.y;
			}

			if(Vector3.Distance(impactOrigin, unitPos)<= damageArea){
				if (!hitOnlyPlayer || (hitOnlyPlayer && allUnits [i].team == Team.Player)) {
					if (!hitOnlyEnemy || (hitOnlyEnemy && allUnits [i].team == Team.Enemy)) {
						allUnits [i].AddDamage (damage);

						// Every hit is also counted in both round and match analytics under the
						// side it landed on.
						if (allUnits [i].team == Team.Player) {
							GameSettings.Instance.gameAnalyticsData.round_data.traps_affected_user++;
							GameSettings.Instance.gameAnalyticsData.match_data.traps_affected_user++;
					
							GameSettings.Instance.gameAnalyticsData.round_data.random_drops_char_damage += damage;
							GameSettings.Instance.gameAnalyticsData.match_data.random_drops_char_damage += damage;
						} else {
							GameSettings.Instance.gameAnalyticsData.round_data.traps_affected_enemy++;
							GameSettings.Instance.gameAnalyticsData.match_data.traps_affected_enemy++;
					
							GameSettings.Instance.gameAnalyticsData.round_data.random_drops_enemy_damage += damage;
							GameSettings.Instance.gameAnalyticsData.match_data.random_drops_enemy_damage += damage;
						}
					}
				}
			}
		}

		ExplodingBarrel[] allBarrels = FindObjectsOfType<ExplodingBarrel>();
		for(int i=0; i<allBarrels.Length; i++){
			Vector3 barrelPos = allBarrels[i].MyTransform.position;

			if(ignoreHeight){
				barrelPos.y = impactOrigin.y;
			}

			if(allBarrels[i] != this && Vector3.Distance(impactOrigin, barrelPos)<=damageArea){
				// Barrels explode after a 0.15 s delay; mines below explode immediately.
				allBarrels[i].ExplodeDelayed(0.15f);
			}
		}

		MineTrap[] allMines = FindObjectsOfType<MineTrap>();
		for(int i=0; i<allMines.Length; i++){
			Vector3 minePos = allMines[i].MyTransform.position;

			if(ignoreHeight){
				minePos.y = impactOrigin.y;
			}

			if(allMines[i] != this && Vector3.Distance(impactOrigin, minePos)<=damageArea){
				allMines[i].Explode();
			}
		}
	}
}
