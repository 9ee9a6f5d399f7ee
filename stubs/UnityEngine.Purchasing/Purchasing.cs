// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that initialises with the products asked for and answers
// on a later frame; every purchase fails unpaid, unless a test's own call (UnityPurchasing.PayNextPurchaseForTest)
// has marked that product's next purchase paid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
	public interface IPurchasingModule
	{
	}
}

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable
	}

	public enum PurchaseProcessingResult
	{
		Complete,
		Pending
	}

	public enum PurchaseFailureReason
	{
		ProductUnavailable,
		UserCancelled,
		PaymentDeclined,
		Unknown
	}

	public enum InitializationFailureReason
	{
		NoProductsAvailable
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance()
		{
			return new StandardPurchasingModule();
		}
	}

	// Store ids of a product by store name.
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
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

		/// <summary>
		/// The modules passed in are ignored here; Unity IAP's builder keeps them and uses them to
		/// set up the store.
		/// </summary>
		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			return new ConfigurationBuilder();
		}

		/// <summary>
		/// The product type and the IDs are ignored, and the store-specific id is always the
		/// product id; in Unity IAP the IDs entry for the current store, when given, becomes the
		/// store-specific id.
		/// </summary>
		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			products.Add(new ProductDefinition(id, id));
			return this;
		}
	}

	public class ProductDefinition
	{
		internal ProductDefinition(string id, string storeSpecificId)
		{
			this.id = id;
			this.storeSpecificId = storeSpecificId;
		}

		public string id { get; private set; }
		public string storeSpecificId { get; private set; }
	}

	// No store gives prices here: the price is unknown ("XXX" is the ISO code for no currency).
	public class ProductMetadata
	{
		public string localizedTitle { get; internal set; }
		public string localizedDescription { get; internal set; } = "";
		public string localizedPriceString { get; internal set; } = "n/a";
		public decimal localizedPrice { get; internal set; }
		public string isoCurrencyCode { get; internal set; } = "XXX";
	}

	public class Product
	{
		internal Product(ProductDefinition definition)
		{
			this.definition = definition;
			metadata = new ProductMetadata { localizedTitle = definition.id };
		}

		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public string transactionID { get; internal set; }
		public string receipt { get; internal set; }
	}

	public class ProductCollection
	{
		internal ProductCollection(Product[] all)
		{
			this.all = all;
		}

		public Product[] all { get; private set; }

		public Product WithID(string id)
		{
			return all.FirstOrDefault(p => p.definition.id == id);
		}
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}

		public Product purchasedProduct { get; private set; }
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
		void ConfirmPendingPurchase(Product product);
	}

	public interface IStoreExtension
	{
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RegisterPurchaseDeferredListener(Action<Product> callback);
		void RestoreTransactions(Action<bool> callback);
	}

	public static class UnityPurchasing
	{
		internal static readonly HashSet<string> paidForTest = new HashSet<string>();

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var store = new StandInStore(listener, builder.products.Select(d => new Product(d)).ToArray());
			StandInStore.Later(() =>
			{
				if (store.products.all.Length == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				else listener.OnInitialized(store, store);
			});
		}

		// For tests only: the next purchase of this product is paid (the game still has its server confirm it).
		public static void PayNextPurchaseForTest(string productId)
		{
			paidForTest.Add(productId);
		}
	}

	internal class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
	{
		readonly IStoreListener listener;
		readonly List<Product> pending = new List<Product>();

		internal StandInStore(IStoreListener listener, Product[] products)
		{
			this.listener = listener;
			this.products = new ProductCollection(products);
		}

		public ProductCollection products { get; private set; }

		public void InitiatePurchase(string productId)
		{
			var product = products.WithID(productId);
			Later(() =>
			{
				if (product == null)
				{
					listener.OnPurchaseFailed(new Product(new ProductDefinition(productId, productId)), PurchaseFailureReason.ProductUnavailable);
				}
				else if (UnityPurchasing.paidForTest.Remove(productId))
				{
					product.transactionID = Guid.NewGuid().ToString("N");
					product.receipt = "{\"Store\":\"StandInStore\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"test\"}";
					if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Pending) pending.Add(product);
				}
				else
				{
					listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
				}
			});
		}

		public void ConfirmPendingPurchase(Product product)
		{
			pending.Remove(product);
		}

		public T GetExtension<T>() where T : IStoreExtension
		{
			return (T)(object)this;
		}

		/// <summary>
		/// The callback is dropped and never called; in Unity IAP on Apple platforms it is called
		/// when a purchase is deferred, as with Ask to Buy.
		/// </summary>
		public void RegisterPurchaseDeferredListener(Action<Product> callback)
		{
		}

		// Nothing was bought from this store before, so there is nothing to restore.
		public void RestoreTransactions(Action<bool> callback)
		{
			Later(() => callback(true));
		}

		// Store answers come on a later frame, as from a real store.
		internal static void Later(Action action)
		{
			var go = new GameObject("StandInStore");
			go.hideFlags = HideFlags.HideAndDontSave;
			go.AddComponent<StoreAnswer>().action = action;
		}
	}

	internal class StoreAnswer : MonoBehaviour
	{
		internal Action action;

		void Update()
		{
			Destroy(gameObject);
			action();
		}
	}
}
