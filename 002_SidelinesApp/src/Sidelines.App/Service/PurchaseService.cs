/*
 * Runs in-app purchases through Plugin.InAppBilling: it loads product details for the store UI and
 * drives a purchase from backend authorization to claim and consume. GetProducts caches product
 * info behind its own lock and reloads it through a connect/retry/disconnect cycle. TryPurchase
 * holds a separate lock for the whole purchase. It connects, first claims any paid but unconsumed
 * purchase via AttemptToClearPreviouslyStuckPurchasesAsync, then buys, builds a receipt with
 * CreateReceipt and sends it to the backend. A purchase is consumed only after the backend reports
 * success, so anything left unconsumed is picked up on a later attempt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Nito.AsyncEx;
using Plugin.InAppBilling;
using Sidelines.App.Extensions;
using Sidelines.ViewModels;

namespace Sidelines.App.Service
{
    public class PurchaseService : ServiceBase
    {
        private readonly IInAppBilling _billing;
        /// <summary>
        /// Read once when the service is constructed; TryPurchase checks it only after the manager
        /// id and email checks pass.
        /// </summary>
        private readonly bool _isPurchasingSupported = CrossInAppBilling.IsSupported;
        private readonly AsyncLock _purchaseAsyncLock = new AsyncLock();
        /// <summary>
        /// Shared product cache, written only by LoadProductsFromPlayStore and read only while
        /// _productLock is held.
        /// </summary>
        private List<InAppBillingProduct> _productInfos = new List<InAppBillingProduct>();
        /// <summary>
        /// Separate from _purchaseAsyncLock, so a product refresh and a purchase can run at the
        /// same time against the same _billing instance.
        /// </summary>
        private readonly AsyncLock _productLock = new AsyncLock();

        public PurchaseService()
        {
            _billing = CrossInAppBilling.Current;
        }

        public async Task<List<InAppBillingProduct>> GetProducts(List<TokenOffersListEntryVm> tokenOffers)
        {
            using (await _productLock.LockAsync())
            {
                // A cache with fewer than three entries counts as incomplete and triggers a full
                // reload. An empty tokenOffers list leaves it as it is.
                if (_productInfos == null || _productInfos.Count < 3)
                    await LoadProductsFromPlayStore(tokenOffers);

                return _productInfos ?? new List<InAppBillingProduct>();
            }
        }

        private async Task LoadProductsFromPlayStore(List<TokenOffersListEntryVm> tokenOffers)
        {
            if (tokenOffers.NoItems())
                return;

            try
            {
                // Load token/coin purchase items (Play product ID:s)
                var productIds = new List<string>();
                // Token offers contribute their GoogleProductId values; the three subscription ids
                // added next go into the same single product query.
                productIds.AddRange(tokenOffers.Select(o => o.GoogleProductId));

                // Add subscriptions
                productIds.AddMany("com.quaretia.sidelines.premium30", "com.quaretia.sidelines.premium60", "com.quaretia.sidelines.premium90");

                var didConnect = false;
                // Up to five connect attempts. After a false result it waits i*500 ms (500, 1000,
                // 1500, 2000, 2500), while an exception skips the wait and goes straight to the
                // next attempt. The first successful connect replaces the cache and stops the
                // loop.
                for (var i = 1; i <= 5; i++)
                {
                    try
                    {
                        didConnect = await _billing.ConnectAsync();
                        if (didConnect)
                        {
                            // Null entries are dropped and a null response becomes an empty list.
                            // The cache is therefore never set to null here, but it can shrink to
                            // zero items.
                            _productInfos = (await _billing.GetProductInfoAsync(ItemType.InAppPurchase, productIds.ToArray()))?.Where(x => x != null).ToList() ?? new List<InAppBillingProduct>();
                            break;
                        }
                        await Task.Delay(i * 500);
                    }
                    catch { }
                }

                if (!didConnect)
                    Toolkit.LogErrorText("_billing.ConnectAsync() failed");
            }
            catch (Exception ex)
            {
                Toolkit.LogException(ex, "Load products from Play Store");
            }
            finally
            {
                // Runs on every exit, including the early return for empty offers inside the try.
                await _billing.DisconnectAsync();
            }
        }

        /// <summary>
        /// Returns null only if an exception escapes before result is set and no catch assigns it.
        /// The spinner callbacks are called only once the store reports a non-pending purchase.
        /// </summary>
        public async Task<PurchaseResponseVm> TryPurchase(string productId, Func<Task> stopSpinner, Func<string, Task> startSpinner)
        {
            var result = (PurchaseResponseVm) null;

            try
            {
                Toolkit.Tele($"Clicked purchase {productId}");

                // Serializes purchases so that two taps cannot connect, claim or consume
                // concurrently. The finally block's disconnect runs after the lock is released.
                using (await _purchaseAsyncLock.LockAsync())
                {
                    if (Pref.ManagerId == Guid.Empty)
                        return new PurchaseResponseVm {Message = "E1 Unknown manager"}; // Shouldn't happen but just in case...
                    
                    var eMail = Pref.AccountEmail;

                    if (eMail.IsEmpty())
                        return new PurchaseResponseVm {Message = "E2 Unknown manager"}; // Shouldn't happen but just in case...

                    if (!_isPurchasingSupported)
                        return new PurchaseResponseVm {Message = "E3 Purchases not supported"};

                    // Backend authorization comes before any store connection, so a denial costs
                    // no store round trip; its Reason becomes the user message.
                    var pathAuthorization = await Api.RequestPurchaseAuthorization();
                    if (!pathAuthorization.IsGranted)
                        return new PurchaseResponseVm {Message = pathAuthorization.Reason};

                    // Verify that it's possible to make payments with the Play store app on the user's device
                    try
                    {
                        Toolkit.Tele("Before _billing.ConnectAsync()");
                        var connected = await _billing.ConnectAsync();
                        if (!connected)
                        {
                            Toolkit.LogErrorText("_billing.ConnectAsync(). connected = false");
                            return new PurchaseResponseVm {Message = "E4 Play store did not respond"};
                        }
                        Toolkit.Tele("_billing.ConnectAsync() OK");
                    }
                    catch (Exception ex)
                    {
                        Toolkit.LogException(ex);
                        return new PurchaseResponseVm { Message = "E4 Play store did not respond." };
                    }

                    // We need to verify that the user hasn't previously paid with Play Store but still ended up in limbo, not receiving the IAP. If we find that scenario, we fix it before proceeding
                    Toolkit.Tele("Before claim prev");
                    // Runs while the store connection is still open. If a leftover purchase is
                    // claimed successfully, that response is returned and no new purchase is
                    // started.
                    var prevClaim = await AttemptToClearPreviouslyStuckPurchasesAsync();
                    Toolkit.Tele($"Claim prev RC {prevClaim.ResultCode}");
                    if (prevClaim.ResultCode == Sidelines.Shared.ResultCode.Success)
                        return prevClaim;
                    
                    Toolkit.Tele($"Before _billing.PurchaseAsync({productId}, ItemType.InAppPurchase)");

                    var purchase = await _billing.PurchaseAsync(productId, ItemType.InAppPurchase);

                    if (purchase == null)
                    {
                        Toolkit.Tele($"result was NULL, from _billing.PurchaseAsync({productId}, ItemType.InAppPurchase)");
                        var logText = $"sidelines product: {productId} | mgr {Pref.ManagerId} | mgr email {eMail}";
                        Toolkit.LogWarningText("PURCHASE FAILED", logText);
                        return new PurchaseResponseVm {Message = "E5 Purchase did not go through at Google"};
                    }

                    // 501 tells the caller that the payment is pending. Nothing is claimed or
                    // consumed, so the same purchase can be found again on a retry.
                    if (purchase.State == PurchaseState.PaymentPending)    // Awaiting completion
                        return new PurchaseResponseVm { ResultCode = 501, Message = "Google is still processing your request. Retry the purchase in 5 minutes (no payment will be asked for) to see if they're done and we can access and fulfill the order!" };

                    await stopSpinner();
                    await startSpinner("Order received! Processing...");

                    var receipt = CreateReceipt(purchase);
                    // CreateReceipt returns null only when building the receipt throws. The
                    // purchase then stays unconsumed for
                    // AttemptToClearPreviouslyStuckPurchasesAsync to recover later.
                    if (receipt == null)
                        return new PurchaseResponseVm
                        {
                            ResultCode = 0,
                            Message = "E6 Order failed to process, but should be registered with Google as paid for but not received/consumed. Please retry the purchase in 5 minutes - no payment info will be asked for (you've already paid). If this does not help, please send your order receipt from Google to support@game-help.example and this will be fixed asap!"
                        };

                    // Claim
                    var resp = await Api.ClaimPurchase(receipt);
                    // Whatever the backend returns is passed back as is, including failures;
                    // consumption happens only on Success.
                    result = resp;

                    // Consume if success
                    if (resp.ResultCode == Sidelines.Shared.ResultCode.Success)
                        await _billing.ConsumePurchaseAsync(purchase.ProductId, purchase.PurchaseToken);
                }
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                // Runs before the finally block, so the AlreadyOwned recovery still uses the open
                // connection. The codes 500 (cancelled) and 503 (other store error) let the caller
                // tell these cases apart.
                switch (purchaseEx.PurchaseError)
                {
                    case PurchaseError.AlreadyOwned:
                        result = await AttemptToClearPreviouslyStuckPurchasesAsync();
                        break;
                    case PurchaseError.UserCancelled:
                        result = new PurchaseResponseVm { ResultCode = 500 };
                        break;
                    default:
                        Toolkit.LogException(purchaseEx);
                        // The exception message is passed through DefaultTo with the PurchaseError
                        // name as the alternative text.
                        result = new PurchaseResponseVm {ResultCode = 503, Message = purchaseEx.Message.DefaultTo(purchaseEx.PurchaseError.ToString())};
                        break;
                }
            }
            catch (Exception ex)
            {
                Toolkit.LogException(ex);
                result = new PurchaseResponseVm {Message = "Purchase error e5"};
            }
            finally
            {
                await _billing.DisconnectAsync();
            }

            return result;
        }

        /// <summary>
        /// When app initiated purchases time out, the backend might need to retrieve purchases and claim and consume
        /// </summary>
        private async Task<PurchaseResponseVm> AttemptToClearPreviouslyStuckPurchasesAsync()
        {
            // Fetches the account's in-app purchases, and a purchase qualifies only if it is not
            // yet consumed and not pending, refunded or cancelled. Only the first qualifying
            // purchase is claimed per call; any others wait for the next call.
            var purchases = (await _billing.GetPurchasesAsync(ItemType.InAppPurchase)).ToList();

            if (purchases.Any())
            {
                foreach (var purchase in purchases)
                {
                    if (purchase.ConsumptionState == ConsumptionState.NoYetConsumed &&
                        purchase.State != PurchaseState.PaymentPending &&
                        purchase.State != PurchaseState.Refunded &&
                        purchase.State != PurchaseState.Canceled)
                    {
                        // To backend
                        var p1 = purchase.TryToJson(out var p1Str);
                        // Logs the raw purchase as JSON when serialization succeeds, otherwise a
                        // fixed placeholder.
                        Toolkit.LogInfoText("ELROFEN TEMP INFO PURCHASE 1 | " + ClubInfo?.ManagerName + " | " + (p1 ? p1Str : "json n/a"));

                        var receipt = CreateReceipt(purchase);
                        var p2 = receipt.TryToJson(out var p2Str);
                        Toolkit.LogInfoText("ELROFEN TEMP INFO PURCHASE 2 | " + ClubInfo?.ManagerName + " | " + (p2 ? p2Str : "json2 n/a"));

                        // Claim
                        var serverResponse = await Api.ClaimPurchase(receipt);
                        var p3 = serverResponse.TryToJson(out var p3Str);
                        Toolkit.LogInfoText("ELROFEN TEMP INFO PURCHASE 3 | " + ClubInfo?.ManagerName + " | " + (p3 ? p3Str : "json3 n/a"));

                        // Consume - only if claim was registered, otherwise because subscriptions - can't consume them
                        try
                        {
                            // PurchasedProductIsAlreadyRewarded also leads to a consume, because
                            // the backend has already granted the product and only the store side
                            // is left. Any other code leaves the purchase unconsumed so it can be
                            // retried later.
                            if (serverResponse.ResultCode == Sidelines.Shared.ResultCode.Success || serverResponse.ResultCode == Sidelines.Shared.ResultCode.PurchasedProductIsAlreadyRewarded)
                            {
                                Toolkit.LogInfoText($"ELROFEN TEMP INFO PURCHASE 4 | {ClubInfo?.ManagerName} | RC {serverResponse.ResultCode}, try consume");
                                await _billing.ConsumePurchaseAsync(purchase.ProductId, purchase.PurchaseToken);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed consume is logged and swallowed, so the server response is
                            // still returned to the caller.
                            Toolkit.LogException(ex, "ELROFEN TEMP INFO PURCHASE 5");
                        }

                        // Done
                        return serverResponse;
                    }
                }
            }

            // Returned when nothing qualifies. TryPurchase goes ahead with a new purchase unless
            // this code equals Success.
            return new PurchaseResponseVm { ResultCode = 0 };
        }

        /// <summary>
        /// Copies the manager id and account email from preferences plus the order id, product,
        /// token and transaction time from the purchase. Any exception is logged together with the
        /// purchase JSON and turned into a null return.
        /// </summary>
        private PurchaseReceiptVm CreateReceipt(InAppBillingPurchase purchase)
        {
            try
            {
                return new PurchaseReceiptVm
                {
                    ManagerId = Pref.ManagerId.ToString(),
                    Email = Pref.AccountEmail,
                    OrderNumber = purchase.Id,
                    ProductId = purchase.ProductId,
                    PurchaseToken = purchase.PurchaseToken,
                    OrderDateUtcTicks = purchase.TransactionDateUtc // ticks
                };
            }
            catch (Exception ex)
            {
                purchase.TryToJson(out var purchaseText);
                Toolkit.LogException(ex, string.Concat($"Purchase: create receipt failed. {Environment.NewLine + Environment.NewLine}", purchaseText));
                return null;
            }
        }
    }
}
