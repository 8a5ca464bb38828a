/*
 * Builds the club's accountant page, where the player claims daily free tokens and free Premium,
 * buys token packs and Premium through in-app purchases, and trades tokens for in-game cash. The
 * constructor sets up the page, and each Create method appends one block to Container, so their
 * call order is the on-screen order. Text and visibility are bound by property name to a
 * DmAccountant instance and to DmClubInfo, so the layout is built once and the bindings drive what
 * shows. Click handlers run the spinner, call Api or App.Purchases, refresh club info with
 * Data.UpdateClubInfo (UpdateClubInfo in GetFreePremium) and then show a popup.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Sidelines.App.DisplayManager.Club;
using Sidelines.App.Domain.Controls;
using static Sidelines.App.Domain.Styling;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.App.Service;
using Sidelines.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace Sidelines.App.Page.Club
{
    public class ClubTabAccountant : ElroFenContentPage
    {
        /// <summary>
        /// Binding source for every MapText, MapVisible and ElroFenVar on this page except the few
        /// bound to DmClubInfo. It must be assigned before any Create method runs, because they
        /// bind to it.
        /// </summary>
        private readonly DmAccountant _dm;
        public ClubTabAccountant() : base(true, true)
        {
            // Wide screens get "ACCOUNTANT"; narrower ones get "ACCOUNT".
            Title = Toolkit.IsWideScreen ? "ACCOUNTANT" : "ACCOUNT";
            BackPage = App.Page.HomeTabOverview;
            TabContainer = App.Page.ClubTabContainer;

            _dm = new DmAccountant();

            // Each call adds to Container, so changing this order moves blocks on the page. Each
            // "no offers yet" label directly follows the offers it stands in for.
            CreateTitle();
            CreatePremiumSoonExpiringWarning();
            CreateTokenOffers();
            CreateNoTokenOffersYet();
            CreateTokenCashOfferSeparator();
            CreateCashOffers();
            CreateNoCashOffersYet();
            CreatePremiumSection();
        }

        /// <summary>
        /// Premium block, shown only while DmClubInfo.ShouldShowPremiumContent is true: a header
        /// spanning the full width, the free-Premium link, the current Premium status text, and one
        /// row of three purchasable tiles.
        /// </summary>
        private void CreatePremiumSection()
        {
            // FREE premium
            var tcLink = ElroFenLink($"Get {3} days of free Premium!", async () => await GetFreePremium());
            var infoIcon = InfoLink(tcLink, "info-circle", ColorGreen);
            // Hidden unless ShouldOfferFreePremium is true, so the free grant is offered only when
            // the accountant data allows it.
            var free = StackHorizontal.HorizCenter().AirBelow().Add(infoIcon).MapVisible("ShouldOfferFreePremium", _dm);
            
            // GRID
            var grid = Grid(GridLength.Star, GridLength.Star, GridLength.Star)
                    .VertiEndExp().AirAboveHuge().RowSpacing(2)
                    .MapVisible("ShouldShowPremiumContent", DmClubInfo)
                    .AddRow() // important one, spans full width
                    .AddToAllCells(BoxHeader(
                        "Sidelines Premium",
                        MoreInfoLink(() => BuildPremiumInfoBox(true), null),
                        null,
                        true, true, null, true, true))
                    .AddRow()
                    .AddToAllCells(free)
                    .AddRow()
                    .AddToAllCells(CreamLabel("").HorizCenter().AirBelow().AirLeftSmall().MapVisible("HasPremium", _dm).MapText("PremiumInfoText", _dm))
                    .AddRow()
                    .Add(StackVertical.Add(
                            GreenLabel("+30 days").HorizCenter(),
                            CreamLabel("premium").HorizCenter().AirBelowTiny(),
                            Label("")
                                .FontSize(14)
                                .AirBelowTiny()
                                .HorizCenter()
                                .MapText("PriceTextPremium30", _dm))
                        .ToSmoothFrame(ColorLightGray, false, 2)
                        .MakeClickable(async () => await OnPremiumOfferClickedAsync("com.quaretia.sidelines.premium30"))
                        .AirRightTiny()
                        .MapVisible("NotLifeTimePremium", _dm))
                    .Add(StackVertical.Add(
                            GreenLabel("+60 days").HorizCenter(),
                            CreamLabel("premium").HorizCenter().AirBelowTiny(),
                            Label("")
                                .FontSize(14)
                                .AirBelowTiny()
                                .HorizCenter()
                                .MapText("PriceTextPremium60", _dm))
                        .ToSmoothFrame(ColorLightGray, false, 2)
                        .MakeClickable(async () => await OnPremiumOfferClickedAsync("com.quaretia.sidelines.premium60"))
                        .AirLeftTiny()
                        .AirRightTiny()
                        .MapVisible("NotLifeTimePremium", _dm))
                    .Add(StackVertical.Add(
                            GreenLabel("+90 days").HorizCenter(),
                            CreamLabel("premium").HorizCenter().AirBelowTiny(),
                            Label("")
                                .FontSize(14)
                                .AirBelowTiny()
                                .HorizCenter()
                                .MapText("PriceTextPremium90", _dm))
                        .ToSmoothFrame(ColorLightGray, false, 2)
                        .MakeClickable(async () => await OnPremiumOfferClickedAsync("com.quaretia.sidelines.premium90"))
                        .AirLeftTiny()
                        .MapVisible("NotLifeTimePremium", _dm));
            
            // PACK IT OUT
            Container.Add(grid);
        }

        /// <summary>
        /// Red warning bound to ShouldShowPremiumSoonExpiring. It tells the player that
        /// Premium-boosted offer amounts shown here can lag behind the real state.
        /// </summary>
        private void CreatePremiumSoonExpiringWarning()
        {
            Container.Add(RedLabel("Premium is soon expiring! Please be aware that Premium-boosted amounts like those in token offers are not updated real-time!")
                .TextHorizCenter().AirBelowBig().MapVisible("ShouldShowPremiumSoonExpiring", _dm));
        }

        /// <summary>
        /// Redeems free Premium. Club info is refreshed whatever the API returns, and the spinner
        /// is stopped before ContinueWithAsync judges the result. Only on success does the Premium
        /// info box pop up, followed by a message with the number of days the server actually
        /// granted.
        /// </summary>
        private async Task GetFreePremium()
        {
            Toolkit.ShouldKeepSpinning = true;
            await SpinnerStartAsync("Redeeming voucher...");
            var result = await Api.GetFreePremium();
            await UpdateClubInfo();
            Toolkit.ShouldKeepSpinning = false;
            await SpinnerStopAsync();
            if (await ContinueWithAsync(result))
            {
                await PopupPremiumInfoBoxAsync(true);
                await PopupSuccess($"Enjoy {result.NumDaysFreePremiumGranted} days of free Premium!");
            }
        }

        /// <summary>
        /// Claims the daily free tokens. Claiming clears the tutorial flag the first time and
        /// notifies listeners, so tutorial hints update even if the claim fails.
        /// </summary>
        private async Task GiveFreeTokens()
        {
            if (Pref.TutorialClaimFreeTokens)
            {
                Pref.TutorialClaimFreeTokens = false;
                Data.NotifyTutorialFlagsChanged();
            }

            Toolkit.ShouldKeepSpinning = true;
            await SpinnerStartAsync("Fetching...");
            var result = await Api.ClaimFreeTokens();
            // The result is judged before the refresh, and the refresh then runs on both success
            // and failure.
            var isSuccess = await ContinueWithAsync(result);

            // Update using whatever was returned
            await Data.UpdateClubInfo();

            if (isSuccess)
            {
                await PopupSuccess(
                    $"Gained {result.NumTokensClaimed.NiceNumber()} tokens" +
                    Environment.NewLine + Environment.NewLine +
                    $"More tokens appear in {20} hours.");
                // Schedules a possible reminder 20 hours and 10 seconds from now, matching the 20
                // hours in the message. The extra seconds place it just after the stated time.
                App.Notif.ConsiderNotifyingFreeTokensAt(DateTime.Now.AddHours(20).AddSeconds( 10 ));
            }
            else
            {
                // Only the failure branch stops the spinner here.
                Toolkit.ShouldKeepSpinning = false;
                await SpinnerStopAsync();
            }
        }

        /// <summary>
        /// Placeholder shown in place of the token offers while ShouldHideOffers is true.
        /// </summary>
        private void CreateNoTokenOffersYet()
        {
            var noTokenOffersYet = Label("Progress the tutorial to unlock").FullHorizCenter().MapVisible("ShouldHideOffers", _dm);
            Container.Add(noTokenOffersYet);
        }

        /// <summary>
        /// Same placeholder for the cash offers, bound to the same flag, so both show and hide
        /// together.
        /// </summary>
        private void CreateNoCashOffersYet()
        {
            var noCashOffersYet = Label("Progress the tutorial to unlock").FullHorizCenter().MapVisible("ShouldHideOffers", _dm);
            Container.Add(noCashOffersYet);
        }

        /// <summary>
        /// Token section. A header shows the player's token count from DmClubInfo, and a two-column
        /// grid (Auto icon, Star text) holds a daily free-token row plus one row per purchasable
        /// pack.
        /// </summary>
        private void CreateTokenOffers()
        {
            var availableTokensLabel = Label("", null, false, default(Thickness), true).Orange().AirRightSmall().MapText("NumTokensText", DmClubInfo);
            Container.Add(BoxHeader("Token offers", null, availableTokensLabel, true, true));
            var airSize = 3;

            var grid = Grid(GridLength.Auto, GridLength.Star);
            var dailyFreeTokens = TokenIcon()
                    .FontSize(20)
                    .AirLeftSmall()
                    .AirRightMedium()
                    .AirAbove()
                    .AirBelow()
                    .HorizCenter()
                    .VertiCenter()
                    .MapVisible("CanClaimDailyFreeTokens", _dm);
            var dailyFreeTokensMsg = StackHorizontal.AirAbove().AirBelow().Add(
                Label("Get\u00A0\u00A0"),
                TokenIcon(),
                OrangeLabel("").MapText("NumDailyFreeTokensText", _dm),
                Label(" for "),
                GreenLabel("free")
            ).MapVisible("CanClaimDailyFreeTokens", _dm);
            
            dailyFreeTokens.MakeClickable(async () => await GiveFreeTokens());
            dailyFreeTokensMsg.MakeClickable(async () => await GiveFreeTokens());
            
            // Row 0: a dark background box spans both columns, with the icon and message drawn
            // over it. The icon and message hide when no free claim is available, but the
            // background box has no visibility binding.
            grid.AddRow()
                .Add(0, 0, Box(ColorTransparentBlack), 2, 1)
                .Add(0, 0, dailyFreeTokens)
                .Add(0, 1, dailyFreeTokensMsg);
            // Row 1 is a spacer of airSize, tied to the same flag as the free-token row.
            grid.AddRow()
                .AddToAllCells(Box(null, 1, airSize).MapVisible("CanClaimDailyFreeTokens", _dm));

            // Pack rows start below the two free-token rows. Each pack takes its own row plus an
            // air row, and rowOffset grows with i, so pack i sits in row 2i+2: pack 0 in row 2,
            // pack 1 in row 4, pack 2 in row 6.
            var rowOffset = 2;
            // Icon font sizes grow per pack. This array and the binding-path arrays below hold
            // three entries, so the loop needs NumTokenOffers to be at most three.
            var offerSizes = new[] { 25, 30, 35 };
            // nameof keeps these binding paths in step with the DmAccountant property names when
            // those are renamed.
            var offerBindingPathProductIds = new[] { nameof(_dm.TokenProductId1), nameof(_dm.TokenProductId2), nameof(_dm.TokenProductId3) };
            var offerBindingPathNumTokens = new[] { nameof(_dm.TokenOffer1TokenCountText), nameof(_dm.TokenOffer2TokenCountText), nameof(_dm.TokenOffer3TokenCountText) };
            var offerBindingPathMoneyValue = new[] { nameof(_dm.TokenOffer1ValueText), nameof(_dm.TokenOffer2ValueText), nameof(_dm.TokenOffer3ValueText) };
            var offerBindingPathMoneyCost = new[] { nameof(_dm.TokenOffer1MoneyCostText), nameof(_dm.TokenOffer2MoneyCostText), nameof(_dm.TokenOffer3MoneyCostText) };

            for (int i = 0; i < _dm.NumTokenOffers; i++)
            {
                var tokenCountIcon = TokenIcon()
                        .FontSize(offerSizes[i])
                        .AirLeftSmall()
                        .AirRightMedium()
                        .HorizCenter()
                        .VertiCenter();
                var offerMsg = StackHorizontal.Add(
                    Label("Get\u00A0\u00A0"),
                    TokenIcon(),
                    OrangeLabel("").MapText(offerBindingPathNumTokens[i], _dm),
                    Label(" for "),
                    Label("").MapText(offerBindingPathMoneyCost[i], _dm)
                );
                var offerValue = StackHorizontal.Add(
                    Label("Value\u00A0\u00A0"),
                    TokenIcon(),
                    OrangeLabel("").MapText(offerBindingPathMoneyValue[i], _dm),
                    Label(" per "),
                    Label("").MapText(nameof(_dm.CurrencyName), _dm)
                );
                
                var offerBlock = StackVertical.VertiCenter().AirAboveSmall().AirBelowSmall().Add(offerMsg, offerValue);

                // Both click handlers read varProductId.Data inside the lambda, at click time, not
                // when the page is built.
                var varProductId = new ElroFenVar<string>(offerBindingPathProductIds[i], _dm);
                tokenCountIcon.MakeClickable(async () => await OnBuyTokenOfferButtonClickedAsync(varProductId.Data));
                offerBlock.MakeClickable(async () => await OnBuyTokenOfferButtonClickedAsync(varProductId.Data));
                grid.AddRow()
                    .Add(i + rowOffset, 0, Box(ColorTransparentBlack), 2, 1)
                    .Add(i + rowOffset, 0, tokenCountIcon)
                    .Add(i + rowOffset, 1, offerBlock);
                // Adds the air row that fills the odd row index after each pack, which is why
                // rowOffset is incremented below.
                grid.AddAirRow(airSize);
                rowOffset++;
            }

            grid.MapVisible("ShouldShowOffers", _dm);
            Container.Add(grid);
        }

        private void CreateTokenCashOfferSeparator()
        {
            // Spacing between the token and cash sections, shown only when
            // ShowTokenCashOfferSeparator is true.
            var separator = HugeAir.MapVisible("ShowTokenCashOfferSeparator", _dm);
            Container.Add(separator);
        }

        /// <summary>
        /// Cash section. Each offer trades tokens for in-game cash, and the header shows available
        /// cash from DmClubInfo.
        /// </summary>
        private void CreateCashOffers()
        {
            var availableCashLabel = Label("", null, false, default(Thickness), true).Green().AirRightSmall().MapText("AvailableCashText", DmClubInfo);
            Container.Add(BoxHeader("Cash offers", null, availableCashLabel, true, true, ColorGreen));
            
            // The arrays hold three entries, so NumCashOffers must be at most three.
            // offerBindingPathTokenCost carries the cash amount texts, and
            // offerBindingPathMoneyCost carries the token cost texts, matching where each is shown
            // below.
            var offerSizes = new[] { 22, 27, 32 };
            var offerBindingPathOfferIds = new[] { nameof(_dm.CashOfferId1), nameof(_dm.CashOfferId2), nameof(_dm.CashOfferId3) };
            var offerBindingPathTokenCost = new[] { nameof(_dm.CashOffer1AmountText), nameof(_dm.CashOffer2AmountText), nameof(_dm.CashOffer3AmountText) };
            var offerBindingPathMoneyValue = new[] { nameof(_dm.CashOffer1ValueText), nameof(_dm.CashOffer2ValueText), nameof(_dm.CashOffer3ValueText) };
            var offerBindingPathMoneyCost = new[] { nameof(_dm.CashOffer1TokenCostText), nameof(_dm.CashOffer2TokenCostText), nameof(_dm.CashOffer3TokenCostText) };
            
            // Unlike the token grid, spacing here comes from RowSpacing, so offer i sits directly
            // in row i.
            var grid = Grid(GridLength.Auto, GridLength.Star).RowSpacing( 3 );
            for (int i = 0; i < _dm.NumCashOffers; i++)
            {
                var cashAmountIcon = CashIcon()
                        .FontSize(offerSizes[i])
                        .AirLeftSmall()
                        .AirRightMedium()
                        .HorizCenter()
                        .VertiCenter();
                var offerMsg = StackHorizontal.Add(
                    Label("Get\u00A0\u00A0"),
                    CashIcon(),
                    GreenLabel("").MapText(offerBindingPathTokenCost[i], _dm),
                    Label(" for\u00A0\u00A0"),
                    TokenIcon(),
                    OrangeLabel("").MapText(offerBindingPathMoneyCost[i], _dm)
                );
                var offerValue = StackHorizontal.Add(
                    Label("Value\u00A0\u00A0"),
                    CashIcon(),
                    GreenLabel("").MapText(offerBindingPathMoneyValue[i], _dm),
                    Label(" per token")
                );
                
                var offerBlock = StackVertical.VertiCenter().AirAboveSmall().AirBelowSmall().Add(offerMsg, offerValue);
                // The offer id is read from the binding when clicked. The handler is async void,
                // so the click does not await it.
                var offerId = new ElroFenVar<int>(offerBindingPathOfferIds[i], _dm);
                cashAmountIcon.MakeClickable(() => OnBuyCashOfferButtonClicked(offerId.Data));
                offerBlock.MakeClickable(() => OnBuyCashOfferButtonClicked(offerId.Data));
                grid.AddRow()
                    .Add(i, 0, Box(ColorTransparentBlack), 2, 1)
                    .Add(i, 0, cashAmountIcon)
                    .Add(i, 1, offerBlock);
            }

            grid.MapVisible("ShouldShowOffers", _dm);
            Container.Add(grid);
        }

        private void CreateTitle()
        {
            var title = BigHeaderLabel("Accountant");
            Container.Add(title);
        }
        
        /// <summary>
        /// Buys a 30, 60 or 90 day Premium product. Any other product id returns without starting
        /// the spinner.
        /// </summary>
        private async Task OnPremiumOfferClickedAsync(string productId)
        {
            var is30 = productId == "com.quaretia.sidelines.premium30";
            var is60 = productId == "com.quaretia.sidelines.premium60";
            var is90 = productId == "com.quaretia.sidelines.premium90";
            if (!(is30 || is60 || is90))
                return;

            Toolkit.ShouldKeepSpinning = true;
            await SpinnerStartAsync("Awaiting order...");
            // The spinner stop and start methods are passed in as callbacks for the purchase flow
            // to use.
            var result = await App.Purchases.TryPurchase(productId, SpinnerStopAsync, SpinnerStartAsync);
            if (result.ResultCode == Sidelines.Shared.ResultCode.Success)
            {
                // Server UTC ticks are converted to local time for display. If Premium was already
                // active, the message reads "Premium extended to <date>"; otherwise it says it was
                // activated and lasts until that date.
                var expiryDay = Toolkit.ServerUtcTicksToLocalTime(result.NewPremiumExpiryTimeUtcTicks);
                var successMessage = result.HadActivePremium ?
                    "Premium extended to " + expiryDay.ShortDateTime() :
                    "Premium activated!" + Environment.NewLine +
                    "Lasts until " + expiryDay.ShortDateTime();
                successMessage +=
                    Environment.NewLine + Environment.NewLine +
                    "Thank you for supporting the game!";
                // Club info is refreshed before the success popup, so the page already shows the
                // new Premium state.
                await Data.UpdateClubInfo();
                await PopupSuccess(successMessage);
            }
            else if (result.ResultCode == Sidelines.Shared.ResultCode.PurchaseWasCanceled)
            {
                // A cancelled purchase shows no popup; it only clears the spinner.
                Toolkit.ShouldKeepSpinning = false;
                await SpinnerStopAsync();
                return;
            }
            else if (result.ResultCode == Sidelines.Shared.ResultCode.PurchaseIsPendingApproval)
            {
                await Popup("Purchase processing", result.Message);
                return;
            }
            else
            {
                // Not awaited: the method returns while the error popup is still shown.
                PopupGeneralPurchaseError(result);
                return;
            }
        }

        /// <summary>
        /// Exchanges tokens for cash. Any offer id that GetCashOfferAsync resolves to null is
        /// ignored without feedback.
        /// </summary>
        private async void OnBuyCashOfferButtonClicked(int offerId)
        {
            var offer = await _dm.GetCashOfferAsync(offerId);
            if (offer == null)
                return;

            // Checked locally before asking. For example, 40 tokens against a cost of 50 shows the
            // insufficient-tokens popup and stops, with no API call.
            if (DmClubInfo.NumTokens < offer.TokenCost)
            {
                await PopupInsufficientTokens(offer.TokenCost);
                return;
            }

            // Only "Yes" runs the exchange. SpinDo runs Api.BuyCashOffer under the spinner and
            // then runs the callback, which refreshes club info and reports the amount from the
            // offer fetched before confirmation.
            await PopupConfirmationAsync($"Exchange currencies?", $"Exchange {offer.TokenCost} tokens for {offer.CashGranted.ShortNum()}?",
                async () =>
                {
                    Toolkit.ShouldKeepSpinning = true;
                    await SpinDo(() => Api.BuyCashOffer(offerId), "Exchanging goods...",
                        async () =>
                        {
                            await Data.UpdateClubInfo();
                            await PopupSuccess($"Gained {offer.CashGranted.ShortNum()}!");
                        });
                }, "Yes", "Cancel");
        }
        
        /// <summary>
        /// Buys a token pack through in-app purchase. Any product id that GetTokenOfferAsync
        /// resolves to null returns before the spinner starts.
        /// </summary>
        private async Task OnBuyTokenOfferButtonClickedAsync(string productId)
        {
            var offer = await _dm.GetTokenOfferAsync(productId);
            if (offer == null)
                return;

            Toolkit.ShouldKeepSpinning = true;
            await SpinnerStartAsync("Awaiting order...");
            var result = await App.Purchases.TryPurchase(productId, SpinnerStopAsync, SpinnerStartAsync);
            if (result.ResultCode == Sidelines.Shared.ResultCode.Success)
            {
                var successMessage = "Gained " + result.NumTokensPurchased.NiceNumber() + " tokens!";

                // The thank-you line is left off only for a supporter package that has not yet
                // been thanked, because that case gets its own popup below.
                if (!offer.IsSupporterPackage || Pref.HasThankedForSupport)
                {
                    successMessage +=
                        Environment.NewLine + Environment.NewLine +
                        "Thank you for supporting the game!";
                }
                
                await Data.UpdateClubInfo();
                await PopupSuccess(successMessage);

                // Thank the player for support, but only once!
                if (offer.IsSupporterPackage && !Pref.HasThankedForSupport)
                {
                    // Waits for the success popup to close so the two popups do not overlap.
                    await Toolkit.WaitUntilAllPopupsClosed();
                    await Popup("Thank you!", $"Thank you so much for your support, {DmClubInfo.ManagerName} - it is greatly appreciated!" +
                                              Environment.NewLine + Environment.NewLine +
                                              "(An optional to use supporter purple star is available on the Options page)");
                    // Set only after the thank-you popup has been awaited.
                    Pref.HasThankedForSupport = true;
                }
            }
            else if (result.ResultCode == Sidelines.Shared.ResultCode.PurchaseWasCanceled)
            {
                Toolkit.ShouldKeepSpinning = false;
                await SpinnerStopAsync();
                return;
            }
            else if (result.ResultCode == Sidelines.Shared.ResultCode.PurchaseIsPendingApproval)
            {
                await Popup("Purchase processing", result.Message);
                return;
            }
            else
            {
                PopupGeneralPurchaseError(result);
                return;
            }
        }

        /// <summary>
        /// async void, so callers continue without waiting. The popup shows the purchase result's
        /// message followed by fixed retry guidance for pending or approved store orders.
        /// </summary>
        private async void PopupGeneralPurchaseError(PurchaseResponseVm result)
        {
            await Popup("Purchase error", result.Message +
                Environment.NewLine + Environment.NewLine +
                      "If your order is pending with Google, please give it 5 minutes and retry the same purchase (no payment will be asked for)." +
                      Environment.NewLine + Environment.NewLine +
                      "If your order is fully approved by Google, please retry the same purchase (no payment will be asked for)." +
                      Environment.NewLine + Environment.NewLine +
                      "If Sidelines is unable to process an approved order, please e-mail the order receipt from Google to help@support.example and I will fix it asap.");
        }
    }
}
