/*
 * Builds the club stadium tab, which holds two alternate layouts in one container. One is a
 * purchase offer for clubs without a stadium. The other is the regular view: capacity upgrades
 * with expert hiring, quality upgrades, ticket pricing and free beer. Three display managers feed
 * the bound text, colours, enabled flags and visibility flags, and those flags decide which layout
 * and which boxes appear. Button handlers check cash, tokens or flags locally, call the Api behind
 * a spinner or SpinDo, then call UpdateClubInfo so the bindings show the new state.
 * AddJobUpgradePercentTimerAsync registers a periodic job that refreshes the remaining upgrade
 * time while a page check passes.
 */
using Acr.UserDialogs;
using Sidelines.App.Domain.Controls;
using Sidelines.App.DisplayManager.Club.Stadium;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.Shared;
using Sidelines.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Sidelines.App.Page.Club;

/// <summary>
/// Both layouts are added to the same Container and bind their visibility to HasNoStadium and
/// HasStadium on _dmStadium, so switching between them needs only a refresh of club data.
/// </summary>
public class ClubTabStadium : ElroFenContentPage
{
    /// <summary>
    /// Source for most stadium bindings: name image, capacity, the idle and in-progress upgrade
    /// grids, the expert hiring panel and the free beer state.
    /// </summary>
    private readonly DmStadium _dmStadium;
    /// <summary>
    /// Source for the quality box: unlock flags, current and upgraded demand text, and the cash and
    /// token costs checked in UpgradeQuality.
    /// </summary>
    private readonly DmStadiumQuality _dmQuality;
    /// <summary>
    /// Source for the ticket box: the current price, its display text and whether an assistant
    /// exists.
    /// </summary>
    private readonly DmTickets _dmTickets;

    public ClubTabStadium() : base(true, true)
    {
        Title = "STADIUM";
        BackPage = App.Page.HomeTabOverview;
        TabContainer = App.Page.ClubTabContainer;

        // The display managers are created before either layout is built, because every MapText or
        // MapVisible call in the builders takes one of these fields as its source.
        _dmTickets = new DmTickets();
        _dmQuality = new DmStadiumQuality();
        _dmStadium = new DmStadium();

        AddNoStadiumView();
        // AddRegularView is async void, so the constructor returns before this layout exists; the
        // layout is added only after both locked-feature boxes finish loading.
        AddRegularView();
    }

    private StackLayout AddNoStadiumView()
    {
        // Added synchronously, so this layout is present as soon as the page is constructed. The
        // price shown is a fixed display value, and OnEstablishStadium sends no amount.
        return Container.Add(StackVertical.VertiFillExp().Add(BigHeaderLabel("Club stadium"),
            GetStadiumImage().Opacity(0.75),
            Label("A stadium is listed for sale in the local newspapers.", null, false, default, false, false, null)
                .HorizCenter().TextHorizCenter().Cream().AirBelowSmall(),
            Label("It's described as a small, entry-level, although brand new stadium - as if built for a club just like yours...", null, false, default, false, false, null)
                .HorizCenter().TextHorizCenter().Cream().AirBelowSmall(),
            Label("You call the seller immediately, and find out it is indeed still for sale!", null, false, default, false, false, null)
                .HorizCenter().TextHorizCenter().Cream().AirBelowBig(),
            CashIconStackWithText("The price is ", 1000000).HorizCenter().AirBelowBig(),
            Label("You decide to purchase it with some of your startup cash, giving your club a home!", null, false, default, false, false, null)
                .HorizCenter().TextHorizCenter().Cream().AirBelowHuge(),
            Placeholder.VertiEndExp(),
            Button("Purchase stadium", OnEstablishStadium, 1500))
            .MapVisible("HasNoStadium", _dmStadium));
    }

