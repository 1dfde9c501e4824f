using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// In-app purchases through Unity IAP. The first ReloadInApps after the server's product list has arrived sets the
/// store up with the real-money products (the gem packs of iapList, the starter pack and the one-time offer); once it
/// is up, each ReloadInApps takes their prices from it, which makes them valid. BuyProductID asks the store: a paid
/// purchase is sent to the server to be checked and credited, a failed one brings the purchase UI back.
/// </summary>
public class Purchaser : Singleton<Purchaser>, IStoreListener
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

    private IStoreController controller;
    private bool initializing;

    public void ReloadInApps()
    {
        if (controller == null)
        {
            InitializePurchasing();
            return;
        }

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
        Product product = controller == null || string.IsNullOrEmpty(key) ? null : controller.products.WithID(key);
        if (product == null || !product.availableToPurchase)
        {
            Debug.Log("Purchase of " + key + " failed: not available");
            ResetPurchaseGUI();
            return;
        }

        controller.InitiatePurchase(product);
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        initializing = false;
        this.controller = controller;
        ReloadInApps();
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        initializing = false;
        Debug.Log("Store initialization failed: " + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        string key = e.purchasedProduct.definition.id;
        IAPProduct product = iapList.Find(p => p.key == key);
        if (product == null)
        {
            product = starterPackIAP.key == key ? starterPackIAP : oneTimeOfferIAP;
        }

        Singleton<Analytics>.Instance.logStoreEvent(product.productName, product.priceUSD, "USD", product.price);
        Singleton<DatabaseHandler>.Instance.SendConsumeInAppRequest(e.purchasedProduct.receipt, product.id);
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        Debug.Log("Purchase of " + product.definition.id + " failed: " + reason);
        ResetPurchaseGUI();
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

    private void InitializePurchasing()
    {
        if (initializing || iapList.Count == 0)
        {
            return;
        }

        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        foreach (IAPProduct product in iapList)
        {
            if (product.type == ShopItemType.gem && !string.IsNullOrEmpty(product.key))
            {
                builder.AddProduct(product.key, ProductType.Consumable);
            }
        }

        foreach (string key in new[] { starterPackIAP.key, oneTimeOfferIAP.key })
        {
            if (!string.IsNullOrEmpty(key))
            {
                builder.AddProduct(key, ProductType.Consumable);
            }
        }

        initializing = true;
        UnityPurchasing.Initialize(this, builder);
    }

    private void PriceFromStore(IAPProduct product)
    {
        if (string.IsNullOrEmpty(product.key))
        {
            return;
        }

        Product storeProduct = controller.products.WithID(product.key);
        product.isValid = storeProduct != null && storeProduct.availableToPurchase;
        product.priceDecimal = product.isValid ? storeProduct.metadata.localizedPrice : 0;
        product.price = product.isValid ? storeProduct.metadata.localizedPriceString : null;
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
