// Stand-in for Unity IAP's products (UnityEngine.Purchasing.Product, ProductCollection): a product id, whether the
// store sells it, its store price, and its receipt (none: the store stand-in never sells).
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public bool availableToPurchase { get; private set; }
		public string receipt { get; }

		internal Product(string id, decimal? price)
		{
			definition = new ProductDefinition { id = id };
			metadata = new ProductMetadata { localizedPrice = price ?? 0, localizedPriceString = price.HasValue ? "$" + price.Value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : "" };
			availableToPurchase = price.HasValue;
		}
	}

	public class ProductDefinition
	{
		public string id { get; internal set; }
	}

	public class ProductMetadata
	{
		public decimal localizedPrice { get; internal set; }
		public string localizedPriceString { get; internal set; }
	}

	public class ProductCollection
	{
		readonly List<Product> all;

		internal ProductCollection(List<Product> all)
		{
			this.all = all;
		}

		public Product WithID(string id)
		{
			return all.Find(p => p.definition.id == id);
		}
	}
}