    /// <summary>
    /// Being async void, any exception from the awaited box builders cannot reach the constructor
    /// that calls it.
    /// </summary>
    private async void AddRegularView()
    {
        // The two locked-feature boxes are awaited one after the other before the layout is
        // assembled, so the whole regular view waits on both.
        var qualityUpgradesNotUnlockedBoxAsync = await CreateQualityUpgradesNotUnlockedBoxAsync();
        var freeBeerNotUnlockedBoxAsync = await CreateFreeBeerNotUnlockedBoxAsync();

        // Child order is the on-screen order, with the locked placeholders placed after the boxes
        // they stand in for. The negative top margin pulls the capacity row up under the stadium
        // name.
        var stackVertical = StackVertical
            .Add(BigHeaderLabel("").MapText("StadiumName", DmClubInfo),
            StackHorizontal.MarginTop(-20).AirBelowBig().HorizCenter().Add(WhiteHeaderLabel("Capacity: "), CreamHeaderLabel("").MapText("StadiumCapacityText", _dmStadium)),
            GetStadiumImage(),
            CreateCapacityUpgradeBox(),
            CreateStadiumQualityBox(),
            CreateTicketPriceBox(),
            CreateFreeBeerBox(),
            qualityUpgradesNotUnlockedBoxAsync,
            freeBeerNotUnlockedBoxAsync).MapVisible("HasStadium", _dmStadium);

        Container.Add(stackVertical);
    }

    /// <summary>
    /// The frame contains both the idle grid and the in-progress grid. Only their bound flags
    /// decide which one shows, along with the expert button and panel below them.
    /// </summary>
    private StackLayout CreateCapacityUpgradeBox()
    {
        var stack = StackVertical;

        stack.Add(BoxHeader("Capacity upgrade"));

        var frame = StackVertical.Add(
                Label("Upgrade your seat capacity to offer more tickets and earn more at your home games")
                     .HorizCenter()
                     .TextHorizCenter()
                     .AirBelowBig(),
                CreateNotUpgradingGrid(),
                CreateIsUpgradingGrid(),
                CreateOpenHireExpertsPanelButton(),
                CreateHireExpertsPanel())
            .ToSmoothFrame();

        stack.Add(frame);
        stack.Add(HugeAir);

        return stack;
    }

    /// <summary>
    /// The whole box stays hidden until HasUnlockedQualityUpgrades is set. Until then the
    /// placeholder bound to HasNotUnlockedQualityUpgrades is shown instead.
    /// </summary>
    private StackLayout CreateStadiumQualityBox()
    {
        var headerLabel = Label("Upgrading quality raises ticket demand").HorizCenter().TextHorizCenter();
        var currentUpgraded = Grid(GridLength.Star, GridLength.Star).AirAboveBig()
            .AddRow()
            .Add(SexyLabel().White().MapText("CurrentDemandText", _dmQuality))
            .Add(SexyLabel().Green().MapText("UpgradedDemandText", _dmQuality))
            .AddRow()
            .Add(VeryLightGrayLabel("Current").UpperSmall().HorizCenter())
            .Add(VeryLightGrayLabel("Upgraded").UpperSmall().HorizCenter());
        // The helper hands back its cash and token labels through out parameters so they can be
        // bound to the cost texts after the stack is built.
        var costStack = CashIconTokenIconMvm(out var labelCash, out var labelTokens).HorizCenter().AirAboveMedium().AirBelowSmall();
        labelCash.MapText("CashCostAmountText", _dmQuality);
        labelTokens.MapText("TokenCostAmountText", _dmQuality);
        
        var button = Button("Upgrade quality", UpgradeQuality, 1500);

        var frame = StackVertical
            .Add(headerLabel, currentUpgraded, costStack, button)
            .ToSmoothFrame();

        return StackVertical.AirBelowHuge()
            .Add(BoxHeader("Stadium quality"), frame)
            .MapVisible("HasUnlockedQualityUpgrades", _dmQuality);
    }

    /// <summary>
    /// The click goes straight to _dmStadium.OpenExpertsPanel, so opening the panel changes display
    /// manager state, and its text and visibility follow from that.
    /// </summary>
    private ElroFenNeoButton CreateOpenHireExpertsPanelButton()
    {
        return Button("", _dmStadium.OpenExpertsPanel, 1500).NoClickCooldown().AirAboveBig()
            .MapText("OpenHireExpertsBoxButtonText", _dmStadium)
            .MapVisible("ShouldShowOpenExpertsPanelButton", _dmStadium);
    }

