/*
 * Registers the Wiring extras and array lengths for the shop, chests, offers, free items, keys and
 * daily bonus. The chest opening popup gets one animated chest per rarity, whose clip events reach
 * the popup through an event propagator. Card and shop item prefabs are filled first, then have
 * their parts grouped with Nest. Says and Clip are small helpers for fixed texts and one-event
 * clips.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

// The shop, chests, offers, ads, keys and daily bonus: their popups' and items' inspector wiring.
public static partial class Scenes
{
	static partial void ShopWiring()
	{
		Wiring.Lengths["DailyBonusDay.texts"] = 5;
		Wiring.Lengths["DailyBonusDay.cardMeshes"] = 2;
		Wiring.Extras["DailyBonusDay.rotate"] = g => g.AddComponent<TweenState>();
		// All three currency icons can both shake and pulse.
		Wiring.Extras["CurrencyBar.coinsImage"] = Wiring.Extras["CurrencyBar.gemsImage"] = Wiring.Extras["CurrencyBar.keysImage"] = g =>
		{
			g.AddComponent<SmoothShake>();
			g.AddComponent<ScalePulseUIObject>();
		};
		Wiring.Extras["ChestUnlockPopup.bgFreeKeys"] = g => g.AddComponent<KeysPopup>();

		// The chest walks in, drops (its clip's event kicks it open) and is kicked for each card.
		Wiring.Extras["PopupManager.chestOpenPopup"] = g =>
		{
			var popup = g.GetComponent<ChestOpenPopup>();
			Transform chests = Child<Transform>(Child<Transform>(g, "moveParent").gameObject, "chests");
			popup.moveParent = (RectTransform)chests.parent;
			// One chest for each rarity below none, named "Chest0" onwards, with matching
			// animators.
			popup.chestObjects = new GameObject[(int)ChestRarity.none];
			popup.animators = new Animator[popup.chestObjects.Length];
			for (int i = 0; i < popup.chestObjects.Length; i++)
			{
				Animator animator = popup.animators[i] = Child<Animator>(chests.gameObject, "Chest" + i);
				popup.chestObjects[i] = animator.gameObject;
				// A "ChestDrop" trigger plays a 0.5 s clip whose event at its end calls
				// OnChestDrop, which the propagator passes to DropAndKickOpen.
				animator.triggerClips["ChestDrop"] = Clip(0.5f, "OnChestDrop");
				animator.triggerClips["ChestKick"] = Clip(0.2f, "OnChestThrow");
				var events = animator.gameObject.AddComponent<ChestEventPropagator>();
				events.onChestDrop = new UnityEvent();
				events.onChestDrop.AddListener(popup.DropAndKickOpen);
				events.onChestThrow = new UnityEvent();
				events.onChestThrow.AddListener(popup.ChestThrow);
			}
			// The card counter beside the chest is the unit card's own "cards/required" text.
			popup.unitCard = Child<UnitMenuSettings>(g, "unitCard");
			popup.cardsText = popup.unitCard.cardsText = Child<Text>(popup.unitCard.gameObject, "cardsText");
			popup.rewardEffectPlusScale = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
		};
		Wiring.Extras["ChestOpenPopup.cardPrefab"] = g =>
		{
			// Filling comes first so that the card's parts exist before Nest groups them.
			Card card = g.GetComponent<Card>();
			Wiring.Fill(g);
			Nest(card.sharedUI, card.nameText);
			Nest(card.unitsUI, card.countText, card.progressBarParent);
			Nest(card.progressBarParent, card.progressBar, card.progressBarText);
			Nest(card.currencyUI, card.currencyCountText);
		};
		Wiring.Lengths["ChestOpenPopup.chars"] = 1;
		// One reward effect for each RewardEffectType.
		Wiring.Lengths["RewardEffectAfterscreen.effects"] = (int)RewardEffectType.Count;
		Wiring.Lengths["Card.cardGos"] = 6;
		// Each of the six card objects gets a "Mesh" renderer child.
		Wiring.Extras["Card.cardGos"] = g => Child<MeshRenderer>(g, "Mesh");
		Wiring.Lengths["Card.unitsColors"] = 3;
		Wiring.Lengths["Card.currencyColors"] = 2;
		Wiring.Lengths["Card.consumableColors"] = 1;
		Wiring.Extras["UIShop.shopItemPrefab"] = g =>
		{
			UIShopItem item = g.AddComponent<UIShopItem>();
			Wiring.Fill(g);
			Nest(item.salePriceGO, item.priceSale);
			Nest(item.timerGO, item.timerValue);
			Nest(item.contentCoinsGO, item.coinsValue);
			Nest(item.contentGemsGO, item.gemsValue);
			Nest(item.contentCommonGO, item.commonValue);
			Nest(item.contentRareGO, item.rareValue);
			Nest(item.contentEpicGO, item.epicValue);
			Nest(item.contentConsumablesGO, item.consumablesValue);
			Nest(item.contentMPGO, item.mpValue);
			Nest(item.buy.gameObject, item.buyText);
			item.gemsIconGO.AddComponent<Image>();
		};
		Wiring.Extras["UIShop.iapFader"] = g =>
		{
			Label(g, "Waiting for the store");
			g.SetActive(false);
		};
		Wiring.Lengths["ConfirmationPopup.particles"] = Wiring.Lengths["ConfirmationPopup.particlesGems"] = 4;
		Wiring.Lengths["DealController.deals"] = 2;
		Wiring.Extras["PopupManager.starterpackPopup"] = g => g.GetComponent<StarterPackPopup>().chestSprites = new Sprite[(int)ChestRarity.none];
		Wiring.Extras["PopupManager.oneTimeOfferPopup"] = g => g.GetComponent<OneTimeOfferPopup>().chestSprites = new Sprite[(int)ChestRarity.none];
		Wiring.Lengths["FreeItemSpawner.spawns"] = 3;
		Wiring.Extras["FreeItemSpawner.singleGemPrefab"] = g => Label(g, "Free gem");
		Wiring.Extras["FreeItemSpawner.multiGemPrefab"] = g => Label(g, "Free gems");
		Wiring.Extras["FreeItemSpawner.chestPrefab"] = g =>
		{
			Label(g, "Free chest");
			Inspector(g.GetComponent<FreeItemChest>(), "chestImages", new Sprite[(int)ChestRarity.none]);
		};
		Says("FreeGemsPopup.descriptionSingle", "Watch a video for a free gem");
		Says("FreeGemsPopup.descriptionMulti", "Watch a video for three free gems");
		Says("KeysPopup.nextTitle", "Next key in");
		Says("KeysPopup.descriptionAvailable", "Watch a video for a free key");
		Says("KeysPopup.descriptionLater", "No video right now");
		// The buy button's image is a newly added Image.
		Wiring.Extras["UIShopItem.buy"] = Wiring.Extras["ConfirmationPopup.buy"] = g => g.GetComponent<Button>().image = g.AddComponent<Image>();
	}

	// The text that the object made for that field shows.
	static void Says(string key, string text) => Wiring.Extras[key] = g => g.GetComponent<Text>().text = text;

	/// <summary>
	/// The event sits at the clip's full length, so it fires as the clip ends: Clip(0.2f,
	/// "OnChestThrow") fires at 0.2 s.
	/// </summary>
	static AnimationClip Clip(float time, string function) =>
		new AnimationClip { length = time, events = new[] { new AnimationEvent { time = time, functionName = function } } };
}
