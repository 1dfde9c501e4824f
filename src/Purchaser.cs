using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// In-app purchases. ReloadInApps registers the server's real-money products (the gem packs of iapList, the starter
/// pack and the one-time offer) with the store, which prices them and so makes them valid. A purchase goes to the
/// store on BuyProductID: a paid one is sent to the server to be checked and credited, a failed one brings the
/// purchase UI back.
/// </summary>
public class Purchaser : Singleton<Purchaser>
{
	public class IAPProduct
	{
		public bool isValid;
		public string key;
		public int id;
		public string productName;
		public string description;
		public ShopItemType type;
		public int imageRes;
		public int salePercent;
		public int rewardCoins;
		public int rewardGems;
		public int priceUSD;
		public int offerEndTime;
		public bool bestSeller;
		/// <summary>The store's price text, e.g. "$4.99".</summary>
		public string price;
		public decimal priceDecimal;
	}

	public List<IAPProduct> iapList = new List<IAPProduct>();
	public IAPProduct starterPackIAP = new IAPProduct();
	public IAPProduct oneTimeOfferIAP = new IAPProduct();
	/// <summary>The deals before their discount, shown struck through beside them.</summary>
	public IAPProduct starterPackOriginalIAP = new IAPProduct();
	public IAPProduct oneTimeOfferOriginalIAP = new IAPProduct();

	public void ReloadInApps()
	{
		for (int i = 0; i < iapList.Count; i++)
		{
			if (iapList[i].type == ShopItemType.gem)
			{
				PriceFromStore(iapList[i]);
			}
		}

		PriceFromStore(starterPackIAP);
		PriceFromStore(oneTimeOfferIAP);
		starterPackOriginalIAP = Undiscounted(starterPackIAP, Singleton<GameSettings>.Instance.starterPackSaleData.discountPercent);
		oneTimeOfferOriginalIAP = Undiscounted(oneTimeOfferIAP, Singleton<GameSettings>.Instance.oneTimeOfferData.discountPercent);
	}

	public void BuyProductID(string key)
	{
		StartCoroutine(IE_Buy(key));
	}

	/// <summary>
	/// Undoes what the buy buttons did: input back on, shop fader off, no purchase running.
	/// </summary>
	public void ResetPurchaseGUI()
	{
		Singleton<GameSettings>.Instance.isPurchasingIApp = false;

		if (Singleton<UIScreenController>.Instance != null)
		{
			Singleton<UIScreenController>.Instance.raycaster.enabled = true;
			(Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).iapFader.SetActive(false);
		}
	}

	/// <summary>
	/// True while a gem pack is on sale (a bonus percent and an offer end still ahead).
	/// </summary>
	public bool IsOfferActive()
	{
		int now = Singleton<TimeManager>.Instance.ServerTime;
		return iapList.Exists(p => p.type == ShopItemType.gem && p.isValid && p.salePercent > 0 && p.offerEndTime > now);
	}

	private IEnumerator IE_Buy(string key)
	{
		// The store answers after its own dialog, never within the buy call.
		yield return new WaitForSecondsRealtime(1f);

		IAPProduct product = iapList.Find(p => p.key == key);
		if (product == null)
		{
			product = starterPackIAP.key == key ? starterPackIAP : oneTimeOfferIAP.key == key ? oneTimeOfferIAP : null;
		}

		string failure = "unknown product";
		string receipt = product == null ? null : StoreStandIn.Purchase(key, out failure);

		if (receipt == null)
		{
			Debug.Log("Purchase of " + key + " failed: " + failure);
			ResetPurchaseGUI();
			yield break;
		}

		Singleton<Analytics>.Instance.logStoreEvent(product.productName, product.priceUSD, "USD", product.price);
		Singleton<DatabaseHandler>.Instance.SendConsumeInAppRequest(receipt, product.id);
	}

	private void PriceFromStore(IAPProduct product)
	{
		if (string.IsNullOrEmpty(product.key))
		{
			return;
		}

		StoreStandIn.Register(product.key, product.priceUSD);
		decimal storePrice;
		product.isValid = StoreStandIn.TryGetPrice(product.key, out storePrice);
		product.priceDecimal = storePrice;
		product.price = PriceText(storePrice);
	}

	private IAPProduct Undiscounted(IAPProduct deal, int discountPercent)
	{
		IAPProduct original = new IAPProduct();
		original.key = deal.key;
		original.id = deal.id;
		original.isValid = deal.isValid;
		original.priceDecimal = discountPercent > 0 && discountPercent < 100 ? decimal.Round(deal.priceDecimal * 100 / (100 - discountPercent), 2) : deal.priceDecimal;
		original.price = PriceText(original.priceDecimal);
		return original;
	}

	private static string PriceText(decimal usd)
	{
		return "$" + usd.ToString("0.00", CultureInfo.InvariantCulture);
	}
}
