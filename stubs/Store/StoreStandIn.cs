// Stand-in for the app store behind the game's in-app purchases: it knows the products registered with it, prices
// each in US dollars, and answers every purchase unpaid. Only a test's own call may let the next purchase through.
using System;
using System.Collections.Generic;

public static class StoreStandIn
{
	static readonly Dictionary<string, decimal> prices = new Dictionary<string, decimal>();

	// Set by tests only; it lets one purchase succeed and then falls back.
	public static bool NextPurchaseSucceeds;

	// The catalogue's whole-dollar price gives the store price one cent under it; without one the product costs 0.99.
	public static void Register(string productId, int catalogueUSD)
	{
		prices[productId] = catalogueUSD > 0 ? catalogueUSD - 0.01m : 0.99m;
	}

	public static bool TryGetPrice(string productId, out decimal price)
	{
		return prices.TryGetValue(productId ?? string.Empty, out price);
	}

	// Answers the receipt of a paid purchase, or null with the reason it failed.
	public static string Purchase(string productId, out string failure)
	{
		failure = null;
		if (!prices.ContainsKey(productId ?? string.Empty))
			failure = "ProductUnavailable";
		else if (!NextPurchaseSucceeds)
			failure = "PaymentDeclined";
		if (failure != null)
			return null;
		NextPurchaseSucceeds = false;
		return "{\"Store\":\"StandInStore\",\"TransactionID\":\"" + Guid.NewGuid().ToString("N") + "\",\"Payload\":\"" + productId + "\"}";
	}
}