    /// <summary>
    /// The minus and plus buttons adjust a pending expert count held by _dmStadium. Cancel resets
    /// it, and the enabled and text bindings for Hire and minus reflect that count.
    /// </summary>
    private ElroFenGrid CreateHireExpertsPanel()
    {
        var label = Label($"Employing expert workers accelerates the upgrade process.{Environment.NewLine}Engage them early on in the process for the greatest effect!")
            .HorizCenter().TextHorizCenter().AirAbove().AirBelowBig();

        var time = OrangeLabel("").HorizCenter().TextHorizCenter().AirAboveHuge()
            .MapText("CurrentUpgradeTimeFinishedText", _dmStadium);

        var btnLess = Button("-20 experts", _dmStadium.LessExperts, 1500).NoClickCooldown().AirRightTiny().AirBelowTiny()
            .MapEnabled("ShouldEnableLessExpertsButton", _dmStadium);

        var btnMore = Button("+20 experts", _dmStadium.MoreExperts, 1500).NoClickCooldown().AirLeftTiny().AirBelowTiny();

        var btnCancel = Button("Cancel", _dmStadium.ResetHireExperts, 1500).Red().NoClickCooldown().AirRightTiny().AirAboveTiny();

        // Hire hands AddMoreWorkers to _dmStadium.HireExperts. AddMoreWorkers takes the number of
        // experts to hire and does the token check, confirmation and Api call.
        var btnHire = Button("Hire", () => _dmStadium.HireExperts(AddMoreWorkers), 1500).Green().NoClickCooldown()
                .AirLeftTiny()
                .AirAboveTiny()
                .MapText("HireExpertsButtonText", _dmStadium)
                .MapEnabled("ShouldEnableHireExpertsButton", _dmStadium);

        var grid = Grid(GridLength.Star, GridLength.Star)
            .AddRow().AddToAllCells(time)
            .AddRow().AddToAllCells(label)
            .AddRow().Add(btnLess).Add(btnMore)
            .AddRow().Add(btnCancel).Add(btnHire)
            .MapVisible("ShouldShowHireExpertsPanel", _dmStadium);

        return grid;
    }

    /// <summary>
    /// Shown while no upgrade is running. The seat gain is the fixed text +250, while the time and
    /// cost come from _dmStadium. The free upgrade button sits beside the paid one and has its own
    /// visibility flag.
    /// </summary>
    private ElroFenGrid CreateNotUpgradingGrid()
    {
        var grid = Grid(GridLength.Star, GridLength.Star)
            .AddRow()
            .Add(SexyLabel("+250").White())
            .Add(SexyLabel().MapText("NextUpgradeTimeText", _dmStadium).White())
            .AddRow()
            .Add(VeryLightGrayLabel("Seats").UpperSmall().HorizCenter())
            .Add(VeryLightGrayLabel("Upg time").UpperSmall().HorizCenter())
            .AddRow()
            .AddToAllCells(CashIconMvm(out var labelCash).HorizCenter().AirAbove())
            .AddRow()
            .AddToAllCells(StackHorizontal.AirAbove().Add(
                Button("Upgrade capacity", UpgradeStadium, 1000),
                Button(string.Empty, UseFreeSeatUpgrade, 1500).Green().AirLeftSmall().MapText("FreeUpgradeText", _dmStadium)
                .MapVisible("ShouldShowFreeUpgradeButton", _dmStadium)))
            .MapVisible("ShouldShowStartUpgradeGrid", _dmStadium);

        // The cash label is only available through the out variable, so it is bound after the grid
        // expression completes.
        labelCash.MapText("NextUpgradeCostText", _dmStadium);

        return grid;
    }

    /// <summary>
    /// Shown during an upgrade. The speed cell binds both its text and its colour, so the colour
    /// can change as hired experts alter the speed.
    /// </summary>
    private ElroFenGrid CreateIsUpgradingGrid()
    {
        var grid = Grid(GridLength.Star, GridLength.Star, GridLength.Star)
            .AddRow()
            .Add(SexyLabel("+250").White())
            .Add(SexyLabel().MapText("CurrentUpgradeSpeedText", _dmStadium).MapColor("CurrentUpgradeSpeedColor", _dmStadium))
            .Add(SexyLabel().MapText("CurrentUpgradeTimeLeftText", _dmStadium).White())
            .AddRow()
            .Add(VeryLightGrayLabel("Seats").UpperSmall().HorizCenter())
            .Add(VeryLightGrayLabel("Speed").UpperSmall().HorizCenter())
            .Add(VeryLightGrayLabel("Time left").UpperSmall().HorizCenter())
            .MapVisible("ShouldShowIsUpgradingGrid", _dmStadium);

        return grid;
    }

