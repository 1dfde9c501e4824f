/*
 * Builds the "Menu" scene and registers its Wiring extras. BuildMenu makes a camera and a canvas
 * holding eight screens in a fixed order, a screen controller, a set of menu singletons, the world
 * map's areas with their cells and the currency bar. After Wiring.Fill it uses the references Fill
 * supplied to point the tutorial at controls, hook cell and boss clicks, group parts with Nest and
 * remove objects the menu does not use. MenuWiring registers the extras and lengths that Fill
 * applies.
 */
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
		// The casts below depend on this order: index 0 is the world map, 2 the unit selection and
		// 3 the upgrade screen.
		var screens = new UIScreen[]
		{
			Screen<UIWorldMap>(canvas, UIScreenType.WorldMap), Screen<UIShop>(canvas, UIScreenType.Shop),
			Screen<UnitSelectionScreen>(canvas, UIScreenType.UnitSelection), Screen<UpgradeScreen>(canvas, UIScreenType.UpgradeScreen),
			Screen<UIMultiplayerSelect>(canvas, UIScreenType.MultiplayerSelect), Screen<UILobby>(canvas, UIScreenType.Lobby),
			Screen<UILevelSelect>(canvas, UIScreenType.LevelSelect), Screen<UIControlsSelect>(canvas, UIScreenType.ControlsSelect)
		};
		((UpgradeScreen)screens[3]).greenColor = new Color(0f, 1f, 0f);
		UIScreenController controller = Child<UIScreenController>(canvas, "ScreenController");
		controller.screens = screens;
		// The world map is the screen shown by default.
		controller.defaultScreen = screens[0];
		// Each of these types is added to a child of the canvas named after the type.
		foreach (Type t in new[] { typeof(UIMenuBar), typeof(CurrencyBar), typeof(AudioMenu), typeof(BlurController), typeof(BandController),
			typeof(AnimationSequenceController), typeof(TextMessage), typeof(TutorialManager), typeof(DealController), typeof(PromoSpawner), typeof(FreeItemSpawner) })
			Child<Transform>(canvas, t.Name).gameObject.AddComponent(t);

		var map = (UIWorldMap)screens[0];
		// Areas are children "Area1" onwards, and each is given the Area value matching its index.
		map.areas = new UIArea[AreaCount];
		for (int i = 0; i < AreaCount; i++)
		{
			UIArea area = map.areas[i] = Child<UIArea>(map.gameObject, "Area" + (i + 1));
			area.area = (Area)i;
			area.areaCells = Child<Transform>(area.gameObject, "AreaCells").gameObject;
			area.cells = new GameObject[TournamentsPerArea];
			// Cells are buttons "Cell1" onwards; their number text is set but hidden.
			for (int t = 0; t < TournamentsPerArea; t++)
			{
				GameObject cell = area.cells[t] = Child<Button>(area.areaCells, "Cell" + (t + 1)).gameObject;
				cell.AddComponent<EventTrigger>();
				Child<Image>(cell, "Image");
				Text number = Child<Text>(cell, "Text");
				number.text = (t + 1).ToString();
				number.gameObject.SetActive(false);
				Child<Image>(cell, "Lock");
				Label(Child<Image>(cell, "OkayImage").gameObject, "Won");
				Label(Child<Image>(cell, "LostImage").gameObject, "Lost");
			}
			area.bossCell = Child<Transform>(area.gameObject, "BossCell").gameObject;
			area.bossCellGroup = area.bossCell.AddComponent<CanvasGroup>();
			Child<Text>(Child<Transform>(area.bossCell, "Timer").gameObject, "Text");
			area.lockedImage = Child<Transform>(area.gameObject, "Locked").gameObject;
			Label(area.lockedImage, "Locked");
		}
		// Finds the CurrencyBar added in the loop above.
		var bar = canvas.GetComponentInChildren<CurrencyBar>();
		bar.content = Child<Transform>(bar.gameObject, "Content").gameObject;
		bar.container = Child<Transform>(bar.content, "Container").gameObject;
		bar.rankContainer = Child<Transform>(bar.content, "RankContainer").gameObject;
		bar.keysRefill = Child<RectTransform>(Child<Transform>(bar.container, "KeysBar").gameObject, "KeysRefill");
		Child<RankBar>(bar.rankContainer, "RankBar");
		var tutorial = canvas.GetComponentInChildren<TutorialManager>();
		tutorial.canvasMenu = tutorial.canvasScreens = canvas.transform;
		// Everything after this reads references that Fill supplied, such as the menu bar's chest
		// button and the map's scroll.
		Wiring.Fill(canvas);
		var selection = (UnitSelectionScreen)screens[2];
		selection.scrollRect.content = (RectTransform)selection.scrollItemsParent;

		// The controls that the tutorial points at, and where a tap on them goes.
		tutorial.mapScroll = map.mapScroll;
		// The tutorial uses the first two cells of the second area, which needs at least two areas
		// and two cells per area.
		tutorial.a1Cell1 = map.areas[1].cells[0].GetComponent<Button>();
		tutorial.a1Cell2 = map.areas[1].cells[1].GetComponent<Button>();
		UIMenuBar menuBar = canvas.GetComponentInChildren<UIMenuBar>();
		tutorial.freeChestClaimButton = menuBar.freeChestButton;
		tutorial.freeChestClaimGO = menuBar.freeChestClaim.gameObject;
		// The menu bar's free chest button claims through the first area.
		menuBar.freeChestButton.onClick.AddListener(map.areas[0].OnAreaGenerateRewardChestClicked);
		foreach (UIArea area in map.areas)
		{
			for (int i = 0; i < area.cells.Length; i++)
			{
				// A copy per pass is needed because the lambda would otherwise capture the shared
				// loop index and see its final value.
				int cell = i;
				area.cells[i].GetComponent<Button>().onClick.AddListener(() => area.OnAreaCellClicked(cell));
			}
			Child<Button>(area.bossCell, "BossButton").onClick.AddListener(area.OnAreaBossCellClicked);
		}
		foreach (UIArea a in map.areas)
		{
			Nest(a.generate, a.generatedCoins, a.generatedMax, a.claim, a.coinsIcon, a.consumablesGO, a.shieldTimeGO, a.rewardChestGO, a.attackerGO);
			Nest(a.consumablesGO, a.consumables);
			Nest(a.shieldTimeGO, a.shieldTime, a.shieldOk, a.shieldBroken, a.shieldChar);
			Nest(a.attackerGO, a.attackerChar, a.attackerName);
			Nest(a.rewardChestGO, a.rewrdChest);
			Nest(a.bossCell, a.bossLocked, a.bossCellAlpha);
			Nest(a.bossRewardChestGO, a.bossRewardChest, a.bossRewardLocked, a.bossRewardAlpha, a.bossRewardGroup);
		}
		// The tutorial island is never defended: its shield time is the free chest's.
		UnityEngine.Object.DestroyImmediate(map.areas[0].shieldTimeGO);
		UnityEngine.Object.DestroyImmediate(map.areas[0].consumablesGO);
		var upgrade = (UpgradeScreen)screens[3];
		Nest(upgrade.ult1LockGO, upgrade.ult1LockUpperImage, upgrade.ult1LockText);
		Nest(upgrade.ult2LockGO, upgrade.ult2LockUpperImage, upgrade.ult2LockText);
		Nest(upgrade.buyUpgradeArea, upgrade.buyNormalUpgradeArea);
		// Indexes 0 and 1 here depend on the lengths of 2 set for these arrays in MenuWiring.
		Nest(upgrade.buyNormalUpgradeArea, upgrade.coinsPriceText, upgrade.upgradeTimeText, upgrade.gemsPriceTexts[0], upgrade.toLevelTexts[0]);
		Nest(upgrade.buyCompleteUpgradeGemsArea, upgrade.gemsPriceTexts[1], upgrade.toLevelTexts[1]);
		Nest(upgrade.buyNotEnoughArea, upgrade.notEnoughExp, upgrade.notEnoughCards);
		// The reference is cleared as well, so nothing keeps pointing at the destroyed object.
		UnityEngine.Object.DestroyImmediate(selection.upgradeableUnit.gameObject);
		selection.upgradeableUnit = null;
		Nest(bar.container, bar.coinsImage, bar.coinsText, bar.gemsImage, bar.gemsText, bar.keysImage, bar.keysText);
	}

	static T Screen<T>(GameObject canvas, UIScreenType type) where T : UIScreen
	{
		// A screen's child object takes its screen type's name.
		T screen = Child<T>(canvas, type.ToString());
		screen.screenType = type;
		return screen;
	}

	static partial void MenuWiring()
	{
		Wiring.Extras["UIArea.title"] = g => Child<Text>(g, "Shadow");
		// Both coin counters fade through an added TweenAlpha.
		Wiring.Extras["UIArea.generatedCoins"] = Wiring.Extras["UIArea.generatedMax"] = g => g.AddComponent<TweenAlpha>();
		Wiring.Lengths["PromoSpawner.spawns"] = 1;
		// Unit cards on the selection and upgrade screens share one setup.
		Wiring.Extras["UnitSelectionScreen.cardPrefab"] = Wiring.Extras["UpgradeScreen.cardPrefab"] = g =>
		{
			var card = g.GetComponent<UnitMenuSettings>();
			card.timerGO = Child<Transform>(g, "timerGO").gameObject;
			card.timer = Child<Timer>(card.timerGO, "timer");
			card.upgradeButton = Child<Button>(g, "upgradeButton");
			// The upgrade hint raises the button's image and label above the fader.
			card.upgradeButton.gameObject.AddComponent<Image>();
			Label(card.upgradeButton.gameObject, "Upgrade");
		};
		Wiring.Extras["UpgradeScreen.notEnoughCards"] = g => Child<Text>(g, "CardsCountText");
		Wiring.Extras["UpgradeScreen.notEnoughExp"] = g => Child<Text>(g, "ExpCountText");
		Wiring.Lengths["UpgradeScreen.gemsPriceTexts"] = Wiring.Lengths["UpgradeScreen.toLevelTexts"] = 2;
		Wiring.Extras["SkinPopup.buy"] = g => g.AddComponent<Image>();
		Wiring.Extras["TourneyListPopup.listItemPrefab"] = g => g.AddComponent<UITourneyListItem>();
		Wiring.Extras["TourneyListPopup.free"] = g => g.SetActive(false);
		// The map's scroll gets a "Viewport" child with a "Content" child inside it.
		Wiring.Extras["UIWorldMap.mapScroll"] = g =>
		{
			var scroll = g.GetComponent<ScrollRect>();
			scroll.viewport = Child<RectTransform>(g, "Viewport");
			scroll.content = Child<RectTransform>(scroll.viewport.gameObject, "Content");
		};
	}
}
