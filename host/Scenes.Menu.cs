using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The "Menu" scene: the screens, the world map's areas and the menu's singletons.
public static partial class Scenes
{
	static partial void BuildMenu()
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

	static T Screen<T>(GameObject canvas, UIScreenType type) where T : UIScreen
	{
		T screen = Child<T>(canvas, type.ToString());
		screen.screenType = type;
		return screen;
	}

	static partial void MenuWiring()
	{
		Wiring.Extras["UIArea.title"] = g => Child<Text>(g, "Shadow");
		Wiring.Extras["UIArea.generatedCoins"] = Wiring.Extras["UIArea.generatedMax"] = g => g.AddComponent<TweenAlpha>();
		Wiring.Lengths["PromoSpawner.spawns"] = 1;
	}
}