    /// <summary>
    /// Called by both layouts, and each call creates a separate Image bound to the same
    /// StadiumImageName.
    /// </summary>
    private Image GetStadiumImage()
    {
        return Image(string.Empty, Toolkit.HeightAsPercent(20)).HorizCenter().MarginTop(20).AirBelowHuge()
            .MapImageSource("StadiumImageName", _dmStadium);
    }

    private StackLayout CreateTicketPriceBox()
    {
        // Holds the current TicketPriceText so the input box can open pre-filled with it.
        var ticketPriceText = new ElroFenVar<string>("TicketPriceText", _dmTickets);
        var undercutButton = ElroFenLink("minus-square", async () => await NudgeTicketPriceAsync(false), true).FaSolid().MarginTop(0.75).Bigger();
        var overcutButton = ElroFenLink("plus-square", async () => await NudgeTicketPriceAsync(true), true).FaSolid().MarginTop(0.75).Bigger();

        // A tap opens a text prompt. A cancelled or empty answer becomes an empty string, and
        // empty text, non-numbers and values outside the short range fail TryParse. The n > 0
        // check drops zero and negatives. For example, "40000" fails the parse, while "20000"
        // parses but is rejected by the upper limit in SetTicketPrice.
        var cardMiddle = ElroFenLinkMvm(async () =>
        {
            if (short.TryParse((await Toolkit.InputBox("Enter a new ticket price",
                "Experiment with different prices to optimize club income and fan support!" + Environment.NewLine
                + Environment.NewLine + "Valid price range: 1 - 10000" + Environment.NewLine,
                ticketPriceText.Data)).DefaultTo(string.Empty).Trim(), out var n) && n > 0)
            {
                await SetTicketPrice(n);
            }
        }, false).Bigger().MapText("TicketPrice", _dmTickets);

        var label1 = Label("The price of entry to your home matches").HorizCenter().TextHorizCenter().AirBelowBig();
        var buttonNeedsAssistant = Button("Assistant's recommendation", async () => await AskAssistantAboutTicketPriceAsync(), 1500).AirAbove().MapVisible("HasAssistant", _dmTickets);
        // The second callback runs when the info link is used. It clears the ticket-pricing
        // tutorial flag the first time and notifies listeners, and later uses do nothing.
        var header = BoxHeader("Ticket price", MoreInfoLink(BuildTicketPriceInfoStackFunc, () =>
        {
            if (Pref.TutorialLearnAboutTicketPricing)
            {
                Pref.TutorialLearnAboutTicketPricing = false;
                Data.NotifyTutorialFlagsChanged();
            }
        }));

        var stack1 = StackHorizontal.HorizCenter().Add(undercutButton.AirRightMedium(), CashIcon().Bigger().AirRightTiny().MarginTop(1), cardMiddle.AirRightMedium(), overcutButton);

        var stack = StackVertical.Add(label1, stack1, buttonNeedsAssistant);

        return StackVertical.Add(header, stack.ToSmoothFrame().AirBelowHuge());
    }

    /// <summary>
    /// Steps the price by 0.5 percent, and Convert.ToInt32 rounds to the nearest integer, with ties
    /// going to the even one. For small prices the step rounds away: 10 * 1.005 = 10.05 rounds back
    /// to 10, so the equality check forces 11 instead. Likewise 1 / 1.005 rounds to 1, then becomes
    /// 0, and is clamped back to 1.
    /// </summary>
    private async Task NudgeTicketPriceAsync(bool isIncrease)
    {
        int ticketPrice = Convert.ToInt32(isIncrease ? _dmTickets.TicketPrice * 1.005 : _dmTickets.TicketPrice / 1.005);

        if (ticketPrice == _dmTickets.TicketPrice)
        {
            ticketPrice += isIncrease ? 1 : -1;
        }

        // Clamping to 1..10000 keeps the value inside the short range before the cast and matches
        // the limits SetTicketPrice enforces.
        ticketPrice = ticketPrice.AtLeast(1).AtMost(10000);

        await SetTicketPrice((short)ticketPrice);
    }

