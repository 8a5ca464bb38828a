/*
 * Turns the club's server info and offer lists, plus prices fetched from the in-app store, into
 * bindable text and flags for a shop screen. The constructor subscribes to two change events, and
 * there is no first run, so every property keeps its default until an event fires. A club-info
 * change works out the premium state and the daily free-token amount. An offers change copies the
 * token and cash offers, fetches the store products, stores them under their own async locks and
 * sets the premium prices. Both handlers then call TryRefreshTokenOffers and TryRefreshCashOffers,
 * which fill three fixed slots each, and the token slots use HasPremium, so token counts follow
 * whichever handler ran last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LazyCache;
using Newtonsoft.Json;
using Plugin.InAppBilling;
using Rg.Plugins.Popup.Extensions;
using Sidelines.App.DisplayManager.Base;
using Sidelines.App.Extensions;
using Sidelines.ViewModels;
using Xamarin.Forms;
using DateTimeExtensions = Sidelines.App.Extensions.DateTimeExtensions;
using ListExtensions = Sidelines.App.Extensions.ListExtensions;

namespace Sidelines.App.DisplayManager.Club
{
    public class DmAccountant : DmBase
    {

        /// <summary>
        /// Fixed slot counts: offers are stored and refreshed only when a list holds exactly this
        /// many entries, because the refresh methods index entries 0 to 2 directly.
        /// </summary>
        public readonly int NumCashOffers = 3;
        public readonly int NumTokenOffers = 3;

        /// <summary>
        /// Guards _cashOffers for its writer in the offers handler and its readers
        /// GetCashOfferAsync and TryRefreshCashOffers.
        /// </summary>
        private readonly Nito.AsyncEx.AsyncLock _cashOfferLockAsync = new Nito.AsyncEx.AsyncLock();
        private List<CashOffersListEntryVm> _cashOffers;
        /// <summary>
        /// Store products for the token packs. The token refresh pairs entry i here with entry i of
        /// _tokenOffers, so the two lists must be in matching order. Both are assigned together
        /// under _tokenAsyncLock.
        /// </summary>
        private List<InAppBillingProduct> _tokenProducs;
        private readonly Nito.AsyncEx.AsyncLock _tokenAsyncLock = new Nito.AsyncEx.AsyncLock();
        private List<TokenOffersListEntryVm> _tokenOffers;
        private bool _shouldShowOffers;
        /// <summary>
        /// Always set to the negation of _shouldShowOffers, so views can bind visibility to either
        /// one.
        /// </summary>
        private bool _shouldHideOffers;
        private bool _canClaimDailyFreeTokens;
        private string _numDailyFreeTokensText;
        private bool _showTokenCashOfferSeparator;
        private string _priceTextPremium30;
        private string _priceTextPremium60;
        private string _priceTextPremium90;
        private bool _hasPremium;
        private bool _hasLifeTimePremium;
        private bool _notLifeTimePremium;
        private string _premiumInfoText;
        private bool _shouldOfferFreePremium;
        private bool _shouldShowPremiumSoonExpiring;
        private int _cashOfferId1;
        private int _cashOfferId2;
        private int _cashOfferId3;
        private string _cashOffer1AmountText;
        private string _cashOffer2AmountText;
        private string _cashOffer3AmountText;
        private string _cashOffer1ValueText;
        private string _cashOffer2ValueText;
        private string _cashOffer3ValueText;
        private string _cashOffer1TokenCostText;
        private string _cashOffer2TokenCostText;
        private string _cashOffer3TokenCostText;
        private string _tokenProductId1;
        private string _tokenProductId2;
        private string _tokenProductId3;
        private string _currencyName;
        private string _tokenOffer1TokenCountText;
        private string _tokenOffer2TokenCountText;
        private string _tokenOffer3TokenCountText;
        private string _tokenOffer1ValueText;
        private string _tokenOffer2ValueText;
        private string _tokenOffer3ValueText;
        private string _tokenOffer1MoneyCostText;
        private string _tokenOffer2MoneyCostText;
        private string _tokenOffer3MoneyCostText;

        /// <summary>
        /// The handlers are attached here and never detached. They are the only paths that fill the
        /// offer lists and properties.
        /// </summary>
        public DmAccountant()
        {
            Data.OnClubInfoChanged += (sender, args) =>
            {
                OnUpdatedClubInfo();
            };
            Data.OnOffersChanged += (sender, args) => { OnCashAndTokenOffersChangedLocked(); };
        }

        /// <summary>
        /// Returns null when no token offers have been stored yet or when no offer has the given
        /// GoogleProductId. It takes the same lock as the writer, so it never sees a half-assigned
        /// pair of lists.
        /// </summary>
        public async Task<TokenOffersListEntryVm> GetTokenOfferAsync(string productId)
        {
            using (await _tokenAsyncLock.LockAsync())
            {
                return _tokenOffers?.FirstOrDefault(o => o.GoogleProductId == productId);
            }
        }

        /// <summary>
        /// Returns null when no cash offers are stored yet or when no offer has the given id. The
        /// first match wins if ids repeat.
        /// </summary>
        public async Task<CashOffersListEntryVm> GetCashOfferAsync(int offerId)
        {
            using (await _cashOfferLockAsync.LockAsync())
            {
                return _cashOffers?.FirstOrDefault(o => o.OfferId == offerId);
            }
        }

        /// <summary>
        /// An async void method, so callers do not wait for it. It runs once the token lock is
        /// free, and it leaves the slots unchanged unless three store products have been stored.
        /// </summary>
        private async void TryRefreshTokenOffers()
        {
            using (await _tokenAsyncLock.LockAsync())
            {
                if (_tokenProducs?.Count != NumTokenOffers)
                {
                    return;
                }

                // Premium adds 20 percent, rounded up. For example, 85 granted gives 102, and 83
                // granted gives ceiling(99.6) = 100.
                var factor = HasPremium ? 1.2 : 1d;
                var numTokens = Convert.ToInt32(Math.Ceiling(_tokenOffers[0].NumTokensGranted * factor));
                // MicrosPrice is the price in millionths of the store currency unit. For example,
                // 120 tokens at 1,990,000 micros gives 120 / 1.99 ≈ 60.3 tokens per unit, in
                // whatever currency CurrencyName holds.
                var tokensPerDollar = numTokens * 1d / (_tokenProducs[0].MicrosPrice * 1e-06);
                TokenProductId1 = _tokenProducs[0].ProductId;
                TokenOffer1MoneyCostText = _tokenProducs[0].LocalizedPrice;
                TokenOffer1TokenCountText = numTokens.NiceNumber();
                TokenOffer1ValueText = tokensPerDollar.NiceNumber(1);

                numTokens = Convert.ToInt32(Math.Ceiling(_tokenOffers[1].NumTokensGranted * factor));
                tokensPerDollar = numTokens * 1d / (_tokenProducs[1].MicrosPrice * 1e-06);
                TokenProductId2 = _tokenProducs[1].ProductId;
                TokenOffer2MoneyCostText = _tokenProducs[1].LocalizedPrice;
                TokenOffer2TokenCountText = numTokens.NiceNumber();
                TokenOffer2ValueText = tokensPerDollar.NiceNumber(1);

                numTokens = Convert.ToInt32(Math.Ceiling(_tokenOffers[2].NumTokensGranted * factor));
                tokensPerDollar = numTokens * 1d / (_tokenProducs[2].MicrosPrice * 1e-06);
                TokenProductId3 = _tokenProducs[2].ProductId;
                TokenOffer3MoneyCostText = _tokenProducs[2].LocalizedPrice;
                TokenOffer3TokenCountText = numTokens.NiceNumber();
                TokenOffer3ValueText = tokensPerDollar.NiceNumber(1);
            }
        }

        /// <summary>
        /// Also async void and not awaited by its callers. It does nothing until exactly three cash
        /// offers have been stored.
        /// </summary>
        private async void TryRefreshCashOffers()
        {
            using (await _cashOfferLockAsync.LockAsync())
            {
                if (_cashOffers?.Count != NumCashOffers)
                {
                    return;
                }
                
                var cashGranted = _cashOffers[0].CashGranted;
                // Cash per token, for example 50000 cash for 25 tokens gives 2000. A TokenCost of
                // 0 would make this a floating-point division by zero rather than an exception.
                var cashPerToken = cashGranted * 1d / _cashOffers[0].TokenCost;
                CashOfferId1 = _cashOffers[0].OfferId;
                CashOffer1TokenCostText = _cashOffers[0].TokenCost.NiceNumber();
                CashOffer1AmountText = cashGranted.ShortNum();
                CashOffer1ValueText = cashPerToken.ToInt().ShortNum();

                cashGranted = _cashOffers[1].CashGranted;
                cashPerToken = cashGranted * 1d / _cashOffers[1].TokenCost;
                CashOfferId2 = _cashOffers[1].OfferId;
                CashOffer2TokenCostText = _cashOffers[1].TokenCost.NiceNumber();
                CashOffer2AmountText = cashGranted.ShortNum();
                CashOffer2ValueText = cashPerToken.ToInt().ShortNum();

                cashGranted = _cashOffers[2].CashGranted;
                cashPerToken = cashGranted * 1d / _cashOffers[2].TokenCost;
                CashOfferId3 = _cashOffers[2].OfferId;
                CashOffer3TokenCostText = _cashOffers[2].TokenCost.NiceNumber();
                CashOffer3AmountText = cashGranted.ShortNum();
                CashOffer3ValueText = cashPerToken.ToInt().ShortNum();
            }
        }

        /// <summary>
        /// Serializes whole runs of the offers handler, so overlapping OnOffersChanged events are
        /// processed one at a time.
        /// </summary>
        private readonly Nito.AsyncEx.AsyncLock _cashAndTokenOffersChangedEventAsyncLock =
            new Nito.AsyncEx.AsyncLock();

        /// <summary>
        /// Runs on every offers change. It snapshots the lists, asks the store for products, stores
        /// the token and cash lists when their counts fit, sets the premium prices and the
        /// separator flag, and then starts both refreshes.
        /// </summary>
        private async void OnCashAndTokenOffersChangedLocked()
        {
            using (await _cashAndTokenOffersChangedEventAsyncLock.LockAsync())
            {
                // Copies the lists so later changes to Data do not alter what is stored. If Data
                // or Offers is missing, the copy is an empty list.
                var tokenOffers = new List<TokenOffersListEntryVm>(Data?.Offers?.TokenOffers ?? new List<TokenOffersListEntryVm>());
                var cashOffers = new List<CashOffersListEntryVm>(Data?.Offers?.CashOffers ?? new List<CashOffersListEntryVm>());

                // With no token offers, the handler stops here, and any earlier stored offers and
                // texts stay as they were, cash offers included.
                if (tokenOffers.NoItems())
                {
                    return;
                }

                // Store products are looked up from the token offers. If the store returns none,
                // the handler stops here as well, before any cash offers are stored.
                var products = new List<InAppBillingProduct>(await App.Purchases.GetProducts(tokenOffers));

                if (products.NoItems())
                {
                    return;
                }

                // The currency code is taken from the first product only.
                CurrencyName = products[0].CurrencyCode;
                // Keeps only the products whose id matches a token offer's GoogleProductId, which
                // leaves the premium products out of the token packs.
                var tokenPacks = products.Where(x => Data.Offers?.TokenOffers?.Any(t => t.GoogleProductId == x.ProductId) == true).ToList();

                // The lists are replaced only when both have exactly three entries. Otherwise the
                // previous pair is kept, so the two lists stay the same length.
                if (tokenPacks.Count == NumTokenOffers && tokenOffers.Count == NumTokenOffers)
                {
                    using (await _tokenAsyncLock.LockAsync())
                    {
                        _tokenProducs = tokenPacks;
                        _tokenOffers = tokenOffers;
                    }
                }

                if (cashOffers.HasItems() && cashOffers.Count == NumCashOffers)
                {
                    using (await _cashOfferLockAsync.LockAsync())
                    {
                        _cashOffers = cashOffers;
                    }
                }

                // Premium products are picked by id and sorted by price. The cheapest fills the 30
                // text and the dearest the 90 text, so the mapping relies on prices rising with
                // duration.
                var premiumProducts = products
                    .Where(p => p.ProductId.IsOneOf(new string[]
                    {
                        "com.quaretia.sidelines.premium30",
                        "com.quaretia.sidelines.premium60",
                        "com.quaretia.sidelines.premium90"
                    }))
                    .OrderBy(p => p.MicrosPrice).ToList();

                // The premium prices are set only when all three products came back. Otherwise the
                // old texts remain.
                if (premiumProducts.Count == 3)
                {
                    PriceTextPremium30 = premiumProducts[0].LocalizedPrice;
                    PriceTextPremium60 = premiumProducts[1].LocalizedPrice;
                    PriceTextPremium90 = premiumProducts[2].LocalizedPrice;
                }

                // This uses the counts from this run's snapshot, not the lists stored earlier.
                ShowTokenCashOfferSeparator = tokenOffers.Count == NumTokenOffers && cashOffers.Count == NumCashOffers;

                // Not awaited: each refresh waits for its own lock and then reads what was just
                // stored.
                TryRefreshTokenOffers();
                TryRefreshCashOffers();
            }
        }

        /// <summary>
        /// Static, so this lock is shared by every instance of the class, not just this one.
        /// </summary>
        static readonly object ClubInfoLock = new object();

        private void OnUpdatedClubInfo()
        {
            lock (ClubInfoLock)
            {
                // Nothing is updated until the club info exists and has a manager name.
                var ci = Data?.ClubInfo;
                if (ci == null || ci.ManagerName.IsEmpty())
                {
                    return;
                }

                // Offers are shown only after at least one game has been played.
                ShouldShowOffers = ci.NumGamesPlayed > 0;
                ShouldHideOffers = !ShouldShowOffers;

                // The same premium-until ticks are checked twice, with offsets 5 and -60*60. The
                // soon-expiring flag is true only when the first check passes and the second one
                // fails.
                HasPremium = Toolkit.IsServerTimeUtcProbablyInTheFuture(ci.IsPremiumUntilUtcTicks, 5);
                var premiumShortly = Toolkit.IsServerTimeUtcProbablyInTheFuture(ci.IsPremiumUntilUtcTicks, -60 * 60);
                ShouldShowPremiumSoonExpiring = HasPremium && !premiumShortly;
                var premiumDateTime = Toolkit.ServerUtcTicksToLocalTime(ci.IsPremiumUntilUtcTicks);
                // An expiry more than 3650 days ahead is treated as lifetime premium, which
                // switches the info text and turns off the free-premium offer.
                HasLifeTimePremium = premiumDateTime.Subtract(DateTime.UtcNow).TotalDays > 3650;
                NotLifeTimePremium = !HasLifeTimePremium;
                PremiumInfoText = HasLifeTimePremium
                    ? "Lifetime Premium"
                    : "Premium active until " + premiumDateTime.ShortDateTime();
                ShouldOfferFreePremium = !HasLifeTimePremium && ci.CanGetFreePremium;
                CanClaimDailyFreeTokens = ci.CanClaimFreeTokens;

                // The daily free tokens are 20 with premium and 10 without, since Ceiling of 20 is
                // 20.
                var freeTokens = HasPremium
                    ? Convert.ToInt32(Math.Ceiling(20d))
                    : 10;
                NumDailyFreeTokensText = freeTokens.ToString();

                // Rerun here because HasPremium may have changed, and it scales the token counts
                // in the token slots.
                TryRefreshTokenOffers();
                TryRefreshCashOffers();
            }
        }

        #region PROPERTIES

        /// <summary>
        /// Every property below writes its backing field through the base class's SetProperty. They
        /// are filled by the two handlers and the refresh methods of this class.
        /// </summary>
        public bool ShouldShowOffers
        {
            get => _shouldShowOffers;
            set => SetProperty(ref _shouldShowOffers, value);
        }

        public bool ShouldHideOffers
        {
            get => _shouldHideOffers;
            set => SetProperty(ref _shouldHideOffers, value);
        }

        public bool CanClaimDailyFreeTokens
        {
            get => _canClaimDailyFreeTokens;
            set => SetProperty(ref _canClaimDailyFreeTokens, value);
        }

        public string NumDailyFreeTokensText
        {
            get => _numDailyFreeTokensText;
            set => SetProperty(ref _numDailyFreeTokensText, value);
        }

        public bool ShowTokenCashOfferSeparator
        {
            get => _showTokenCashOfferSeparator;
            set => SetProperty(ref _showTokenCashOfferSeparator, value);
        }

        public string PriceTextPremium30
        {
            get => _priceTextPremium30;
            set => SetProperty(ref _priceTextPremium30, value);
        }

        public string PriceTextPremium60
        {
            get => _priceTextPremium60;
            set => SetProperty(ref _priceTextPremium60, value);
        }

        public string PriceTextPremium90
        {
            get => _priceTextPremium90;
            set => SetProperty(ref _priceTextPremium90, value);
        }

        public bool HasPremium
        {
            get => _hasPremium;
            set => SetProperty(ref _hasPremium, value);
        }

        public bool HasLifeTimePremium
        {
            get => _hasLifeTimePremium;
            set => SetProperty(ref _hasLifeTimePremium, value);
        }

        public bool NotLifeTimePremium
        {
            get => _notLifeTimePremium;
            set => SetProperty(ref _notLifeTimePremium, value);
        }

        public string PremiumInfoText
        {
            get => _premiumInfoText;
            set => SetProperty(ref _premiumInfoText, value);
        }

        public bool ShouldOfferFreePremium
        {
            get => _shouldOfferFreePremium;
            set => SetProperty(ref _shouldOfferFreePremium, value);
        }

        public bool ShouldShowPremiumSoonExpiring
        {
            get => _shouldShowPremiumSoonExpiring;
            set => SetProperty(ref _shouldShowPremiumSoonExpiring, value);
        }

        /// <summary>
        /// The cash offer ids hold the OfferId of each slot, in the order the server sent the
        /// offers, and can be passed to GetCashOfferAsync.
        /// </summary>
        public int CashOfferId1
        {
            get => _cashOfferId1;
            set => SetProperty(ref _cashOfferId1, value);
        }

        public int CashOfferId2
        {
            get => _cashOfferId2;
            set => SetProperty(ref _cashOfferId2, value);
        }

        public int CashOfferId3
        {
            get => _cashOfferId3;
            set => SetProperty(ref _cashOfferId3, value);
        }

        public string CashOffer1AmountText
        {
            get => _cashOffer1AmountText;
            set => SetProperty(ref _cashOffer1AmountText, value);
        }

        public string CashOffer2AmountText
        {
            get => _cashOffer2AmountText;
            set => SetProperty(ref _cashOffer2AmountText, value);
        }

        public string CashOffer3AmountText
        {
            get => _cashOffer3AmountText;
            set => SetProperty(ref _cashOffer3AmountText, value);
        }

        public string CashOffer1ValueText
        {
            get => _cashOffer1ValueText;
            set => SetProperty(ref _cashOffer1ValueText, value);
        }

        public string CashOffer2ValueText
        {
            get => _cashOffer2ValueText;
            set => SetProperty(ref _cashOffer2ValueText, value);
        }

        public string CashOffer3ValueText
        {
            get => _cashOffer3ValueText;
            set => SetProperty(ref _cashOffer3ValueText, value);
        }

        public string CashOffer1TokenCostText
        {
            get => _cashOffer1TokenCostText;
            set => SetProperty(ref _cashOffer1TokenCostText, value);
        }

        public string CashOffer2TokenCostText
        {
            get => _cashOffer2TokenCostText;
            set => SetProperty(ref _cashOffer2TokenCostText, value);
        }

        public string CashOffer3TokenCostText
        {
            get => _cashOffer3TokenCostText;
            set => SetProperty(ref _cashOffer3TokenCostText, value);
        }

        /// <summary>
        /// The token product ids hold the store product id of each slot, the value
        /// GetTokenOfferAsync matches against GoogleProductId.
        /// </summary>
        public string TokenProductId1
        {
            get => _tokenProductId1;
            set => SetProperty(ref _tokenProductId1, value);
        }

        public string TokenProductId2
        {
            get => _tokenProductId2;
            set => SetProperty(ref _tokenProductId2, value);
        }

        public string TokenProductId3
        {
            get => _tokenProductId3;
            set => SetProperty(ref _tokenProductId3, value);
        }

        /// <summary>
        /// This is the store currency code of the first product returned. It is set on each offers
        /// run that gets products back, even when the token lists are not stored.
        /// </summary>
        public string CurrencyName
        {
            get => _currencyName;
            set => SetProperty(ref _currencyName, value);
        }

        public string TokenOffer1TokenCountText
        {
            get => _tokenOffer1TokenCountText;
            set => SetProperty(ref _tokenOffer1TokenCountText, value);
        }

        public string TokenOffer2TokenCountText
        {
            get => _tokenOffer2TokenCountText;
            set => SetProperty(ref _tokenOffer2TokenCountText, value);
        }

        public string TokenOffer3TokenCountText
        {
            get => _tokenOffer3TokenCountText;
            set => SetProperty(ref _tokenOffer3TokenCountText, value);
        }

        public string TokenOffer1ValueText
        {
            get => _tokenOffer1ValueText;
            set => SetProperty(ref _tokenOffer1ValueText, value);
        }

        public string TokenOffer2ValueText
        {
            get => _tokenOffer2ValueText;
            set => SetProperty(ref _tokenOffer2ValueText, value);
        }

        public string TokenOffer3ValueText
        {
            get => _tokenOffer3ValueText;
            set => SetProperty(ref _tokenOffer3ValueText, value);
        }

        /// <summary>
        /// The money cost texts are the store's localized price strings, shown as given and never
        /// formatted here.
        /// </summary>
        public string TokenOffer1MoneyCostText
        {
            get => _tokenOffer1MoneyCostText;
            set => SetProperty(ref _tokenOffer1MoneyCostText, value);
        }

        public string TokenOffer2MoneyCostText
        {
            get => _tokenOffer2MoneyCostText;
            set => SetProperty(ref _tokenOffer2MoneyCostText, value);
        }

        public string TokenOffer3MoneyCostText
        {
            get => _tokenOffer3MoneyCostText;
            set => SetProperty(ref _tokenOffer3MoneyCostText, value);
        }

        #endregion

    }
}
