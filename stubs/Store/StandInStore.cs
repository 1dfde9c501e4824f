// Stand-in for the app store behind Unity IAP: it sells the products of its own catalogue, in US dollars, and answers
// every purchase unpaid (PaymentDeclined) after its purchase dialog.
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
				else
					listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
			};
			StandInFrames.Later(answer);
		}
	}
}