    private async Task<Frame> CreateQualityUpgradesNotUnlockedBoxAsync()
    {
        // The selector picks which unlock condition the placeholder box describes, here the
        // quality-upgrade unlock.
        var box = await FeatureNotUnlockedAsync(x => x.WillUnlockStadiumQualityUpgrades);
        return box.ToSmoothFrame().AirBelowSmall().MapVisible("HasNotUnlockedQualityUpgrades", _dmQuality);
    }

    private async Task<Frame> CreateFreeBeerNotUnlockedBoxAsync()
    {
        var box = await FeatureNotUnlockedAsync(x => x.WillUnlockFreeBeer);
        // Unlike the quality placeholder, this one binds its visibility to _dmStadium, the same
        // source as the free beer box it replaces.
        return box.ToSmoothFrame().MapVisible("HasNotUnlockedFreeBeer", _dmStadium);
    }

    /// <summary>
    /// The cost per attendee is shown as the fixed amount 10. The icon's colour and the drink name
    /// both switch on the Christmas check.
    /// </summary>
    private StackLayout CreateFreeBeerBox()
    {
        // Extra fans to home matches
        var labelDesc = Label($"Offering free {SharedConsts.BeerOrChristmasAle()} attracts more fans to your home matches. Non-alcoholic for kids, of course. Cost per attendee.").HorizCenter().TextHorizCenter().AirBelowBig();
        var btnToggle = Button(string.Empty, async () => await ToggleFreeBeer(), 1500).AirAboveSmall().MapText("ToggleFreeBeerButtonText", _dmStadium);
        var stack2 = StackHorizontal.HorizCenter()
            .Add(CashIcon().Bigger().AirRightSmall(),
                CashText(10).Bigger().AirRight(),
                Label("beer").FaSolid().Color(FormulaService.IsChristmas() ? Color.DarkRed : Color.SandyBrown).Bigger().MarginTop(3).MakeClickable(async () =>
                {
                    // The merit flag is set locally before any await. A second tap while the Api
                    // call is still running therefore takes the else branch instead of sending the
                    // request again.
                    if (!DmClubInfo.ClubInfoObj.HasOmNomMerit)
                    {
                        DmClubInfo.ClubInfoObj.HasOmNomMerit = true;
                        await SpinnerStartAsync("???");
                        await Api.SetOmNomMeritComplete();
                        await UpdateClubInfo();
                        await SpinnerStopAsync();
                        await Popup(":-)", "An easter egg merit has been unlocked!");
                    }
                    else
                    {
                        await Popup(FormulaService.IsChristmas() ? "ho ho ho" : "om nom nom");
                    }
                }));
        var stack3 = StackVertical.VertiEndExp().Add(labelDesc, stack2, btnToggle);
        return StackVertical.Add(BoxHeader($"Free {SharedConsts.BeerOrChristmasAle()}"), stack3.ToSmoothFrame()).MapVisible("HasUnlockedFreeBeer", _dmStadium);
    }

    /// <summary>
    /// Passed as a delegate to MoreInfoLink, so the info stack is built only when the link is
    /// opened. The closing hint appears only for clubs with no assistant.
    /// </summary>
    private StackLayout BuildTicketPriceInfoStackFunc()
    {
        return StackVertical
            .Add(BigHeaderLabel("Ticket pricing"),
            CreamLabel("Ticket earnings is an important contributor to your club's economy.").AirBelowBig(),
            OrangeLabel("How much should I charge?"),
            Label("The demand for your club's ticket affects the price your fans are willing to pay.").AirBelowSmall(),
            Label("Several factors influence this demand, including the size of your fan club, stadium quality and amenities, division perks, your chosen line-up, as well as recent results.").AirBelowSmall(),
            Label("Tournament matches draw extra interest, especially when playing higher division teams!").AirBelowBig(),
            OrangeLabel("Does attendance affect players?"),
            Label("Yes! Your players perform better with strong fan support. The fuller your stadium, the better.").AirBelowBig(),
            OrangeLabel("Adjusting ticket price"),
            Label("Experiment with different ticket prices and demand drivers to maximize club income and support."),
            InfoLabel("Assistants can help with ticket pricing.").AirAboveBig().MapVisible("HasNoAssistant", _dmTickets));
    }

