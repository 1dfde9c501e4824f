using UnityEngine;
using UnityEngine.UI;

// The shop, chests, offers, ads, keys and daily bonus: their popups' and items' inspector wiring.
public static partial class Scenes
{
	static partial void ShopWiring()
	{
		Wiring.Lengths["DailyBonusDay.texts"] = 5;
		Wiring.Lengths["DailyBonusDay.cardMeshes"] = 2;
	}
}
