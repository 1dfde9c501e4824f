// Stand-in for Unity IAP's set-up (UnityEngine.Purchasing.UnityPurchasing, ConfigurationBuilder,
// StandardPurchasingModule): the game names its product ids, and the store answers on a later frame with the ones it
// sells (StandInStore), or fails when it sells none of them.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public class StandardPurchasingModule
	{
		public static StandardPurchasingModule Instance()
		{
			return new StandardPurchasingModule();
		}
	}

	public class ConfigurationBuilder
	{
		internal readonly List<string> ids = new List<string>();

		public static ConfigurationBuilder Instance(StandardPurchasingModule module)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			ids.Add(id);
			return this;
		}
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			StandInStore store = new StandInStore(listener, builder.ids);
			StandInFrames.Later(() =>
			{
				if (builder.ids.Any(id => store.products.WithID(id).availableToPurchase))
					listener.OnInitialized(store, store);
				else
					listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
			});
		}
	}
}
