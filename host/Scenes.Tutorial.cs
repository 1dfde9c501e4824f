/*
 * Registers the tutorial's wiring with Wiring.Extras. Each tutorial text and hand field, plus the
 * fader and tutorialGUI, gets an action keyed "TutorialManager.field". The action runs when Wiring
 * makes that field's object as a child of the TutorialManager's object. It reaches the manager
 * through the new object's parent and sets the manager's fields directly or by reflection.
 * TutorialWiring has to run before Wiring.Fill reaches a TutorialManager, because Make only looks
 * Extras up when it creates an object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

// The tutorial's hands and texts (hidden until their step, each text with its scale tween, a tap on a highlight going
// to its handler), its fader and the battle HUD parts that it hides (BuildMenu gives it the menu's controls).
public static partial class Scenes
{
	/// <summary>
	/// Text for each step that has one; a name missing here leaves text null, which also keeps that
	/// object from getting a scale tween.
	/// </summary>
	static readonly Dictionary<string, string> TutorialTexts = new Dictionary<string, string>
	{
		["walkStepTextGO"] = "Move with the joystick", ["jumpStepTextGO"] = "Tap to jump", ["attackStepTextGO"] = "Tap to attack",
		["successStepTextGO"] = "Well done!", ["fightStepTextGO"] = "Now fight!", ["comboStepTextGO"] = "Use your combo!",
		["cageStepGO"] = "Jump to break the cage", ["teslaStepGO"] = "Avoid the tesla coils", ["freezeStepGO"] = "Tap to break the ice",
		["freeChestStepTextGO"] = "Open your free chest", ["tourney1StepTextGO"] = "Tap the first tournament",
		["tourney2StepTextGO"] = "A new tournament is open", ["areaWinStepTextGO"] = "You took over the area!",
		["nextAreaStepTextGO"] = "The next area is open", ["rewardAreaStepTextGO"] = "Open the area's reward chest", ["upgradeStepTextGO"] = "Upgrade your fighter",
		["upgradeScreenStepTextGO"] = "Tap to upgrade", ["comboUpgradeStepTextGO"] = "Pick your combo",
		["areaDefeatedStepGO"] = "Your area was taken: win it back", ["bossStepGO"] = "The boss is here",
		["leaderboardStepGO"] = "See the best players", ["challengeStepTextGO"] = "Challenges are open",
		["multiplayerStepTextGO"] = "Multiplayer is open",
	};

	/// <summary>
	/// Hands have no text, so they are labelled "(hand)" and never get a scale tween.
	/// </summary>
	static readonly string[] TutorialHands =
	{
		"walkStepGO", "jumpStepGO", "attackStepGO", "comboStepGO", "freeChestStepGO", "tourney1StepGO", "tourney2StepGO", "tourney3StepGO",
		"consumablesStepGO", "upgradeStepGO", "upgradeScreenStepGO", "comboUpgradeStepGO", "rewardAreaStepGO", "challengeStepGO", "multiplayerStepGO"
	};

	/// <summary>
	/// Steps that become buttons; each entry picks the manager's handler once the manager is known.
	/// </summary>
	static readonly Dictionary<string, Func<TutorialManager, UnityAction>> TutorialTaps = new Dictionary<string, Func<TutorialManager, UnityAction>>
	{
		["areaWinStepTextGO"] = t => t.AreaWonClicked, ["nextAreaStepTextGO"] = t => t.NextAreaClicked, ["consumablesStepGO"] = t => t.ConsumablesClicked,
		["rewardAreaStepGO"] = t => t.RewardAreaClicked, ["upgradeStepGO"] = t => t.UpgradeClicked, ["upgradeScreenStepGO"] = t => t.UpgradeScreenBuyClicked,
		["comboUpgradeStepGO"] = t => t.ComboTutorialClicked, ["challengeStepGO"] = t => t.ChallengeClicked, ["multiplayerStepGO"] = t => t.MultiplayerClicked,
		["areaDefeatedStepGO"] = t => t.AreaDefeatedClicked, ["bossStepGO"] = t => t.BossClicked, ["leaderboardStepGO"] = t => t.LeaderboardClicked,
	};

	static partial void TutorialWiring()
	{
		// A foreach gives each pass its own name, so every closure labels its own step and looks
		// up its own entries.
		foreach (string name in TutorialTexts.Keys.Concat(TutorialHands))
			Wiring.Extras["TutorialManager." + name] = g =>
			{
				TutorialManager tutorial = g.transform.parent.GetComponent<TutorialManager>();
				g.SetActive(false);
				Label(g, TutorialTexts.TryGetValue(name, out string text) ? text : "(hand)");
				// Each text's scale tween (walkScale for walkStepTextGO...) sits on it.
				FieldInfo scaleField = typeof(TutorialManager).GetField(name.Replace("areaWin", "tourneyWin").Replace("StepTextGO", "Scale").Replace("StepGO", "Scale"));
				// Example mappings: areaWinStepTextGO becomes tourneyWinScale, and cageStepGO
				// becomes cageScale. A step with no matching field, or any hand, gets no tween.
				if (text != null && scaleField != null)
				{
					TweenScale scale = g.AddComponent<TweenScale>();
					scale.from = Vector3.zero;
					scaleField.SetValue(tutorial, scale);
				}
				if (TutorialTaps.TryGetValue(name, out Func<TutorialManager, UnityAction> tap))
					g.AddComponent<Button>().onClick.AddListener(tap(tutorial));
				// Every step object follows something through UIFollow; only the boss step's
				// follower is kept on the manager.
				UIFollow follow = g.AddComponent<UIFollow>();
				if (name == "bossStepGO")
					tutorial.bossStepFollow = follow;
			};
		// The fader starts hidden, and its Image and alpha tween are handed to the manager.
		Wiring.Extras["TutorialManager.fader"] = g =>
		{
			g.SetActive(false);
			TutorialManager tutorial = g.transform.parent.GetComponent<TutorialManager>();
			tutorial.faderImage = g.AddComponent<Image>();
			tutorial.faderAlpha = g.AddComponent<TweenAlpha>();
		};
		Wiring.Extras["TutorialManager.tutorialGUI"] = g =>
		{
			TutorialManager tutorial = g.transform.parent.GetComponent<TutorialManager>();
			// The manager's own transform serves as its rect.
			tutorial.myRect = (RectTransform)tutorial.transform;
			var hud = UnityEngine.Object.FindObjectOfType<HealthBarController>();
			// Without a HealthBarController in the scene, these two fields are left as they were.
			if (hud != null)
			{
				tutorial.playerInfoPanelGUI = hud.container;
				tutorial.pauseGUI = UnityEngine.Object.FindObjectOfType<PauseManager>().pauseButton.gameObject;
			}
		};
	}
}
