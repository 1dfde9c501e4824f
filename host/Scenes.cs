using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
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
		LoaderWiring();
		MenuWiring();
		ShopWiring();
		PopupWiring();
		BattleWiring();
		ChallengeWiring();
		MultiplayerWiring();
		TutorialWiring();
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
			case "Menu": BuildMenu(); break;
			case "GameGUI": BuildGameGUI(); break;
			case "WLoadTest": break;
			default: BuildArena(name); break;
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
		{
			settings.areas[i] = new AreaSettings { name = "Area " + (i + 1), type = (Area)i, tournaments = new TournamentSettings[i == 0 ? 1 : TournamentsPerArea] };
			// Unity deserializes a list field as an empty list.
			for (int t = 0; t < settings.areas[i].tournaments.Length; t++)
				settings.areas[i].tournaments[t] = new TournamentSettings { opponents = new List<OpponentSettings>(), attackers = new List<OpponentSettings>() };
		}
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

	// A serialized field, also a private one, and its inspector value.
	static FieldInfo Field(object o, string field) => o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

	static void Inspector(object o, string field, object value) => Field(o, field).SetValue(o, value);

	// Moves objects that the wiring made beside their owner into the object that holds them in the scene or prefab.
	static void Nest(GameObject parent, params UnityEngine.Object[] children)
	{
		foreach (UnityEngine.Object o in children)
			(o is GameObject g ? g.transform : ((Component)o).transform).SetParent(parent.transform, false);
	}

	static void Label(GameObject g, string text) => Child<Text>(g, "Label").text = text;

	static void LoaderWiring()
	{
		Wiring.Own.Add("TweenScale.currentTransform");
		Wiring.Inactive.Add(typeof(PopupTemplate));
		Wiring.Extras["StartChecks.maintenanceScreen"] = g => Label(g, "The game is under maintenance");
		Wiring.Extras["StartChecks.versionScreen"] = g => Label(g, "A new version of the game is available");
		Wiring.Extras["CheckingInternetPopup.popup"] = g =>
		{
			var popup = g.transform.parent.GetComponent<CheckingInternetPopup>();
			popup.checkingContent = Child<Transform>(g, "checkingContent").gameObject;
			Label(popup.checkingContent, "Checking the connection");
			popup.offlineContent = Child<Transform>(g, "offlineContent").gameObject;
			Label(popup.offlineContent, "No internet connection");
		};
	}

	static void Camera() => new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };

	// Each part of the game keeps the inspector wiring of its objects in a file of its own.
	static partial void MenuWiring();
	static partial void ShopWiring();
	static partial void PopupWiring();
	static partial void BattleWiring();
	static partial void ChallengeWiring();
	static partial void MultiplayerWiring();
	static partial void TutorialWiring();
	static partial void BuildMenu();
	static partial void BuildGameGUI();
	static partial void BuildArena(string name);
}