    /// <summary>
    /// Counts below 1 return silently. The token cost is checked before any prompt, so the
    /// confirmation only appears when the club can pay. After a successful hire the club data is
    /// refreshed, the upgrade-complete notification is reconsidered, and the pending hire count is
    /// reset.
    /// </summary>
    private async Task AddMoreWorkers(int numExpertsToHire)
    {
        if (numExpertsToHire < 1)
        {
            return;
        }

        int cost = _dmStadium.GetHireCost(numExpertsToHire);

        if (cost > DmClubInfo.NumTokens)
        {
            await PopupInsufficientTokens(cost);
            return;
        }

        await PopupConfirmationAsync("Hire experts?", $"Increase upgrade speed to {_dmStadium.GetUpgradeSpeedWithExtraWorkers(numExpertsToHire)}%?" + Environment.NewLine
            + $"Cost: {cost} {"token".Plur(cost)}", async () =>
            {
                await SpinnerStartAsync("Hiring...");
                var result = await Api.HireMoreStadiumCapacityWorkers(numExpertsToHire);

                if (await ContinueWithAsync(result, true))
                {
                    await UpdateClubInfo();
                    App.Notif.ConsiderNotifyingStadiumUpgradeComplete();
                    _dmStadium?.ResetHireExperts();
                    this.NotifySuccess("The newly hired experts have arrived!");
                }
            }, "Yes", "Cancel");
    }

    private async void UseFreeSeatUpgrade()
    {
        // The visibility flag is rechecked in code, so the handler sends nothing when no free
        // upgrade is available.
        if (!_dmStadium.ShouldShowFreeUpgradeButton)
        {
            return;
        }

        await this.SpinDo(App.Api.UseFreeSeatUpgrade, "Claiming prize...", async () => {
            await UpdateClubInfo();
            await PopupSuccess("New seats installed!");
        });
    }

    /// <summary>
    /// The match requirement is checked before cash, so a club short on both sees the match message
    /// first.
    /// </summary>
    private async void UpgradeStadium()
    {
        if (_dmStadium.MustPlayMatchBeforeCanUpgrade())
        {
            await Popup("Match required", $"Upgrading the stadium further requires at least 1 match played");
        }
        else if (DmClubInfo.AvailableCash < _dmStadium.NextUpgradeCost)
        {
            await PopupInsufficientCash(_dmStadium.NextUpgradeCost);
        }
        else
        {
            await this.SpinDo(App.Api.UpgradeStadium, "Ordering work...", async () => {
                // The experts panel is forced open before the refresh, so it is already showing
                // when the in-progress grid appears. Quality, free beer and the assistant request
                // cancel this forced state.
                _dmStadium.ForceOpenExpertsPanelForShortPeriod();
                await UpdateClubInfo();
                App.Notif.ConsiderNotifyingStadiumUpgradeComplete();
                this.NotifySuccess("The stadium upgrade work has started!");
            });
        }
    }

    private async void OnEstablishStadium()
    {
        // When the club already has a stadium, only club data is refreshed, which switches the
        // page to the regular layout without a second purchase request.
        if (_dmStadium.HasStadium)
        {
            await UpdateClubInfo();
            return;
        }

        await this.SpinDo(App.Api.EstablishStadium, "Handling business...", async () => {
            await UpdateClubInfo();
            await Popup(StackVertical.Add(
                BigPopupHeaderLabel("Success!"),
                Label("Your club now owns a Stadium!").HorizCenter().AirBelow(),
                Label("Hit Back on your device to return Home to the Tutorial, or explore this page first 👍").FullHorizCenter())
                .ToPopup());
        });
    }

    private async void UpgradeQuality()
    {
        // Cash is checked before tokens, and only one shortage popup is shown per click.
        if (DmClubInfo.AvailableCash < _dmQuality.CashCost)
        {
            await PopupInsufficientCash(_dmQuality.CashCost);
        }
        else if (DmClubInfo.NumTokens < _dmQuality.TokenCost)
        {
            await PopupInsufficientTokens(_dmQuality.TokenCost);
        }
        else
        {
            _dmStadium.CancelForceOpenExpertsPanelForShortPeriod();
            await this.SpinDo(App.Api.UpgradeStadiumQuality, "Ordering work...", async () => {
                await UpdateClubInfo();
                this.NotifySuccess("Quality upgraded!");
            });
        }
    }

