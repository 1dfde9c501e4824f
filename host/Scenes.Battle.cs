/*
 * Builds the battle's scene objects and registers how the battle's components are wired.
 * BattleWiring makes the shared unit canvas, the arrow, the unit and boss prefab assets and the
 * obstacle assets, and adds Wiring entries keyed "Type.field" that set array lengths or run extra
 * setup on the objects made for those fields. BuildArena lays out a camera and empty marker
 * objects at fixed positions, and BuildGameGUI assembles the battle canvas, fills in the
 * GameController's references and then lets Wiring.Fill complete the rest. BuildGameGUI reads
 * battleUnitCanvas and battleObstacles, so BattleWiring has to run before it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The battle: the unit prefabs ("Units/<prefab>"), the arena scenes (spawn points, camera spots, boundaries,
// ground, camera) and the "GameGUI" scene (HUD, controls, pause menu, intros and outros, after-match screen
// and the battle's managers).
public static partial class Scenes
{
	/// <summary>
	/// Each entry is "Class/Name": the asset takes the part after the slash and is registered under
	/// "Units/" plus the full path.
	/// </summary>
	static readonly string[] BattleUnitPrefabs = { "Light/Trainee", "Light/Swordsman", "Light/Archer", "Medium/Knight", "Medium/Viking", "Heavy/Samurai", "Heavy/Titan" };
	static readonly string[] BattleBossPrefabs = { "Heavy/Ogre", "Heavy/Yeti", "Heavy/Dragon" };
	/// <summary>
	/// One obstacle asset for each Consumables value, indexed by that value.
	/// </summary>
	static BaseObstacle[] battleObstacles;
	/// <summary>
	/// A single canvas asset shared by every unit prefab and by the GameController.
	/// </summary>
	static UnitCanvas battleUnitCanvas;

	static partial void BattleWiring()
	{
		battleUnitCanvas = EngineHost.CreateAsset("UnitCanvas").AddComponent<UnitCanvas>();
		battleUnitCanvas.damageText = Child<Text>(battleUnitCanvas.gameObject, "Damage");
		// One arrow asset is shared by every archer prefab.
		Projectile arrow = EngineHost.CreateAsset("Arrow").AddComponent<Projectile>();
		foreach (string path in BattleUnitPrefabs)
			RegisterUnitPrefab(path, g => g.AddComponent<BaseUnit>(), path.EndsWith("Archer") ? arrow : null);
		foreach (string path in BattleBossPrefabs)
			RegisterUnitPrefab(path, g => g.AddComponent<Boss>(), null);
		// The enum's count sets the array length; each index is cast back to its Consumables
		// value, whose name becomes the asset name.
		battleObstacles = new BaseObstacle[(int)Consumables.count];
		for (int i = 0; i < battleObstacles.Length; i++)
			battleObstacles[i] = (BaseObstacle)EngineHost.CreateAsset(((Consumables)i).ToString())
				.AddComponent((Consumables)i == Consumables.BarrelExplode ? typeof(ExplodingBarrel) : (Consumables)i == Consumables.Mine ? typeof(MineTrap) : typeof(BaseObstacle));

		// Both trophy arrays under HealthBarInfo get five entries.
		Wiring.Lengths["HealthBarInfo.trophyGOs"] = Wiring.Lengths["HealthBarInfo.trophyWinImages"] = 5;
		Wiring.Extras["PanelInfo.badge"] = Wiring.Extras["RankBarAfterscreen.rank"] = BattleBadge;
		// Each banner gets its own label text and starts hidden; every pass of the loop captures
		// its own banner pair.
		foreach (var banner in new Dictionary<string, string> { ["FightIntro.readyBanner"] = "READY", ["FightIntro.fightBanner"] = "FIGHT!",
			["EndOutro.flawless"] = "FLAWLESS", ["EndOutro.roundWin"] = "ROUND WON", ["EndOutro.defeat"] = "DEFEAT", ["EndOutro.victory"] = "VICTORY",
			["EndOutro.p1Win"] = "PLAYER 1 WINS", ["EndOutro.p2Win"] = "PLAYER 2 WINS", ["MiniGamesManager.fader"] = "BREAK FREE!" })
			Wiring.Extras[banner.Key] = g =>
			{
				Label(g, banner.Value);
				g.SetActive(false);
			};
		// The mpVictory object sits under the EndOutro, which is given the object's "Label" text,
		// and then the object is hidden.
		Wiring.Extras["EndOutro.mpVictory"] = g =>
		{
			g.transform.parent.GetComponent<EndOutro>().mpVictoryText = Child<Text>(g, "Label");
			g.SetActive(false);
		};
		// The boss intro's name text comes from the banner's "BossName" child; the banner then
		// starts hidden.
		Wiring.Extras["BossFightIntro.banner"] = g =>
		{
			g.transform.parent.GetComponent<BossFightIntro>().bossName = Child<Text>(g, "BossName");
			g.SetActive(false);
		};
		Wiring.Extras["GameController.mpInfo"] = g => g.SetActive(false);
	}

	// A fighter as its prefab asset holds it: the unit (on the joystick layout), its combos, weapon, three skins
	// and a body collider.
	static void RegisterUnitPrefab(string path, Func<GameObject, BaseUnit> add, Projectile shot)
	{
		// "Medium/Knight" gives an asset named "Knight", later registered as
		// "Units/Medium/Knight".
		GameObject g = EngineHost.CreateAsset(path.Substring(path.IndexOf('/') + 1));
		// The delegate decides the unit component, BaseUnit for fighters and Boss for bosses.
		BaseUnit unit = add(g);
		unit.controllerType = ControllerType.JoyWalkSwing;
		unit.combos = g.AddComponent<BasicCombos>();
		unit.myWeapon = Child<Weapon>(g, "Weapon");
		unit.skinParents = new GameObject[3];
		// Skins are children named "Skin0" to "Skin2", one for each of the three slots.
		for (int i = 0; i < unit.skinParents.Length; i++)
			unit.skinParents[i] = Child<Transform>(g, "Skin" + i).gameObject;
		// The result is discarded: the collider only has to exist on a "Body" child.
		Child<Collider>(g, "Body");
		unit.unitCanvasPrefab = battleUnitCanvas;
		if (shot != null)
		{
			// The unit and its combos share one projectile, and only units that shoot get a reach
			// of 6.
			unit.projectilePrefab = unit.combos.projectilePrefab = shot;
			unit.reach = 6;
		}
		EngineHost.RegisterPrefab("Units/" + path, g);
	}

	/// <summary>
	/// A badge with one rank whose limit is the largest int, set through Inspector.
	/// </summary>
	static void BattleBadge(GameObject g)
	{
		Rank rank = Child<Rank>(g, "Rank");
		Inspector(rank, "rankLimit", int.MaxValue);
		Inspector(g.GetComponent<RankBadge>(), "ranks", new List<Rank> { rank });
	}

	static partial void BuildArena(string name)
	{
		// The MainCamera tag is what makes this camera Camera.main.
		var camera = new GameObject("Main Camera", typeof(Camera), typeof(CameraControl), typeof(CameraShake)) { tag = "MainCamera" };
		camera.transform.position = new Vector3(0, 3, -10);
		var arena = new GameObject(name);
		ArenaSpot(arena, "Ground", 0, 0).AddComponent<GroundLevel>();
		// The two sides spawn three units either side of the ground's origin.
		ArenaSpot(arena, "PlayerSpawnPoint", -3, 0);
		ArenaSpot(arena, "EnemySpawnPoint", 3, 0);
		ArenaSpot(arena, "CameraSpot", 0, 4, -14);
		ArenaSpot(arena, "CameraSpot2", 0, 4, -14);
		ArenaSpot(arena, "CameraBossSpot", 3, 3, -7);
		// The boundary markers sit under their own parent at x -8 and 8 and at height 6.
		GameObject bounds = ArenaSpot(arena, "ScreenBoundaries", 0, 0);
		ArenaSpot(bounds, "Left", -8, 0);
		ArenaSpot(bounds, "Right", 8, 0);
		ArenaSpot(bounds, "Up", 0, 6);
	}

	static GameObject ArenaSpot(GameObject parent, string name, float x, float y, float z = 0)
	{
		GameObject g = Child<Transform>(parent, name).gameObject;
		g.transform.position = new Vector3(x, y, z);
		return g;
	}

	static partial void BuildGameGUI()
	{
		var gui = new GameObject("GameGUI", typeof(Canvas), typeof(GraphicRaycaster));
		GameObject screen = Child<Transform>(gui, "GameScreen").gameObject;
		GameController gc = Child<GameController>(gui, "GameController");
		gc.guiCanvas = gui.GetComponent<Canvas>();
		// The GameController starts with an empty unit list instead of null.
		gc.units = new BaseUnit[0];
		gc.unitCanvasPrefab = battleUnitCanvas;
		Child<HealthBarController>(screen, "HUD");

		TapControllerManager controls = Child<TapControllerManager>(screen, "Controls");
		// The red controller also fills the JoyWalkSwing slot, so both references point at the
		// same object.
		gc.redTapController = BattleControls(controls.gameObject, "TapController", "");
		controls.tapControllers = new[]
		{
			new TapControllerManager.ControllerSlot { type = ControllerType.Standard, controller = BattleControls(controls.gameObject, "StandardControls", "Std") },
			new TapControllerManager.ControllerSlot { type = ControllerType.JoyWalkSwing, controller = gc.redTapController }
		};
		controls.Player1 = BattleControls(controls.gameObject, "Player1Controls", "P1");
		// Player 2's controls are the blue controller; both player sets start hidden.
		controls.Player2 = gc.blueTapController = BattleControls(controls.gameObject, "Player2Controls", "P2");
		controls.Player1.gameObject.SetActive(false);
		controls.Player2.gameObject.SetActive(false);

		PauseManager pause = gc.pauseManager = Child<PauseManager>(screen, "Pause");
		pause.pauseButton = Child<Button>(pause.gameObject, "PauseButton");
		pause.pauseMenu = Child<Transform>(pause.gameObject, "PauseMenu").gameObject;
		Label(pause.pauseMenu, "PAUSED");
		pause.resumeButton = Child<Button>(pause.pauseMenu, "ResumeButton");
		pause.quitButton = Child<Button>(pause.pauseMenu, "QuitButton");
		Button skip = Child<Button>(screen, "SkipButton");
		// The skip button calls the controller's SkipIntro and starts hidden.
		skip.onClick.AddListener(gc.SkipIntro);
		gc.skipButton = skip.gameObject;
		skip.gameObject.SetActive(false);

		gc.afterscreenRef = Child<Afterscreen>(gui, "Afterscreen");
		gc.afterscreenRef.continueButton = Child<Button>(gc.afterscreenRef.gameObject, "ContinueButton");
		Child<GameScreenController>(gui, "GameScreenController").gameScreen = screen;
		Child<ObstacleManager>(gui, "ObstacleManager").obstaclePrefabs = battleObstacles;
		// Each of these managers is added to a child named after its type.
		foreach (Type t in new[] { typeof(UnitManager), typeof(DropManager), typeof(AudioGame) })
			Child<Transform>(gui, t.Name).gameObject.AddComponent(t);
		Child<MiniGamesManager>(gui, "MiniGamesManager").tutorialManager = Child<TutorialManager>(gui, "TutorialManager");
		// Filling runs after the explicit wiring above, on the whole GUI tree.
		Wiring.Fill(gui);
	}

	// A set of on-screen controls: joystick, attack, jump and combo buttons, named with the given prefix.
	static TapController BattleControls(GameObject parent, string name, string prefix)
	{
		// The prefix names the children: "P1" gives "P1Joystick" and "P1AttackButton", while the
		// empty prefix gives plain "Joystick".
		TapController c = Child<TapController>(parent, name);
		c.joystickBase = Child<Transform>(c.gameObject, prefix + "Joystick");
		c.attackButton.button = Child<Button>(c.gameObject, prefix + "AttackButton");
		c.attackButton.buttonTransform = c.attackButton.button.transform;
		c.comboButton.button = Child<Button>(c.gameObject, prefix + "ComboButton");
		c.comboButton.buttonTransform = c.comboButton.button.transform;
		c.jump = Child<Button>(c.gameObject, prefix + "JumpButton");
		c.jumpButton = c.jump.transform;
		return c;
	}
}
