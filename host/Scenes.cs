using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// What the scene files would hold: one place per scene, with the objects, components and inspector values that
// the game's code needs; Wiring fills the rest.
public static partial class Scenes
{
	public static readonly string[] Names =
	{
		"Loader", "Menu", "GameGUI", "WLoadTest", "Stadion", "City_Train", "City_Roof", "City_Street", "Industrial_Scrapyard",
		"Industrial_Spalovna", "Olympus_Tennis", "Wildlands_Cave", "Wildlands_Cliff", "Wildlands_Forest", "Wildlands_Village"
	};

	public const int AreaCount = 6, TournamentsPerArea = 4;

	// Builds the first scene and runs its first frame.
	public static void Start()
	{
		MenuWiring();
		EngineHost.SceneNames = Names;
		EngineHost.SceneBuilder = Build;
		SceneManager.LoadScene(0);
		EngineHost.Frame();
	}

	static void Build(string name, int index)
	{
		switch (name)
		{
			case "Loader": Loader(); break;
			case "Menu": Menu(); break;
			case "GameGUI": GameGUI(); break;
			case "WLoadTest": break;
			default: Arena(name); break;
		}
	}

	static T Child<T>(GameObject parent, string name) where T : Component
	{
		var g = new GameObject(name);
		g.transform.SetParent(parent.transform, false);
		return g.GetComponent<T>() ?? g.AddComponent<T>();
	}

	static void Loader()
	{
		var singletons = new GameObject("Singletons") { tag = "Singletons" };
		singletons.AddComponent<DontDestroyOnLoad>();
		GameSettings settings = Child<GameSettings>(singletons, "GameSettings");
		settings.DEBUG_LOGS = true;
		settings.areas = new AreaSettings[AreaCount];
		for (int i = 0; i < AreaCount; i++)
			settings.areas[i] = new AreaSettings { name = "Area " + (i + 1), type = (Area)i, tournaments = new TournamentSettings[i == 0 ? 1 : TournamentsPerArea] };
		settings.unitsData = new UnitData[1];
		foreach (Type t in new[] { typeof(DatabaseHandler), typeof(TimeManager), typeof(ConnectivityCheck), typeof(StartChecks), typeof(CheckingInternetPopup),
			typeof(Purchaser), typeof(Analytics), typeof(AdsController), typeof(AudioManager), typeof(SocialManager), typeof(PhotonController), typeof(PopupManager) })
			Child<Transform>(singletons, t.Name).gameObject.AddComponent(t);
		Wiring.Fill(singletons);

		Camera();
		var loader = new GameObject("Loader", typeof(Canvas), typeof(GraphicRaycaster));
		loader.AddComponent<AppLoader>();
		Wiring.Fill(loader);
	}

	static void Menu()
	{
		Camera();
		var canvas = new GameObject("Canvas", typeof(Canvas), typeof(GraphicRaycaster));
		var screens = new UIScreen[]
		{
			Screen<UIWorldMap>(canvas, UIScreenType.WorldMap), Screen<UIShop>(canvas, UIScreenType.Shop),
			Screen<UnitSelectionScreen>(canvas, UIScreenType.UnitSelection), Screen<UpgradeScreen>(canvas, UIScreenType.UpgradeScreen),
			Screen<UIMultiplayerSelect>(canvas, UIScreenType.MultiplayerSelect), Screen<UILobby>(canvas, UIScreenType.Lobby),
			Screen<UILevelSelect>(canvas, UIScreenType.LevelSelect), Screen<UIControlsSelect>(canvas, UIScreenType.ControlsSelect)
		};
		UIScreenController controller = Child<UIScreenController>(canvas, "ScreenController");
		controller.screens = screens;
		controller.defaultScreen = screens[0];
		foreach (Type t in new[] { typeof(UIMenuBar), typeof(CurrencyBar), typeof(AudioMenu), typeof(BlurController), typeof(BandController),
			typeof(AnimationSequenceController), typeof(TextMessage), typeof(TutorialManager), typeof(DealController), typeof(PromoSpawner), typeof(FreeItemSpawner) })
			Child<Transform>(canvas, t.Name).gameObject.AddComponent(t);

		var map = (UIWorldMap)screens[0];
		map.areas = new UIArea[AreaCount];
		for (int i = 0; i < AreaCount; i++)
		{
			UIArea area = map.areas[i] = Child<UIArea>(map.gameObject, "Area" + (i + 1));
			area.areaCells = Child<Transform>(area.gameObject, "AreaCells").gameObject;
			area.cells = new GameObject[TournamentsPerArea];
			for (int t = 0; t < TournamentsPerArea; t++)
			{
				GameObject cell = area.cells[t] = Child<Button>(area.areaCells, "Cell" + (t + 1)).gameObject;
				cell.AddComponent<EventTrigger>();
				Child<Image>(cell, "Image");
				Child<Text>(cell, "Text");
				foreach (string icon in new[] { "Lock", "OkayImage", "LostImage" })
					Child<Image>(cell, icon);
			}
			area.bossCell = Child<Transform>(area.gameObject, "BossCell").gameObject;
			Child<Text>(Child<Transform>(area.bossCell, "Timer").gameObject, "Text");
		}
		Wiring.Fill(canvas);
	}

	static void Label(GameObject g, string text) => Child<Text>(g, "Label").text = text;

	// The objects that carry more than the field's type, and the arrays.
	static void MenuWiring()
	{
		Wiring.Extras["StartChecks.maintenanceScreen"] = g => Label(g, "The game is under maintenance");
		Wiring.Extras["StartChecks.versionScreen"] = g => Label(g, "A new version of the game is available");
		Wiring.Extras["CheckingInternetPopup.popup"] = g =>
		{
			g.transform.parent.GetComponent<CheckingInternetPopup>().checkingContent = Child<Transform>(g, "checkingContent").gameObject;
			Label(g.GetComponent<Transform>().Find("checkingContent").gameObject, "Checking the connection");
			g.transform.parent.GetComponent<CheckingInternetPopup>().offlineContent = Child<Transform>(g, "offlineContent").gameObject;
			Label(g.transform.Find("offlineContent").gameObject, "No internet connection");
		};
		Wiring.Lengths["DailyBonusDay.texts"] = 5;
		Wiring.Lengths["DailyBonusDay.cardMeshes"] = 2;
		Wiring.Extras["UIArea.title"] = g => Child<Text>(g, "Shadow");
		Wiring.Extras["UIArea.generatedCoins"] = Wiring.Extras["UIArea.generatedMax"] = g => g.AddComponent<TweenAlpha>();
		Wiring.Lengths["PromoSpawner.spawns"] = 1;
	}

	static void Camera() => new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };

	static T Screen<T>(GameObject canvas, UIScreenType type) where T : UIScreen
	{
		T screen = Child<T>(canvas, type.ToString());
		screen.screenType = type;
		return screen;
	}

	static void GameGUI()
	{
	}

	static void Arena(string name)
	{
	}
}
