// Stand-in for the app store behind Unity IAP: it sells the products of its own catalogue, in US dollars, and answers
// every purchase unpaid (PaymentDeclined) after its purchase dialog. Only a test's own call may let the next purchase
// through, with a receipt that the game server stand-in accepts once.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public class StandInStore : IStoreController, IExtensionProvider
	{
		const float DialogSeconds = 1f;
		static readonly Dictionary<string, decimal> Catalogue = new Dictionary<string, decimal>
		{
			{ "gems_pouch", 0.99m }, { "gems_sack", 4.99m }, { "gems_vault", 9.99m }, { "starter_pack", 0.99m }, { "one_time_offer", 0.99m },
		};

		// Set by tests only; it lets one purchase succeed and then falls back.
		public static bool NextPurchaseSucceeds;

		readonly IStoreListener listener;

		public ProductCollection products { get; private set; }

		internal StandInStore(IStoreListener listener, List<string> ids)
		{
			this.listener = listener;
			products = new ProductCollection(ids.Distinct().Select(id => new Product(id, Catalogue.TryGetValue(id, out decimal price) ? price : (decimal?)null)).ToList());
		}

		public void InitiatePurchase(Product product)
		{
			float end = Time.realtimeSinceStartup + DialogSeconds;
			Action answer = null;
			answer = () =>
			{
				if (Time.realtimeSinceStartup < end)
					StandInFrames.Later(answer);
				else if (!NextPurchaseSucceeds)
					listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
				else
				{
					NextPurchaseSucceeds = false;
					product.receipt = "{\"Store\":\"StandInStore\",\"TransactionID\":\"" + Guid.NewGuid().ToString("N") + "\",\"Payload\":\"" + product.definition.id + "\"}";
					listener.ProcessPurchase(new PurchaseEventArgs(product));
				}
			};
			StandInFrames.Later(answer);
		}
	}
}
