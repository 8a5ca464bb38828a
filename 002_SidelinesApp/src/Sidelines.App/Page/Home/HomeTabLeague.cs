/*
 * Builds the league tab of the home screen. The tab has a header with the division name and icon
 * links, a strip showing relegation, season end and promotion, an instant-promotion link, a table
 * of entries, and More/Less buttons. Every shown value is bound by property name to one
 * DmLeagueEntries instance created in the constructor, so the table rows are built once and then
 * refreshed through those bindings. Clicks open popups for score breakdowns, division rewards and
 * perks, the D1 season mission and instant promotion. Choosing another division fetches it through
 * LocalCache and passes it to the same instance, and disposal cleans that instance up.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Sidelines.App.DisplayManager.Home;
using Sidelines.App.Domain;
using Sidelines.App.Domain.Controls;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.Shared;
using Sidelines.ViewModels;
using Xamarin.Forms;
using static Sidelines.App.Domain.Styling;

namespace Sidelines.App.Page.Home
{
    public class HomeTabLeague : ElroFenContentPage
    {
        /// <summary>
        /// Holds the source for every MapText, MapVisible and similar binding on this page. Its
        /// Items are read only once, when the table is built, so the number of table rows is fixed
        /// from then on.
        /// </summary>
        private readonly DmLeagueEntries _dm;
        /// <summary>
        /// Time of the last accepted team click, used by OnTeamClickedAsync to drop taps that come
        /// less than half a second apart. It starts at the default DateTime value.
        /// </summary>
        private DateTime _lastTimeTeamClicked;

        public HomeTabLeague() : base(true, true)
        {
            // Takes the tab container from the application's home page object, so this page must
            // be built after App.Page.HomeTabContainer exists.
            TabContainer = App.Page.HomeTabContainer;
            Title = "LEAGUE";
            // The DmLeagueEntries instance must exist before Container.Add runs, because each
            // builder below binds to _dm or reads _dm.Items.
            _dm = new DmLeagueEntries();

            // Sections are added from top to bottom in the order they appear on screen. The More
            // and Less buttons only switch the view mode of _dm, and each button's visibility
            // follows CanShowMore or CanShowLess, so normally only the one that applies is shown.
            Container.Add
            (
                BuildHeaderWithLeftAndRightIcons(),
                BuildRelegationSeasonEndPromotionPart(),
                CreateStackInstantPromotionLink(),
                BuildEntriesStack(),
                Button("More", () => { _dm.SetBigView(); }, 1500)
                    .AirAboveSmall()
                    .MapVisible("CanShowMore", _dm),
                Button("Less", () => { _dm.SetSmallView(); }, 1500)
                    .AirAboveSmall()
                    .MapVisible("CanShowLess", _dm)
            );

            // Attaches the handler built by OnOnNavigatedTo. OnElroFenContentPageDisposing
            // detaches it again.
            OnNavigatedTo += OnOnNavigatedTo();
        }

        protected override void OnElroFenContentPageDisposing()
        {
            // Cleanup runs first, and the object it returns is disposed straight away, releasing
            // what the entries instance holds before the page goes away.
            _dm.Cleanup().Dispose();
            OnNavigatedTo -= OnOnNavigatedTo();
        }

        /// <summary>
        /// Returns a new async handler on each call. The handler does its work only while the
        /// TutorialViewLeague preference is set, so the tutorial step runs at most once until that
        /// flag is set again.
        /// </summary>
        private EventHandler OnOnNavigatedTo() => async (sender, args) =>
        {
            if (Pref.TutorialViewLeague)
            {
                // The flag is cleared before the await, so a second navigation that arrives during
                // the scroll does not repeat the tutorial.
                Pref.TutorialViewLeague = false;
                // Clubs with fewer than 5 games played, or with no club info loaded, are scrolled
                // to the end of the page. For example, NumGamesPlayed 3 scrolls and NumGamesPlayed
                // 5 does not.
                if (ClubInfo == null || ClubInfo.NumGamesPlayed < 5)
                    await ScrollToEnd(true);
                // Tells the rest of the app that a tutorial flag changed, whether or not a scroll
                // happened.
                Data.NotifyTutorialFlagsChanged();
            }
        };

        /// <summary>
        /// Called from outside this page to refresh the countdown text. The null-conditional makes
        /// it a no-op if _dm has not been assigned.
        /// </summary>
        public void UpdateLeagueSeasonEndCountdown()
        {
            _dm?.UpdateSeasonEndCountdown();
        }

        /// <summary>
        /// Creates one framed grid row, plus a spacer, for each entry in _dm.Items. Every cell
        /// binds to its entry, so later data changes update the text, colours and images in place.
        /// A row and its spacer are hidden while the entry's HasData is false.
        /// </summary>
        private StackLayout BuildEntriesStack()
        {
            // The rank counts positions in _dm.Items, not a value taken from the data. The first
            // three positions always get medal images, and later rows show the entry's bound
            // RankText.
            var rankCounter = 0;
            StackLayout entriesStack = StackVertical;
            foreach (var entry in _dm.Items)
            {
                rankCounter++; 
                // The VmJson binding attaches the entry's view model to the link. Both click
                // handlers read it back through GetVm at click time, so they act on the data the
                // row shows at that moment, not on data captured when the row was built.
                var lnkManagerName = ElroFenLink(string.Empty)
                    .MapVmJson(nameof(ElroFenLabel.VmJson), entry)
                    .MapText(nameof(DmLeagueEntry.ManagerName), entry)
                    .MapColor(nameof(DmLeagueEntry.ManagerNameColor), entry);
                lnkManagerName.MakeClickable(async () => { await OnTeamClickedAsync(lnkManagerName.GetVm<DivisionTeamVm>()); });

                // The premium part of the name sits beside the manager link in a horizontal stack,
                // with the team name in light gray underneath.
                var lblManagerNamePremiumPart = LabelPremium().MapText("SpanPremiumText", entry);
                var stackManagerAndTeam = StackVertical.Add(
                    StackHorizontal.Add(
                        lnkManagerName,
                        lblManagerNamePremiumPart
                    ),
                    VeryLightGrayLabel()
                        .MapText(nameof(DmLeagueEntry.TeamName), entry)
                );

                // The columns are rank, metal rank image, manager and team (the star column that
                // takes the leftover width), then score. The ternary picks a medal for positions 1
                // to 3 and a centred bound label for all others.
                var grdRow = Grid(GridLength.Auto, GridLength.Auto, GridLength.Star, GridLength.Auto)
                    .AddRow()
                    .Add(rankCounter <= 3
                        ? MedalImage(rankCounter, 27.5).HorizCenter()
                        : Label()
                            .HorizCenter()
                            .VertiCenter()
                            .MapText(nameof(DmLeagueEntry.RankText), entry)
                    )
                    .AddToPrevCell(
                        Label("#9.9k")
                            .Invisible()
                    )
                    .Add(MetalRankImage(1, 25)
                        .MarginLeft(5)
                        .MarginRight(10)
                        .MapImageSource(nameof(DmLeagueEntry.MetalRankImgSource), entry)
                        .MapOpacity(nameof(DmLeagueEntry.MetalRankImgOpacity), entry)
                    )
                    .Add(stackManagerAndTeam)
                    .Add(ElroFenLink(string.Empty,
                            async () => { await OnScoreClicked(lnkManagerName.GetVm<DivisionTeamVm>()); })
                            .HorizCenter()
                            .Promote()
                            .AirRight()
                            .MapText(nameof(DmLeagueEntry.ScoreText), entry));

                // Wrapping in a frame happens before MapVisible is applied, so the whole framed
                // row disappears when HasData is false.
                entriesStack.Add(
                    grdRow.ToSmoothFrame(hasShadow: false, padding: 2)
                        .MapVisible(nameof(DmLeagueEntry.HasData), entry)
                );
                // A larger gap follows the third row to set the medal rows apart from the rest.
                // Every other row gets the smallest gap, and the gap is hidden together with its
                // row.
                var separator = rankCounter == 3 ? SmallAir : NanoAir;
                entriesStack.Add(separator.MapVisible(nameof(DmLeagueEntry.HasData), entry));
            }

            return entriesStack;
        }

        /// <summary>
        /// Opens a popup that shows how a team's season score is built: matches played, then goals
        /// scored, minus goals conceded, equals score. All values come from the DivisionTeamVm that
        /// was passed in, which OnScoreClicked reads without a null check.
        /// </summary>
        private async Task OnScoreClicked(DivisionTeamVm team)
        {
            StackLayout popupStack = StackVertical;
            popupStack.Add(
                BigHeaderGridWithMoreInfo("Season score", BuildScoreExplanationPopupStack),
                SubBigHeaderLabel(team.TeamName).AirBelowBig()
            );

            // Three auto-width columns hold a sign, a caption and a right-aligned number. The
            // first two rows put a Placeholder in the sign column so their captions line up with
            // the rows that start with "- " and "= ". The extra air row sets the match count apart
            // from the goal arithmetic.
            var grdScoreDisplay = 
                Grid(GridLength.Auto, GridLength.Auto, GridLength.Auto)
                    .AirAboveSmall()
                    .HorizCenter()
                    .AddRow()
                        .Add(Placeholder)
                        .Add(Label("Matches played"))
                        .AirRight()
                        .Add(Label(team.NumSeasonGames.NiceNumber())
                                .HorizEndExp())
                    .AddAirRow(10)
                    .AddRow()
                        .Add(Placeholder)
                        .Add(Label("Goals scored"))
                        .AirRight()
                        .Add(GreenLabel(team.GoalsFor.NiceNumber())
                                .HorizEndExp())
                    .AddRow()
                        .Add(Label("- "))
                        .Add(Label("Goals conceded")
                                .AirRight())
                        .Add(RedLabel(team.GoalsAgainst.NiceNumber())
                                .HorizEndExp())
                    .AddRow()
                        .Add(Label("= "))
                        .Add(Label("Score")
                                .AirRight())
                        .Add(Label(team.Score.NiceNumber())
                                .HorizEndExp());
            popupStack.Add(grdScoreDisplay);
            
            // The popup is awaited, so the score link's handler finishes only after Popup's task
            // completes.
            await Popup(popupStack.ToPopup());
        }

        /// <summary>
        /// Builds two rows of three equal-width columns. The top row shows the bound relegation
        /// limit, season time left and promotion limit texts. The bottom row shows captions under
        /// them: two bound descriptions around a fixed "Season end". Only the middle value also
        /// binds its colour.
        /// </summary>
        private ElroFenGrid BuildRelegationSeasonEndPromotionPart() =>
            Grid(GridLength.Star, GridLength.Star, GridLength.Star)
                .AirBelowBig()
                .AddRow()
                .Add(BigHeaderLabel("", new Thickness(0))
                    .Color(ColorLighterGray)
                    .VertiCenter()
                    .AirBelowSmall()
                    .MapText(nameof(DmLeagueEntries.RelegationLimitText), _dm))
                .Add(BigHeaderLabel("", new Thickness(0))
                    .Color(ColorLighterGray)
                    .VertiCenter()
                    .AirBelowSmall()
                    .MapText(nameof(DmLeagueEntries.SeasonTimeLeftText), _dm)
                    .MapColor(nameof(DmLeagueEntries.SeasonTimeLeftColor), _dm))
                .Add(BigHeaderLabel("", new Thickness(0))
                    .Color(ColorLighterGray)
                    .VertiCenter()
                    .AirBelowSmall()
                    .MapText(nameof(DmLeagueEntries.PromotionLimitText), _dm))
                .AddRow()
                .Add(Label()
                    .HorizCenter()
                    .TextHorizCenter()
                    .VertiStart()
                    .Color(ColorLighterGray)
                    .MapText(nameof(DmLeagueEntries.RelegationLimitDescription), _dm))
                .Add(Label("Season end")
                    .HorizCenter()
                    .TextHorizCenter()
                    .VertiStart()
                    .Color(ColorLighterGray))
                .Add(Label()
                    .HorizCenter()
                    .TextHorizCenter()
                    .VertiStart()
                    .Color(ColorLighterGray)
                    .MapText(nameof(DmLeagueEntries.PromotionLimitDescription), _dm));

        /// <summary>
        /// Puts everything in one star column. The gift link is aligned to the start, the division
        /// name shares the same cell, and the bars and question icons are grouped in a stack
        /// aligned to the end, so all three sit on one line.
        /// </summary>
        private ElroFenGrid BuildHeaderWithLeftAndRightIcons() =>
            Grid(GridLength.Star)
                .AirBelowMedium()
                .AddRow()
                .Add(
                    ElroFenLink("gift", async () => await OnDivisionRewardIconClicked())
                        .FaSolid()
                        .FontSize(20)
                        .HorizStart()
                        .AirLeft()
                )
                .AddToPrevCell(BigHeaderLabel("", new Thickness(0))
                        .MapText(nameof(DmLeagueEntries.DivisionName), _dm))
                .AddToPrevCell(
                    StackHorizontal
                        .HorizEnd()
                        .AirRight()
                        .Add(ElroFenLink("bars", async () => await OnDivisionSelectorClicked())
                            .FaSolid()
                            .FontSize(20)
                        )
                        .Add(ElroFenLink("question-circle", async () => await OnLeagueExplanationIconClicked())
                            .FaSolid()
                            .FontSize(20)
                            .AirLeft()
                        )
                );

        /// <summary>
        /// Declared async void so it can be passed directly as a button action. The actual
        /// promotion only happens inside the confirmation callback, after the user picks "Promote".
        /// </summary>
        private async void PromoteNow()
        {
            await PopupConfirmationAsync(
                "Confirm promote",
                $"Please confirm your request to promote to the next division",
                async () =>
                {
                    // Keeps the spinner running across the awaits below. Each outcome clears this
                    // flag before stopping the spinner.
                    Toolkit.ShouldKeepSpinning = true;
                    // Records a point 3 seconds after the request starts. On success the
                    // congratulations popup is held back until then, so the spinner shows for at
                    // least that long even if the server replies at once.
                    DateTime delayUntilUtc = DateTime.UtcNow.AddSeconds(3);
                    await SpinnerStartAsync("Making the call...");

                    InstantPromotionResultVm result = await App.Api.InstantPromotion();

                    // A failed economy requirement is handled here, before the general result
                    // check. Club info is refreshed so the rating shown elsewhere is current, the
                    // spinner is stopped, and an explanation is shown.
                    if (result.ResultCode == ResultCode.InstantPromotionEcoReqNotMet)
                    {
                        UpdateClubInfo();
                        Toolkit.ShouldKeepSpinning = false;
                        await SpinnerStopAsync();
                        await Popup("Requirements not met", "Your current Economy Rating does not meet the requirement");
                    }
                    else if (await ContinueWithAsync(result, true))
                    {
                        // Builds the congratulations content using the new division number and the
                        // cash and token rewards from the server result.
                        StackLayout gratsStack = StackVertical.Add
                        (
                            BigPopupHeaderLabel($"Welcome to Division {result.NewDivisionNumber}!"),
                            Label("Most impressive, manager!").HorizCenter(),
                            BigAir,
                            Label("You've been awarded").HorizCenter(),
                            StackHorizontal.Add(
                                CashIconStack(result.CashRewarded)
                                    .AirRight(),
                                TokenIconStack(result.TokensRewarded)
                            ).HorizCenter(),
                            HugeAir,
                            Button("Reload", async () =>
                                    {
                                        // Clears the 30-day DontClosePopupsBefore value set below
                                        // before closing all popups and restarting, so the
                                        // popup-closing call that follows is not held back by it.
                                        Toolkit.DontClosePopupsBefore = DateTime.MinValue;
                                        await Toolkit.CloseAllPopupsAsync(true);
                                        await Toolkit.RestartApplicationAsync();
                                    },
                                1500)
                        );

                        await DelayUntilUtc(delayUntilUtc);
                        // Closes every open popup, including the confirmation, before the
                        // congratulations popup is shown. DontClosePopupsBefore is then pushed 30
                        // days ahead, and the Reload button is the place that resets it.
                        await Toolkit.CloseAllPopupsAsync(true);
                        Toolkit.DontClosePopupsBefore = DateTime.Now.AddDays(30);
                        Toolkit.ShouldKeepSpinning = false;
                        await SpinnerStopAsync();
                        await Popup(gratsStack.ToPopup());
                    }
                },
                "Promote", "Stay", true);
        }


        /// <summary>
        /// Shows the instant-promotion checklist and rewards. It returns early when the division
        /// definition has not been loaded yet. The same six booleans drive both the checkmarks and
        /// whether the promote button is enabled, so the list and the button always agree.
        /// </summary>
        private async Task ShowInstantPromotionInfoPopupAsync(bool includePromoteNowButton)
        {
            if (_dm.DivDef == null) return;

            // The score requirement is 200 per week of season length. For a 4-week season, a score
            // of 800 or more meets it.
            bool allPerformanceRequirementsAreMet = Data.MyTeam.Score >= 200 * _dm.DivDef.SeasonDurationInWeeks;
            // Days left are measured from the local time now to the season end, after converting
            // the server's UTC ticks to local time. The result can be fractional or negative.
            double dayDiffDouble = Toolkit.ServerUtcTicksToLocalTime(Data.DivisionVm.SeasonEndTimeUtcTicks).Subtract(DateTime.Now).TotalDays;
            // The required days left are 4 per week of season length. For a 4-week season, 16.5
            // days left passes, but exactly 16 fails because the comparison below is strict.
            int dayDiffAtLeast = 4 * _dm.DivDef.SeasonDurationInWeeks;

            bool seasonTimeRequirementMet = dayDiffDouble > dayDiffAtLeast;
            bool promotionIsNotBlocked = !ClubInfo.HasFailedToPromote;
            bool economyRatingRequirementMet = ClubInfo.EconomyRating >= 100;

            // DivisionId > 1 excludes division 1. The checklist row labels this requirement as "In
            // division 2 or lower".
            bool canShowInstaPromotionButton =
                Data.DivisionVm.DivisionId > 1
                && !ClubInfo.HasBeenRelegatedBefore
                && seasonTimeRequirementMet
                && allPerformanceRequirementsAreMet
                && economyRatingRequirementMet
                && promotionIsNotBlocked;

            // The button is built only when the caller asks for it and the division allows
            // promotion from it. Otherwise a Placeholder fills the slot. Callers that only explain
            // instant promotion pass false.
            View btnPromote = includePromoteNowButton && _dm.DivDef.CanPromoteFrom
                ? Button("Promote now", PromoteNow, 1500).EnableWhen(canShowInstaPromotionButton).AirAboveHuge()
                : Placeholder;

            // Checklist rows appear in this order: division, score, never relegated, economy
            // rating, days left, not failed to promote. The days-left row shows the same
            // dayDiffAtLeast value the check uses.
            StackLayout popupStack = StackVertical.Add
            (
                BigPopupHeaderLabel("Instant promotion"),
                Label("Instant promotion is optional to use."),
                Air,
                Label("If unlocked but not utilized, you will still promote at season end, and receive regular promotion rewards, if you've reached the promotion Score."),
                HugeAir,
                OrangeLabel("Requirements"),
                Grid(GridLength.Auto, GridLength.Star)
                    .AddRow()
                        .Add(Data.DivisionVm.DivisionId > 1 ? CheckedCheckmark() : EmptyCheckmark())
                        .Add(Label("In division 2 or lower"))
                    .AddRow()
                        .Add(allPerformanceRequirementsAreMet ? CheckedCheckmark() : EmptyCheckmark())
                        .Add(Label("Promotion Score reached"))
                    .AddRow()
                        .Add(!ClubInfo.HasBeenRelegatedBefore ? CheckedCheckmark() : EmptyCheckmark())
                        .Add(Label("Club has never been relegated"))
                    .AddRow()
                        .Add(economyRatingRequirementMet ? CheckedCheckmark() : EmptyCheckmark())
                        .Add(Label("Club economy rating at least 100"))
                    .AddRow()
                        .Add(seasonTimeRequirementMet ? CheckedCheckmark() : EmptyCheckmark())
                        .Add(Label($"At least {dayDiffAtLeast} days left of the season"))
                    .AddRow()
                        .Add(!ClubInfo.HasFailedToPromote ? CheckedCheckmark() : EmptyCheckmark())
                        .Add(LabelFromSpans(
                            Span("Promoted "),
                            Span("every season end ", true).Orange(),
                            Span("if in D6 or better")
                        ))
                    .AddAirRow(5)
                    .AddRow()
                        .Add(MoreInfoLink(ShowPopupExplainingInstantPromotionRequirements)
                                .HorizCenter()
                                .Smaller()
                                .AirRight()
                        )
                        .Add(ElroFenLink("Why these requirements?",
                                async () => await ShowPopupExplainingInstantPromotionRequirements()
                            )
                        ),
                OrangeLabel("Rewards").AirAboveBig(),
                StackHorizontal.Add(BulletPoint(), Label("Instant promotion to the division above")),
                StackHorizontal.Add(BulletPoint(), Label("3x your current season end cash reward")),
                StackHorizontal.Add(BulletPoint(), Label("3x your current season end token reward")),
                StackHorizontal.Add(BulletPoint(), Label("Merit: Time is of the essence")),
                btnPromote
            );

            await Popup(popupStack.ToPopup());
        }

        /// <summary>
        /// Opens a static popup explaining why each instant-promotion requirement exists. Its Close
        /// button closes only the last popup, which returns the user to the checklist popup
        /// underneath.
        /// </summary>
        private async Task ShowPopupExplainingInstantPromotionRequirements()
        {
            StackLayout popupStack = StackVertical.Add
            (
                BigPopupHeaderLabel("IP requirements"),
                OrangeLabel("The goal of Instant Promotion (IP)", false, default, true),
                Label("IP aims to provide a way for very high performing clubs to promote quicker than normal, if desired, instead of being held back."),
                Air,

                LabelFromSpans(Span("The "), Span("3x").Green(), Span(" regular promotion rewards")),
                StackHorizontal.Add(BulletPoint(), Label("Reward strong performance")),
                StackHorizontal.Add(BulletPoint(), Label("Reduce the impact of 'losing' time improving economy in a division with weaker teams and lower wage requirements (if spent wisely...)")),
                BigAir,

                OrangeLabel("Requirement: promotion Score reached quickly", false, default, true),
                Label("Indicates the club belongs in a higher division."),
                BigAir,

                OrangeLabel("Requirement: economy rating at least 100", false, default, true),
                Label("Indicates the club can support higher wages, required to perform well in a higher division."),
                BigAir,

                OrangeLabel("Requirement: no missed promotions in D6+", false, default, true),
                Label("To keep IP open, clubs must promote every season end after leaving D7. "),
                InfoLabel("This includes short seasons after using IP!", null, "info-circle", ColorRed, 0, 2, -2),
                Label("When IP is out of reach, regular promotion takes over."),
                BigAir,

                OrangeLabel("Requirements: D2 or lower and never relegated", false, default, true),
                Label("IP is meant to support high performing new clubs quickly climbing the divisions."),
                        
                Button("Close popup", () => { Toolkit.CloseLastPopupAsync(true); }, 1500).AirAboveBig()
            );

            await Popup(popupStack.ToPopup());
        }

        /// <summary>
        /// Builds a centred link that opens the instant-promotion popup with the promote button
        /// included. The whole stack shows only while the bound ShouldShowInstantPromotionLink
        /// value is true.
        /// </summary>
        private StackLayout CreateStackInstantPromotionLink()
        {
            string lblInstaPromotion = "Instant promotion with 3x rewards";
            return StackHorizontal
                    .HorizCenter()
                    .AirBelowHuge()
                    .Add(
                        InfoLink(
                            ElroFenLink(lblInstaPromotion, async () => await ShowInstantPromotionInfoPopupAsync(true)),
                            "info-circle")
                    )
                    .MapVisible("ShouldShowInstantPromotionLink", _dm);
        }

        /// <summary>
        /// Opens the division rewards popup. It shows the D1 season mission when one applies,
        /// end-of-season cash and token rewards by finishing place, and the division's passive
        /// perks.
        /// </summary>
        private async Task OnDivisionRewardIconClicked()
        {
            // The rewards tutorial flag is cleared before the DivDef null check, so the first
            // click counts as having seen the tutorial even if no popup can be shown.
            if (Pref.TutorialViewLeagueRewards)
            {
                Pref.TutorialViewLeagueRewards = false;
                Data.NotifyTutorialFlagsChanged();
            }

            if (_dm.DivDef == null) return;

            // The multiplier is only used to decide whether a merit perk row is shown, and what it
            // says.
            int meritCashMultiplier = FormulaService.GetMeritCashRewardMultiplierForDivision(_dm.DivDef.Id);

            StackLayout popupContainerStack = BuildPopupContainer().Add
            (
                BigHeaderLabel(_dm.DivDef.Name ?? "")
            );

            ElroFenGrid grdCashReward;

            // The switch maps division id 1 to 1 and anything else, including a null id, to 0, so
            // this branch runs only for division 1.
            if (_dm?.DivDef?.Id switch { 1 => 1, _ => 0 } is 1)
            {
                // The mission block is added only when CreateD1SeasonMissionStack reports there is
                // something to show, either a current target or a next one after completion.
                var (stkD1SeasonMission, showIt) = CreateD1SeasonMissionStack();
                if (showIt)
                {
                    popupContainerStack.Add(stkD1SeasonMission);
                    popupContainerStack.Add(HugeAir);
                }
            }

            popupContainerStack.Add(
                BoxHeader("END OF SEASON REWARDS"),
                Air
            );

            // The columns are place label, cash and tokens. The last column has star width and
            // takes the leftover space.
            grdCashReward = Grid(GridLength.Auto, GridLength.Auto, GridLength.Star)
                .MarginLeft(6)
                .MarginRight(6);

            // Division 1 gets a longer table than other divisions: places 1 to 10 one by one, then
            // bands down to place 100.
            if (_dm.DivDef.Id == 1)
            {
                foreach (int i in Enumerable.Range(1, 10))
                {
                    grdCashReward.AddRow()
                        .Add(Label(FormulaService.Get1st2nd3rd4thEtcText(i) + " place").AirRightBig())
                        .Add(CashIconStack(FormulaService.GetEndOfSeasonCashReward(_dm.DivDef.Id, i)).AirRightBig())
                        .Add(
                            TokenIconStack(FormulaService.GetEndOfSeasonTokenReward(_dm.DivDef.Id, i)));
                    // A gap follows 3rd place to set the podium apart, and another follows 10th
                    // place before the banded rows start.
                    if (i == 3 || i == 10)
                        grdCashReward.AddAirRow(10);
                }

                // Each band shows the reward FormulaService returns for the band's last place. For
                // example, "#11 to #15" uses place 15 and "#51 to #100" uses place 100.
                grdCashReward
                    .AddRow()
                    .Add(Label("#11 to #15").AirRightBig())
                    .Add(CashIconStack(FormulaService.GetEndOfSeasonCashReward(_dm.DivDef.Id, 15))
                            .AirRightBig()
                    )
                    .Add(
                        TokenIconStack(FormulaService.GetEndOfSeasonTokenReward(_dm.DivDef.Id, 15))
                    )
                    .AddRow()
                    .Add(Label("#16 to #20").AirRightBig())
                    .Add(CashIconStack(FormulaService.GetEndOfSeasonCashReward(_dm.DivDef.Id, 20))
                            .AirRightBig()
                    )
                    .Add(
                        TokenIconStack(FormulaService.GetEndOfSeasonTokenReward(_dm.DivDef.Id, 20))
                    )
                    .AddRow()
                    .Add(Label("#21 to #50").AirRightBig())
                    .Add(CashIconStack(FormulaService.GetEndOfSeasonCashReward(_dm.DivDef.Id, 50))
                            .AirRightBig()
                    )
                    .Add(
                        TokenIconStack(FormulaService.GetEndOfSeasonTokenReward(_dm.DivDef.Id, 50))
                    )
                    .AddRow()
                    .Add(Label("#51 to #100").AirRightBig())
                    .Add(CashIconStack(FormulaService.GetEndOfSeasonCashReward(_dm.DivDef.Id, 100))
                            .AirRightBig()
                    )
                    .Add(
                        TokenIconStack(FormulaService.GetEndOfSeasonTokenReward(_dm.DivDef.Id, 100))
                    );
            }
            else
            {
                // Outside division 1, places 1 to 3 are listed one by one. The bands below end at
                // place 50.
                foreach (int idx in new[] { 1, 2, 3 })
                {
                    grdCashReward.AddRow()
                        .Add(Label(FormulaService.Get1st2nd3rd4thEtcText(idx) + " place").AirRightBig())
                        .Add(CashIconStack(FormulaService.GetEndOfSeasonCashReward(_dm.DivDef.Id, idx)).AirRightBig()
                        )
                        .Add(TokenIconStack(FormulaService.GetEndOfSeasonTokenReward(_dm.DivDef.Id, idx))
                        );
                }

                // Each band's reward is looked up at its lowest place: 10, 25 and 50.
                grdCashReward
                    // Box "description + cash + tokens" for all except the 1st, 2nd and 3rd places
                    .AddRow()
                    .Add(Label("#4 to #10").AirRightBig())
                    .Add(CashIconStack(FormulaService.GetEndOfSeasonCashReward(_dm.DivDef.Id, 10)).AirRightBig()
                    )
                    .Add(
                        TokenIconStack(FormulaService.GetEndOfSeasonTokenReward(_dm.DivDef.Id, 10))
                    )
                    .AddRow()
                    .Add(Label("#11 to #25").AirRightBig())
                    .Add(CashIconStack(FormulaService.GetEndOfSeasonCashReward(_dm.DivDef.Id, 25)).AirRightBig()
                    )
                    .Add(
                        TokenIconStack(FormulaService.GetEndOfSeasonTokenReward(_dm.DivDef.Id, 25))
                    )
                    .AddRow()
                    .Add(Label("#26 to #50").AirRightBig())
                    .Add(CashIconStack(FormulaService.GetEndOfSeasonCashReward(_dm.DivDef.Id, 50)).AirRightBig()
                    )
                    .Add(
                        TokenIconStack(FormulaService.GetEndOfSeasonTokenReward(_dm.DivDef.Id, 50))
                    )
                    .AddAirRow(15)
                    .AddRow()
                    .AddToAllCells(StackHorizontal.Add(
                            LabelFromSpans(Span("3x").Green(), Span(" rewards with ")),
                            ElroFenLink("Instant Promotion",
                                async () => await ShowInstantPromotionInfoPopupAsync(false)
                            )
                        )
                    );
            }

            popupContainerStack.Add(grdCashReward);
            popupContainerStack.Add(HugeAir);
            popupContainerStack.Add(base.BoxHeader("PASSIVE PERKS"));
            var stkPerks = StackVertical
                .MarginLeft(6)
                .MarginRight(6)
                .Add(Air);
            // A perk row is added only when its value is positive, so this grid can stay empty
            // while the PASSIVE PERKS header still shows.
            ElroFenGrid grdPerkInfo = Grid(GridLength.Auto, GridLength.Auto, GridLength.Star);
            stkPerks.Add(grdPerkInfo);

            if (_dm.DivDef.FanClubInterestIncPercent > 0)
                grdPerkInfo
                    .AddRow()
                    .Add(BulletPoint().AirRightTiny())
                    .Add(Label("Fan club interest").AirRightBig())
                    .Add(GreenLabel($"+{_dm.DivDef.FanClubInterestIncPercent}%"));
            if (_dm.DivDef.SponsorMoneyIncPct > 0)
                grdPerkInfo
                    .AddRow()
                    .Add(BulletPoint().AirRightTiny())
                    .Add(Label("Sponsorship cash").AirRightBig())
                    .Add(GreenLabel($"+{_dm.DivDef.SponsorMoneyIncPct}%"));
            if (_dm.DivDef.YouthPlayerInterestIncPct > 0)
                grdPerkInfo
                    .AddRow()
                    .Add(BulletPoint().AirRightTiny())
                    .Add(Label("Youth player interest").AirRightBig())
                    .Add(GreenLabel($"+{_dm.DivDef.YouthPlayerInterestIncPct}%"));
            // The multiplier is shown as a percentage. For example, a multiplier of 2 reads
            // "200%". A multiplier of 1 or less adds no row.
            if (meritCashMultiplier > 1)
                grdPerkInfo
                    .AddRow()
                    .Add(BulletPoint().AirRightTiny())
                    .Add(Label("Merit cash rewards").AirRightBig())
                    .Add(GreenLabel($"{meritCashMultiplier * 100}%"));
            // The assistant row comes after a small air row. Its cells are placed by explicit row
            // and column, using CurrRowIdx of the row that was just added.
            if (_dm.DivDef.UnlockedAssistantTier > 0)
                grdPerkInfo
                    .AddAirRow(2).AddRow()
                    .Add(
                        grdPerkInfo.CurrRowIdx,
                        0,
                        BulletPoint().AirRightTiny()
                    )
                    .Add(
                        grdPerkInfo.CurrRowIdx, 
                        1, 
                        Label($"Access to Tier {_dm.DivDef.UnlockedAssistantTier} assistants"),
                        2
                    );

            popupContainerStack.Add(stkPerks);
            // The Close button closes only the last popup. It is not awaited because the button
            // takes a plain action.
            popupContainerStack.Add(
                Button("Close popup",
                        () => { Toolkit.CloseLastPopupAsync(); },
                        1500)
                    .AirAboveHuge()
            );

            await Popup(popupContainerStack);
        }

        /// <summary>
        /// Builds the D1 season mission box and returns whether it should be shown. A missing
        /// ClubInfo gives target 0, which hides the box.
        /// </summary>
        private (StackLayout, bool) CreateD1SeasonMissionStack()
        {
            short targetScore = ClubInfo?.D1SeasonMissionTarget ?? 0;
            // The mission counts as complete only when there is a target and the completed value,
            // with null read as 0, equals that target exactly.
            bool missionComplete =
                targetScore > 0
                && ClubInfo?.D1SeasonMissionCompleted switch { null => 0, var i => (int)i } == targetScore;
            // When not complete, progress is the score as a percentage of the target. For example,
            // score 150 with target 600 gives 25. Target 0 gives 0, which avoids dividing by zero.
            // The value is not clamped here, so a negative or very high score passes through
            // unchanged.
            double progressBarValue =
                missionComplete
                    ? 100
                    : targetScore switch
                    {
                        0 => 0,
                        _ => (Data.MyTeam?.Score ?? 0) * 100d / targetScore
                    };
            
            var boxHeader = BoxHeader("Season mission");
            var lblHeader = InfoLabel($"Reach {targetScore} Score", null, "clipboard-list", ColorCream, 1, 1, 1);
            // The progress bar is orange. The 5 passed here is the third argument of
            // ElroFenProgress.
            var prgProgress = ElroFenProgress((System.Drawing.Color)ColorOrange, null, 5).Progress(progressBarValue);
            
            var stkPointMultiplierAndInfoLink =
                StackHorizontal.Add(
                                    Label($"Reward")
                                        .AirRightSmall(),
                                    ElroFenLink("+100 CR", ShowSeasonMissionClubRepRewardInfoPopup)
                                );

            // A single star column holds the mission label aligned to the start and the reward
            // link aligned to the end, both in the same cell.
            var grdHeader = Grid(GridLength.Star)
                .AirAbove()
                .AddRow()
                .Add(
                    lblHeader.VertiCenter()
                )
                .AddToPrevCell(
                    stkPointMultiplierAndInfoLink
                        .HorizEnd()
                        .AirRightSmall()
                );

            // The next target is looked up from the current one. A result below 1 means no next
            // mission is offered.
            short nextTarget = FormulaService.GetNextD1SeasonMissionScoreTarget(targetScore);

            if (missionComplete)
            {
                // The "View next" link appears only when a next target exists. Otherwise a
                // Placeholder keeps the cell filled.
                Xamarin.Forms.View showViewNextIfApplicable = nextTarget >= 1 ? ElroFenLink("View next", PopupNextSeasonMissionInfo).AirLeftMedium() : Placeholder;
                
                grdHeader.AddRow()
                    .Add(StackHorizontal.Add(CheckedCheckmark().Smaller(), GreenLabel("Mission complete!")))
                    .AddToPrevCell(showViewNextIfApplicable.HorizEnd().AirRightSmall());
            }


            
            grdHeader.AddAirRow(15).AddRow().Add(prgProgress.AirBelow());
			
			var stack = StackVertical.Add(
				boxHeader,
				grdHeader.ToSmoothFrame(hasShadow: false, padding: 2)
			);
            
            // A completed mission is shown only if a next one exists. An incomplete one is shown
            // only if it has a target. For example, a completed mission with next target 0 hides
            // the box.
            bool showIt = missionComplete ? nextTarget > 0 : targetScore > 0;
            return (stack, showIt);
        }

        /// <summary>
        /// Declared async void so it can be passed directly as a button action. It pays 200 tokens
        /// to unlock next season's D1 mission early.
        /// </summary>
        private async void UnlockNextSeasonsMission()
        {
            // If ClubInfo is null, this lifted comparison is false, so the flow goes on to the
            // confirmation.
            if (ClubInfo?.NumTokens < 200)
            {
                await PopupInsufficientTokens(200);
                return;
            }
            await PopupConfirmationAsync(
                "Confirm unlock",
                $"Unlock next season's mission now?{Environment.NewLine}Cost: 200 tokens",
                async () =>
                {
                    // All popups are closed before the server call, because the rewards popup is
                    // rebuilt afterwards with the new mission data.
                    await Toolkit.CloseAllPopupsAsync();
                    
                    await SpinDo(
                        () => App.Api.UnlockNextD1SeasonMission(),
                        "Unlocking...",
                        async result =>
                        {
                            // Club info must be refreshed before the rewards popup is reopened,
                            // since the mission stack reads its target and completion from
                            // ClubInfo.
                            await UpdateClubInfo();

                            // An unlock that completes at once also triggers the named periodic
                            // refresh right away, instead of waiting for its next scheduled run.
                            if (result.WasUnlockedMissionInstaCompleted)
                                await App.PeriodicRefreshService.RunNow("PeriodicPlayerListRefresh");
                            
                            // Reopens the rewards popup, then shows the success message on top of
                            // it. The message text depends on whether the mission was completed at
                            // once.
                            await OnDivisionRewardIconClicked();
                            await PopupSuccess(result.WasUnlockedMissionInstaCompleted
                                ? "Next season's mission was unlocked, and instantly completed as its criteria was already met!"
                                : "Next season's mission unlocked!");
                        });
                },
                "Yes",
                "Cancel",
                true
            );
        }

        /// <summary>
        /// Shows the reputation reward for the current mission. The gains are computed as the
        /// percentage at reputation plus 100, minus the current percentage, rounded to one decimal.
        /// For example, 4.0% now and 5.25% at plus 100 shows "+1.3%".
        /// </summary>
        private void ShowSeasonMissionClubRepRewardInfoPopup()
        {
            short reputation = ClubInfo?.ClubReputation ?? 0;
            short targetScore = ClubInfo?.D1SeasonMissionTarget ?? 0;
            // Uses the same completion rule as CreateD1SeasonMissionStack, so the "Mission
            // complete" line matches the checkmark in the rewards popup.
            bool missionComplete =
                targetScore > 0
                && ClubInfo?.D1SeasonMissionCompleted switch { null => 0, var i => (int)i } == targetScore;
            
            double currentYouthWagePct = FormulaService.GetClubRepYouthWagePct(reputation);
            double diffYouthWagePct = Math.Round(FormulaService.GetClubRepYouthWagePct(reputation + 100) - currentYouthWagePct ,1);
            double currentSponsorshipHastePct = FormulaService.GetClubRepSponsorshipHastePct(reputation);
            double diffSponsorshipHastePct = Math.Round(FormulaService.GetClubRepSponsorshipHastePct(reputation + 100) - currentSponsorshipHastePct, 1);

            StackLayout popupStack = StackVertical.Add
            (
                BigPopupHeaderLabel("Club Reputation"),
                Label("Improve your club's reputation by completing this season's Score mission."),
                OrangeLabel("This season's mission")
                    .UpperSmall()
                    .AirAboveBig(),
                LabelFromSpans(
                    Span("Reach "),
                    Span($"{targetScore}").Cream(),
                    Span(" Score")
                ),
                LabelFromSpans(
                    Span("Reward "),
                    Span("+100 reputation").Cream()
                ).AirBelowSmall(),
                StackHorizontal.Add(
                    BulletPoint(),
                    LabelFromSpans(
                        Span($"+{diffYouthWagePct:N1}%").Cream(),
                        Span(" youth wage reduction")
                    ),
                    MoreInfoLinkSmall(ShowMoreInfoYouthWageReduction).AirLeftSmall()
                ),
                StackHorizontal.Add(
                    BulletPoint(),
                    LabelFromSpans(
                        Span($"+{diffSponsorshipHastePct:N1}%").Cream(),
                        Span(" sponsorship contract haste")
                    ),
                    MoreInfoLinkSmall(ShowMoreInfoSponsorshipHaste).AirLeftSmall()
                ),
                missionComplete
                    ? StackHorizontal.Add(CheckedCheckmark(), GreenLabel("Mission complete. Reputation increased!"))
                        .AirAboveSmall()
                    : Placeholder,
                OrangeLabel($"Current reputation: {reputation.NiceNumber()}")
                    .UpperSmall()
                    .AirAboveBig(),
                StackHorizontal.Add(BulletPoint(), LabelFromSpans(Span($"{currentYouthWagePct:N1}%").Cream(), Span(" youth wage reduction"))),
                StackHorizontal.Add(BulletPoint(), LabelFromSpans(Span($"{currentSponsorshipHastePct:N1}%").Cream(), Span(" sponsorship contract haste")))
            ).ToPopup();
            // Popup is not awaited, which lets this method stay void so it can be used as a link
            // callback.
            Popup(popupStack);
        }

        /// <summary>
        /// Shows the reward for next season's mission. Its target comes from FormulaService applied
        /// to the current target, and the gains use the same plus-100 reputation difference as the
        /// current-mission popup.
        /// </summary>
        private void PopupNextSeasonMissionInfo()
        {
            short reputation = ClubInfo?.ClubReputation ?? 0;
            short targetScore = FormulaService.GetNextD1SeasonMissionScoreTarget(ClubInfo?.D1SeasonMissionTarget ?? 0);
            
            
            double currentYouthWagePct = FormulaService.GetClubRepYouthWagePct(reputation);
            double diffYouthWagePct = Math.Round(FormulaService.GetClubRepYouthWagePct(reputation + 100) - currentYouthWagePct ,1);
            double currentSponsorshipHastePct = FormulaService.GetClubRepSponsorshipHastePct(reputation);
            double diffSponsorshipHastePct = Math.Round(FormulaService.GetClubRepSponsorshipHastePct(reputation + 100) - currentSponsorshipHastePct, 1);

            StackLayout popupStack = StackVertical.Add
            (
                BigPopupHeaderLabel("Next season's mission"),
                LabelFromSpans(
                    Span("Reach "),
                    Span($"{targetScore}").Cream(),
                    Span(" Score")
                ),
                LabelFromSpans(
                    Span("Reward "),
                    Span("+100 reputation").Cream()
                ).AirBelowSmall(),
                StackHorizontal.Add(
                    BulletPoint(),
                    LabelFromSpans(
                        Span($"+{diffYouthWagePct:N1}%").Cream(),
                        Span(" youth wage reduction")
                    ),
                    MoreInfoLinkSmall(ShowMoreInfoYouthWageReduction).AirLeftSmall()
                ),
                StackHorizontal.Add(
                    BulletPoint(),
                    LabelFromSpans(
                        Span($"+{diffSponsorshipHastePct:N1}%").Cream(),
                        Span(" sponsorship contract haste")
                    ),
                    MoreInfoLinkSmall(ShowMoreInfoSponsorshipHaste).AirLeftSmall()
                ),
                InfoLabel("Unlocks next season (free)", null, "info-circle", ColorCream)
                    .AirAboveBig(),
                Button("Unlock now (200t)",
                        UnlockNextSeasonsMission, 1500)
                    .ShortClickCooldown()
                    .AirAboveSmall()
            ).ToPopup();
            Popup(popupStack);
        }

        /// <summary>
        /// Shows the youth wage reduction for the current reputation and returns the Popup task, so
        /// callers can await it. A null ClubInfo computes the percentage at reputation 0 and shows
        /// the reputation as an empty string.
        /// </summary>
        public Task ShowMoreInfoYouthWageReduction()
        {
            short reputation = ClubInfo?.ClubReputation ?? 0;
            double pct = FormulaService.GetClubRepYouthWagePct(reputation);
            
            StackLayout popupStack = 
                StackVertical.Add(
                    BigPopupHeaderLabel("Initial club wages"),
                    Label("Youth players are more eager to begin their career in a club with great reputation.")
                        .AirBelowSmall(),
                    Label("While in their recruiting club, wage requirements are reduced."),
                    LabelFromSpans(
                        Span("Club reputation: "),
                        Span(ClubInfo?.ClubReputation.NiceNumber() ?? "")
                            .Cream()).AirAbove(),
                    LabelFromSpans(
                        Span("Wages reduced by "),
                        Span($"{pct:N1}%").Cream()
                    )
                ).ToPopup();
            
            return Popup(popupStack);
        }

        /// <summary>
        /// Shows the sponsorship haste percentage for the current reputation. Unlike the youth wage
        /// popup, it starts the popup without awaiting it and returns a completed task.
        /// </summary>
        public Task ShowMoreInfoSponsorshipHaste()
        {
            short reputation = ClubInfo?.ClubReputation ?? 0;
            double pct = FormulaService.GetClubRepSponsorshipHastePct(reputation);
            
            StackLayout popupStack = 
                StackVertical.Add(
                    BigPopupHeaderLabel("Sponsorship haste"),
                    Label("Recognizing your club's reputation, sponsors offer more flexible contracts.")
                        .AirBelow(),
                    LabelFromSpans(
                        Span("Club reputation: "),
                        Span(ClubInfo?.ClubReputation.NiceNumber() ?? "")
                            .Cream()),
                    LabelFromSpans(
                        Span("A new sponsorship contract can be signed when your existing one has less than "),
                        Span($"{pct:N1}%").Cream(),
                        Span(" of its duration left.")
                    )
                ).ToPopup();
            
            Popup(popupStack);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Lists every division from Division.All, with the division currently loaded in Data shown
        /// in bold. Picking one closes all popups, then loads the chosen division.
        /// </summary>
        private async Task OnDivisionSelectorClicked()
        {
            var selectListOptions = Division
                .All
                .Select(division => new SelectListOption
                {
                    IntKey = division.Id,
                    DisplayName = division.Name,
                    Bold = division.Id == Data.DivisionVm.DivisionId
                })
                .ToList();

            StackLayout popupStack = Selector("Select division", selectListOptions, async val =>
            {
                await Toolkit.CloseAllPopupsAsync();
                // The option key is cast to byte to match OnDivisionRequested, which rejects ids
                // that are not in Division.All.
                await OnDivisionRequested((byte)val);
            });

            await Popup(popupStack.ToPopup());
        }

        /// <summary>
        /// Opens the manager view for a row. A null entry is ignored, and so is any click within
        /// half a second of the last accepted one.
        /// </summary>
        private async Task OnTeamClickedAsync(DivisionTeamVm entry)
        {
            if (_lastTimeTeamClicked.SecondsSince() > 0.5 && entry != null)
            {
                // The timestamp is set before the awaited call, so taps made while the manager
                // view is loading are dropped.
                _lastTimeTeamClicked = DateTime.Now;
                await ManagerViewBuilder.ShowManagerAsync(entry.PublicManagerGuid, entry.ManagerName,
                    entry.TeamName, entry.ShowPremium, entry.DivisionId);
            }
        }

        /// <summary>
        /// Explains promotion and relegation for the loaded division. It does nothing until DivDef
        /// is available.
        /// </summary>
        private async Task OnLeagueExplanationIconClicked()
        {
            Division div = _dm.DivDef;
            if (div == null) return;
            // The promotion limit is 200 per week of season length, the same threshold the
            // instant-promotion score check uses. For example, a 3-week season promotes at 600,
            // keeps scores from 0 to 599, and relegates at -1 or lower.
            int promoLimit = div.SeasonDurationInWeeks * 200;
            StackLayout popupStack = BuildPopupContainer();

            popupStack.Add(BigPopupHeaderLabel("The League"));
            popupStack.Add(
                OrangeLabel("Score, relegation and promotion", false, default, true)
            );
            popupStack.Add(
                LabelFromSpans(
                    Span($"At season end, teams can be promoted, relegated or remain in the same division.{Environment.NewLine}{Environment.NewLine}"),
                    Span("Teams scoring "),
                    Span($"{promoLimit} ").Green(),
                    Span($"or higher are promoted.{Environment.NewLine}"),
                    Span("Teams scoring "),
                    Span("-1 ").Red(),
                    Span($"or lower are relegated. *{Environment.NewLine}"),
                    Span($"Teams scoring 0 to {promoLimit - 1} remain in their division.")
                )
            );
            popupStack.Add(
                Air,
                Label("A new season then begins and score is reset.")
            );


            popupStack.Add(
                LabelFromSpans(
                    Span($"D{div.Id} season length: "),
                    Span($"{div.SeasonDurationInWeeks} {"week".Plur(div.SeasonDurationInWeeks)}").Cream()
                )
            );

            popupStack.Add(
                Air,
                VeryLightGrayLabel("* Relegation is disabled in D7 and D8.")
            );
            popupStack.Add(
                BigAir,
                OrangeLabel("Same Score - who's ranked higher?", false, default, true),
                Label(
                    $"The team with the higher average goal diff is ranked higher on the table. If still equal, the team with most goals scored is ranked higher.{Environment.NewLine}{Environment.NewLine}" +
                    $"Avg GD: (scored - conceded) / match count"
                )
            );
            // The score link closes this popup before opening the score explanation. The score
            // popup's own link does the same in reverse, so moving back and forth never stacks the
            // two popups.
            var clickableScoreLink = InfoLabel("Read more about Score", LinkColor)
                .MakeClickable(async () =>
                {
                    await Toolkit.CloseLastPopupAsync();
                    await Popup(BuildScoreExplanationPopupStack());
                })
                .AirAboveHuge();
            // This link opens the instant-promotion popup on top of this one, without the promote
            // button.
            var clickableIpInfoLink = InfoLabel("Read about Instant Promotion", LinkColor)
                .MakeClickable(async () =>
                {
                    await ShowInstantPromotionInfoPopupAsync(false);
                })
                .AirAboveSmall();
            popupStack.Add(clickableScoreLink, clickableIpInfoLink);
            await Popup(popupStack);
        }

        /// <summary>
        /// Builds the score explanation popup. It serves both as the more-info content of the score
        /// breakdown header and as the target of the link in the league explanation.
        /// </summary>
        private StackLayout BuildScoreExplanationPopupStack()
        {
            return StackVertical.Add(
                    BigPopupHeaderLabel("League score"),
                    OrangeLabel("How is score calculated?", false, default, true),
                    Label("A team's score in the league is equal to their goal difference (scored - conceded)."),
                    BigAir,
                    OrangeLabel("Why not 3 points per win and 1 per draw?", false, default, true),
                    Label("Using goal difference instead of 3 points per win and 1 per draw promotes team performance and slightly de-emphasizes match quantity."),
                    BigAir,
                    OrangeLabel("Promotion and relegation score", false, default, true),
                    Label($"At the end of the season, a team's score determines whether it is promoted, relegated or remains in its current division."),
                    BigAir,
                    InfoLabel("Read more about promotion and relegation", LinkColor)
                        .MakeClickable(async () =>
                        {
                            await Toolkit.CloseLastPopupAsync();
                            await OnLeagueExplanationIconClicked();
                        })
                )
                .ToPopup();
        }

        /// <summary>
        /// Loads another division's table. Ids that are not in Division.All are ignored before any
        /// spinner starts.
        /// </summary>
        private async Task OnDivisionRequested(byte divisionIdRequested)
        {
            if (Division.All.All(d => d.Id != divisionIdRequested)) return;

            Toolkit.ShouldKeepSpinning = true;
            await SpinnerStartAsync("Fetching division data...");

            // The division is cached under a per-division key, so switching back to a recent
            // division can skip the API call. The last argument to GetOrAddAsync is 15.
            DivisionVm result = await LocalCache.GetOrAddAsync<DivisionVm>(
                $"Division_{divisionIdRequested}",
                async () => await App.Api.GetDivision(divisionIdRequested),
                15);

            // Only a result that ContinueWithAsync accepts is passed on to _dm. After that, the
            // spinner flag is cleared and the spinner stopped. Rejected results leave those steps
            // to ContinueWithAsync.
            if (await ContinueWithAsync(result, false))
            {
                _dm.OnNewDivisionInfo(result);
                Toolkit.ShouldKeepSpinning = false;
                await SpinnerStopAsync();
            }
        }

        /// <summary>
        /// Returns true when _dm has not been created, and otherwise reports _dm's own
        /// IsOwnLeagueTableActive value.
        /// </summary>
        public bool IsOwnLeagueTableActive()
        {
            return _dm == null || _dm.IsOwnLeagueTableActive;
        }
    }
}