    private async Task SetTicketPrice(short price)
    {
        // The tutorial flag is cleared whenever the price 11 is requested, before the guards
        // below. It therefore clears even when 11 is already the saved price. Nudging up from 10
        // lands exactly on 11.
        if (price == 11 && Pref.TutorialAdjustTicketPrice)
        {
            Pref.TutorialAdjustTicketPrice = false;
            Data.NotifyTutorialFlagsChanged();
        }

        // Unchanged or out-of-range prices return without an Api call; the same 1..10000 limits
        // are enforced in NudgeTicketPriceAsync and the input prompt text.
        if (_dmTickets.TicketPrice == price || price < 1 || price > 10000)
        {
            return;
        }

        await this.SpinDo(() => App.Api.SetTicketPrice(price), "Saving...", async () => {
            await UpdateClubInfo();
            this.NotifySuccess($"New ticket price: {price}");
        });
    }

    private async Task ToggleFreeBeer()
    {
        if (_dmStadium.HasNotUnlockedFreeBeer)
        {
            return;
        }

        _dmStadium.CancelForceOpenExpertsPanelForShortPeriod();
        // The new state is computed once and captured, so the Api call and the success message
        // both use the same value even after UpdateClubInfo changes DoesOfferFreeBeer.
        bool newIsFreeBeerState = !_dmStadium.DoesOfferFreeBeer;

        await this.SpinDo(() => App.Api.SetFreeBeerState(newIsFreeBeerState), "Saving...", async () => {
            await UpdateClubInfo();
            this.NotifySuccess(newIsFreeBeerState ? $"Free {SharedConsts.BeerOrChristmasAle()} now available!!" : $"No more {SharedConsts.BeerOrChristmasAle()} for the fans");
        });
    }

    private async Task AskAssistantAboutTicketPriceAsync()
    {
        await PopupConfirmationAsync("Pricing recommendation", $"Would you like your assistant to recommend a suitable ticket price?{Environment.NewLine}{Environment.NewLine}" +
            "Cost: 50 tokens",
        async () => {
            // The 50-token cost quoted in the prompt is checked locally before the spinner starts
            // or any request is made.
            if (DmClubInfo.NumTokens < 50)
            {
                await PopupInsufficientTokens(50);
            }
            else
            {
                // The deadline is taken before the request, so the popup appears no sooner than
                // two seconds after the calculation started, however fast the Api answers.
                var delayUntilUtc = DateTime.UtcNow.AddSeconds(2);

                Toolkit.ShouldKeepSpinning = true;

                await SpinnerStartAsync("Calculating...");

                _dmStadium.CancelForceOpenExpertsPanelForShortPeriod();

                var result = await Api.RecommendTicketPrice();

                if (await ContinueWithAsync(result, true))
                {
                    await UpdateClubInfo();

                    var stack = StackVertical.Add(
                        BigHeaderLabel("Assistant's input").MarginBottom(15),
                        Label($"\"Based on current stadium facilities and the amount of fans we have, "
                          + $"I recommend a ticket price somewhere around {result.TicketPrice}\"").HorizCenter().TextHorizCenter().AirBelowBig(),
                            Button("Use this price", async () =>
                            {
                                // The recommendation popup is closed first, then the suggested
                                // price goes through the same checks as any other price change.
                                await Toolkit.CloseAllPopupsAsync();
                                await SetTicketPrice(result.TicketPrice);
                            }, 1500)
                            );

                    await DelayUntilUtc(delayUntilUtc);
                    await Popup(stack.ToPopup());
                }
            }
        }, "Yes", "No thx");
    }

    /// <summary>
    /// The first delegate decides whether the job should run by checking that this stadium page is
    /// current. The second recalculates the time left on _dmStadium, and the awaited completed task
    /// only gives the lambda something to await.
    /// </summary>
    public void AddJobUpgradePercentTimerAsync()
    {
        App.PeriodicRefreshService.AddJob("Stadium: update upgrade capacity time left", 0.8, async () =>
        {
            return await IsOnPageSafeAsync(App.Page.ClubTabStadium);
        },
        async () =>
        {
            await Task.CompletedTask;
            _dmStadium?.UpdateUpgradeTimeLeft();
        });
    }
}
