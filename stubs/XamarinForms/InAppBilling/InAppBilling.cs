// Stand-in for Plugin.InAppBilling (not served here): a store that connects and lists prices but sells nothing -
// every purchase answers "billing unavailable" and no purchase is owned. Only a test's own call may hand it a
// purchase (NextPurchase) or an owned purchase (OwnedPurchases).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.StandIn;

namespace Plugin.InAppBilling
{
    public enum ItemType { InAppPurchase, Subscription }

    public enum PurchaseState { Purchased, Canceled, Refunded, PaymentPending }

    public enum ConsumptionState { NoYetConsumed, Consumed }

    public enum PurchaseError { BillingUnavailable, UserCancelled, AlreadyOwned }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error, string message) : base(message) { PurchaseError = error; }
        public PurchaseError PurchaseError { get; }
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync();
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType);
        Task<bool> ConsumePurchaseAsync(string productId, string purchaseToken);
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string LocalizedPrice { get; set; }
        public long MicrosPrice { get; set; }
        public string CurrencyCode { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string Id { get; set; }
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public DateTime TransactionDateUtc { get; set; }
        public PurchaseState State { get; set; }
        public ConsumptionState ConsumptionState { get; set; }
    }

    public static class CrossInAppBilling
    {
        /// <summary>
        /// Fixed at true here. The plugin reports whether the running platform supports billing.
        /// </summary>
        public static bool IsSupported => true;

        public static IInAppBilling Current { get; } = new InAppBillingImplementation();
    }

    public class InAppBillingImplementation : IInAppBilling
    {
        // Set by tests only.
        public InAppBillingPurchase NextPurchase { get; set; }

        // Set by tests only.
        public List<InAppBillingPurchase> OwnedPurchases { get; } = new List<InAppBillingPurchase>();

        /// <summary>
        /// Always true without contacting any store. The plugin's ConnectAsync reports whether the
        /// store connection succeeded.
        /// </summary>
        public Task<bool> ConnectAsync() => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        // Every product asked for is listed at one stand-in price.
        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
            => Task.FromResult(productIds.Select(id => new InAppBillingProduct
            {
                ProductId = id, LocalizedPrice = "$0.99", MicrosPrice = 990000, CurrencyCode = "USD"
            }).ToList().AsEnumerable());

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            lock (OwnedPurchases) return Task.FromResult(OwnedPurchases.ToList().AsEnumerable());
        }

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType)
        {
            var purchase = NextPurchase;
            NextPurchase = null;
            if (purchase == null)
            {
                HostLog.Write($"Billing: purchase of {productId} refused (billing unavailable)");
                throw new InAppBillingPurchaseException(PurchaseError.BillingUnavailable, "Billing is not available on this device.");
            }
            lock (OwnedPurchases) OwnedPurchases.Add(purchase);
            return Task.FromResult(purchase);
        }

        /// <summary>
        /// Answers true whether or not any owned purchase matched and was removed. With the plugin,
        /// the result comes from the store.
        /// </summary>
        public Task<bool> ConsumePurchaseAsync(string productId, string purchaseToken)
        {
            lock (OwnedPurchases)
                OwnedPurchases.RemoveAll(p => p.ProductId == productId && p.PurchaseToken == purchaseToken);
            return Task.FromResult(true);
        }
    }
}
