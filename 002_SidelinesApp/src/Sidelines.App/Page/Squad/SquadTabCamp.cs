/*
 * Shows the training camp and spa booking tab. The constructor builds a fixed layout with empty
 * slots for the description, the discount notice and the cost, and `UpdateView` fills those slots
 * each time club info changes. `UpdateView` and `StartCamp` both get the discount and token cost
 * from the same `FormulaService` call on the current `ClubInfo`, so the shown cost and the checked
 * cost come from the same inputs. `StartCamp` checks the token balance and may ask for
 * confirmation. It then books through the API behind a spinner, refreshes club and player data,
 * and opens a results page.
 */
using System;
using System.Collections.Generic;
using Sidelines.App.Domain.Controls;
using Sidelines.App.Domain;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.Shared;
using Sidelines.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Sidelines.App.Page.Squad
{
    public class SquadTabCamp : ElroFenContentPage
    {
        /// <summary>
        /// `_containerInfo`, `_stackCost` and `_lblDiscountInfo` start empty and
        /// `_stackDiscountInfo` starts hidden; only `UpdateView` gives them content.
        /// </summary>
        private readonly Label _lblDiscountInfo;
        private readonly StackLayout _containerInfo;
        private readonly ElroFenNeoButton _btnStartCamp;
        private readonly StackLayout _stackCost;
        private readonly StackLayout _stackDiscountInfo;

        public SquadTabCamp() : base(true)
        {
            Title = "CAMP";
            BackPage = App.Page.HomeTabOverview;
            TabContainer = App.Page.SquadTabContainer;

            Container.Add(BigHeaderLabel("Training camp & spa").TextHorizCenter());

            Container.Add(
                Label("hot-tub").FaSolid().FontSize(50).Color(Styling.ColorWhite).HorizCenter()
            );

            Container.Add(HugeAir);

            // The discount block sits in the first grid row and stays hidden until `UpdateView`
            // finds a discount above zero.
            Container.Add(
                _containerInfo = StackVertical,
                Grid(GridLength.Star).VertiEndExp()
                    .AddRow().Add(_stackDiscountInfo = StackVertical.Add(
                            OrangeLabel("gifts").FaSolid().FontSize(20).HorizCenter().AirAboveSmall().AirBelowSmall(),
                            _lblDiscountInfo = Label("").HorizCenter().TextHorizCenter().AirBelowSmall())
                        .Hide()) // hide by default
                    .AddRow().Add(StackVertical.Add(
                        OrangeHeaderLabel("Package includes").AirBelowSmall().HorizCenter(),
                        StackVertical.Add(
                            StackHorizontal.Add(
                                CheckedCheckmark(), Label("Elite skill coaching")),
                            StackHorizontal.Add(
                                CheckedCheckmark(), Label("Premium spa session")),
                            StackHorizontal.Add(
                                CheckedCheckmark(), Label("+30% training gains"))
                        ).AirBelow().HorizCenter(),
                        _stackCost = StackHorizontal.AirBelowBig().HorizCenter(), 
                        _btnStartCamp = Button("Book camp & spa", StartCamp, 4000))
                      .ToSmoothFrame(null, false, 2))
            );

            // The constructor never calls `UpdateView` itself, so the info, cost and discount
            // areas stay empty until the first club-info change event after construction.
            Data.OnClubInfoChanged += (sender, args) => UpdateView();
        }

        void UpdateView()
        {
            // With no club info yet, the method returns and whatever content was shown before
            // stays in place.
            if (ClubInfo == null)
                return;

            var (discountPercent, campCost) = 
                FormulaService.GetCampSpaDiscountAndTokenCost(
                    ClubInfo.LastTrainingCampTimeUtcTicks, 
                    ClubInfo.IsNextCampFree, 
                    ClubInfo.ServerDateUtcTicks);

            // Ticks below 1 mean no camp has been recorded, which picks the welcome-gift wording
            // over the we-miss-you wording.
            var isFirstCamp = ClubInfo.LastTrainingCampTimeUtcTicks < 1L;

            var discountInfoRichText = LabelFromSpans(
                Span(isFirstCamp ? "A welcome gift!" : "We miss you!"), 
                Span(Environment.NewLine),
                Span("Please accept a "),
                Span($"{discountPercent}% ").Green(),
                Span("discount on your stay!")
            ).FormattedText;

            // The new controls and text are all built before the `Uif` call, so the block inside
            // it only swaps in ready-made content.
            var newContainerInfoContent = 
                StackVertical.Add(
                    Toolkit.IsTallScreen ? BigAir : Placeholder,
                    Label("After undergoing a rigorous training scheme designed by the world's leading experts, your players will enjoy a long and rejuvenating, utmost masculine, session at the spa.").FullHorizCenter().AirBelow(),
                    Label("This event will significantly boost your players' skills and energy levels, and even restore some of that sought-after vitality.").FullHorizCenter().AirBelow()); 

            var tokenIconStackWithText = TokenIconStackWithText("Cost:", campCost);
            // All four updates are applied together in one `Uif` call, so the cost and the
            // discount notice change at the same time.
            Uif(()=>
            {
                _containerInfo.SetContent(newContainerInfoContent);
                _stackDiscountInfo.ShowWhen(discountPercent > 0);
                _stackCost.SetContent(tokenIconStackWithText);
                _lblDiscountInfo.FormattedText = discountInfoRichText;
            });
        }

        async void StartCamp()
        {
            if (ClubInfo == null) return;

            // Confirm

            var (_, campCost) = FormulaService.GetCampSpaDiscountAndTokenCost(ClubInfo.LastTrainingCampTimeUtcTicks, ClubInfo.IsNextCampFree, 
                ClubInfo.ServerDateUtcTicks);
            var currentTokens = ClubInfo.NumTokens;

            // For example, a cost of 50 tokens with 30 in hand shows the insufficient-tokens popup
            // and makes no API call.
            if (currentTokens < campCost)
            {
                await PopupInsufficientTokens(campCost);
                return;
            }

            // A free camp (cost 0) skips the confirmation, and so does a booking after the user
            // has ticked "Don't ask again".
            if (campCost > 0 && Pref.ConfirmCamp)
            {
                var continueToCamp = false;
                // The checkbox stores the inverse of its value, so ticking "Don't ask again" sets
                // `ConfirmCamp` to false. Only the Book link sets `continueToCamp`; Cancel, or any
                // other way of closing the popup, leaves it false.
                await Popup(StackVertical.Add(
                    BigHeaderLabel("Camp & spa"),
                    Label("Book camp & spa?").HorizCenter().AirBelowSmall(),
                    StackHorizontal.Add(
                            Checkbox(false, args => Pref.ConfirmCamp = !args.Value), 
                            Label("Don't ask again").VertiCenter())
                        .HorizCenter().AirBelowBig(),
                    StackWithSeparatedItems(StackHorizontal.Add(
                        ElroFenLink("Cancel", () => Toolkit.CloseAllPopupsAsync()),
                        ElroFenLink("Book", () =>
                        {
                            continueToCamp = true; 
                            Toolkit.CloseAllPopupsAsync();
                        }))
                    .HorizCenter())
                ).ToPopup());

                // Waiting until every popup has closed makes sure `continueToCamp` is read only
                // after the user has chosen.
                await Toolkit.WaitUntilAllPopupsClosed();

                if (!continueToCamp) 
                    return;
            }

            // Continue

            Toolkit.ShouldKeepSpinning = true;
            await SpinnerStartAsync("Booking...");

            // The booking result is used both to decide whether to continue and for the skill
            // increases shown on the results page.
            var result = await Api.TrainingCampAndSpa();

            if (await ContinueWithAsync(result))
            {
                // Club info is reloaded before the player list refresh, so the tab's cost and
                // discount reflect the camp that was just booked.
                await Data.UpdateClubInfo();
                // Update skills and content on training camp reach
                await this.App.PeriodicRefreshService.RunNow("PeriodicPlayerListRefresh");

                // The results page is created on the main thread because it is a UI element built
                // from a background continuation.
                var resultsPage = await MainThread.InvokeOnMainThreadAsync(() => new CampSpaResultsPage());

                Toolkit.ShouldKeepSpinning = false;
                await SpinnerStopAsync();

                // A null skill list from the server becomes an empty list, so the results page
                // always gets a list.
                await resultsPage.ShowTrainingCampResults(result.SkillIncreaseInfoForPlayerList ?? new List<SkillIncreaseInfoForPlayerVm>());
            }
        }

        /// <summary>
        /// Puts a two-second cooldown on the booking button, but only when the confirmation popup
        /// is turned off, since the popup already slows down repeat bookings.
        /// </summary>
        public void DisableStartCampButtonForASmallWhile()
        {
            if (!Pref.ConfirmCamp)
                Uif(()=> _btnStartCamp.StartCooldownSec(2));
        }
    }
}
