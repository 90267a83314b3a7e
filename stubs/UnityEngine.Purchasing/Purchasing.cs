// Stand-in for Unity IAP (UnityEngine.Purchasing): products come from the builder; the store has no payment, so every purchase fails as cancelled unless a test sets StandInStore.Paid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable }
	public enum InitializationFailureReason { }
	public enum PurchaseFailureReason { UserCancelled }
	public enum PurchaseProcessingResult { Complete }

	public interface IPurchasingModule { }

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
	}

	// Store-specific product ids, keyed by store name.
	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		readonly Dictionary<string, string> ids = new Dictionary<string, string>();

		public void Add(string id, params string[] stores)
		{
			foreach (var store in stores) ids[store] = id;
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return ids.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<Product> products = new List<Product>();

		public static ConfigurationBuilder Instance(IPurchasingModule module) { return new ConfigurationBuilder(); }

		/// <summary>
		/// The product type and store ids are ignored here; Unity keeps both in the product's
		/// definition.
		/// </summary>
		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			products.Add(new Product(id));
			return this;
		}
	}

	// The stand-in store knows no prices, so the metadata is empty.
	public class ProductMetadata
	{
		public string localizedPriceString { get { return ""; } }
		public string isoCurrencyCode { get { return ""; } }
	}

	public class Product
	{
		internal readonly string id;
		internal Product(string id) { this.id = id; }
		public ProductMetadata metadata { get; } = new ProductMetadata();
		public string receipt { get; internal set; }
	}

	public class ProductCollection
	{
		public Product[] all { get; internal set; }
		public Product WithID(string id) { return all.FirstOrDefault(p => p.id == id); }
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
		public Product purchasedProduct { get; }
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(string productId);
	}

	public interface IExtensionProvider { }

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var store = new StandInStore(listener, builder.products.ToArray());
			// OnInitialized is called before Initialize returns, whereas Unity IAP reports it
			// later, once the store has answered.
			listener.OnInitialized(store, store);
		}
	}

	// Not in Unity: the store behind the controller. A purchase is paid only when a test has set Paid.
	public class StandInStore : IStoreController, IExtensionProvider
	{
		public static bool Paid;
		readonly IStoreListener listener;

		internal StandInStore(IStoreListener listener, Product[] products)
		{
			this.listener = listener;
			this.products = new ProductCollection { all = products };
		}

		public ProductCollection products { get; }

		public void InitiatePurchase(string productId)
		{
			var product = products.WithID(productId);
			if (!Paid)
			{
				listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled);
				return;
			}
			product.receipt = "{\"Store\":\"StandInStore\",\"TransactionID\":\"" + Guid.NewGuid().ToString("N") + "\",\"Payload\":\"\"}";
			// The result of ProcessPurchase is ignored here; in Unity a Pending result keeps the
			// transaction open until it is confirmed.
			listener.ProcessPurchase(new PurchaseEventArgs(product));
		}
	}
}
